/*
 * Base for collision responses: subclasses implement Call, while Driver defaults to null and Reset
 * does nothing unless overridden.
 */
using Microsoft.Xna.Framework;
using ExEngine.Helper;
using ExEngine.SceneGraph;
using System.Runtime.CompilerServices;

namespace ExEngine
{
    public abstract class ExColHandler
    {
        internal virtual ExNode Driver
        {
            get { return null; }
        }

        public abstract void Call(ref ExColInfo info);
        
        public virtual void Reset()
        { }
    }
}
