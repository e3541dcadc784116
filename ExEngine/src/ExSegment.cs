using Microsoft.Xna.Framework;

namespace ExEngine
{
    /// <summary>
    /// Line AB described with AB = D * t + o.
    /// </summary>
    public struct ExSegment
    {
        /// <summary>
        /// Both end points are stored; the direction D is not kept separately.
        /// </summary>
        public Vector3 Origin;
        public Vector3 Destination;

        public ExSegment(Vector3 origin, Vector3 destination)
        {
            Origin = origin;
            Destination = destination;
        }
    }
}
