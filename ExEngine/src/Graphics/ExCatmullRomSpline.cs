using ExEngine.Helper;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace ExEngine.Graphics
{
    /// <summary>
    /// Catmull-Rom is the cardinal spline with tension 0.5.
    /// </summary>
    public class ExCatmullRomSpline : ExCardinalSpline
    {
        /// <summary>
        /// Initializes a new instance of the ExCatmullRomSpline class.
        /// </summary>
        public ExCatmullRomSpline() : base (0.5f)
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the ExCatmullRomSpline class.
        /// </summary>
        public ExCatmullRomSpline(List<Vector3> controlPoints) : base(0.5f, controlPoints)
        {
        }
    }
}
