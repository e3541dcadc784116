using ExEngine;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace GarteRio.Tests
{
    // The placeholder art in Content/, found by the screens that load it.
    [Collection("ExContent")]
    public class ArtTests
    {
        public ArtTests()
        {
            new ExGame().Create("ArtTests", 1280, 720, false, false);
            Game.LoadConfig();
            User.LoadConfig();
        }

        [Fact]
        public void HudAndLevelResultFindEveryImageAtlasKeyAndFontTheyLoad()
        {
            // The HUD's keys come from Config\UI and User's maxima; a missing one throws.
            GameUI.LoadConfig();
            new GameUI();
            new LevelResult(null);
        }

        [Fact]
        public void EveryChapterBackdropGivesTheMipLevelsTheBackgroundLayersRead()
        {
            Background background = new Background(new ExNode("root"));

            foreach (string name in new[] { "chapter1", "chapter1_boss", "chapter2", "chapter2_boss", "chapter3", "chapter3_boss" })
                background.SetLayerCurrTexture(ExContent.Instance.Load<Texture2D>(@"Images\Background\" + name));
        }
    }
}
