/*
 * Deserializes a mesh sprite particle setting from compiled content by reading every field from
 * the stream in one fixed sequence of string, Int32, Boolean, Single, Vector3 and Vector4 values.
 * The content pipeline calls Read when the asset is loaded. The data must have been written in
 * exactly this sequence, because any shift makes every later field read the wrong bytes.
 */
using Microsoft.Xna.Framework.Content;
using System;
using ExEngine.SceneGraph;

namespace ExEngine.ContentReaders
{
    public class ExMeshSpriteParticleSettingReader : ContentTypeReader<ExMeshSpriteParticleSetting>
    {
        /// <summary>
        /// The setting passed in is not reused; every call builds and returns a new object.
        /// </summary>
        protected override ExMeshSpriteParticleSetting Read(ContentReader input, ExMeshSpriteParticleSetting setting)
        {
            // Property initializers run top to bottom, which fixes the read order. Enum fields are
            // stored as Int32 and cast back without a range check, so an out-of-range number
            // becomes an undefined enum value. Both colors are rebuilt from Vector4 components.
            return new ExMeshSpriteParticleSetting
            {
                TextureName             = input.ReadString(),
                EmitterType             = ( ExParticleEmitterShape.Type ) input.ReadInt32(),
                AttachToEmitter         = input.ReadBoolean(),
                SystemDuration          = input.ReadSingle(),
                BirthRate               = input.ReadSingle(),
                MaxParticles            = input.ReadInt32(),
                Duration                = input.ReadSingle(),
                DurationRandomness      = input.ReadSingle(),
                EmitterVelocitySensitivity= input.ReadSingle(),
                MinExplosion            = input.ReadVector3(),
                MaxExplosion            = input.ReadVector3(),
                Gravity                 = input.ReadVector3(),
                MinHorizontalVelocity   = input.ReadSingle(),
                MaxHorizontalVelocity   = input.ReadSingle(),
                MinVerticalVelocity     = input.ReadSingle(),
                MaxVerticalVelocity     = input.ReadSingle(),
                EndVelocityFactor       = input.ReadSingle(),
                MinRotateSpeed          = input.ReadSingle(),
                MaxRotateSpeed          = input.ReadSingle(),
                ColorVariationType      = ( ExParticleSetting.ColorVariation ) input.ReadInt32(),
                MinColor                = new Microsoft.Xna.Framework.Graphics.Color( input.ReadVector4() ),
                MaxColor                = new Microsoft.Xna.Framework.Graphics.Color( input.ReadVector4() ),
                AlphaBlend              = input.ReadBoolean(),
                SourceBlend             = ( Microsoft.Xna.Framework.Graphics.Blend ) input.ReadInt32(),
                DestinationBlend        = ( Microsoft.Xna.Framework.Graphics.Blend ) input.ReadInt32(),
                MinStartSize            = input.ReadVector3(),
                MaxStartSize            = input.ReadVector3(),
                MinEndSize              = input.ReadVector3(),
                MaxEndSize              = input.ReadVector3(),
            };
        }
    }
}
