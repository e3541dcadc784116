/*
 * Fills a ShipContent from compiled content in a fixed order: name and gloss map strings,
 * translation and scale, four direction vectors, a joint name, then center, radius, speed and
 * angular speed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using ExEngine;
using ExEngine.Helper;
using ExEngine.SceneGraph;
using ExEngine.Graphics;


namespace GarteRio
{
    public class ShipContentReader : ContentTypeReader<ShipContent>
    {
        protected override ShipContent Read(ContentReader input, ShipContent existingInstance)
        {
            existingInstance.NAME = input.ReadString();
            existingInstance.GLOSSMAP = input.ReadString();
            existingInstance.TRANSLATION = input.ReadVector3();
            existingInstance.SCALE = input.ReadVector3();

            // A new list replaces DIRECTIONS on every read. The loop reads exactly four Vector3
            // values and no count is stored, so the stream must hold four.
            existingInstance.DIRECTIONS = new System.Collections.Generic.List<Vector3>(4);
            for (int i = 0; i != 4; ++i)
            {
                existingInstance.DIRECTIONS.Add(input.ReadVector3());
            }

            existingInstance.JOINT = input.ReadString();

            existingInstance.CENTER = input.ReadVector3();
            existingInstance.RADIUS = input.ReadSingle();
            existingInstance.SPEED = input.ReadSingle();
            existingInstance.ANGULAR_SPEED = input.ReadSingle();

            return existingInstance;
        }

    }
}
