/*
 * A data-only ship record holding the name, gloss map, translation, scale, direction vectors,
 * joint name, bounding sphere, speed and angular speed.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GarteRio
{
    public struct ShipContent
    {
        public string NAME;
        public string GLOSSMAP;
        public Vector3 TRANSLATION;
        public Vector3 SCALE;
        /// <summary>
        /// List is a reference type, so copies of this struct share one DIRECTIONS list.
        /// </summary>
        public List<Vector3> DIRECTIONS;
        public string JOINT;
        public Vector3 CENTER;
        public float RADIUS;
        public float SPEED;
        public float ANGULAR_SPEED;
    }
}
