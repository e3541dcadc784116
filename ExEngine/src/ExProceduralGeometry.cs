/*
 * Builds ready-to-draw scene-graph nodes from meshes generated in code. Each Create method fills a
 * vertex array and a 16-bit index array, uploads both into write-only buffers on the ExGraphics
 * singleton's device, and wraps them in an ExModelNode with a name, triangle count and effect. The
 * plane, sphere, open cylinder and open cone use position-normal-texture vertices; the arrow, axis
 * and camera gizmos use hard-coded position-color-normal vertices. The light gizmos combine those
 * meshes into parent-child node trees. Two vertex declarations and a one-pixel texture are created
 * on first use and kept in static fields, so the device must exist before the first call.
 */
namespace ExEngine
{
    // ReSharper disable InconsistentNaming
    public class ExProceduralGeometry
    {
        // ReSharper restore InconsistentNaming
        private ExProceduralGeometry()
        {
        }

        /// <summary>
        /// Picks a technique of the embedded effect by position: GetDefaultProcGeoEffect casts the
        /// member to int and uses it as an index into Techniques. The order of the members below
        /// therefore has to match the order of the techniques inside the embedded effect.
        /// </summary>
        private enum EffectTechnique
        {
            /// <summary>
            /// Index 0, the same technique that DefaultProcGeoEffect selects, so the plane, sphere,
            /// cylinder, cone and point-light overloads that take no effect render with it.
            /// </summary>
            Texture,
            /// <summary>
            /// Index 1. The arrow, axis, directional-light and camera gizmo overloads without an
            /// effect parameter ask for this one, because their vertices carry a color and no
            /// texture coordinates.
            /// </summary>
            VertexColor,
            TextureWithVertexColor,
        }

        /// <summary>
        /// Each read loads the effect named "ExProceduralGeometry" through the ExContent singleton
        /// and resets its current technique to the first one before returning it. Callers that need
        /// another technique change CurrentTechnique on the returned object, as
        /// GetDefaultProcGeoEffect does.
        /// </summary>
        public static Microsoft.Xna.Framework.Graphics.Effect DefaultProcGeoEffect
        {
            get
            {
                // The loader receives the resource name and a flag; the node builders below rely
                // only on the returned effect exposing at least as many techniques as
                // EffectTechnique has members.
                var effect = ExSingleton<ExContent>.Instance.LoadEmbeddedEffect("ExProceduralGeometry", true);
                // Resetting to technique 0 here means a caller of the property gets the Texture
                // technique even if an earlier caller switched this object to another technique.
                effect.CurrentTechnique = effect.Techniques[0];
                return effect;
            }
        }

        /// <summary>
        /// Reads DefaultProcGeoEffect, which selects technique 0, and then overrides that choice
        /// with the technique whose index equals the enum value. Example:
        /// EffectTechnique.VertexColor casts to 1, so Techniques[1] becomes current.
        /// </summary>
        private static Microsoft.Xna.Framework.Graphics.Effect GetDefaultProcGeoEffect(EffectTechnique effectTech)
        {
            var effect = DefaultProcGeoEffect;
            // The cast relies on the enum members keeping their implicit values 0, 1 and 2; giving
            // them explicit values would change which technique is picked.
            effect.CurrentTechnique = effect.Techniques[(int)effectTech];
            return effect;
        }

        /// <summary>
        /// Shared by every position-normal-texture node that is built (plane, sphere, cylinder,
        /// cone). It stays null until the first of those builders runs and is then reused by all
        /// later nodes.
        /// </summary>
        private static Microsoft.Xna.Framework.Graphics.VertexDeclaration vertexPosNormalTexDeclaration;
        /// <summary>
        /// Shared by every position-color-normal node (arrow, axis and camera gizmos). It is
        /// created by whichever of those builders runs first and stays in place for the rest of the
        /// run.
        /// </summary>
        private static Microsoft.Xna.Framework.Graphics.VertexDeclaration vertexPosColorNormalDeclaration;
        /// <summary>
        /// Backing field for SingleYellowPixel; null until that property is first read.
        /// </summary>
        private static Microsoft.Xna.Framework.Graphics.Texture2D singleYellowPixel;

        /// <summary>
        /// Lazily creates a 1x1 texture whose single texel is yellow and caches it, so later reads
        /// return the same texture object. CreatePointLightGizmo binds it as the diffuse map, which
        /// makes a textured technique sample yellow at every texture coordinate.
        /// </summary>
        private static Microsoft.Xna.Framework.Graphics.Texture2D SingleYellowPixel
        {
            get
            {
                // Once the texture exists, the device is not touched again; the first read is the
                // only one that needs the ExGraphics singleton to have a device.
                if (singleYellowPixel != null)
                    return singleYellowPixel;

                // SetData takes an array, so the color goes into a one-element array that matches
                // the 1x1 texture size.
                var whitePixel = new Microsoft.Xna.Framework.Graphics.Color[1];
                whitePixel[0] = Microsoft.Xna.Framework.Graphics.Color.Yellow;
                // Width and height of 1 mean the texture holds exactly the one texel supplied by
                // the array above.
                singleYellowPixel = new Microsoft.Xna.Framework.Graphics.Texture2D(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice, 1, 1);
                singleYellowPixel.SetData(whitePixel);
                return singleYellowPixel;
            }
        }

        /// <summary>
        /// Chooses an orientation for the generated shapes: for the plane it names the direction of
        /// the surface normal, and for the cylinder and cone it names the direction along which
        /// their length runs.
        /// </summary>
        public enum Axis
        {
            XAxis,
            YAxis,
            ZAxis,
        }

        /// <summary>
        /// Same as the four-argument overload, using DefaultProcGeoEffect, so the plane is drawn
        /// with technique 0 of the embedded effect.
        /// </summary>
        public static ExEngine.SceneGraph.ExModelNode CreateAxisPlane(Axis normalAxis, float width, float height)
        {
            return CreateAxisPlane(normalAxis, width, height, DefaultProcGeoEffect);
        }

        /// <summary>
        /// Produces a rectangle centered on the origin that lies in the plane spanned by two unit
        /// axes chosen from normalAxis. width and height are half-extents: the corners sit at plus
        /// and minus width along the first axis and plus and minus height along the second, so
        /// width 1 and height 2 give a 2 by 4 rectangle.
        /// </summary>
        public static ExEngine.SceneGraph.ExModelNode CreateAxisPlane(Axis normalAxis, float width, float height, Microsoft.Xna.Framework.Graphics.Effect effect)
        {
            // Defaults match the ZAxis case; every member of Axis is handled by the switch, so
            // these values matter only for an out-of-range enum value.
            var axisX = Microsoft.Xna.Framework.Vector3.UnitX;
            var axisY = Microsoft.Xna.Framework.Vector3.UnitY;

            // The pairs below are chosen so that Cross(axisX, axisY) points along the requested
            // axis, which makes the normal computed further down equal to that axis.
            switch (normalAxis)
            {
                // Cross(-UnitZ, UnitY) equals +UnitX, so the plane lies in the Y-Z plane and faces
                // +X.
                case Axis.XAxis:
                    axisX = -Microsoft.Xna.Framework.Vector3.UnitZ;
                    axisY = Microsoft.Xna.Framework.Vector3.UnitY;
                    break;

                // Cross(UnitX, -UnitZ) equals +UnitY, so the plane lies on the X-Z plane and faces
                // up; the texture's top edge lies toward -Z.
                case Axis.YAxis:
                    axisX = Microsoft.Xna.Framework.Vector3.UnitX;
                    axisY = -Microsoft.Xna.Framework.Vector3.UnitZ;
                    break;

                // Cross(UnitX, UnitY) equals +UnitZ, giving a plane in the X-Y plane that faces
                // +Z.
                case Axis.ZAxis:
                    axisX = Microsoft.Xna.Framework.Vector3.UnitX;
                    axisY = Microsoft.Xna.Framework.Vector3.UnitY;
                    break;
            }

            // Four corners in the order bottom-left, top-left, top-right, bottom-right when seen
            // from the side the normal points to, with the in-plane axes as right and up.
            var vertices = new Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture[4];
            // Both axes are unit length and perpendicular, so the cross product is already a unit
            // normal and is shared unchanged by all four vertices, giving flat lighting.
            var planeNormal = Microsoft.Xna.Framework.Vector3.Cross(axisX, axisY);
            // Texture coordinate v grows downward in XNA, so the corner at minus height gets v = 1
            // and the one at plus height gets v = 0. Example for ZAxis with width 1, height 2:
            // this corner is at (-1, -2, 0) with uv (0, 1).
            vertices[0] = new Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture(-width * axisX - height * axisY, planeNormal, new Microsoft.Xna.Framework.Vector2(0, 1));
            vertices[1] = new Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture(-width * axisX + height * axisY, planeNormal, new Microsoft.Xna.Framework.Vector2(0, 0));
            // The corner opposite vertex 0; with ZAxis, width 1 and height 2 it lands at (1, 2, 0)
            // with uv (1, 0).
            vertices[2] = new Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture(width * axisX + height * axisY, planeNormal, new Microsoft.Xna.Framework.Vector2(1, 0));
            vertices[3] = new Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture(width * axisX - height * axisY, planeNormal, new Microsoft.Xna.Framework.Vector2(1, 1));

            // Two triangles sharing the diagonal 0-2. Seen from the normal side, 0-1-2 and 0-2-3
            // both run clockwise, the winding that XNA's default CullCounterClockwiseFace mode
            // keeps visible.
            var indices = new ushort[] { 0, 1, 2, 0, 2, 3 };
            // Matches indices.Length / 3 for the six indices above; kept as a literal because the
            // index list is fixed.
            var numTriangles = 2;

            // Per-vertex stride handed to the node; it must agree with the vertex type stored in
            // the buffer and with the declaration passed alongside it.
            var vertexBytes = Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture.SizeInBytes;
            // Built once from VertexPositionNormalTexture's element layout and then shared; later
            // calls skip this block and pass the cached declaration.
            if (vertexPosNormalTexDeclaration == null)
            {
                vertexPosNormalTexDeclaration = new Microsoft.Xna.Framework.Graphics.VertexDeclaration(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice, Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture.VertexElements);
            }
            // Buffer size in bytes is vertex count times stride, here 4 times
            // VertexPositionNormalTexture.SizeInBytes, exactly enough for the SetData call that
            // follows.
            var vBuffer = new Microsoft.Xna.Framework.Graphics.VertexBuffer(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice, vertices.Length * Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture.SizeInBytes, Microsoft.Xna.Framework.Graphics.BufferUsage.WriteOnly);
            vBuffer.SetData(vertices);
            // Each index is a ushort, so the byte size is indices.Length * 2 and the element size
            // is SixteenBits; switching to 32-bit indices would mean changing the array type, this
            // factor and the enum together.
            var iBuffer = new Microsoft.Xna.Framework.Graphics.IndexBuffer(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice, indices.Length * 2, Microsoft.Xna.Framework.Graphics.BufferUsage.WriteOnly, Microsoft.Xna.Framework.Graphics.IndexElementSize.SixteenBits);
            iBuffer.SetData(indices);
            // The node gets the triangle count and vertex count separately from the buffers, so
            // both figures must be kept in step with the arrays if the mesh changes.
            return new ExEngine.SceneGraph.ExModelNode("Plane", numTriangles, vertices.Length,
                vertexBytes, vertexPosNormalTexDeclaration, vBuffer, iBuffer, effect);
        }

        /// <summary>
        /// Same as the four-argument overload, using DefaultProcGeoEffect and therefore technique 0
        /// of the embedded effect.
        /// </summary>
        public static ExEngine.SceneGraph.ExModelNode CreateSphere(ushort subdivAxis, ushort subdivHeight, float radius)
        {
            return CreateSphere(subdivAxis, subdivHeight, radius, DefaultProcGeoEffect);
        }

        /// <summary>
        /// Builds a UV sphere as a grid of (subdivAxis + 1) by (subdivHeight + 1) vertices: rows
        /// run from the +Y pole (h = 0) to the -Y pole, columns run once around the Y axis. The
        /// extra column repeats the first column's position with u = 0 instead of 1 so the texture
        /// wraps without a jump, and each grid cell becomes two triangles.
        /// </summary>
        public static ExEngine.SceneGraph.ExModelNode CreateSphere(ushort subdivAxis, ushort subdivHeight, float radius, Microsoft.Xna.Framework.Graphics.Effect effect)
        {
            // Example: subdivAxis 4 and subdivHeight 2 give 5 * 3 = 15 vertices. Indices are
            // 16-bit, so this count must not exceed 65536 or the ushort casts below wrap around
            // and address the wrong vertices.
            var numVertices = (subdivAxis + 1) * (subdivHeight + 1);
            var vertices = new Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture[numVertices];
            var vertexIdx = 0;
            // Each of the subdivAxis * subdivHeight cells adds six indices; 4 by 2 cells give 48
            // indices and 16 triangles. A zero for either count gives an empty index array.
            var numIndices = 6 * subdivAxis * subdivHeight;
            var indices = new ushort[numIndices];
            var indicesIdx = 0;
            // These three structs are overwritten for every vertex; since they are value types,
            // each vertex constructor receives its own copy of their values.
            var position = new Microsoft.Xna.Framework.Vector3();
            var normal = new Microsoft.Xna.Framework.Vector3();
            var uv = new Microsoft.Xna.Framework.Vector2();

            // Row-major order: h is the outer loop, so vertexIdx equals (subdivAxis + 1) * h +
            // axis for every vertex, the same formula vIdx uses when indexing.
            for (ushort h = 0; h <= subdivHeight; h++)
            {
                for (ushort axis = 0; axis <= subdivAxis; axis++)
                {
                    // Polar angle from +Y: 0 at the top row, Pi at the bottom row. Example with
                    // subdivHeight 2: h = 1 gives Pi/2, the equator.
                    var phi = (h * Microsoft.Xna.Framework.MathHelper.Pi / subdivHeight);
                    // Azimuth around Y in steps of TwoPi / subdivAxis; the last column reaches
                    // TwoPi and so lands on the same position as column 0.
                    var theta = (axis * Microsoft.Xna.Framework.MathHelper.TwoPi / subdivAxis);
                    // Standard spherical-to-Cartesian mapping with Y as the pole axis. Example:
                    // phi = Pi/2 and theta = Pi/2 give normal (0, 0, 1); phi = 0 gives (0, 1, 0)
                    // for every theta, so the whole top row shares one point.
                    normal.X = (float)(System.Math.Sin(phi) * System.Math.Cos(theta));
                    normal.Y = (float)(System.Math.Cos(phi));
                    normal.Z = (float)(System.Math.Sin(phi) * System.Math.Sin(theta));
                    // The vector already has unit length in exact arithmetic; normalizing makes it
                    // unit length again after the float conversions.
                    normal.Normalize();
                    // On a sphere centered at the origin the outward normal and the position
                    // differ only by the radius, so the position is derived from the normal.
                    position = normal * radius;
                    // u runs from 1 down to 0 as the azimuth grows, and v runs from 0 at the top
                    // pole to 1 at the bottom. Example with subdivAxis 4, subdivHeight 2: axis 1,
                    // h 1 gives uv (0.75, 0.5).
                    uv.X = 1 - ((float)axis / subdivAxis);
                    uv.Y = ((float)h / subdivHeight);
                    vertices[vertexIdx++] = new Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture(position, normal, uv);
                    // Only vertices that are the top-left corner of a cell start a quad; the last
                    // column and last row have no cell to their right or below, so they emit
                    // nothing.
                    if (axis < subdivAxis && h < subdivHeight)
                    {
                        // Index of the cell's corner in the current row; the other corners are +1
                        // (next column), +subdivAxis+1 (next row) and +subdivAxis+2. Example with
                        // subdivAxis 4, h 1, axis 2: vIdx 7, triangles (12, 8, 7) and (13, 8, 12).
                        // In the first row vIdx and vIdx+1 share the pole point, so the first
                        // triangle there has zero area; in the last row the second triangle does.
                        var vIdx = (ushort)((subdivAxis + 1) * h + axis);
                        // First triangle
                        indices[indicesIdx++] = (ushort)(vIdx + (subdivAxis + 1));
                        indices[indicesIdx++] = (ushort)(vIdx + 1);
                        indices[indicesIdx++] = vIdx;
                        // Second triangle
                        indices[indicesIdx++] = (ushort)(vIdx + subdivAxis + 2);
                        indices[indicesIdx++] = (ushort)(vIdx + 1);
                        indices[indicesIdx++] = (ushort)(vIdx + subdivAxis + 1);
                    }
                }
            }
            // Every cell writes its six indices, so this equals numIndices / 3.
            var numTriangles = indicesIdx / 3;
            var vertexBytes = Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture.SizeInBytes;
            // Shared with the plane, cylinder and cone builders, so whichever of them runs first
            // creates the declaration.
            if (vertexPosNormalTexDeclaration == null)
            {
                vertexPosNormalTexDeclaration = new Microsoft.Xna.Framework.Graphics.VertexDeclaration(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice, Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture.VertexElements);
            }
            // Size in bytes is vertex count times the VertexPositionNormalTexture stride.
            var vBuffer = new Microsoft.Xna.Framework.Graphics.VertexBuffer(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice, vertices.Length * Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture.SizeInBytes, Microsoft.Xna.Framework.Graphics.BufferUsage.WriteOnly);
            vBuffer.SetData(vertices);
            // Two bytes per ushort index, matching SixteenBits.
            var iBuffer = new Microsoft.Xna.Framework.Graphics.IndexBuffer(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice, indices.Length * 2, Microsoft.Xna.Framework.Graphics.BufferUsage.WriteOnly, Microsoft.Xna.Framework.Graphics.IndexElementSize.SixteenBits);
            iBuffer.SetData(indices);
            // numVertices equals vertices.Length here, because the loops fill every slot of the
            // array.
            return new ExEngine.SceneGraph.ExModelNode("Sphere", numTriangles, numVertices,
                vertexBytes, vertexPosNormalTexDeclaration, vBuffer, iBuffer, effect);
        }

        /// <summary>
        /// Same as the six-argument overload, using DefaultProcGeoEffect and technique 0.
        /// </summary>
        public static ExEngine.SceneGraph.ExModelNode CreateOpenCylinder(Axis principalAxis, ushort lengthSubdiv, ushort radiusSubdiv, float length, float radius)
        {
            return CreateOpenCylinder(principalAxis, lengthSubdiv, radiusSubdiv, length, radius, DefaultProcGeoEffect);
        }

        /// <summary>
        /// Builds a tube without end caps: (lengthSubdiv + 1) rings of (radiusSubdiv + 1) vertices
        /// stacked along principalAxis from -length/2 to +length/2. Each ring's last vertex repeats
        /// the first position with a different u so the texture wraps cleanly, and neighboring
        /// rings are joined by two triangles per segment.
        /// </summary>
        public static ExEngine.SceneGraph.ExModelNode CreateOpenCylinder(Axis principalAxis, ushort lengthSubdiv, ushort radiusSubdiv, float length, float radius, Microsoft.Xna.Framework.Graphics.Effect effect)
        {
            // Example: lengthSubdiv 2 and radiusSubdiv 4 give 3 * 5 = 15 vertices and 6 * 2 * 4 =
            // 48 indices. The total must stay within the 65536 vertices a 16-bit index can reach.
            var numVertices = (lengthSubdiv + 1) * (radiusSubdiv + 1);
            var vertices = new Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture[numVertices];
            var vertexIdx = 0;
            var numIndices = 6 * lengthSubdiv * radiusSubdiv;
            var indices = new ushort[numIndices];
            var indicesIdx = 0;

            // A local basis: Y is the cylinder's length direction, and X and Z span the plane of
            // each ring. The YAxis case keeps the world axes and is therefore the case the switch
            // does not list.
            var X = Microsoft.Xna.Framework.Vector3.UnitX;
            var Y = Microsoft.Xna.Framework.Vector3.UnitY;
            var Z = Microsoft.Xna.Framework.Vector3.UnitZ;
            switch (principalAxis)
            {
                // Length along world X; the ring cosine goes along world Z and the sine along
                // world Y.
                case Axis.XAxis:
                    X = Microsoft.Xna.Framework.Vector3.UnitZ;
                    Y = Microsoft.Xna.Framework.Vector3.UnitX;
                    Z = Microsoft.Xna.Framework.Vector3.UnitY;
                    break;

                // Length along world Z; the ring cosine goes along world -X and the sine along
                // world Y.
                case Axis.ZAxis:
                    X = -Microsoft.Xna.Framework.Vector3.UnitX;
                    Y = Microsoft.Xna.Framework.Vector3.UnitZ;
                    Z = Microsoft.Xna.Framework.Vector3.UnitY;
                    break;
            }

            // Float division, so lengthSubdiv 0 produces an infinite step instead of an exception.
            // Example: length 2 and lengthSubdiv 2 give a step of 1.
            float heightStep = length / lengthSubdiv;
            // Angle between neighboring vertices of a ring; radiusSubdiv 4 gives Pi/2, and the
            // last vertex of each ring sits at TwoPi, on top of the first.
            float radialStep = Microsoft.Xna.Framework.MathHelper.TwoPi / radiusSubdiv;
            // Ring-major order, so the vertex for ring ht and segment r lands at index ht *
            // (radiusSubdiv + 1) + r, the same formula used for vIdxA.
            for (int ht = 0; ht <= lengthSubdiv; ht++)
            {
                for (int r = 0; r <= radiusSubdiv; r++)
                {
                    // Cosine and sine of the ring angle scaled by the radius give the in-plane
                    // offset from the axis; r = 0 puts the point on the local X direction.
                    var radialX = radius * (float)System.Math.Cos(r * radialStep);
                    var radialY = radius * (float)System.Math.Sin(r * radialStep);
                    // Rings start at -length/2 and climb by heightStep. Example with length 2 and
                    // lengthSubdiv 2: heights -1, 0 and 1.
                    var height = 0.5f * -length + ht * heightStep;

                    // The radial offset doubles as the normal: it points straight away from the
                    // axis but is not normalized, so its length equals radius rather than one.
                    var normal = radialX * X + radialY * Z;
                    // Position is the radial offset plus the height along the length axis; with
                    // YAxis, radius 1, r = 0 and height -1 this is (1, -1, 0).
                    var pos = normal + height * Y;
                    // u falls from 1 to 0 around the ring and v falls from 1 at the first ring to
                    // 0 at the last.
                    var uv = new Microsoft.Xna.Framework.Vector2(1.0f - (float)r / radiusSubdiv, 1.0f - (float)ht / lengthSubdiv);

                    vertices[vertexIdx++] = new Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture(pos, normal, uv);
                    // Only vertices that are not in the last ring or last column start a segment,
                    // so every quad is emitted exactly once.
                    if (ht < lengthSubdiv && r < radiusSubdiv)
                    {
                        // A and B are neighbors on ring ht, C and D the matching pair on ring
                        // ht+1. Example with radiusSubdiv 4, ht 1, r 2: A 7, B 8, C 12, D 13,
                        // giving triangles (7, 8, 12) and (8, 13, 12).
                        var vIdxA = (ushort)(ht * (radiusSubdiv + 1) + r);
                        var vIdxB = (ushort)(vIdxA + 1);
                        // Adding radiusSubdiv + 1 steps exactly one ring forward because each ring
                        // stores that many vertices, including the seam copy.
                        var vIdxC = (ushort)(vIdxA + (radiusSubdiv + 1));
                        var vIdxD = (ushort)(vIdxC + 1);
                        // First tri
                        indices[indicesIdx++] = vIdxA;
                        indices[indicesIdx++] = vIdxB;
                        indices[indicesIdx++] = vIdxC;
                        // Second tri
                        indices[indicesIdx++] = vIdxB;
                        indices[indicesIdx++] = vIdxD;
                        indices[indicesIdx++] = vIdxC;
                    }
                }
            }
            // Each segment writes six indices, so this equals numIndices / 3.
            var numTriangles = indicesIdx / 3;
            var vertexBytes = Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture.SizeInBytes;
            // Same shared declaration as the plane, sphere and cone builders use.
            if (vertexPosNormalTexDeclaration == null)
            {
                vertexPosNormalTexDeclaration = new Microsoft.Xna.Framework.Graphics.VertexDeclaration(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice, Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture.VertexElements);
            }
            // Byte size is vertex count times the VertexPositionNormalTexture stride.
            var vBuffer = new Microsoft.Xna.Framework.Graphics.VertexBuffer(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice, vertices.Length * Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture.SizeInBytes, Microsoft.Xna.Framework.Graphics.BufferUsage.WriteOnly);
            vBuffer.SetData(vertices);
            // Two bytes per 16-bit index.
            var iBuffer = new Microsoft.Xna.Framework.Graphics.IndexBuffer(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice, indices.Length * 2, Microsoft.Xna.Framework.Graphics.BufferUsage.WriteOnly, Microsoft.Xna.Framework.Graphics.IndexElementSize.SixteenBits);
            iBuffer.SetData(indices);
            // numVertices matches vertices.Length because both loops fill every slot.
            return new ExEngine.SceneGraph.ExModelNode("OpenCylinder", numTriangles, numVertices,
                vertexBytes, vertexPosNormalTexDeclaration, vBuffer, iBuffer, effect);
        }

        /// <summary>
        /// Same as the six-argument overload, using DefaultProcGeoEffect and technique 0.
        /// </summary>
        public static ExEngine.SceneGraph.ExModelNode CreateOpenCone(Axis principalAxis, ushort heightSubdiv, ushort radiusSubdiv, float height, float radius)
        {
            return CreateOpenCone(principalAxis, heightSubdiv, radiusSubdiv, height, radius, DefaultProcGeoEffect);
        }

        /// <summary>
        /// Builds an open cone with the same grid layout, basis switch and index pattern as
        /// CreateOpenCylinder; the only change is that each ring's radius shrinks linearly from
        /// radius at the base (-height/2) to zero at the apex (+height/2). The base is left open.
        /// </summary>
        public static ExEngine.SceneGraph.ExModelNode CreateOpenCone(Axis principalAxis, ushort heightSubdiv, ushort radiusSubdiv, float height, float radius, Microsoft.Xna.Framework.Graphics.Effect effect)
        {
            // Example: heightSubdiv 4 and radiusSubdiv 8 give 5 * 9 = 45 vertices and 6 * 4 * 8 =
            // 192 indices; the vertex total has to fit 16-bit indices.
            var numVertices = (heightSubdiv + 1) * (radiusSubdiv + 1);
            var vertices = new Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture[numVertices];
            var vertexIdx = 0;
            var numIndices = 6 * heightSubdiv * radiusSubdiv;
            var indices = new ushort[numIndices];
            var indicesIdx = 0;

            // Y becomes the cone's axis and X, Z span each ring; the switch mirrors the one in
            // CreateOpenCylinder so both shapes line up for the same Axis value.
            var X = Microsoft.Xna.Framework.Vector3.UnitX;
            var Y = Microsoft.Xna.Framework.Vector3.UnitY;
            var Z = Microsoft.Xna.Framework.Vector3.UnitZ;
            switch (principalAxis)
            {
                // Axis runs along world X, with the ring drawn in the Z-Y plane.
                case Axis.XAxis:
                    X = Microsoft.Xna.Framework.Vector3.UnitZ;
                    Y = Microsoft.Xna.Framework.Vector3.UnitX;
                    Z = Microsoft.Xna.Framework.Vector3.UnitY;
                    break;

                // Axis runs along world Z, with the ring drawn in the -X and Y directions.
                case Axis.ZAxis:
                    X = -Microsoft.Xna.Framework.Vector3.UnitX;
                    Y = Microsoft.Xna.Framework.Vector3.UnitZ;
                    Z = Microsoft.Xna.Framework.Vector3.UnitY;
                    break;
            }

            // Float division; heightSubdiv 0 yields an infinite step rather than an exception.
            float heightStep = height / heightSubdiv;
            float radialStep = Microsoft.Xna.Framework.MathHelper.TwoPi / radiusSubdiv;
            for (int ht = 0; ht <= heightSubdiv; ht++)
            {
                // Linear taper: ring ht has radius (heightSubdiv - ht) / heightSubdiv of the base
                // radius. Example with heightSubdiv 4 and radius 2: 2, 1.5, 1, 0.5 and 0, so every
                // vertex of the last ring lands on the apex.
                var radiusAtHeight = (heightSubdiv - ht) * radius / heightSubdiv;
                for (int r = 0; r <= radiusSubdiv; r++)
                {
                    // Same ring placement as the cylinder, but scaled by the tapered radius of
                    // this ring instead of the fixed radius.
                    var radialX = radiusAtHeight * (float)System.Math.Cos(r * radialStep);
                    var radialY = radiusAtHeight * (float)System.Math.Sin(r * radialStep);
                    // Ring heights run from -height/2 to +height/2. Example with height 2 and
                    // heightSubdiv 4: -1, -0.5, 0, 0.5, 1.
                    var height2 = 0.5f * -height + ht * heightStep;

                    // The normal is the horizontal radial vector of this ring, so it does not tilt
                    // with the cone's slope; its length is radiusAtHeight, which makes it zero on
                    // the apex ring.
                    var normal = radialX * X + radialY * Z;
                    var pos = normal + height2 * Y;
                    // Same texture mapping as the cylinder: u from 1 to 0 around, v from 1 at the
                    // base to 0 at the apex.
                    var uv = new Microsoft.Xna.Framework.Vector2(1.0f - (float)r / radiusSubdiv, 1.0f - (float)ht / heightSubdiv);

                    vertices[vertexIdx++] = new Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture(pos, normal, uv);
                    // Cells exist only between a ring and the next one and between a column and
                    // the next one.
                    if (ht < heightSubdiv && r < radiusSubdiv)
                    {
                        // Same corner layout as in CreateOpenCylinder. In the last row C and D
                        // both sit on the apex, so the second triangle of each cell there has zero
                        // area and the first one forms the visible tip.
                        var vIdxA = (ushort)(ht * (radiusSubdiv + 1) + r);
                        var vIdxB = (ushort)(vIdxA + 1);
                        var vIdxC = (ushort)(vIdxA + (radiusSubdiv + 1));
                        var vIdxD = (ushort)(vIdxC + 1);
                        // First tri
                        indices[indicesIdx++] = vIdxA;
                        indices[indicesIdx++] = vIdxB;
                        indices[indicesIdx++] = vIdxC;
                        // Second tri
                        indices[indicesIdx++] = vIdxB;
                        indices[indicesIdx++] = vIdxD;
                        indices[indicesIdx++] = vIdxC;
                    }
                }
            }
            // Each cell adds six indices, so this equals numIndices / 3.
            var numTriangles = indicesIdx / 3;
            var vertexBytes = Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture.SizeInBytes;
            // Same shared declaration as the other position-normal-texture builders.
            if (vertexPosNormalTexDeclaration == null)
            {
                vertexPosNormalTexDeclaration = new Microsoft.Xna.Framework.Graphics.VertexDeclaration(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice, Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture.VertexElements);
            }
            // Byte size is vertex count times the vertex stride.
            var vBuffer = new Microsoft.Xna.Framework.Graphics.VertexBuffer(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice, vertices.Length * Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture.SizeInBytes, Microsoft.Xna.Framework.Graphics.BufferUsage.WriteOnly);
            vBuffer.SetData(vertices);
            // Two bytes per 16-bit index.
            var iBuffer = new Microsoft.Xna.Framework.Graphics.IndexBuffer(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice, indices.Length * 2, Microsoft.Xna.Framework.Graphics.BufferUsage.WriteOnly, Microsoft.Xna.Framework.Graphics.IndexElementSize.SixteenBits);
            iBuffer.SetData(indices);
            // numVertices matches vertices.Length because the loops fill every slot.
            return new ExEngine.SceneGraph.ExModelNode("OpenCone", numTriangles, numVertices,
                vertexBytes, vertexPosNormalTexDeclaration, vBuffer, iBuffer, effect);
        }

        /// <summary>
        /// Uses technique 1 of the embedded effect, which fits these vertices: they carry a color
        /// and no texture coordinates.
        /// </summary>
        public static ExEngine.SceneGraph.ExModelNode CreateArrowGizmo(Microsoft.Xna.Framework.Graphics.Color vertexColor)
        {
            return CreateArrowGizmo(vertexColor, GetDefaultProcGeoEffect(EffectTechnique.VertexColor));
        }

        /// <summary>
        /// Builds a single flat-shaded arrow pointing down -Z: a 0.2-wide square shaft from z = 0.1
        /// to z = -2, a 0.6-wide square pyramid head from z = -2 to its tip at z = -2.5, and a
        /// square frame closing the head's base around the shaft. Each face has its own vertices so
        /// every face carries its own normal, which is why 13 corner positions expand to 40
        /// vertices.
        /// </summary>
        public static ExEngine.SceneGraph.ExModelNode CreateArrowGizmo(Microsoft.Xna.Framework.Graphics.Color vertexColor, Microsoft.Xna.Framework.Graphics.Effect effect)
        {
            // Shared corner positions that the vertex list below picks from by index.
            var pos = new Microsoft.Xna.Framework.Vector3[13];
            // Positions 0 to 3 form the shaft's back square in the plane z = 0.1.
            pos[0] = new Microsoft.Xna.Framework.Vector3(-0.1f, 0.1f, 0.1f);
            pos[1] = new Microsoft.Xna.Framework.Vector3(0.1f, 0.1f, 0.1f);
            pos[2] = new Microsoft.Xna.Framework.Vector3(0.1f, -0.1f, 0.1f);
            pos[3] = new Microsoft.Xna.Framework.Vector3(-0.1f, -0.1f, 0.1f);
            // Positions 4 to 7 repeat the back square's x and y at z = -2, where the shaft meets
            // the head.
            pos[4] = new Microsoft.Xna.Framework.Vector3(-0.1f, 0.1f, -2.0f);
            pos[5] = new Microsoft.Xna.Framework.Vector3(0.1f, 0.1f, -2.0f);
            pos[6] = new Microsoft.Xna.Framework.Vector3(0.1f, -0.1f, -2.0f);
            pos[7] = new Microsoft.Xna.Framework.Vector3(-0.1f, -0.1f, -2.0f);
            // Positions 8 to 11 form the larger head-base square, also at z = -2, so 4-7 lie
            // inside 8-11 in the same plane.
            pos[8] = new Microsoft.Xna.Framework.Vector3(-0.3f, 0.3f, -2.0f);
            pos[9] = new Microsoft.Xna.Framework.Vector3(0.3f, 0.3f, -2.0f);
            pos[10] = new Microsoft.Xna.Framework.Vector3(0.3f, -0.3f, -2.0f);
            pos[11] = new Microsoft.Xna.Framework.Vector3(-0.3f, -0.3f, -2.0f);
            // The head's tip on the Z axis.
            pos[12] = new Microsoft.Xna.Framework.Vector3(0.0f, 0.0f, -2.5f);
            // Four vertices for each of the five shaft quads and four ring quads would be 36, but
            // the ring quads share vertices 20-27, so there are 20 + 8 + 12 = 40 vertices in all.
            var vertices = new ExEngine.Graphics.ExVertexPositionColorNormal[40];
            // Back cap at z = 0.1; its normal +Z faces away from the head.
            vertices[0] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[0], vertexColor, Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[1] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[1], vertexColor, Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[2] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[2], vertexColor, Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[3] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[3], vertexColor, Microsoft.Xna.Framework.Vector3.UnitZ);
            // Shaft side at y = 0.1 built from positions 4, 5, 1 and 0, lit with +Y; the next
            // three groups of four do the same for the x = 0.1, y = -0.1 and x = -0.1 sides.
            vertices[4] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[4], vertexColor, Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[5] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[5], vertexColor, Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[6] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[1], vertexColor, Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[7] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[0], vertexColor, Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[8] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[5], vertexColor, Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[9] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[6], vertexColor, Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[10] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[2], vertexColor, Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[11] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[1], vertexColor, Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[12] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[6], vertexColor, -Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[13] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[7], vertexColor, -Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[14] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[3], vertexColor, -Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[15] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[2], vertexColor, -Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[16] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[7], vertexColor, -Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[17] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[4], vertexColor, -Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[18] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[0], vertexColor, -Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[19] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[3], vertexColor, -Microsoft.Xna.Framework.Vector3.UnitX);
            // Vertices 20-23 (inner square) and 24-27 (outer square) lie in z = -2 and share
            // normal +Z, because the underside of the head faces back toward the shaft.
            vertices[20] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[4], vertexColor, Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[21] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[5], vertexColor, Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[22] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[6], vertexColor, Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[23] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[7], vertexColor, Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[24] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[8], vertexColor, Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[25] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[9], vertexColor, Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[26] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[10], vertexColor, Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[27] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[11], vertexColor, Microsoft.Xna.Framework.Vector3.UnitZ);
            // Flat normal of the head face through positions 8, 9 and the tip. Worked: 9 - 8 =
            // (0.6, 0, 0) and 12 - 8 = (0.3, -0.3, -0.5); their cross product is (0, 0.3, -0.18),
            // which normalizes to about (0, 0.857, -0.514), tilted outward and toward the tip.
            var normal = Microsoft.Xna.Framework.Vector3.Normalize(Microsoft.Xna.Framework.Vector3.Cross(pos[9] - pos[8], pos[12] - pos[8]));
            vertices[28] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[9], vertexColor, normal);
            vertices[29] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[8], vertexColor, normal);
            vertices[30] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[12], vertexColor, normal);
            // The next face steps one corner around the base (9, 10, then 10, 11, then 11, 8),
            // each with its own normal from the same cross-product pattern, so each triangle is
            // lit flat.
            normal = Microsoft.Xna.Framework.Vector3.Normalize(Microsoft.Xna.Framework.Vector3.Cross(pos[10] - pos[9], pos[12] - pos[9]));
            vertices[31] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[10], vertexColor, normal);
            vertices[32] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[9], vertexColor, normal);
            vertices[33] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[12], vertexColor, normal);
            normal = Microsoft.Xna.Framework.Vector3.Normalize(Microsoft.Xna.Framework.Vector3.Cross(pos[11] - pos[10], pos[12] - pos[10]));
            vertices[34] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[11], vertexColor, normal);
            vertices[35] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[10], vertexColor, normal);
            vertices[36] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[12], vertexColor, normal);
            normal = Microsoft.Xna.Framework.Vector3.Normalize(Microsoft.Xna.Framework.Vector3.Cross(pos[8] - pos[11], pos[12] - pos[11]));
            vertices[37] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[8], vertexColor, normal);
            vertices[38] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[11], vertexColor, normal);
            vertices[39] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[12], vertexColor, normal);

            // Each shaft quad uses (a, b, d) and (d, b, c) for its four vertices a..d. The four
            // ring quads join an outer edge (24-27) to the matching inner edge (20-23), and the
            // last four rows are the head's triangles. That makes 9 * 6 + 4 * 3 = 66 indices, 22
            // triangles.
            var indices = new ushort[] {
                0, 1, 3, 3, 1, 2,
                4, 5, 7, 7, 5, 6,
                8, 9, 11, 11, 9, 10,
                12, 13, 15, 15, 13, 14,
                16, 17, 19, 19, 17, 18,
                24, 25, 20, 20, 25, 21,
                25, 26, 21, 21, 26, 22,
                26, 27, 22, 22, 27, 23,
                27, 24, 23, 23, 24, 20,
                28, 29, 30,
                31, 32, 33,
                34, 35, 36,
                37, 38, 39
            };
            // 66 / 3 = 22 triangles.
            var numTriangles = indices.Length / 3;
            var vertexBytes = ExEngine.Graphics.ExVertexPositionColorNormal.SizeInBytes;
            // Built once from ExVertexPositionColorNormal's element layout and shared with the
            // axis and camera gizmos.
            if (vertexPosColorNormalDeclaration == null)
            {
                vertexPosColorNormalDeclaration = new Microsoft.Xna.Framework.Graphics.VertexDeclaration(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice, ExEngine.Graphics.ExVertexPositionColorNormal.VertexElements);
            }
            // Buffer size is 40 vertices times ExVertexPositionColorNormal.SizeInBytes; this
            // stride must match the declaration's layout.
            var vBuffer = new Microsoft.Xna.Framework.Graphics.VertexBuffer(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice, vertices.Length * ExEngine.Graphics.ExVertexPositionColorNormal.SizeInBytes, Microsoft.Xna.Framework.Graphics.BufferUsage.WriteOnly);
            vBuffer.SetData(vertices);
            // Two bytes per 16-bit index.
            var iBuffer = new Microsoft.Xna.Framework.Graphics.IndexBuffer(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice, indices.Length * 2, Microsoft.Xna.Framework.Graphics.BufferUsage.WriteOnly, Microsoft.Xna.Framework.Graphics.IndexElementSize.SixteenBits);
            iBuffer.SetData(indices);
            // Uses vertices.Length, 40, as the vertex count.
            return new ExEngine.SceneGraph.ExModelNode("ArrowGizmo", numTriangles, vertices.Length,
                vertexBytes, vertexPosColorNormalDeclaration, vBuffer, iBuffer, effect);
        }

        /// <summary>
        /// Uses technique 1 of the embedded effect, matching the colored vertices.
        /// </summary>
        public static ExEngine.SceneGraph.ExModelNode CreateAxisGizmo()
        {
            return CreateAxisGizmo(GetDefaultProcGeoEffect(EffectTechnique.VertexColor));
        }

        /// <summary>
        /// Builds three arrows in one mesh, green along +Y, red along +X and blue along +Z. Each
        /// arrow repeats CreateArrowGizmo's layout of 13 positions, 40 vertices and 66 indices,
        /// rotated onto its axis and shortened to a 2.1-unit shaft plus a 0.5-unit head. Arrows are
        /// stored in blocks of 40 vertices, and their index lists differ only by offsets of 40 and
        /// 80.
        /// </summary>
        public static ExEngine.SceneGraph.ExModelNode CreateAxisGizmo(Microsoft.Xna.Framework.Graphics.Effect effect)
        {
            // Thirteen positions per arrow: 0-12 for green, 13-25 for red, 26-38 for blue, each in
            // the same role order as the arrow gizmo (back square, shaft end, head base, tip).
            var pos = new Microsoft.Xna.Framework.Vector3[13 * 3];
            // The green shaft's back square at y = -0.1, so its cross-section spans x and z from
            // -0.1 to 0.1 and reaches below the origin.
            pos[0] = new Microsoft.Xna.Framework.Vector3(-0.1f, -0.1f, 0.1f);
            pos[1] = new Microsoft.Xna.Framework.Vector3(0.1f, -0.1f, 0.1f);
            pos[2] = new Microsoft.Xna.Framework.Vector3(0.1f, -0.1f, -0.1f);
            pos[3] = new Microsoft.Xna.Framework.Vector3(-0.1f, -0.1f, -0.1f);
            // Green shaft end (4-7) and head base (8-11) at y = 2, with the tip at y = 2.5.
            pos[4] = new Microsoft.Xna.Framework.Vector3(-0.1f, 2.0f, 0.1f);
            pos[5] = new Microsoft.Xna.Framework.Vector3(0.1f, 2.0f, 0.1f);
            pos[6] = new Microsoft.Xna.Framework.Vector3(0.1f, 2.0f, -0.1f);
            pos[7] = new Microsoft.Xna.Framework.Vector3(-0.1f, 2.0f, -0.1f);
            pos[8] = new Microsoft.Xna.Framework.Vector3(-0.3f, 2.0f, 0.3f);
            pos[9] = new Microsoft.Xna.Framework.Vector3(0.3f, 2.0f, 0.3f);
            pos[10] = new Microsoft.Xna.Framework.Vector3(0.3f, 2.0f, -0.3f);
            pos[11] = new Microsoft.Xna.Framework.Vector3(-0.3f, 2.0f, -0.3f);
            pos[12] = new Microsoft.Xna.Framework.Vector3(0.0f, 2.5f, 0.0f);
            // Red starts at x = 0.1, on the +X face of the green shaft, and runs to x = 2.1 with
            // its tip at x = 2.6.
            pos[13] = new Microsoft.Xna.Framework.Vector3(0.1f, 0.1f, 0.1f);
            pos[14] = new Microsoft.Xna.Framework.Vector3(0.1f, -0.1f, 0.1f);
            pos[15] = new Microsoft.Xna.Framework.Vector3(0.1f, -0.1f, -0.1f);
            pos[16] = new Microsoft.Xna.Framework.Vector3(0.1f, 0.1f, -0.1f);
            pos[17] = new Microsoft.Xna.Framework.Vector3(2.1f, 0.1f, 0.1f);
            pos[18] = new Microsoft.Xna.Framework.Vector3(2.1f, -0.1f, 0.1f);
            pos[19] = new Microsoft.Xna.Framework.Vector3(2.1f, -0.1f, -0.1f);
            pos[20] = new Microsoft.Xna.Framework.Vector3(2.1f, 0.1f, -0.1f);
            pos[21] = new Microsoft.Xna.Framework.Vector3(2.1f, 0.3f, 0.3f);
            pos[22] = new Microsoft.Xna.Framework.Vector3(2.1f, -0.3f, 0.3f);
            pos[23] = new Microsoft.Xna.Framework.Vector3(2.1f, -0.3f, -0.3f);
            pos[24] = new Microsoft.Xna.Framework.Vector3(2.1f, 0.3f, -0.3f);
            pos[25] = new Microsoft.Xna.Framework.Vector3(2.6f, 0.0f, 0.0f);
            // Blue starts at z = 0.1, on the +Z face of the green shaft, and runs to z = 2.1 with
            // its tip at z = 2.6.
            pos[26] = new Microsoft.Xna.Framework.Vector3(-0.1f, -0.1f, 0.1f);
            pos[27] = new Microsoft.Xna.Framework.Vector3(0.1f, -0.1f, 0.1f);
            pos[28] = new Microsoft.Xna.Framework.Vector3(0.1f, 0.1f, 0.1f);
            pos[29] = new Microsoft.Xna.Framework.Vector3(-0.1f, 0.1f, 0.1f);
            pos[30] = new Microsoft.Xna.Framework.Vector3(-0.1f, -0.1f, 2.1f);
            pos[31] = new Microsoft.Xna.Framework.Vector3(0.1f, -0.1f, 2.1f);
            pos[32] = new Microsoft.Xna.Framework.Vector3(0.1f, 0.1f, 2.1f);
            pos[33] = new Microsoft.Xna.Framework.Vector3(-0.1f, 0.1f, 2.1f);
            pos[34] = new Microsoft.Xna.Framework.Vector3(-0.3f, -0.3f, 2.1f);
            pos[35] = new Microsoft.Xna.Framework.Vector3(0.3f, -0.3f, 2.1f);
            pos[36] = new Microsoft.Xna.Framework.Vector3(0.3f, 0.3f, 2.1f);
            pos[37] = new Microsoft.Xna.Framework.Vector3(-0.3f, 0.3f, 2.1f);
            pos[38] = new Microsoft.Xna.Framework.Vector3(0.0f, 0.0f, 2.6f);

            // Three arrows of 40 vertices each; vertices 0-39 are green, 40-79 red and 80-119
            // blue.
            var vertices = new ExEngine.Graphics.ExVertexPositionColorNormal[10 * 12];
            // Green (y)
            vertices[0] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[0], Microsoft.Xna.Framework.Graphics.Color.Green, -Microsoft.Xna.Framework.Vector3.UnitY);
            // Green back cap at y = -0.1 with normal -Y; vertices 0-3 are one quad.
            vertices[1] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[1], Microsoft.Xna.Framework.Graphics.Color.Green, -Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[2] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[2], Microsoft.Xna.Framework.Graphics.Color.Green, -Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[3] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[3], Microsoft.Xna.Framework.Graphics.Color.Green, -Microsoft.Xna.Framework.Vector3.UnitY);
            // Green shaft sides follow in groups of four, lit +Z, +X, -Z and -X in turn.
            vertices[4] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[4], Microsoft.Xna.Framework.Graphics.Color.Green, Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[5] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[5], Microsoft.Xna.Framework.Graphics.Color.Green, Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[6] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[1], Microsoft.Xna.Framework.Graphics.Color.Green, Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[7] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[0], Microsoft.Xna.Framework.Graphics.Color.Green, Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[8] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[5], Microsoft.Xna.Framework.Graphics.Color.Green, Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[9] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[6], Microsoft.Xna.Framework.Graphics.Color.Green, Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[10] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[2], Microsoft.Xna.Framework.Graphics.Color.Green, Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[11] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[1], Microsoft.Xna.Framework.Graphics.Color.Green, Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[12] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[6], Microsoft.Xna.Framework.Graphics.Color.Green, -Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[13] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[7], Microsoft.Xna.Framework.Graphics.Color.Green, -Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[14] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[3], Microsoft.Xna.Framework.Graphics.Color.Green, -Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[15] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[2], Microsoft.Xna.Framework.Graphics.Color.Green, -Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[16] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[7], Microsoft.Xna.Framework.Graphics.Color.Green, -Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[17] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[4], Microsoft.Xna.Framework.Graphics.Color.Green, -Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[18] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[0], Microsoft.Xna.Framework.Graphics.Color.Green, -Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[19] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[3], Microsoft.Xna.Framework.Graphics.Color.Green, -Microsoft.Xna.Framework.Vector3.UnitX);
            // Vertices 20-27 are the inner and outer squares of the green head base at y = 2;
            // their normal -Y faces back down the shaft.
            vertices[20] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[4], Microsoft.Xna.Framework.Graphics.Color.Green, -Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[21] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[5], Microsoft.Xna.Framework.Graphics.Color.Green, -Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[22] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[6], Microsoft.Xna.Framework.Graphics.Color.Green, -Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[23] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[7], Microsoft.Xna.Framework.Graphics.Color.Green, -Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[24] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[8], Microsoft.Xna.Framework.Graphics.Color.Green, -Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[25] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[9], Microsoft.Xna.Framework.Graphics.Color.Green, -Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[26] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[10], Microsoft.Xna.Framework.Graphics.Color.Green, -Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[27] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[11], Microsoft.Xna.Framework.Graphics.Color.Green, -Microsoft.Xna.Framework.Vector3.UnitY);
            // Green head face normal worked: 9 - 8 = (0.6, 0, 0) and 12 - 8 = (0.3, 0.5, -0.3)
            // give cross product (0, 0.18, 0.3), about (0, 0.514, 0.857) after normalizing,
            // pointing outward (+Z) and toward the tip (+Y).
            var normal = Microsoft.Xna.Framework.Vector3.Normalize(Microsoft.Xna.Framework.Vector3.Cross(pos[9] - pos[8], pos[12] - pos[8]));
            vertices[28] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[9], Microsoft.Xna.Framework.Graphics.Color.Green, normal);
            vertices[29] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[8], Microsoft.Xna.Framework.Graphics.Color.Green, normal);
            vertices[30] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[12], Microsoft.Xna.Framework.Graphics.Color.Green, normal);
            normal = Microsoft.Xna.Framework.Vector3.Normalize(Microsoft.Xna.Framework.Vector3.Cross(pos[10] - pos[9], pos[12] - pos[9]));
            vertices[31] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[10], Microsoft.Xna.Framework.Graphics.Color.Green, normal);
            vertices[32] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[9], Microsoft.Xna.Framework.Graphics.Color.Green, normal);
            vertices[33] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[12], Microsoft.Xna.Framework.Graphics.Color.Green, normal);
            normal = Microsoft.Xna.Framework.Vector3.Normalize(Microsoft.Xna.Framework.Vector3.Cross(pos[11] - pos[10], pos[12] - pos[10]));
            vertices[34] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[11], Microsoft.Xna.Framework.Graphics.Color.Green, normal);
            vertices[35] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[10], Microsoft.Xna.Framework.Graphics.Color.Green, normal);
            vertices[36] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[12], Microsoft.Xna.Framework.Graphics.Color.Green, normal);
            normal = Microsoft.Xna.Framework.Vector3.Normalize(Microsoft.Xna.Framework.Vector3.Cross(pos[8] - pos[11], pos[12] - pos[11]));
            vertices[37] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[8], Microsoft.Xna.Framework.Graphics.Color.Green, normal);
            vertices[38] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[11], Microsoft.Xna.Framework.Graphics.Color.Green, normal);
            vertices[39] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[12], Microsoft.Xna.Framework.Graphics.Color.Green, normal);

            // Red (x)
            vertices[40] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[13], Microsoft.Xna.Framework.Graphics.Color.Red, -Microsoft.Xna.Framework.Vector3.UnitX);
            // Red back cap at x = 0.1, facing -X toward the origin; the four side quads that
            // follow face +Z, -Y, -Z and +Y.
            vertices[41] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[14], Microsoft.Xna.Framework.Graphics.Color.Red, -Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[42] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[15], Microsoft.Xna.Framework.Graphics.Color.Red, -Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[43] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[16], Microsoft.Xna.Framework.Graphics.Color.Red, -Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[44] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[17], Microsoft.Xna.Framework.Graphics.Color.Red, Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[45] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[18], Microsoft.Xna.Framework.Graphics.Color.Red, Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[46] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[14], Microsoft.Xna.Framework.Graphics.Color.Red, Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[47] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[13], Microsoft.Xna.Framework.Graphics.Color.Red, Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[48] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[18], Microsoft.Xna.Framework.Graphics.Color.Red, -Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[49] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[19], Microsoft.Xna.Framework.Graphics.Color.Red, -Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[50] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[15], Microsoft.Xna.Framework.Graphics.Color.Red, -Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[51] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[14], Microsoft.Xna.Framework.Graphics.Color.Red, -Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[52] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[19], Microsoft.Xna.Framework.Graphics.Color.Red, -Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[53] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[20], Microsoft.Xna.Framework.Graphics.Color.Red, -Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[54] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[16], Microsoft.Xna.Framework.Graphics.Color.Red, -Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[55] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[15], Microsoft.Xna.Framework.Graphics.Color.Red, -Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[56] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[20], Microsoft.Xna.Framework.Graphics.Color.Red, Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[57] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[17], Microsoft.Xna.Framework.Graphics.Color.Red, Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[58] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[13], Microsoft.Xna.Framework.Graphics.Color.Red, Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[59] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[16], Microsoft.Xna.Framework.Graphics.Color.Red, Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[60] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[17], Microsoft.Xna.Framework.Graphics.Color.Red, -Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[61] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[18], Microsoft.Xna.Framework.Graphics.Color.Red, -Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[62] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[19], Microsoft.Xna.Framework.Graphics.Color.Red, -Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[63] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[20], Microsoft.Xna.Framework.Graphics.Color.Red, -Microsoft.Xna.Framework.Vector3.UnitX);
            // Vertices 60-67 are the red head-base frame at x = 2.1, lit -X so they face back
            // along the shaft.
            vertices[64] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[21], Microsoft.Xna.Framework.Graphics.Color.Red, -Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[65] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[22], Microsoft.Xna.Framework.Graphics.Color.Red, -Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[66] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[23], Microsoft.Xna.Framework.Graphics.Color.Red, -Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[67] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[24], Microsoft.Xna.Framework.Graphics.Color.Red, -Microsoft.Xna.Framework.Vector3.UnitX);
            // Each red head face gets its own cross-product normal from two base corners and the
            // tip at position 25.
            normal = Microsoft.Xna.Framework.Vector3.Normalize(Microsoft.Xna.Framework.Vector3.Cross(pos[22] - pos[21], pos[25] - pos[21]));
            vertices[68] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[22], Microsoft.Xna.Framework.Graphics.Color.Red, normal);
            vertices[69] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[21], Microsoft.Xna.Framework.Graphics.Color.Red, normal);
            vertices[70] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[25], Microsoft.Xna.Framework.Graphics.Color.Red, normal);
            normal = Microsoft.Xna.Framework.Vector3.Normalize(Microsoft.Xna.Framework.Vector3.Cross(pos[23] - pos[22], pos[25] - pos[22]));
            vertices[71] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[23], Microsoft.Xna.Framework.Graphics.Color.Red, normal);
            vertices[72] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[22], Microsoft.Xna.Framework.Graphics.Color.Red, normal);
            vertices[73] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[25], Microsoft.Xna.Framework.Graphics.Color.Red, normal);
            normal = Microsoft.Xna.Framework.Vector3.Normalize(Microsoft.Xna.Framework.Vector3.Cross(pos[24] - pos[23], pos[25] - pos[23]));
            vertices[74] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[24], Microsoft.Xna.Framework.Graphics.Color.Red, normal);
            vertices[75] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[23], Microsoft.Xna.Framework.Graphics.Color.Red, normal);
            vertices[76] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[25], Microsoft.Xna.Framework.Graphics.Color.Red, normal);
            normal = Microsoft.Xna.Framework.Vector3.Normalize(Microsoft.Xna.Framework.Vector3.Cross(pos[21] - pos[24], pos[25] - pos[24]));
            vertices[77] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[21], Microsoft.Xna.Framework.Graphics.Color.Red, normal);
            vertices[78] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[24], Microsoft.Xna.Framework.Graphics.Color.Red, normal);
            vertices[79] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[25], Microsoft.Xna.Framework.Graphics.Color.Red, normal);

            // Blue (z)
            vertices[80] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[26], Microsoft.Xna.Framework.Graphics.Color.Blue, -Microsoft.Xna.Framework.Vector3.UnitZ);
            // Blue back cap at z = 0.1, facing -Z; the side quads that follow face -Y, +X, +Y and
            // -X.
            vertices[81] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[27], Microsoft.Xna.Framework.Graphics.Color.Blue, -Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[82] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[28], Microsoft.Xna.Framework.Graphics.Color.Blue, -Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[83] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[29], Microsoft.Xna.Framework.Graphics.Color.Blue, -Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[84] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[30], Microsoft.Xna.Framework.Graphics.Color.Blue, -Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[85] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[31], Microsoft.Xna.Framework.Graphics.Color.Blue, -Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[86] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[27], Microsoft.Xna.Framework.Graphics.Color.Blue, -Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[87] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[26], Microsoft.Xna.Framework.Graphics.Color.Blue, -Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[88] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[31], Microsoft.Xna.Framework.Graphics.Color.Blue, Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[89] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[32], Microsoft.Xna.Framework.Graphics.Color.Blue, Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[90] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[28], Microsoft.Xna.Framework.Graphics.Color.Blue, Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[91] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[27], Microsoft.Xna.Framework.Graphics.Color.Blue, Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[92] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[32], Microsoft.Xna.Framework.Graphics.Color.Blue, Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[93] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[33], Microsoft.Xna.Framework.Graphics.Color.Blue, Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[94] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[29], Microsoft.Xna.Framework.Graphics.Color.Blue, Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[95] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[28], Microsoft.Xna.Framework.Graphics.Color.Blue, Microsoft.Xna.Framework.Vector3.UnitY);
            vertices[96] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[33], Microsoft.Xna.Framework.Graphics.Color.Blue, -Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[97] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[30], Microsoft.Xna.Framework.Graphics.Color.Blue, -Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[98] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[26], Microsoft.Xna.Framework.Graphics.Color.Blue, -Microsoft.Xna.Framework.Vector3.UnitX);
            vertices[99] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[29], Microsoft.Xna.Framework.Graphics.Color.Blue, -Microsoft.Xna.Framework.Vector3.UnitX);
            // Vertices 100-107 form the blue head-base frame at z = 2.1, facing -Z.
            vertices[100] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[30], Microsoft.Xna.Framework.Graphics.Color.Blue, -Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[101] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[31], Microsoft.Xna.Framework.Graphics.Color.Blue, -Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[102] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[32], Microsoft.Xna.Framework.Graphics.Color.Blue, -Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[103] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[33], Microsoft.Xna.Framework.Graphics.Color.Blue, -Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[104] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[34], Microsoft.Xna.Framework.Graphics.Color.Blue, -Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[105] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[35], Microsoft.Xna.Framework.Graphics.Color.Blue, -Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[106] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[36], Microsoft.Xna.Framework.Graphics.Color.Blue, -Microsoft.Xna.Framework.Vector3.UnitZ);
            vertices[107] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[37], Microsoft.Xna.Framework.Graphics.Color.Blue, -Microsoft.Xna.Framework.Vector3.UnitZ);
            // Each blue head face gets its own normal from two base corners and the tip at
            // position 38.
            normal = Microsoft.Xna.Framework.Vector3.Normalize(Microsoft.Xna.Framework.Vector3.Cross(pos[35] - pos[34], pos[38] - pos[34]));
            vertices[108] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[35], Microsoft.Xna.Framework.Graphics.Color.Blue, normal);
            vertices[109] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[34], Microsoft.Xna.Framework.Graphics.Color.Blue, normal);
            vertices[110] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[38], Microsoft.Xna.Framework.Graphics.Color.Blue, normal);
            normal = Microsoft.Xna.Framework.Vector3.Normalize(Microsoft.Xna.Framework.Vector3.Cross(pos[36] - pos[35], pos[38] - pos[35]));
            vertices[111] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[36], Microsoft.Xna.Framework.Graphics.Color.Blue, normal);
            vertices[112] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[35], Microsoft.Xna.Framework.Graphics.Color.Blue, normal);
            vertices[113] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[38], Microsoft.Xna.Framework.Graphics.Color.Blue, normal);
            normal = Microsoft.Xna.Framework.Vector3.Normalize(Microsoft.Xna.Framework.Vector3.Cross(pos[37] - pos[36], pos[38] - pos[36]));
            vertices[114] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[37], Microsoft.Xna.Framework.Graphics.Color.Blue, normal);
            vertices[115] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[36], Microsoft.Xna.Framework.Graphics.Color.Blue, normal);
            vertices[116] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[38], Microsoft.Xna.Framework.Graphics.Color.Blue, normal);
            normal = Microsoft.Xna.Framework.Vector3.Normalize(Microsoft.Xna.Framework.Vector3.Cross(pos[34] - pos[37], pos[38] - pos[37]));
            vertices[117] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[34], Microsoft.Xna.Framework.Graphics.Color.Blue, normal);
            vertices[118] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[37], Microsoft.Xna.Framework.Graphics.Color.Blue, normal);
            vertices[119] = new ExEngine.Graphics.ExVertexPositionColorNormal(pos[38], Microsoft.Xna.Framework.Graphics.Color.Blue, normal);

            // Three copies of the arrow gizmo's 66 indices, the second and third shifted by 40 and
            // 80 so each references its own arrow's vertices; 198 indices in all.
            var indices = new ushort[] {
                0, 1, 3, 3, 1, 2,
                4, 5, 7, 7, 5, 6,
                8, 9, 11, 11, 9, 10,
                12, 13, 15, 15, 13, 14,
                16, 17, 19, 19, 17, 18,
                24, 25, 20, 20, 25, 21,
                25, 26, 21, 21, 26, 22,
                26, 27, 22, 22, 27, 23,
                27, 24, 23, 23, 24, 20,
                28, 29, 30,
                31, 32, 33,
                34, 35, 36,
                37, 38, 39,
                40, 41, 43, 43, 41, 42,
                44, 45, 47, 47, 45, 46,
                48, 49, 51, 51, 49, 50,
                52, 53, 55, 55, 53, 54,
                56, 57, 59, 59, 57, 58,
                64, 65, 60, 60, 65, 61,
                65, 66, 61, 61, 66, 62,
                66, 67, 62, 62, 67, 63,
                67, 64, 63, 63, 64, 60,
                68, 69, 70,
                71, 72, 73,
                74, 75, 76,
                77, 78, 79,
                80, 81, 83, 83, 81, 82,
                84, 85, 87, 87, 85, 86,
                88, 89, 91, 91, 89, 90,
                92, 93, 95, 95, 93, 94,
                96, 97, 99, 99, 97, 98,
                104, 105, 100, 100, 105, 101,
                105, 106, 101, 101, 106, 102,
                106, 107, 102, 102, 107, 103,
                107, 104, 103, 103, 104, 100,
                108, 109, 110,
                111, 112, 113,
                114, 115, 116,
                117, 118, 119,
            };
            // 198 / 3 = 66 triangles, 22 per arrow.
            var numTriangles = indices.Length / 3;
            var vertexBytes = ExEngine.Graphics.ExVertexPositionColorNormal.SizeInBytes;
            // Same shared position-color-normal declaration as the arrow and camera gizmos.
            if (vertexPosColorNormalDeclaration == null)
            {
                vertexPosColorNormalDeclaration = new Microsoft.Xna.Framework.Graphics.VertexDeclaration(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice, ExEngine.Graphics.ExVertexPositionColorNormal.VertexElements);
            }
            // 120 vertices times the ExVertexPositionColorNormal stride.
            var vBuffer = new Microsoft.Xna.Framework.Graphics.VertexBuffer(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice, vertices.Length * ExEngine.Graphics.ExVertexPositionColorNormal.SizeInBytes, Microsoft.Xna.Framework.Graphics.BufferUsage.WriteOnly);
            vBuffer.SetData(vertices);
            // Two bytes per 16-bit index.
            var iBuffer = new Microsoft.Xna.Framework.Graphics.IndexBuffer(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice, indices.Length * 2, Microsoft.Xna.Framework.Graphics.BufferUsage.WriteOnly, Microsoft.Xna.Framework.Graphics.IndexElementSize.SixteenBits);
            iBuffer.SetData(indices);
            // One node holds all three arrows, so they share a single transform and effect.
            return new ExEngine.SceneGraph.ExModelNode("Gizmo", numTriangles, vertices.Length,
                vertexBytes, vertexPosColorNormalDeclaration, vBuffer, iBuffer, effect);
        }

        /// <summary>
        /// Uses DefaultProcGeoEffect, so technique 0 samples the yellow texture that the overload
        /// below binds.
        /// </summary>
        public static ExEngine.SceneGraph.ExModelNode CreatePointLightGizmo()
        {
            return CreatePointLightGizmo(DefaultProcGeoEffect);
        }

        /// <summary>
        /// Returns a solid sphere of radius 1 with a slightly larger translucent sphere attached as
        /// its child, both drawn with the given effect. The effect object passed in is modified:
        /// its DIFFUSEMAP0 parameter keeps the yellow texture after this call returns.
        /// </summary>
        public static ExEngine.SceneGraph.ExModelNode CreatePointLightGizmo(Microsoft.Xna.Framework.Graphics.Effect effect)
        {
            // The diffuse map is looked up by semantic rather than by name, so the effect must
            // declare a parameter with the DIFFUSEMAP0 semantic.
            effect.Parameters.GetParameterBySemantic("DIFFUSEMAP0").SetValue(SingleYellowPixel);
            // 16 by 16 subdivisions give 17 * 17 = 289 vertices and 512 triangles for each sphere.
            var sphere = CreateSphere(16, 16, 1, effect);
            // Radius 1.2 puts this shell 0.2 outside the inner sphere, so it wraps it.
            var sphereAlpha = CreateSphere(16, 16, 1.2f, effect);
            // Translucent blending together with a ColorScale alpha of 0.5 makes the outer shell
            // appear half transparent around the solid inner sphere.
            sphereAlpha.SetAlphaBlending(ExEngine.Graphics.ExAlphaBlendingMode.Translucent, true);
            sphereAlpha.ColorScale = new Microsoft.Xna.Framework.Vector4(1, 1, 1, 0.5f);
            // As a child, the shell follows every transform applied to the returned inner sphere.
            sphere.AttachChild(sphereAlpha);
            return sphere;
        }

        /// <summary>
        /// Uses technique 1 of the embedded effect, matching the colored arrow vertices.
        /// </summary>
        public static ExEngine.SceneGraph.ExModelNode CreateDirectionalLightGizmo()
        {
            return CreateDirectionalLightGizmo(GetDefaultProcGeoEffect(EffectTechnique.VertexColor));
        }

        /// <summary>
        /// Returns a yellow arrow with two more yellow arrows attached as children, all pointing
        /// down -Z. Each arrow is a separate CreateArrowGizmo call, so the three nodes get their
        /// own vertex and index buffers but share the one effect object.
        /// </summary>
        public static ExEngine.SceneGraph.ExModelNode CreateDirectionalLightGizmo(Microsoft.Xna.Framework.Graphics.Effect effect)
        {
            // The root arrow sits at its local origin; the returned node is this one.
            var rootNode = CreateArrowGizmo(Microsoft.Xna.Framework.Graphics.Color.Yellow, effect);
            var leftSidekick = CreateArrowGizmo(Microsoft.Xna.Framework.Graphics.Color.Yellow, effect);
            // Local translation, relative to the root: half a unit toward -X and half a unit up.
            leftSidekick.SetLocalTranslate(new Microsoft.Xna.Framework.Vector3(-0.5f, 0.5f, 0.0f));
            var rightSidekick = CreateArrowGizmo(Microsoft.Xna.Framework.Graphics.Color.Yellow, effect);
            // Mirrors the left arrow at +X, so the three arrows form a symmetric group.
            rightSidekick.SetLocalTranslate(new Microsoft.Xna.Framework.Vector3(0.5f, 0.5f, 0.0f));
            // Attaching makes both side arrows move with the root when it is transformed.
            rootNode.AttachChild(leftSidekick);
            rootNode.AttachChild(rightSidekick);
            return rootNode;
        }

        /// <summary>
        /// Uses technique 1 of the embedded effect, matching the colored vertices.
        /// </summary>
        public static ExEngine.SceneGraph.ExModelNode CreateCameraGizmo()
        {
            return CreateCameraGizmo(GetDefaultProcGeoEffect(EffectTechnique.VertexColor));
        }

        /// <summary>
        /// Builds a fixed mesh of 104 black vertices and 90 triangles from literal positions and
        /// normals, then marks the node translucent, double-sided and half-alpha. Since every value
        /// is a literal, changing the shape means editing the vertex and index tables together.
        /// </summary>
        public static ExEngine.SceneGraph.ExModelNode CreateCameraGizmo(Microsoft.Xna.Framework.Graphics.Effect effect)
        {
            // Every vertex uses this one color; the shading then varies only through the
            // per-vertex normals.
            var vertexColor = Microsoft.Xna.Framework.Graphics.Color.Black;
            // The 104 vertices form several separate pieces, each addressed by its own block of
            // the index table below.
            var vertices = new ExEngine.Graphics.ExVertexPositionColorNormal[104];
            // Vertex 0 is the shared center of an eight-triangle fan over vertices 1-9.
            vertices[0] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.002161285f, -0.03713927f, -0.7628032f), vertexColor, new Microsoft.Xna.Framework.Vector3(-1.682925e-07f, -9.061905e-08f, 1));
            // Vertices 1 to 9 form a ring of eight points at one z; vertex 9 repeats vertex 1's
            // position and normal, so the fan closes.
            vertices[1] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.2794241f, 0.2444461f, -1.259485f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6582822f, 0.6582824f, -0.3651424f));
            vertices[2] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.3960606f, -0.03713927f, -1.259485f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.9309517f, 5.623758e-08f, -0.3651423f));
            vertices[3] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.2794242f, -0.3187247f, -1.259485f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6582822f, -0.6582823f, -0.3651424f));
            vertices[4] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.00216128f, -0.4353612f, -1.259485f), vertexColor, new Microsoft.Xna.Framework.Vector3(-1.687127e-07f, -0.9309517f, -0.3651425f));
            vertices[5] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.2837467f, -0.3187247f, -1.259485f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6582822f, -0.6582822f, -0.3651426f));
            vertices[6] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.4003832f, -0.03713927f, -1.259485f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.9309517f, 4.217818e-08f, -0.3651425f));
            vertices[7] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.2837467f, 0.2444461f, -1.259485f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6582822f, 0.6582822f, -0.3651426f));
            vertices[8] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.00216128f, 0.3610826f, -1.259485f), vertexColor, new Microsoft.Xna.Framework.Vector3(-1.546533e-07f, 0.9309515f, -0.3651426f));
            vertices[9] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.2794241f, 0.2444461f, -1.259485f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6582822f, 0.6582824f, -0.3651424f));
            // Vertices 10 to 17 repeat the eight ring positions of 1-8 in another order, and the
            // index table triangulates them into six triangles covering that octagon.
            vertices[10] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.2837467f, 0.2444461f, -1.259485f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6582822f, 0.6582822f, -0.3651426f));
            vertices[11] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.4003832f, -0.03713927f, -1.259485f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.9309517f, 4.217818e-08f, -0.3651425f));
            vertices[12] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.2837467f, -0.3187247f, -1.259485f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6582822f, -0.6582822f, -0.3651426f));
            vertices[13] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.00216128f, 0.3610826f, -1.259485f), vertexColor, new Microsoft.Xna.Framework.Vector3(-1.546533e-07f, 0.9309515f, -0.3651426f));
            vertices[14] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.00216128f, -0.4353612f, -1.259485f), vertexColor, new Microsoft.Xna.Framework.Vector3(-1.687127e-07f, -0.9309517f, -0.3651425f));
            vertices[15] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.2794241f, 0.2444461f, -1.259485f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6582822f, 0.6582824f, -0.3651424f));
            vertices[16] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.2794242f, -0.3187247f, -1.259485f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6582822f, -0.6582823f, -0.3651424f));
            vertices[17] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.3960606f, -0.03713927f, -1.259485f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.9309517f, 5.623758e-08f, -0.3651423f));
            // Vertices 18 to 35 come in pairs with the same y and z, one at x = 0.1306803 and one
            // at x = -0.1297147, forming a band; the last pair repeats the first pair's positions,
            // so the band closes on itself.
            vertices[18] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.5559487f, -0.606074f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302625f, -0.5489851f, -0.5489851f));
            vertices[19] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.5559487f, -0.606074f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302625f, -0.5489851f, -0.5489851f));
            vertices[20] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.4384072f, -0.3223037f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302624f, -0.7763823f, 0));
            vertices[21] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.4384072f, -0.3223037f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302624f, -0.7763823f, 0));
            vertices[22] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.5559487f, -0.03853329f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302625f, -0.5489851f, 0.5489851f));
            vertices[23] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.5559487f, -0.03853329f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302625f, -0.5489851f, 0.5489851f));
            vertices[24] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.8397191f, 0.07900824f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302625f, 4.783124e-08f, 0.7763821f));
            vertices[25] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.8397191f, 0.07900824f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302625f, 4.783124e-08f, 0.7763821f));
            vertices[26] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 1.123489f, -0.03853329f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302625f, 0.5489851f, 0.5489851f));
            vertices[27] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 1.123489f, -0.03853329f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302625f, 0.5489851f, 0.5489851f));
            vertices[28] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 1.241031f, -0.3223037f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302624f, 0.7763823f, 0));
            vertices[29] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 1.241031f, -0.3223037f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302624f, 0.7763823f, 0));
            vertices[30] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 1.123489f, -0.606074f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302625f, 0.5489851f, -0.5489851f));
            vertices[31] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 1.123489f, -0.606074f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302625f, 0.5489851f, -0.5489851f));
            vertices[32] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.8397191f, -0.7236155f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302624f, 3.18875e-08f, -0.7763822f));
            vertices[33] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.8397191f, -0.7236155f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302624f, 3.18875e-08f, -0.7763822f));
            vertices[34] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.5559487f, -0.606074f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302625f, -0.5489851f, -0.5489851f));
            vertices[35] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.5559487f, -0.606074f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302625f, -0.5489851f, -0.5489851f));
            // Vertices 36 to 53 form a second closed band built the same way, with the same x pair
            // and different z values.
            vertices[36] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.5559487f, 0.1950046f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302624f, -0.5489851f, -0.5489851f));
            vertices[37] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.5559487f, 0.1950046f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302624f, -0.5489851f, -0.5489851f));
            vertices[38] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.4384072f, 0.478775f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302624f, -0.7763822f, 0));
            vertices[39] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.4384072f, 0.478775f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302624f, -0.7763823f, 0));
            vertices[40] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.5559487f, 0.7625453f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302625f, -0.5489851f, 0.5489851f));
            vertices[41] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.5559487f, 0.7625453f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302624f, -0.5489851f, 0.5489851f));
            vertices[42] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.8397191f, 0.8800868f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302625f, 4.783124e-08f, 0.7763821f));
            vertices[43] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.8397191f, 0.8800868f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302625f, 4.783124e-08f, 0.7763821f));
            vertices[44] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 1.123489f, 0.7625453f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302624f, 0.5489851f, 0.5489851f));
            vertices[45] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 1.123489f, 0.7625453f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302625f, 0.5489851f, 0.5489851f));
            vertices[46] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 1.241031f, 0.478775f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302624f, 0.7763823f, 0));
            vertices[47] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 1.241031f, 0.478775f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302624f, 0.7763822f, 0));
            vertices[48] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 1.123489f, 0.1950046f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302624f, 0.5489851f, -0.5489851f));
            vertices[49] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 1.123489f, 0.1950046f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302624f, 0.5489851f, -0.5489851f));
            vertices[50] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.8397191f, 0.07746311f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302624f, 4.783124e-08f, -0.7763822f));
            vertices[51] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.8397191f, 0.07746311f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302624f, 4.783124e-08f, -0.7763822f));
            vertices[52] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.5559487f, 0.1950046f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302624f, -0.5489851f, -0.5489851f));
            vertices[53] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.5559487f, 0.1950046f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302624f, -0.5489851f, -0.5489851f));
            // Vertices 54 to 67 are corners of a box; each normal has components of about 0.577,
            // pointing diagonally out of its corner, and the index table uses them for 12
            // triangles, two per face.
            vertices[54] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1941387f, 0.4982517f, -0.8279217f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.5773503f, 0.5773503f, -0.5773503f));
            vertices[55] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1941387f, 0.4982517f, 0.8031999f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.5773503f, 0.5773503f, 0.5773503f));
            vertices[56] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1941387f, -0.4688064f, 0.8031999f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.5773503f, -0.5773503f, 0.5773503f));
            vertices[57] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1941387f, -0.4688064f, -0.8279217f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.5773503f, -0.5773503f, -0.5773503f));
            vertices[58] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1999299f, 0.4982517f, -0.8279217f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.5773503f, 0.5773503f, -0.5773503f));
            vertices[59] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1999299f, 0.4982517f, 0.8031999f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.5773503f, 0.5773503f, 0.5773503f));
            vertices[60] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1941387f, 0.4982517f, 0.8031999f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.5773503f, 0.5773503f, 0.5773503f));
            vertices[61] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1999299f, -0.4688064f, 0.8031999f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.5773503f, -0.5773503f, 0.5773503f));
            vertices[62] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1941387f, -0.4688064f, 0.8031999f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.5773503f, -0.5773503f, 0.5773503f));
            vertices[63] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1999299f, -0.4688064f, -0.8279217f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.5773503f, -0.5773503f, -0.5773503f));
            vertices[64] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1941387f, -0.4688064f, -0.8279217f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.5773503f, -0.5773503f, -0.5773503f));
            vertices[65] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1999299f, -0.4688064f, -0.8279217f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.5773503f, -0.5773503f, -0.5773503f));
            vertices[66] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1999299f, 0.4982517f, 0.8031999f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.5773503f, 0.5773503f, 0.5773503f));
            vertices[67] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1999299f, -0.4688064f, 0.8031999f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.5773503f, -0.5773503f, 0.5773503f));
            // Vertex 68 is the center of a fan over ring 69-76 in the plane x = 0.1306803, closing
            // one side of the band 18-35; vertex 77 does the same on the other side.
            vertices[68] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.8397191f, -0.3223037f), vertexColor, new Microsoft.Xna.Framework.Vector3(1, 0, 0));
            vertices[69] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.5559487f, -0.606074f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302625f, -0.5489851f, -0.5489851f));
            vertices[70] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.4384072f, -0.3223037f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302624f, -0.7763823f, 0));
            vertices[71] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.8397191f, -0.7236155f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302624f, 3.18875e-08f, -0.7763822f));
            vertices[72] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 1.123489f, -0.606074f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302625f, 0.5489851f, -0.5489851f));
            vertices[73] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 1.241031f, -0.3223037f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302624f, 0.7763823f, 0));
            vertices[74] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 1.123489f, -0.03853329f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302625f, 0.5489851f, 0.5489851f));
            vertices[75] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.8397191f, 0.07900824f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302625f, 4.783124e-08f, 0.7763821f));
            vertices[76] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.5559487f, -0.03853329f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302625f, -0.5489851f, 0.5489851f));
            vertices[77] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.8397191f, -0.3223037f), vertexColor, new Microsoft.Xna.Framework.Vector3(-1, 0, 0));
            vertices[78] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.4384072f, -0.3223037f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302624f, -0.7763823f, 0));
            vertices[79] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.5559487f, -0.606074f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302625f, -0.5489851f, -0.5489851f));
            vertices[80] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.5559487f, -0.03853329f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302625f, -0.5489851f, 0.5489851f));
            vertices[81] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.8397191f, 0.07900824f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302625f, 4.783124e-08f, 0.7763821f));
            vertices[82] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 1.123489f, -0.03853329f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302625f, 0.5489851f, 0.5489851f));
            vertices[83] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 1.241031f, -0.3223037f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302624f, 0.7763823f, 0));
            vertices[84] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 1.123489f, -0.606074f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302625f, 0.5489851f, -0.5489851f));
            vertices[85] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.8397191f, -0.7236155f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302624f, 3.18875e-08f, -0.7763822f));
            // Vertices 86 and 95 are fan centers that close the two sides of the second band 36-53
            // in the same way.
            vertices[86] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.8397191f, 0.478775f), vertexColor, new Microsoft.Xna.Framework.Vector3(1, 0, 0));
            vertices[87] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.5559487f, 0.1950046f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302624f, -0.5489851f, -0.5489851f));
            vertices[88] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.4384072f, 0.478775f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302624f, -0.7763823f, 0));
            vertices[89] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.8397191f, 0.07746311f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302624f, 4.783124e-08f, -0.7763822f));
            vertices[90] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 1.123489f, 0.1950046f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302624f, 0.5489851f, -0.5489851f));
            vertices[91] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 1.241031f, 0.478775f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302624f, 0.7763822f, 0));
            vertices[92] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 1.123489f, 0.7625453f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302625f, 0.5489851f, 0.5489851f));
            vertices[93] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.8397191f, 0.8800868f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302625f, 4.783124e-08f, 0.7763821f));
            vertices[94] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(0.1306803f, 0.5559487f, 0.7625453f), vertexColor, new Microsoft.Xna.Framework.Vector3(0.6302624f, -0.5489851f, 0.5489851f));
            vertices[95] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.8397191f, 0.478775f), vertexColor, new Microsoft.Xna.Framework.Vector3(-1, 0, 0));
            vertices[96] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.4384072f, 0.478775f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302624f, -0.7763822f, 0));
            vertices[97] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.5559487f, 0.1950046f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302624f, -0.5489851f, -0.5489851f));
            vertices[98] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.5559487f, 0.7625453f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302625f, -0.5489851f, 0.5489851f));
            vertices[99] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.8397191f, 0.8800868f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302625f, 4.783124e-08f, 0.7763821f));
            vertices[100] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 1.123489f, 0.7625453f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302624f, 0.5489851f, 0.5489851f));
            vertices[101] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 1.241031f, 0.478775f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302624f, 0.7763823f, 0));
            vertices[102] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 1.123489f, 0.1950046f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302624f, 0.5489851f, -0.5489851f));
            vertices[103] = new ExEngine.Graphics.ExVertexPositionColorNormal(new Microsoft.Xna.Framework.Vector3(-0.1297147f, 0.8397191f, 0.07746311f), vertexColor, new Microsoft.Xna.Framework.Vector3(-0.6302624f, 4.783124e-08f, -0.7763822f));

            // Blocks in order: the 8-triangle fan around vertex 0, the 6-triangle octagon 10-17,
            // two 16-triangle bands, the 12-triangle box, and two rows of paired 8-triangle fans.
            // That gives 8 + 6 + 16 + 16 + 12 + 16 + 16 = 90 triangles, 270 indices.
            var indices = new ushort[] {
                0, 1, 2, 0, 2, 3, 0, 3, 4, 0, 4, 5,
                0, 5, 6, 0, 6, 7, 0, 7, 8, 0, 8, 9,
                10, 11, 12, 10, 12, 13, 13, 12, 14, 13, 14, 15, 15, 14, 16, 16, 17, 15,
                18, 19, 20, 20, 21, 18, 21, 20, 22, 22, 23, 21, 23, 22, 24, 24, 25, 23, 25, 24, 26, 26, 27, 25, 27, 26, 28, 28, 29, 27, 29, 28, 30, 30, 31, 29, 31, 30, 32, 32, 33, 31, 33, 32, 34, 34, 35, 33,
                36, 37, 38, 38, 39, 36, 39, 38, 40, 40, 41, 39, 41, 40, 42, 42, 43, 41, 43, 42, 44, 44, 45, 43, 45, 44, 46, 46, 47, 45, 47, 46, 48, 48, 49, 47, 49, 48, 50, 50, 51, 49, 51, 50, 52, 52, 53, 51,
                54, 55, 56, 56, 57, 54, 58, 54, 57, 54, 58, 59, 59, 60, 54, 60, 59, 61, 61, 62, 60, 62, 61, 63, 63, 64, 62, 57, 65, 58, 66, 58, 65, 65, 67, 66,
                68, 69, 70, 68, 71, 69, 68, 72, 71, 68, 73, 72, 68, 74, 73, 68, 75, 74, 68, 76, 75, 68, 70, 76, 77, 78, 79, 77, 80, 78, 77, 81, 80, 77, 82, 81, 77, 83, 82, 77, 84, 83, 77, 85, 84, 77, 79, 85,
                86, 87, 88, 86, 89, 87, 86, 90, 89, 86, 91, 90, 86, 92, 91, 86, 93, 92, 86, 94, 93, 86, 88, 94, 95, 96, 97, 95, 98, 96, 95, 99, 98, 95, 100, 99, 95, 101, 100, 95, 102, 101, 95, 103, 102, 95, 97, 103
            };
            // 270 / 3 = 90 triangles.
            var numTriangles = indices.Length / 3;
            var vertexBytes = ExEngine.Graphics.ExVertexPositionColorNormal.SizeInBytes;
            // Same shared position-color-normal declaration as the arrow and axis gizmos.
            if (vertexPosColorNormalDeclaration == null)
            {
                vertexPosColorNormalDeclaration = new Microsoft.Xna.Framework.Graphics.VertexDeclaration(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice, ExEngine.Graphics.ExVertexPositionColorNormal.VertexElements);
            }
            // 104 vertices times the ExVertexPositionColorNormal stride.
            var vBuffer = new Microsoft.Xna.Framework.Graphics.VertexBuffer(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice, vertices.Length * ExEngine.Graphics.ExVertexPositionColorNormal.SizeInBytes, Microsoft.Xna.Framework.Graphics.BufferUsage.WriteOnly);
            vBuffer.SetData(vertices);
            // Two bytes per 16-bit index.
            var iBuffer = new Microsoft.Xna.Framework.Graphics.IndexBuffer(ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice, indices.Length * 2, Microsoft.Xna.Framework.Graphics.BufferUsage.WriteOnly, Microsoft.Xna.Framework.Graphics.IndexElementSize.SixteenBits);
            iBuffer.SetData(indices);
            // The node is built first and its render settings adjusted afterward, so the settings
            // below apply only to this gizmo and not to the shared declaration or effect
            // technique.
            var cameraGizmo = new ExEngine.SceneGraph.ExModelNode("CameraGizmo", numTriangles, vertices.Length, vertexBytes, vertexPosColorNormalDeclaration, vBuffer, iBuffer, effect);
            // Translucent blending is what lets the 0.5 alpha set in ColorScale below show
            // through.
            cameraGizmo.SetAlphaBlending(ExEngine.Graphics.ExAlphaBlendingMode.Translucent, true);
            // Sets the node's DoubleSided render state.
            cameraGizmo.SetRenderState(ExEngine.Graphics.ExRenderState.DoubleSided, true);
            // Halves the alpha while leaving the color channels at full scale, so the black mesh
            // is drawn half transparent.
            cameraGizmo.ColorScale = new Microsoft.Xna.Framework.Vector4(1, 1, 1, 0.5f);
            return cameraGizmo;
        }
    }
}
