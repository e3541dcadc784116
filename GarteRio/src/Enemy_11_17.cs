/*
 * An empty subclass that inherits all behaviour from Enemy_11.
 */
using Microsoft.Xna.Framework;
using ExEngine;

using ExEngine.SceneGraph;
using ExEngine.Graphics;

namespace GarteRio
{
    class Enemy_11_17 : Enemy_11
    {

    }
}
