/*
 * Fills a PointContent from a content stream in a fixed order: the integer MAX, a name, the
 * translation, rotation, scale and center vectors, then a radius. The writer has to produce
 * exactly this sequence.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace GarteRio {
    public class PointContentReader : ContentTypeReader<PointContent> {

        protected override PointContent Read(ContentReader input, PointContent existingInstance) {
            existingInstance.MAX = input.ReadInt32();
            existingInstance.NAME = input.ReadString();
            existingInstance.TRANSLATION = input.ReadVector3();
            existingInstance.ROTATION = input.ReadVector3();
            existingInstance.SCALE = input.ReadVector3();
            existingInstance.CENTER = input.ReadVector3();
            existingInstance.RADIUS = input.ReadSingle();
            return existingInstance;
        }
    }
}
