/*
 * Draws a translucent textured band around a closed loop of points, with one quad per point that
 * runs from that point to the next. Each quad is four vertices drawn as a two-triangle fan.
 * Construction fixes the point count and buffer size, sets the UVs, loads the texture and shader,
 * and leaves the node hidden. SetVerticesPosition then places every vertex, mitering each corner
 * so the band keeps its width. Start shows the band, and FadeOut registers a per-tick task that
 * moves the shader's normalizedAge from 0 to 1 and then calls End, which hides the node and
 * unregisters the task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;

namespace GarteRio
{
    /// <summary>
    /// This class will define the mesh structure to construct the foundation of the three dimension
    /// map. This can be implemented through implicit or explicit modeling.
    /// It will then render the map to the screen according to the intersection of the mesh and
    /// the view frustum.
    /// </summary>
    public class BoundaryFX : ExUserPrimitiveNode<VertexPositionTexture>
    {
        /// <summary>
        /// Points of the closed loop, in order: point i and point (i + 1) % count bound side i. The
        /// Vector3 constructor keeps the caller's list itself rather than a copy.
        /// </summary>
        private List<Vector3> m_boundaryPoints;
        private string m_texName;

        /// <summary>
        /// Static, so all instances share this field and each Initialize overwrites it, while each
        /// effect keeps the texture passed to it at its own initialization.
        /// </summary>
        static Texture2D m_boundaryTex;
        
        /// <summary>
        /// Offset on each side of the point line, so the band is about twice this wide, and wider
        /// at corners.
        /// </summary>
        private float m_width;

        private bool m_fadeOut;
        float m_normalAge;
        float m_fadeOutlength;

        private ExTask.TASK m_Update;
        bool m_isEnd=false;
        /// <summary>
        /// Check boundaryFX reaches out fading state
        /// </summary>
        public bool IsEnd
        {
            get { return m_isEnd; }
            set { m_isEnd = value; }
        }

        /// <summary>
        /// Constructor with only point list
        /// </summary>
        /// <param name="pointsList"></param>
        public BoundaryFX(List<MapPoint> pointsList, string textureName, float textureWidth) :

            // NameID, primitive type, effect    
            base("BoundaryFXNode", PrimitiveType.TriangleFan, null)
        {
            m_texName = textureName;
            m_width = textureWidth;
            m_boundaryPoints = new List<Vector3>(pointsList.Count);
            for (int i = 0; i < pointsList.Count; i++)
            {
                m_boundaryPoints.Add(Map.GetScaledPosition(pointsList[i].GetWorldPos()));
            }

            Initialize();
        }

        /// <summary>
        /// Constructor with only point list
        /// </summary>
        /// <param name="pointsList"></param>
        public BoundaryFX(List<Vector3> pointsList, string textureName, float textureWidth) :
            base("BoundaryFXNode", PrimitiveType.TriangleFan, null)
        {
            m_texName = textureName;
            m_width = textureWidth;
            m_boundaryPoints = pointsList;
            Initialize();
        }

        private void Initialize()
        {
            SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            SetRenderState(ExRenderState.DepthBufferEnable  , true);
            // Depth is tested but not written, so solid geometry in front still hides the
            // translucent band, but the band does not hide anything drawn after it.
            SetRenderState(ExRenderState.DepthBufferWriteEnable , false);
            SetRenderState(ExRenderState.CullCounterClockwiseFace        , false);
            ExSingleton<NextGenUtil>.Instance.TagNode(this, RenderTag.Wall);

            this.Hide = true;

            m_fadeOut = false;

            m_Update = UpdateData;

            // total number of boundary segments
            int nTotalSegments = m_boundaryPoints.Count;

            // startup boundary with a 1234 layout
            CreateBuffer(VertexPositionTexture.VertexElements, nTotalSegments * 4);

            // init new boundary vertices
            for (int i = 0; i < nTotalSegments; i++)
            {
                // Per side, vertices 0 and 1 sit at the start point and 2 and 3 at the end point.
                // U is 0 on vertices 0 and 3 and 1 on vertices 1 and 2, and V runs from 0 at the
                // start to 1 at the end.
                this[i * 4     ] = new VertexPositionTexture(Vector3.Zero, Vector2.Zero);
                this[i * 4 + 1 ] = new VertexPositionTexture(Vector3.Zero, new Vector2(1.0f , 0.0f));
                this[i * 4 + 2 ] = new VertexPositionTexture(Vector3.Zero, new Vector2(1.0f , 1.0f));                
                this[i * 4 + 3 ] = new VertexPositionTexture(Vector3.Zero, new Vector2(0.0f , 1.0f));
            }

            m_boundaryTex = ExSingleton<ExContent>.Instance.Load<Texture2D>(m_texName);
            Effect = ExSingleton<ExContent>.Instance.LoadEffect("Shaders\\DrawLightningQuad", true);
            Effect.Parameters.GetParameterBySemantic("DIFFUSEMAP0").SetValue(m_boundaryTex);
            Effect.Parameters["repeatY"].SetValue(10.0f);
        }

        protected override void DrawPrimitives()
        {
            // A fan of four vertices gives triangles (0,1,2) and (0,2,3), which cover the side's
            // quad.
            for (int i = 0; i < m_boundaryPoints.Count; i++)
            {                
                DrawPrimitiveInternal(i * 4, 2);
            }
        }

        private ExTask.ReturnType UpdateData(GameTime gameTime)
        {
            if (m_fadeOut)
            {
                if (m_normalAge < 1.0f)
                {
                    Effect.Parameters["normalizedAge"].SetValue(m_normalAge);
                    // The step is 1 / (length * 60), so at 60 updates per second the age reaches 1
                    // after about length seconds; a length of 2 gives 1/120 per update. A length
                    // of 0 makes the step infinite, so the fade ends on the next update.
                    m_normalAge += 1.0f / (m_fadeOutlength * 60f);
                }
                else
                {
                    m_fadeOut = false;
                    m_normalAge = 0.0f;
                    Effect.Parameters["fadeOut"].SetValue(m_fadeOut);
                    Effect.Parameters["normalizedAge"].SetValue(m_normalAge);
                    End();
                }
            }
            return ExTask.ReturnType.Continue;
        }

        public void End()
        {
            this.Hide = true;
            ExSingleton<ExTask>.Instance.UnRegister(m_Update);
        }

        public void Start()
        {
            this.Hide = false;
            m_fadeOut = false;
            m_normalAge = 0.0f;
        }

        public void FadeOut(float time)
        {
            ExSingleton<ExTask>.Instance.Register(m_Update);
            m_fadeOutlength = time;
            m_fadeOut = true;
            Effect.Parameters["fadeOut"].SetValue(m_fadeOut);
        }
        
        public void SetRepeatUV(int repeatY)
        {
            Effect.Parameters["repeatY"].SetValue(repeatY);
        }

        /// <summary>
        /// Arrange the mesh structure based on the input of the point list
        /// </summary>
        public void SetVerticesPosition()
        {
            int size = m_boundaryPoints.Count;
            // k runs up to size inclusive, and k == size wraps to side (1, 0), the same side as k
            // == 0. An empty list throws here because of the modulo by zero.
            for (int k = 0; k <= size; k++)
            {
                SetSide((k + 1) % size, k % size);
            }
        }

        /// <summary>
        /// Set the quad between point m and point n
        /// </summary>
        /// <param name="m"></param>
        /// <param name="n"></param>
        private void SetSide(int m, int n)
        { 
            // n is the side's start point and m the next point, and both must already be below
            // count because the lines below index the list with them directly.
            int count = m_boundaryPoints.Count;

            // the pivot is at the turning of the direction                
            Vector3 toLeftDir = Vector3.Normalize(m_boundaryPoints[m % count] - m_boundaryPoints[n % count]); // right

            Vector3 current = Vector3.Normalize(m_boundaryPoints[n % count] - m_boundaryPoints[(n - 1 + count) % count]);

            Vector3 next    = Vector3.Normalize(m_boundaryPoints[(m + 1) % count] - m_boundaryPoints[m % count]);

            Vector3 toRight = GetLeft(toLeftDir);
            Vector3 currLeft = GetLeft(current); // left
            Vector3 nextLeft = GetLeft(next); // left
            
            // Adding the incoming and outgoing perpendiculars gives the corner bisector, so the
            // quads on either side of a point share the same edge there.
            currLeft = Vector3.Normalize(currLeft + toRight);
            nextLeft = Vector3.Normalize(nextLeft + toRight);

            // The dot is the cosine of half the turn, and dividing by it keeps the width across a
            // corner: a 90° turn gives 0.707, so the offset is 1.414 × width. Min caps the dot at
            // cos 18° ≈ 0.951, so even a straight run is offset about 1.05 × width.
            float dotCurrRight = Math.Min(Vector3.Dot(currLeft, toRight), (float)Math.Cos(MathHelper.ToRadians(18.0f)));
            float dotNextRight = Math.Min(Vector3.Dot(nextLeft, toRight), (float)Math.Cos(MathHelper.ToRadians(18.0f)));
            float nLenBound = Vector3.Distance(m_boundaryPoints[m], m_boundaryPoints[n]);            

            this[n * 4] = new VertexPositionTexture(m_boundaryPoints[n] - currLeft * m_width / dotCurrRight, this[n * 4].TextureCoordinate);
            this[n * 4 + 1 ] = new VertexPositionTexture(m_boundaryPoints[n] + currLeft * m_width / dotCurrRight  , this[n * 4 + 1].TextureCoordinate);
            this[n * 4 + 2] = new VertexPositionTexture(m_boundaryPoints[m] + nextLeft    * m_width / dotNextRight, this[n * 4 + 2].TextureCoordinate);
            this[n * 4 + 3 ] = new VertexPositionTexture(m_boundaryPoints[m] - nextLeft    * m_width / dotNextRight , this[n * 4 + 3].TextureCoordinate);
            // The cast applies before the division, so this is integer division: a length of 130
            // gives 3. repeatY is a single effect parameter, so the side set last decides it for
            // the whole band.
            SetRepeatUV((int)nLenBound / 40);
        }
        
        /// <summary>
        /// Setup the point list for this boundary and draw the mesh
        /// </summary>
        /// <param name="listMapPoints"></param>
        public void SetVerticesPosition(List<MapPoint> listMapPoints)
        {
            // Clears the stored list in place, so if the list came from the Vector3 constructor,
            // the caller's list is emptied too. These positions skip Map.GetScaledPosition, and
            // the buffer keeps its size of four vertices per point from construction.
            m_boundaryPoints.Clear();
            for (int k = 0; k != listMapPoints.Count; k++)
            {
                m_boundaryPoints.Add(listMapPoints[k].GetWorldPos());
            }

            SetVerticesPosition();
        }

        public void SetVerticesPosition(List<Vector3> listPoints)
        {
            m_boundaryPoints = new List<Vector3>(listPoints.Count);
            for (int k = 0; k != listPoints.Count; k++)
            {
                m_boundaryPoints.Add(listPoints[k]);
            }

            SetVerticesPosition();
        }
        
        public void SetRenderTag(RenderTag tag)
        {
            ExSingleton<NextGenUtil>.Instance.ResetTagNode(this);
            ExSingleton<NextGenUtil>.Instance.TagNode(this, tag);
        }

        private Vector3 GetLeft(Vector3 forward)
        {
            // Rotating +90° about Z maps (x, y, z) to (-y, x, z), which is the left perpendicular
            // in the XY plane.
            return Vector3.Normalize(Vector3.Transform(forward, Matrix.CreateRotationZ(MathHelper.PiOver2)));
        }

    }
}
