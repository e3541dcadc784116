/*
 * Vertical variant of Enemy_15_H that only overrides InitCurve. It builds a closed loop of control
 * vertices that runs up and down along Y through the spawn X. The loop's height and direction are
 * scaled by the spawn Y, and circleInv gets the matching sign.
 */
using System;
using Microsoft.Xna.Framework;
using ExEngine;
using ExEngine.Graphics;

namespace GarteRio
{
    class Enemy_15_V : Enemy_15_H
    {
        protected override void InitCurve(Vector3 pos)
        {
            // Spawn Y sets both scale and side: pos.Y = 140 gives sign -1 and moveSign 1; pos.Y =
            // -140 gives sign 1 and moveSign -1, mirroring the loop.
            float sign = pos.Y / -140;
            float moveSign = Math.Sign(-sign);
            // Cleared first, so repeated calls replace the curve instead of appending to it.
            controlVertices.Clear();
            controlVertices.Add(new ExControlVertex(new Vector3(-1 + pos.X, -90f * sign, 0), new Vector3(0, 1f * moveSign, 0)));
            controlVertices.Add(new ExControlVertex(new Vector3(-1 + pos.X, 90f * sign, 0), new Vector3(0, 1f * moveSign, 0)));
            controlVertices.Add(new ExControlVertex(new Vector3(0 + pos.X, 95f * sign, 0), new Vector3(1f, 0f * moveSign, 0)));
            controlVertices.Add(new ExControlVertex(new Vector3(1 + pos.X, 90f * sign, 0), new Vector3(0, -1f * moveSign, 0)));
            controlVertices.Add(new ExControlVertex(new Vector3(1 + pos.X, -90f * sign, 0), new Vector3(0, -1f * moveSign, 0)));
            controlVertices.Add(new ExControlVertex(new Vector3(0 + pos.X, -95f * sign, 0), new Vector3(-1f, 0f * moveSign, 0)));
            // Repeats the first vertex so the path closes back on its start.
            controlVertices.Add(new ExControlVertex(new Vector3(-1 + pos.X, -90f * sign, 0), new Vector3(0, 1f * moveSign, 0)));

            circleInv.Sign = moveSign;
        }
    }
}
