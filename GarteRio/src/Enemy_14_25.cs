/*
 * Enemy_14 unchanged under another type name, adding no members of its own.
 */
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
using ExEngine.Helper;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GarteRio
{
    class Enemy_14_25 : Enemy_14
    {
    }
}
