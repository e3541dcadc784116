/*
 * Rebuilds an ExFixedParticleSetting from compiled content by reading each field in turn from the
 * ContentReader; the reader keeps no state, so the stream must hold exactly the fields, types and
 * order that Read expects.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ExEngine.SceneGraph;
using System.Runtime;

namespace ExEngine.ContentReaders
{
    public class ExFixedParticleSettingReader : ContentTypeReader<ExFixedParticleSetting>
    {
        /// <summary>
        /// The existing-instance argument is not used: a new setting object is built and returned
        /// on every call.
        /// </summary>
        protected override ExFixedParticleSetting Read(ContentReader input, ExFixedParticleSetting setting)
        {
            // Member initializers run in written order, so this list is the binary layout: a
            // string, enums stored as Int32 and cast back, booleans, singles and Vector3s, colors
            // stored as Vector4 and turned into Color, blend modes as Int32 cast to Blend. Moving,
            // adding or removing a line shifts every later read.
            return new ExFixedParticleSetting()
            {
                TextureName = input.ReadString(),
                EmitterType = (ExParticleEmitterShape.Type)input.ReadInt32(),
                AttachToEmitter = input.ReadBoolean(),

                SystemDuration = input.ReadSingle(),

                BirthRate = input.ReadSingle(),
                MaxParticles = input.ReadInt32(),

                Duration = input.ReadSingle(),
                DurationRandomness = input.ReadSingle(),
                EmitterVelocitySensitivity = input.ReadSingle(),

                MinExplosion = input.ReadVector3(),
                MaxExplosion = input.ReadVector3(),

                Gravity = input.ReadVector3(),

                MinHorizontalVelocity = input.ReadSingle(),
                MaxHorizontalVelocity = input.ReadSingle(),

                MinVerticalVelocity = input.ReadSingle(),
                MaxVerticalVelocity = input.ReadSingle(),

                EndVelocityFactor = input.ReadSingle(),

                MinRotateSpeed = input.ReadSingle(),
                MaxRotateSpeed = input.ReadSingle(),

                ColorVariationType = (ExParticleSetting.ColorVariation)input.ReadInt32(),

                MinColor = new Color(input.ReadVector4()),
                MaxColor = new Color(input.ReadVector4()),

                AlphaBlend = input.ReadBoolean(),
                SourceBlend = (Blend)input.ReadInt32(),
                DestinationBlend = (Blend)input.ReadInt32(),

                MinStartSize = input.ReadSingle(),
                MaxStartSize = input.ReadSingle(),

                MinEndSize = input.ReadSingle(),
                MaxEndSize = input.ReadSingle(),
            };
        }
    }
}
