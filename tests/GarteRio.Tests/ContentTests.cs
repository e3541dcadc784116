/*
 * Writes small assets in text form under a fresh temporary folder, points the game's content root
 * there, and loads them through ExContent to check what each reader returns. The constructor
 * initializes ExContent with a new ExGame and redirects the root for each test. Dispose unloads
 * the caches, sets the root back to Content and deletes the folder. In these tests, each asset
 * file begins with the full name of its reader type, followed by the lines that reader parses.
 */
using System;
using System.IO;
using ExEngine;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace GarteRio.Tests
{
    // Assets in the content text form, loaded by name through ExContent and the project's own readers.
    [Collection("ExContent")]
    public class ContentTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance: xunit builds one instance per test, so no two tests share a
        /// folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "GarteRioContent" + Guid.NewGuid().ToString("N"));
        private readonly ExGame game = new ExGame();

        public ContentTests()
        {
            ExContent.Instance.Initialize(game);
            // The root is set on the game's own ContentManager, the same one that Dispose resets
            // to Content.
            game.Content.RootDirectory = root;
        }

        // The assets read from the temporary folder leave the caches, and ExContent reads the shipped Content again.
        public void Dispose()
        {
            ExContent.Instance.Unload();
            game.Content.RootDirectory = "Content";
            // A test that writes nothing, such as MissingAssetThrowsNamingIt, leaves no folder,
            // and Directory.Delete would throw on a folder that does not exist.
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        private void Write(string asset, params string[] lines)
        {
            // Asset names use backslashes, which are turned into forward slashes, and .txt is
            // appended: for example, Config\Game becomes root/Config/Game.txt. CreateDirectory
            // then makes any nested folders first.
            string path = Path.Combine(root, asset.Replace('\\', '/') + ".txt");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }

        [Fact]
        public void GameConfigStructIsReadByItsReader()
        {
            // After the reader name come a # line, 3, 16, an empty line, 2.5 and 100000. The
            // asserts expect the reader to skip the # line and the blank one and to map the four
            // numbers in order.
            Write("Config\\Game", "GarteRio.GameContentReader", "# chapters, levels", "3", "16", "", "2.5", "100000");

            GameContent content = ExContent.Instance.Load<GameContent>("Config\\Game");

            Assert.Equal(3, content.MAX_CHAPTER);
            Assert.Equal(16, content.MAX_LEVEL);
            Assert.Equal(2.5f, content.LEVEL_INTERVAL);
            Assert.Equal(100000, content.PERFECT_SCORE);
        }

        [Fact]
        public void TextureAtlasLoadsItsTextureAndKeys()
        {
            Directory.CreateDirectory(Path.Combine(root, "Images"));
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(8, 4))
                bitmap.Save(Path.Combine(root, "Images/sheet.png"), System.Drawing.Imaging.ImageFormat.Png);
            // The atlas names its texture Images\sheet, which resolves to the 8 by 4 PNG saved
            // above. Next comes a key count of 2, then, for each key, its start UV pair and its
            // dimension UV pair.
            Write("Images\\sheetAtlas", "ExEngine.ContentReaders.ExTextureAtlasReader", "Images\\sheet", "2",
                "bubble", "0 0", "0.5 1", "shell", "0.5 0.25", "0.25 0.75");

            ExTextureAtlas atlas = ExContent.Instance.Load<ExTextureAtlas>("Images\\sheetAtlas");

            // Same instance: the atlas's texture must come from ExContent's cache, not from a
            // separate load of the PNG.
            Assert.Same(ExContent.Instance.Load<Texture2D>("Images\\sheet"), atlas.Texture);
            Assert.Equal(8, atlas.Texture.Width);
            Assert.Equal(4, atlas.Texture.Height);
            Assert.Equal(new Vector2(0.5f, 0.25f), atlas.GetCoord("shell").StartUV);
            Assert.Equal(new Vector2(0.25f, 0.75f), atlas.GetCoord("shell").DimUV);
            Assert.Equal(new Vector2(0.5f, 1f), atlas.GetCoord("bubble").DimUV);
        }

        [Fact]
        public void ModelNodeIsCachedOnFirstLoadAndClonedAfter()
        {
            // Fields follow in the order this reader reads them. The buffer, declaration and
            // effect entries each name the nested reader that parses the lines after it.
            Write("Models\\plane", "ExEngine.ContentReaders.ExModelNodeReader", "plane", "0 0 0", "1 1 1", "0 0 0 1",
                "2", "4", "32",
                "Microsoft.Xna.Framework.Content.VertexBufferReader", "128",
                "Microsoft.Xna.Framework.Content.IndexBufferReader", "12",
                "Microsoft.Xna.Framework.Content.VertexDeclarationReader", "1", "0 0 Vector3 Default Position 0",
                "Microsoft.Xna.Framework.Content.EffectReader", "PulsatingBubble",
                "0");

            ExModelNode first = ExContent.Instance.Load<ExModelNode>("Models\\plane");
            ExModelNode second = ExContent.Instance.Load<ExModelNode>("Models\\plane");

            // The second load must give a distinct node that still shares the first node's vertex
            // buffer and keeps its effect and its vertex count of 4.
            Assert.NotSame(first, second);
            Assert.Same(first.VertexBuffer, second.VertexBuffer);
            Assert.NotNull(second.Effect);
            Assert.Equal(4, second.VertexCount);
        }

        [Fact]
        public void MissingAssetThrowsNamingIt()
        {
            // The message must contain the asset name exactly as passed, backslash included.
            ContentLoadException e = Assert.Throws<ContentLoadException>(() => ExContent.Instance.Load<GameContent>("Config\\Nowhere"));
            Assert.Contains("Config\\Nowhere", e.Message);
        }
    }
}
