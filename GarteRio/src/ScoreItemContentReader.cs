/*
 * Content reader that fills an existing ScoreItemContent with name, texture, translation,
 * rotation, scale, collision center and radius, lifetime, score, pool count and fade-out time.
 */
using ExEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
namespace GarteRio
{
    public class ScoreItemContentReader : ContentTypeReader<ScoreItemContent>
    {
        /// <summary>
        /// Read order must match the writer field for field, since the stream carries no tags. The
        /// given instance is filled in place and returned.
        /// </summary>
        protected override ScoreItemContent Read(ContentReader input, ScoreItemContent existingInstance)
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
