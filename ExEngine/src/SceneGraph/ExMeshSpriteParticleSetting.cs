/*
 * Particle settings for a billboard effect. InitEffect copies the inherited timing, gravity,
 * velocity, rotation and color settings, plus this class's start and end size ranges, into named
 * effect parameters and returns the same effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine.Graphics;

namespace ExEngine.SceneGraph {
	public class ExMeshSpriteParticleSetting : ExParticleSetting {
		#region Attributes
		/// <summary>
		/// With these defaults the start sizes have no range, and the end sizes vary only in X,
		/// from 5 to 20.
		/// </summary>
		public Vector3 MinStartSize = new Vector3(5);
		public Vector3 MaxStartSize = new Vector3(5);

		public Vector3 MinEndSize = new Vector3(5, 5, 5);
		public Vector3 MaxEndSize = new Vector3(20, 5, 5);
		#endregion

		#region ExParticleSetting members
		public override Effect InitEffect() {
			return InitEffect(ExSingleton<ExContent>.Instance.LoadEmbeddedEffect("BillboardPS", true));
		}

		public override Effect InitEffect(Effect effect) {
			// Each name must match a parameter declared in the effect.
			effect.Parameters["ViewportHeight"].SetValue(ExSingleton<ExGraphics>.Instance.Viewport.Height);
			effect.Parameters["Duration"].SetValue(this.Duration);
			effect.Parameters["DurationRandomness"].SetValue(this.DurationRandomness);
			effect.Parameters["Gravity"].SetValue(this.Gravity);
			effect.Parameters["EndVelocity"].SetValue(this.EndVelocityFactor);
			// Minimum and maximum rotation speed travel together as one Vector2, minimum in X and
			// maximum in Y.
			effect.Parameters["RotateSpeed"].SetValue(new Vector2(MinRotateSpeed, MaxRotateSpeed));

			effect.Parameters["MinStartSize"].SetValue(this.MinStartSize);
			effect.Parameters["MaxStartSize"].SetValue(this.MaxStartSize);
			effect.Parameters["MinEndSize"].SetValue(this.MinEndSize);
			effect.Parameters["MaxEndSize"].SetValue(this.MaxEndSize);

			// Colors.
			effect.Parameters["MinColor"].SetValue(this.MinColor.ToVector4());
			effect.Parameters["MaxColor"].SetValue(this.MaxColor.ToVector4());

			// Set an effect parameter to control the vertex shader
			// ColorVariationType.
			effect.Parameters["VertexShaderIndex"].SetValue((int)ColorVariationType);

			return effect;
		}
		#endregion
	}
}
