/*
 * Fills an existing EvolutionItemContent from compiled content, reading two strings, four Vector3
 * values, two floats, an int and three more floats, and returns the same object.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GarteRio
{
    public class EvolutionItemContentReader : ContentTypeReader<EvolutionItemContent>
    {
        protected override EvolutionItemContent Read(ContentReader input, EvolutionItemContent existingInstance)
        {
            // Binary reads carry no field names, so this order must match the order in which the
            // content was written.
            existingInstance.NAME = input.ReadString();
            existingInstance.TEXTURE = input.ReadString();
            existingInstance.TRANSLATION = input.ReadVector3();
            existingInstance.ROTATION = input.ReadVector3();
            existingInstance.SCALE = input.ReadVector3();

            existingInstance.CENTER = input.ReadVector3();
            existingInstance.RADIUS = input.ReadSingle();
            existingInstance.LIFE_TIME = input.ReadSingle();
            existingInstance.POOL_COUNT = input.ReadInt32();
            existingInstance.FADEOUT_TIME = input.ReadSingle();
            existingInstance.UI_RADIUS = input.ReadSingle();
            existingInstance.UI_FLY_TIME = input.ReadSingle();
            return existingInstance;
        }
    }
}
