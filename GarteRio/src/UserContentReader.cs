/*
 * Fills a UserContent with gameplay settings: four Int32 values from LIFE through MAX_SHADOW, then
 * six Singles from SPAWN_DELAY through POINT_MORE_DURATION.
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
    public class UserContentReader : ContentTypeReader<UserContent>
    {
        /// <summary>
        /// Values carry no tags, so the stream must match this order and these types exactly; the
        /// passed instance is filled and returned.
        /// </summary>
        protected override UserContent Read(ContentReader input, UserContent existingInstance)
        {
            existingInstance.LIFE = input.ReadInt32();
            existingInstance.MAX_LEVEL = input.ReadInt32();
            existingInstance.MAX_BOMB = input.ReadInt32();
            existingInstance.MAX_SHADOW = input.ReadInt32();
            existingInstance.SPAWN_DELAY = input.ReadSingle();
            existingInstance.LINE_VIBRATION = input.ReadSingle();
            existingInstance.POINT_LESS_VIBRATION = input.ReadSingle();
            existingInstance.POINT_LESS_DURATION = input.ReadSingle();
            existingInstance.POINT_MORE_VIBRATION = input.ReadSingle();
            existingInstance.POINT_MORE_DURATION = input.ReadSingle();

            return existingInstance;
        }

    }
}
