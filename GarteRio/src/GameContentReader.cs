/*
 * Fills a supplied GameContent from compiled content by reading two Int32 values, a Single and an
 * Int32, in that fixed order.
 */
using Microsoft.Xna.Framework.Content;

namespace GarteRio
{
    class GameContentReader : ContentTypeReader<GameContent>
    {
        /// <summary>
        /// Values are written into existingInstance, so the read order has to match the order in
        /// which they were written.
        /// </summary>
        protected override GameContent Read(ContentReader input, GameContent existingInstance)
        {
            existingInstance.MAX_CHAPTER = input.ReadInt32();
            existingInstance.MAX_LEVEL = input.ReadInt32();
            existingInstance.LEVEL_INTERVAL = input.ReadSingle();
            existingInstance.PERFECT_SCORE = input.ReadInt32();

            return existingInstance;
        }
    }
}
