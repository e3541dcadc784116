using System;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using ExEngine.SceneGraph;

namespace ExEngine.ContentReaders
{
    /// <summary>
    /// This class will be instantiated by the XNA Framework Content Pipeline
    /// to read the specified data type from binary .xnb format.
    /// 
    /// Unlike the other Content Pipeline support classes, this should
    /// be a part of your main game project, and not the Content Pipeline
    /// Extension Library project.
    /// </summary>
    public class ExVariableParticleSettingReader : ContentTypeReader<ExVariableParticleSetting>
    {
        /// <summary>
        /// Fields are read in exactly the order the content writer emitted them; any change here
        /// must match the writer or every later field is misread. The passed-in existing setting is
        /// ignored and a new object is always returned.
        /// </summary>
        protected override ExVariableParticleSetting Read(ContentReader input,
                                                            ExVariableParticleSetting setting)
        {
            ExVariableParticleSetting v = new ExVariableParticleSetting();

            v.TextureName = input.ReadString();

            // Enums are stored as Int32 and cast back without range checks, so an unknown value
            // passes through unchanged.
            v.EmitterType = (ExParticleEmitterShape.Type)input.ReadInt32();
            v.AttachToEmitter = input.ReadBoolean();
            v.SystemDuration = input.ReadSingle();
            v.BirthRate = input.ReadSingle();
            v.MaxParticles = input.ReadInt32();

            v.Duration = input.ReadSingle();
            v.DurationRandomness = input.ReadSingle();
            v.EmitterVelocitySensitivity = input.ReadSingle();
            v.MinExplosion = input.ReadVector3();
            v.MaxExplosion = input.ReadVector3();
            v.Gravity = input.ReadVector3();

            v.MinHorizontalVelocity = input.ReadSingle();
            v.MaxHorizontalVelocity = input.ReadSingle();
            v.MinVerticalVelocity = input.ReadSingle();
            v.MaxVerticalVelocity = input.ReadSingle();
            v.EndVelocityFactor = input.ReadSingle();

            v.MinRotateSpeed = input.ReadSingle();
            v.MaxRotateSpeed = input.ReadSingle();

            v.ColorVariationType = (ExParticleSetting.ColorVariation)input.ReadInt32();

            // Colours are stored as Vector4 components and rebuilt into packed Color.
            v.MinColor = new Color(input.ReadVector4());
            v.MaxColor = new Color(input.ReadVector4());

            v.AlphaBlend = input.ReadBoolean();
            v.SourceBlend = (Blend)input.ReadInt32();
            v.DestinationBlend = (Blend)input.ReadInt32();

            // SizeCount is read before the sizes and drives the loop; Size must already hold at
            // least that many slots or the indexing throws, and a count of zero reads nothing.
            v.SizeCount = input.ReadInt32();
            for (int i = 0; i < v.SizeCount; i++)
            {
                v.Size[i] = input.ReadSingle();
            }
            
            return v;
        }
    }
}
