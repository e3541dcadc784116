/*
 * Fills a UIContent with HUD layout values from compiled content. For chapter, score, high score,
 * time and life it reads image names, positions, text positions and scales, then the bomb, shadow,
 * energy bar and triangle image entries. Fields are read strictly in sequence, so the stream must
 * hold the same field order and types (string, Vector2, float); a single mismatch shifts every
 * later field.
 */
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
    public class UIContentReader : ContentTypeReader<UIContent>
    {
        /// <summary>
        /// Fills and returns the passed existingInstance rather than allocating a new UIContent.
        /// </summary>
        protected override UIContent Read(ContentReader input, UIContent existingInstance)
        {
            // Chapter block: one image and its position, then the chapter and level text
            // positions, each followed by its scale.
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
            // The life block carries two images, LIFE_IMG and LIFE_X_IMG, before its text position
            // and scale.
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
            // Energy bar block: background image and position, then bar and glow images that share
            // one position, and EP_BAR_TIME as a float.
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
