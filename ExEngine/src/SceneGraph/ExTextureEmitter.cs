/*
 * Emitter shape that spawns each particle at a position drawn at random from a list supplied by
 * LoadTextureForEmitter; the index argument is ignored.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ExEngine.Helper;

namespace ExEngine.SceneGraph
{
    public class ExTextureEmitter : ExParticleEmitterShape
    {
        private List<Vector3> spawningPos;

        public void LoadTextureForEmitter(List<Vector3> pixelList)
        {
            // The caller's list is stored by reference, not copied.
            spawningPos = pixelList;
        }

        public override Vector3 GetNextLocation(int index)
        {
            // spawningPos is null until LoadTextureForEmitter has been called, so reading Count
            // before then throws.
            int randomIndex = ExMathHelper.Random(0, spawningPos.Count - 1);
            return spawningPos[randomIndex];
        }

        public override void GetNextLocation(int index, out Vector3 nextLocation)
        {
            int randomIndex = ExMathHelper.Random(0, spawningPos.Count - 1);
            nextLocation = spawningPos[randomIndex];
        }
    }
}
