/*
 * Holds an enemy type's settings: name, gloss map, scale, movement directions, inner and outer
 * collision spheres (the inner one tied to a named joint), linear and angular speed, and score.
 */
using System.Collections.Generic;
using ExEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace GarteRio
{
    public struct EnemyContent
    {
        public string NAME;
        public string GLOSSMAP;
        public Vector3 SCALE;
        public List<Vector3> DIRECTIONS;
        public string INNER_COL_JOINT;
        public Vector3 INNER_COL_CENTER;
        public float INNER_COL_RADIUS;
        public Vector3 OUTER_COL_CENTER;
        public float OUTER_COL_RADIUS;
        public float SPEED;
        public float ANGULAR_SPEED;
        public int SCORE;
    }
    
}
