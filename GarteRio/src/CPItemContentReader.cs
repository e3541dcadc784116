/*
 * Content reader that fills an existing CPItemContent from compiled data: name, texture path,
 * transform vectors, collision center and radius, timing, score and pool size.
 */
using ExEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
namespace GarteRio
{
    public class CPItemContentReader : ContentTypeReader<CPItemContent>
    {
        /// <summary>
        /// Fields are read in the exact order they were written, so moving or dropping one read
        /// shifts every later field. The given instance is filled in place and returned.
        /// </summary>
        protected override CPItemContent Read(ContentReader input, CPItemContent existingInstance)
        {
            existingInstance.NAME = input.ReadString();
            existingInstance.TEXTURE = input.ReadString();
            
            existingInstance.TRANSLATION = input.ReadVector3();
            existingInstance.ROTATION = input.ReadVector3();
            existingInstance.SCALE = input.ReadVector3();
            existingInstance.CENTER = input.ReadVector3();
            existingInstance.RADIUS = input.ReadSingle();
            existingInstance.LIFE_TIME = input.ReadSingle();
            existingInstance.SCORE = input.ReadInt32();
            existingInstance.POOL_COUNT = input.ReadInt32();
            existingInstance.FADEOUT_TIME = input.ReadSingle();
            return existingInstance;
        }
    }
}
