/*
 * Fills a CameraContent from compiled content with a translation vector, a rotation vector and a
 * panning scale, read in that order.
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
    public class CameraContentReader : ContentTypeReader<CameraContent>
    {
        /// <summary>
        /// Fills the passed existingInstance and returns that same object; fields must be read in
        /// the order they were written, since the stream is sequential.
        /// </summary>
        protected override CameraContent Read(ContentReader input, CameraContent existingInstance)
        {
            existingInstance.TRANSLATE = input.ReadVector3();
            existingInstance.ROTATE = input.ReadVector3();
            existingInstance.PANNING_SCALE = input.ReadSingle();

            return existingInstance;
        }

    }
}
