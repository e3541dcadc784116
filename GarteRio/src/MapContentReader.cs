/*
 * Content reader that fills a MapContent with a counted list of points, each a position and a
 * convex flag.
 */
using System.Collections.Generic;
using ExEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
namespace GarteRio
{
    public class MapContentReader : ContentTypeReader<MapContent>
    {
        protected override MapContent Read(ContentReader input, MapContent existingInstance)
        {
            existingInstance.NUM_POINTS = input.ReadInt32();
            existingInstance.LIST_POINTS = new List<MapContent.Point>(existingInstance.NUM_POINTS);
            // Reads exactly NUM_POINTS entries. A count of zero leaves an empty list, and a
            // negative count throws when the list is created.
            for (int i = 0; i != existingInstance.NUM_POINTS; i++)
            {
                MapContent.Point info = new MapContent.Point();
                info.Pos = input.ReadVector3();
                info.IsConvex = input.ReadBoolean();
                existingInstance.LIST_POINTS.Add(info);
            }
            return existingInstance;
        }
    }
}
