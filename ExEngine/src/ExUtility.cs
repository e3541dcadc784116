using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ExEngine
{
    /// <summary>
    /// Class that contains utility (static) methods
    /// </summary>
    public class ExUtility
    {
        /// <summary>
        /// Returns the title safe area on the screen
        /// </summary>
        /// <param name="graphicsDevice">Graphics Device</param>
        /// <param name="percent">Amount of area covered</param>
        /// <returns>Rectangle</returns>
        public static Rectangle GetTitleSafeArea(GraphicsDevice graphicsDevice, float percent)
        {
            // The percent argument is never used: the full viewport is returned unchanged, with no
            // inset.
            Rectangle retval;
            Viewport vp = graphicsDevice.Viewport;
            
            retval = new Rectangle(
                vp.X,
                graphicsDevice.Viewport.Y,
                graphicsDevice.Viewport.Width,
                graphicsDevice.Viewport.Height
            );
            return retval;
        }

        /// <summary>
        /// Gets the number of required vertices per primitive provided the PrimitiveType
        /// </summary>
        /// <param name="primitive">PrimitiveType</param>
        /// <returns>Vertex Count</returns>
        public static int NumVertsPerPrimitive(PrimitiveType primitive)
        {
            // Only list types are handled; strips and fans share vertices, so they have no fixed
            // count per primitive and throw here.
            switch (primitive)
            {
                case PrimitiveType.PointList:
                    return 1;

                case PrimitiveType.LineList:
                    return 2;

                case PrimitiveType.TriangleList:
                    return 3;

                default:
                    throw new InvalidOperationException("primitive is not valid");
            }
        }

        /// <summary>
        /// Gets the number of primitives drawn provided a primitive type
        /// </summary>
        /// <param name="vertexCount">Number of verts</param>
        /// <param name="primitive">PrimitiveType</param>
        /// <returns>Primitive count</returns>
        public static int PrimitiveCount(int vertexCount, PrimitiveType primitive)
        {
            // Examples: 7 vertices give 2 triangles as a TriangleList (remainder dropped) and 5 as
            // a TriangleStrip. Counts below the minimum for strips or fans give zero or negative
            // results, and unknown types return 0 rather than throwing.
            switch (primitive)
            {
                case PrimitiveType.PointList:
                    return vertexCount;

                case PrimitiveType.LineList:
                    return vertexCount / 2;

                case PrimitiveType.LineStrip:
                    return vertexCount - 1;

                case PrimitiveType.TriangleFan:
                    return vertexCount - 2;

                case PrimitiveType.TriangleStrip:
                    return vertexCount - 2;

                case PrimitiveType.TriangleList:
                    return vertexCount / 3;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Gets the number of components per pixel based on the SurfaceFormat
        /// </summary>
        /// <param name="format">SurfaceFormat</param> 
        /// <returns>Number of components per pixel</returns>
        public static int SurfaceComponentCount(SurfaceFormat format)
        {
            // Only the one- and four-channel float formats are known; any other format throws.
            switch (format)
            {
                case SurfaceFormat.Single:
                case SurfaceFormat.HalfSingle:
                    return 1;

                case SurfaceFormat.Vector4:
                case SurfaceFormat.HalfVector4:
                    return 4;
                
                default:
                    throw new Exception("Unknown format");
            }
        }

        /// <summary>
        /// Gets an effect parameter based on an effect and a string semantic
        /// </summary>
        /// <param name="effect">Effect</param>
        /// <param name="semantic">Semantic string</param>
        /// <returns>Effect parameter</returns>
        public static EffectParameter GetParamBySemantic(Effect effect, string semantic)
        {
            // Unlike GetParamByName this looks up by semantic, and throws instead of returning
            // null when the effect lacks it.
            EffectParameter effectParameter = effect.Parameters.GetParameterBySemantic(semantic);

            if (effectParameter == null)
            {
                throw new Exception(string.Format("Effect Parameter with {0} semantic is nof found.", semantic));
            }

            return effectParameter;
        }

        /// <summary>
        /// Gets an effect parameter based on an effect and a parameter name
        /// </summary>
        /// <param name="effect">Effect</param>
        /// <param name="name">Parameter name</param>
        /// <returns>Effect parameter</returns>
        public static EffectParameter GetParamByName(Effect effect, string name)
        {
            // The indexer returns null for an unknown name; this turns that into an exception
            // naming the parameter.
            EffectParameter effectParameter = effect.Parameters[name];

            if (effectParameter == null)
            {
                throw new Exception(string.Format("Effect Parameter with {0} name is nof found.", name));
            }

            return effectParameter;
        }
    }
}
