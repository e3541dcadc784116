using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace ExEngine.SceneGraph
{
    /// <summary>
    /// Particle emitter shape
    /// </summary>
    public abstract class ExParticleEmitterShape
    {
        /// <summary>
        /// Quantity must stay last: it sizes the shared emitter table.
        /// </summary>
        public enum Type : int
        {
            Point = 0,
            Box,
            Sphere,
            Atomic,
            Ring,
            Texture,
            Triangle,
            Quantity
        }

        private static ExParticleEmitterShape[] emitters;

        static ExParticleEmitterShape()
        {
            // One shared instance per shape, except Triangle, whose points are per emitter.
            emitters = new ExParticleEmitterShape[(int)Type.Quantity];
            emitters[(int)Type.Point] = new ExPointEmitter();
            emitters[(int)Type.Box] = new ExBoxEmitter();
            emitters[(int)Type.Sphere] = new ExSphereEmitter();
            emitters[(int)Type.Ring] = new ExRingEmitter();
            emitters[(int)Type.Atomic] = new ExAtomicEmitter();
            emitters[(int)Type.Texture] = new ExTextureEmitter();
            emitters[(int)Type.Triangle] = new ExTriangleEmitter();
        }

        public static ExParticleEmitterShape Create(Type type)
        {
            // Triangle emitters hold their own points, so each caller gets a new one; other shapes
            // are shared and must keep no per-caller state.
            if (type == Type.Triangle)
                return new ExTriangleEmitter();
            else
                return emitters[(int)type];
        }

        /// <summary>
        /// Methods of a triangle emitter not exist in other types.
        /// So add a method definition in the base class.
        /// </summary>
        /// <param name="points">3 points of the triangle</param>
        public virtual void SetTrianglePos(List<Vector3> points, bool fixedPoints)
        {
        }

        /// <summary>
        /// Get a next emitter pos according to the index of current particle.
        /// </summary>
        /// <param name="index">The index of a current particle.</param>
        /// <returns>The position of a current particle.</returns>
        public abstract Vector3 GetNextLocation(int index);

        /// <summary>
        /// Same as the returning overload, but writes through an out parameter instead of
        /// returning.
        /// </summary>
        public abstract void GetNextLocation(int index, out Vector3 nextLocation);
    }
}
