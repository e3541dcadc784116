using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using ExEngine;
using ExEngine.Helper;
using ExEngine.SceneGraph;
using ExEngine.Graphics;


namespace GarteRio
{
    public class UIContent
    {
        public string CHAPTER_LEVEL_IMG;
        public Vector2 CHAPTER_LEVEL_POS;
        public Vector2 CHAPTER_TXT_POS;
        public float CHAPTER_TXT_SCALE;
        public Vector2 LEVEL_TXT_POS;
        public float LEVEL_TXT_SCALE;
        public string SCORE_IMG;
        public Vector2 SCORE_IMG_POS;
        public Vector2 SCORE_TXT_POS;
        public float SCORE_TXT_SCALE;
        public string HISCORE_IMG;
        public Vector2 HISCORE_IMG_POS;
        public Vector2 HISCORE_TXT_POS;
        public float HISCORE_TXT_SCALE;
        public string TIME_IMG;
        public Vector2 TIME_IMG_POS;
        public Vector2 TIME_TXT_POS;
        public float TIME_TXT_SCALE;
        public string LIFE_IMG;
        public Vector2 LIFE_IMG_POS;
        public string LIFE_X_IMG;
        public Vector2 LIFE_X_IMG_POS;
        public Vector2 LIFE_TXT_POS;
        public float LIFE_TXT_SCALE;
        public string BOMB_IMG;
        public Vector2 BOMB_IMG_POS;
        public string SHADOW_IMG;
        public Vector2 SHADOW_IMG_POS;
        public string EP_BG_IMG;
        public Vector2 EP_BG_POS;
        public string EP_BAR_IMG;
        public string EP_BAR_GLOW_IMG;
        public Vector2 EP_BAR_POS;
        public float EP_BAR_TIME;
        public string TRIANGLE_IMG;
        public Vector2 TRIANGLE_POS;
    }

    public class UIContentReader : ContentTypeReader<UIContent>
    {
        /// <summary>
        /// Read order must match the writer field by field: each image is a string, positions are
        /// Vector2 and scales are float.
        /// </summary>
        protected override UIContent Read(ContentReader input, UIContent existingInstance)
        {
            existingInstance.CHAPTER_LEVEL_IMG = input.ReadString();
            existingInstance.CHAPTER_LEVEL_POS = input.ReadVector2();
            existingInstance.CHAPTER_TXT_POS = input.ReadVector2();
            existingInstance.CHAPTER_TXT_SCALE = input.ReadSingle();
            existingInstance.LEVEL_TXT_POS = input.ReadVector2();
            existingInstance.LEVEL_TXT_SCALE = input.ReadSingle();
            existingInstance.SCORE_IMG = input.ReadString();
            existingInstance.SCORE_IMG_POS = input.ReadVector2();
            existingInstance.SCORE_TXT_POS = input.ReadVector2();
            existingInstance.SCORE_TXT_SCALE = input.ReadSingle();
            existingInstance.HISCORE_IMG = input.ReadString();
            existingInstance.HISCORE_IMG_POS = input.ReadVector2();
            existingInstance.HISCORE_TXT_POS = input.ReadVector2();
            existingInstance.HISCORE_TXT_SCALE = input.ReadSingle();
            existingInstance.TIME_IMG = input.ReadString();
            existingInstance.TIME_IMG_POS = input.ReadVector2();
            existingInstance.TIME_TXT_POS = input.ReadVector2();
            existingInstance.TIME_TXT_SCALE = input.ReadSingle();
            existingInstance.LIFE_IMG = input.ReadString();
            existingInstance.LIFE_IMG_POS = input.ReadVector2();
            existingInstance.LIFE_X_IMG = input.ReadString();
            existingInstance.LIFE_X_IMG_POS = input.ReadVector2();
            existingInstance.LIFE_TXT_POS = input.ReadVector2();
            existingInstance.LIFE_TXT_SCALE = input.ReadSingle();
            existingInstance.BOMB_IMG = input.ReadString();
            existingInstance.BOMB_IMG_POS = input.ReadVector2();
            existingInstance.SHADOW_IMG = input.ReadString();
            existingInstance.SHADOW_IMG_POS = input.ReadVector2();
            existingInstance.EP_BG_IMG = input.ReadString();
            existingInstance.EP_BG_POS = input.ReadVector2();
            existingInstance.EP_BAR_IMG = input.ReadString();
            existingInstance.EP_BAR_GLOW_IMG = input.ReadString();
            existingInstance.EP_BAR_POS = input.ReadVector2();
            existingInstance.EP_BAR_TIME = input.ReadSingle();
            existingInstance.TRIANGLE_IMG = input.ReadString();
            existingInstance.TRIANGLE_POS = input.ReadVector2();

            return existingInstance;
        }

    }
}
