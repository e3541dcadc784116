/*
 * Layout data for the on-screen display, with no logic. It pairs image names with screen
 * positions, and text positions with scale factors. It covers chapter and level, score, high
 * score, time, lives, bombs, shadows, the EP bar and a triangle image.
 */
using Microsoft.Xna.Framework;

namespace GarteRio
{
    public struct UIContent
    {
        /// <summary>
        /// The chapter/level image has a single position, while the chapter text and the level text
        /// each get their own position and scale.
        /// </summary>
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
        /// <summary>
        /// Lives use two images, LIFE_IMG and LIFE_X_IMG, each with a position, plus one text
        /// position and scale.
        /// </summary>
        public string LIFE_IMG;
        public Vector2 LIFE_IMG_POS;
        public string LIFE_X_IMG;
        public Vector2 LIFE_X_IMG_POS;
        public Vector2 LIFE_TXT_POS;
        public float LIFE_TXT_SCALE;
        /// <summary>
        /// Bomb and shadow entries carry only an image and a position, with no text fields.
        /// </summary>
        public string BOMB_IMG;
        public Vector2 BOMB_IMG_POS;
        public string SHADOW_IMG;
        public Vector2 SHADOW_IMG_POS;
        public string EP_BG_IMG;
        public Vector2 EP_BG_POS;
        /// <summary>
        /// The bar and glow images share EP_BAR_POS, and EP_BAR_TIME is the only time value in this
        /// struct.
        /// </summary>
        public string EP_BAR_IMG;
        public string EP_BAR_GLOW_IMG;
        public Vector2 EP_BAR_POS;
        public float EP_BAR_TIME;
        public string TRIANGLE_IMG;
        public Vector2 TRIANGLE_POS;
    }
}
