/*
 * XNA content reader that fills a TriangleContent from the binary content stream, reading one
 * Int32 and then three Singles into the instance it is given and returning that instance.
 */
using Microsoft.Xna.Framework.Content;

namespace GarteRio
{
    public class TriangleContentReader : ContentTypeReader<TriangleContent>
    {
        protected override TriangleContent Read(ContentReader input, TriangleContent existingInstance)
        {
            // Fields are read in a fixed order that must match the order in which the content was
            // written.
            existingInstance.MAX = input.ReadInt32();
            existingInstance.WAIT_TIME = input.ReadSingle();

            existingInstance.MAP_WAIT_TIME = input.ReadSingle();
            existingInstance.SHRINK_TIME = input.ReadSingle();

            return existingInstance;
        }
    }
}
