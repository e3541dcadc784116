/*
 * Empty graphics type with only a parameterless constructor and no state.
 */
using ExEngine;
using Microsoft.Xna.Framework.Graphics;

namespace ExEngine.Graphics
{
    public class ExCurve
    {
        public ExCurve()
        {

        }
    }
}
