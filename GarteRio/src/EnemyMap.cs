/*
 * Extends Map with per-frame effects that draw the polygon formed by the convex points currently
 * in the "STATE_POINT" state: lightning lines along its outline and filled triangles inside it.
 * The constructors build both effect pools hidden and attach them to the render root. Begin starts
 * them, and End hides and ends them. Each Update first gathers the qualifying point indices into
 * m_OutlineIndex and lays lightning along consecutive pairs. It then ear-clips that same list into
 * triangles, consuming it. The activation flag gates the trapped check in OnTriangleCreate, and
 * the close sequence ends by sending the clear message.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ExEngine.SceneGraph;
using ExEngine;

namespace GarteRio
{
    public class EnemyMap : Map
    {
        const float SCALE = 0.7f;

        /// <summary>
        /// Lightning lines, one per outline edge; entries not needed this frame stay hidden.
        /// </summary>
        List<LightningEffect> m_listOutlineEffect;
        /// <summary>
        /// Indices into m_listConvexPoint, refilled each frame by UpdateOutlineEffect and then cut
        /// down to three entries by UpdateTriangleInsideEffect, so it is only meaningful between
        /// those two calls.
        /// </summary>
        List<Int32> m_OutlineIndex;
        /// <summary>
        /// Fill triangles produced by the ear clipping, used in order from index 0 each frame.
        /// </summary>
        List<TriangleInsideEffectNormal> m_listTriangleEffect;
        
        public EnemyMap(ExNode parent, String xml, Boolean test) : base(parent, xml, test) 
        {
            LoadOutlineEffect();
            LoadTriangleEffect();
            LoadBoundaryEffect();
        }

        public EnemyMap(ExNode parent, List<MapPoint> listMapPoint, List<ConvexPoint> listConvexPoint)
            : base(parent, listMapPoint, listConvexPoint) 
        {
            LoadOutlineEffect();
            LoadTriangleEffect();
            LoadBoundaryEffect();
        }

        void LoadOutlineEffect()
        {
            // The pool holds User.MAX_LEVEL + Point.MAX - 1 lines. Each starts with zero endpoints
            // and hidden, so nothing shows until UpdateOutlineEffect positions it.
            Int32 num = User.MAX_LEVEL + Point.MAX - 1;

            m_OutlineIndex = new List<int>(num);

            m_listOutlineEffect = new List<LightningEffect>(num);
            for (int i = 0; i != num; ++i)
            {
                LightningEffect lightningEffect =
                    new LightningEffect(Vector3.Zero, Vector3.Zero, 10f, 10f, "L_");
                lightningEffect.Hide = true;
                m_listOutlineEffect.Add(lightningEffect);

                // Attached once here; after this, visibility is controlled only through Hide.
                ExScene.Render.AttachChild(lightningEffect);
            }
        }

        void LoadTriangleEffect()
        {
            m_listTriangleEffect = new List<TriangleInsideEffectNormal>();
            // Triangle.MAX fill triangles are created up front, all hidden, so no allocation
            // happens while the shape changes.
            for (int i = 0; i != Triangle.MAX; ++i)
            {
                TriangleInsideEffectNormal triangle =
                    new TriangleInsideEffectNormal(Vector3.Zero, Vector3.Zero, Vector3.Zero);
                m_listTriangleEffect.Add(triangle);
                triangle.Hide = true;

                ExScene.Render.AttachChild(triangle);
            }
        }


        /// <summary>
        /// Builds the boundary line only when the map has points; otherwise m_boundaryFX is left as
        /// it was, and AttachBoundaryEffect and DetachBoundaryEffect do nothing while it is null.
        /// </summary>
        protected override void LoadBoundaryEffect()
        {
            if (m_listMapPoint.Count > 0)
            {
                m_boundaryFX = new BoundaryFX(m_listMapPoint, "Images\\ParticleImages\\boss_boundaryLine", 2.0f);
            }
        }


        /// <summary>
        /// Builds a point-sprite particle system whose texture is a region of the shared atlas. The
        /// region is looked up by the file name part of the setting's own texture path.
        /// </summary>
        ExParticleSystemNode LoadParticleSettings(String xml, string name)
        {
            ExTextureAtlas atlas = ExSingleton<ExContent>.Instance.Load<ExTextureAtlas>("Images\\ParticleImages\\bigTextureAtlas");

            Vector2 startUV = Vector2.Zero;
            Vector2 dimUV = Vector2.Zero;




            ExFixedParticleSetting setting = ExSingleton<ExContent>.Instance.Load<ExFixedParticleSetting>(xml);

            string original = setting.TextureName;

            string key = GetTextureKey(setting.TextureName);
            // The setting points at the atlas texture only while the particle system is built; the
            // shader then receives the original image's sub-rectangle through startUV and
            // dimensionUV.
            setting.TextureName = "Images\\ParticleImages\\bigTexture";

            startUV = atlas.GetCoord(key).StartUV;
            dimUV = atlas.GetCoord(key).DimUV;

            ExParticleSystemNode ps = new ExPointSpritePS(name, setting);
            ps.Effect.Parameters["startUV"].SetValue(startUV);
            ps.Effect.Parameters["dimensionUV"].SetValue(dimUV);

            // Puts the name back, so the loaded setting object keeps its own texture name for
            // later use.
            setting.TextureName = original;

            return ps;
        }

        string GetTextureKey(string filename)
        {
            // Returns the text after the last backslash, for example "a\\b\\c" gives "c". With no
            // backslash, LastIndexOf returns -1 and Substring(0) returns the whole name.
            int index = filename.LastIndexOf('\\');
            return filename.Substring(index + 1);
        }

        protected override void LoadInterval()
        {
            // Runs first because the sequences below wrap the inherited m_ScaleUpInv and
            // m_ScaleDownInv.
            base.LoadInterval();

            // Opening: play the initial effect, wait one interval unit, then scale up.
            m_StartInv = new ExSequence(
                 new ExFuncInterval(PlayInitEffect),
                 new ExWaitInterval(1),
                 m_ScaleUpInv);

            // Closing: sound, scale down, and only after the scale-down has run, send the clear
            // message.
            m_CloseInv = new ExSequence(
                new ExFuncInterval<SoundMan.SoundFX_Type>(ExSingleton<SoundMan>.Instance.PlaySoundFX, SoundMan.SoundFX_Type.CLOSE_MAP),
                m_ScaleDownInv,
                new ExFuncInterval(SendEnemyMapClear));
        }


        public override void Begin()
        {
            base.Begin();

            // Starts every pooled effect even though all of them are still hidden; per-frame
            // updates decide which ones show.
            for (int i = 0; i < m_listOutlineEffect.Count; ++i)
            {
                m_listOutlineEffect[i].Start();
            }

            for (int i = 0; i < m_listTriangleEffect.Count; ++i)
            {
                m_listTriangleEffect[i].Start();
            }

        }
        public override void End()
        {
            base.End();

            // Hides each effect before ending it, so none is left visible if it stays attached to
            // the render root.
            for (int i = 0; i < m_listOutlineEffect.Count; ++i)
            {
                m_listOutlineEffect[i].Hide = true;
                m_listOutlineEffect[i].End();
            }

            for (int i = 0; i < m_listTriangleEffect.Count; ++i)
            {
                m_listTriangleEffect[i].Hide = true;
                m_listTriangleEffect[i].End();
            }
        }
        protected override ExTask.ReturnType Update(GameTime time)
        {
            base.Update(time);

            // The order matters: the triangle pass reads the indices the outline pass just
            // collected and removes entries from that list.
            UpdateOutlineEffect();
            UpdateTriangleInsideEffect();

            return ExTask.ReturnType.Continue;
        }

        void UpdateOutlineEffect()
        {
            // hide all outline
            for (int i = 0; i < m_listOutlineEffect.Count; i++ )
            {
                // Starts each frame from all hidden, so edges from a previous, larger shape do not
                // linger.
                m_listOutlineEffect[i].Hide = true;
            }
            
            // check where is point
            m_OutlineIndex.Clear();
            for (int i = 0; i < m_listConvexPoint.Count; i++ )
            {
                if (m_listConvexPoint[i].GetState() == "STATE_POINT")
                {
                    m_OutlineIndex.Add(i);
                }
            }

            // With fewer than Point.MAX qualifying points, no outline is drawn. The triangle pass
            // makes the same check and draws nothing either.
            if (m_OutlineIndex.Count < Point.MAX)
            {
                return;
            }

            for (int i = 0; i < m_OutlineIndex.Count; i++ )
            {
                Int32 curr = m_OutlineIndex[i];
                // The index wraps, so the last point pairs with the first. For example, with four
                // points the edges are 0-1, 1-2, 2-3 and 3-0.
                Int32 next = (m_OutlineIndex[(i+1) % m_OutlineIndex.Count]);

                m_listOutlineEffect[i].SetPosition(m_listConvexPoint[curr].GetWorldPos(),
                                        m_listConvexPoint[next].GetWorldPos());
                m_listOutlineEffect[i].Hide = false;
            }

        }

        /// <summary>
        /// Ear clipping. It walks windows of three consecutive outline points (prev, curr, next).
        /// When a window forms an ear, it emits that triangle and removes curr. It repeats until
        /// three points remain, which form the last triangle. n points give n - 2 triangles.
        /// </summary>
        void UpdateTriangleInsideEffect()
        {
            for (int i = 0; i < m_listTriangleEffect.Count; i++)
            {
                m_listTriangleEffect[i].Hide = true;
            }

            if (m_OutlineIndex.Count < Point.MAX)
            {
                return;
            }

            Int32 triangleEffectID = 0;


            Int32 prev = 0;
            Int32 curr = 1;
            Int32 next = 2;

            while (m_OutlineIndex.Count > 3)
            {
                Vector3 p0 = m_listConvexPoint[m_OutlineIndex[prev]].GetWorldPos();
                Vector3 p1 = m_listConvexPoint[m_OutlineIndex[curr]].GetWorldPos();
                Vector3 p2 = m_listConvexPoint[m_OutlineIndex[next]].GetWorldPos();

                // The Z of this cross product gives the winding of p0, p1, p2 in the XY plane. The
                // code treats a negative Z as clockwise.
                Vector3 edgeCross = Vector3.Cross(p1 - p0, p2 - p0);

                Boolean isEar = true;

                // Only a clockwise candidate is tested against the other points; any other
                // candidate is accepted as an ear without that test.
                if (edgeCross.Z < 0) // CW
                {
                    // check any p is not only on this triangle but also on it's edge. : Another wise they have to be a diagonal.
                    Int32 item = (next + 1) % m_OutlineIndex.Count;
                    // Visits every remaining point from the one after next, around to the one just
                    // before prev, wrapping at the end of the list.
                    while (item != prev)
                    {
                        Vector3 pX = m_listConvexPoint[m_OutlineIndex[item]].GetWorldPos();
                        if (PointIsInsideCWTriangle(p0, p1, p2, pX))
                        {
                            isEar = false; 
                            break;
                        }
                        item = (item + 1) % m_OutlineIndex.Count;
                    }
                }

                if (isEar)
                {
                    m_listTriangleEffect[triangleEffectID].SetPositions(p0, p1, p2);
                    m_listTriangleEffect[triangleEffectID].Hide = false;
                    triangleEffectID++;


                    // Example with indices [a,b,c,d]: the ear (a,b,c) is drawn and b is removed,
                    // leaving [a,c,d]. The loop then stops, and (a,c,d) is drawn as the final
                    // triangle.
                    m_OutlineIndex.RemoveAt(curr);

                    prev %= m_OutlineIndex.Count;

                    
                    curr = (prev + 1) % m_OutlineIndex.Count;
                    next = (curr + 1) % m_OutlineIndex.Count;
                }
                else
                {
                    // Not an ear: slide the window one point forward and try the next corner.
                    prev = curr;
                    curr = next;
                    next = (next + 1) % m_OutlineIndex.Count;
                }
            }
            // The last three remaining points form the final triangle. This is also the only one
            // when exactly three points qualified.
            m_listTriangleEffect[triangleEffectID].SetPositions(m_listConvexPoint[m_OutlineIndex[prev]].GetWorldPos(),
                                    m_listConvexPoint[m_OutlineIndex[curr]].GetWorldPos(), m_listConvexPoint[m_OutlineIndex[next]].GetWorldPos());
            m_listTriangleEffect[triangleEffectID].Hide = false;

        }

        Boolean PointIsInsideCWTriangle(Vector3 a, Vector3 b, Vector3 c, Vector3 x)
        {
            // True only when x lies strictly inside the triangle; a point exactly on an edge gives
            // a zero Z and is not counted.
            return (Vector3.Cross(x - a, b - a).Z > 0 && 
                    Vector3.Cross(x - b, c - b).Z > 0 &&
                    Vector3.Cross(x - c, a - c).Z > 0);
        }

        protected override void OnTriangleCreate(Triangle newTriangle)
        {
            base.OnTriangleCreate(newTriangle);

            // Fires once the triangle count reaches the number of convex points minus (Point.MAX -
            // 1), and only while activated. Every triangle is then marked with SetClearMap before
            // the trapped message is sent.
            if (m_Activated && m_listTriangle.Count == (m_listConvexPoint.Count - (Point.MAX - 1)))
            {
                foreach (Triangle triangle in m_listTriangle)
                {
                    triangle.SetClearMap();
                }

                ExSingleton<ExMessenger>.Instance.Send<EnemyMap>("MSG_ENEMY_MAP_TRAPPED", this);
            }
        }

        public Triangle GetTriangle()
        {
            // Returns the first triangle; List throws ArgumentOutOfRangeException if none exist
            // yet.
            return m_listTriangle[0];
        }

        void SendEnemyMapClear()
        {
            ExSingleton<ExMessenger>.Instance.Send<EnemyMap>("MSG_ENEMY_MAP_CLEAR", this);
        }

        public void Activate()
        {
            // The flag is set before the points are activated, so OnTriangleCreate can raise the
            // trapped message from then on.
            m_Activated = true;

            foreach (ConvexPoint convPoint in m_listConvexPoint)
            {
                convPoint.Activate();
            }

            ExSingleton<ExMessenger>.Instance.Send("MSG_MAP_ACTIVATED");
        }
        public void DeActivate()
        {
            // Clearing the flag stops OnTriangleCreate from sending the trapped message.
            m_Activated = false;

            foreach (ConvexPoint convPoint in m_listConvexPoint)
            {
                convPoint.DeActivate();
            }

            ExSingleton<ExMessenger>.Instance.Send("MSG_MAP_DEACTIVATED");
        }

        protected override void AttachBoundaryEffect()
        {
            if (m_boundaryFX != null)
            {
                ExScene.Render.AttachChild(m_boundaryFX);
                // Vertex positions are set after attaching and before Start. The circle effect is
                // fetched from EffectMan and played on m_Parent, then UpdateBoundaryEffect runs
                // once.
                m_boundaryFX.SetVerticesPosition();

                m_boundaryFX.Start();
                m_Effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.BOUNDARY_CIRCLE) as BoundaryCircleFX;
                m_Effect.Play(m_Parent);

                UpdateBoundaryEffect();
            }
        }

        protected override void DetachBoundaryEffect()
        {
            if (m_boundaryFX != null)
            {
                // Reverses AttachBoundaryEffect: the line is ended and detached, then the circle
                // effect is stopped on m_Parent and the reference is dropped.
                m_boundaryFX.End();
                ExScene.Render.DetachChild(m_boundaryFX);
                
                if (m_Effect != null)
                {
                    m_Effect.Stop(m_Parent);
                    m_Effect = null;
                }
            }
        }
    }
}
