/*
 * Builds a level boundary from content-defined points, shows it under a parent node, and tracks
 * player triangles whose points all sit on convex corner points. Each constructor first loads or
 * takes the point lists. Init then creates the frame task, handlers, boundary line effect and
 * point-move intervals, which all read those lists, so loading must come first. Begin attaches the
 * root, collapses every point to its Center, plays the start sequence, and subscribes the handlers
 * and frame task. End reverses each step and clears tracked triangles, and the triangle handlers
 * act only while m_Activated is true.
 */
using ExEngine;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace GarteRio
{
    public class Map
    {
        public const float WAIT_TIME = 1.0f;
        /// <summary>
        /// This is the duration of m_ScaleUpInv, in which each point travels from its Center back
        /// to its loaded position.
        /// </summary>
        public const float EXTEND_TIME = 0.3f;
        public const float START_EFFECT_TIME = 2.0f;

        protected MapContent m_Content;
        protected List<MapPoint> m_listMapPoint;
        protected List<ConvexPoint> m_listConvexPoint;
        protected List<Triangle> m_listTriangle;
        protected ExNode m_Parent;
        protected ExNode m_Root;

        protected ExParallel m_ScaleUpInv;
        protected ExParallel m_ScaleDownInv;
        protected ExSequence m_StartInv;
        protected ExSequence m_CloseInv;

        /// <summary>
        /// Gate for the triangle handlers. Begin sets it false, and while it is false the create,
        /// shrink, broken and eaten messages change nothing.
        /// </summary>
        protected bool m_Activated;

        /// <summary>
        /// Handlers are kept in fields so that Begin and End register and unregister the same
        /// delegate instances with the messenger.
        /// </summary>
        protected System.Action<System.Action<List<ConvexPoint>>> m_OnRequestConvexPointList;
        protected System.Action<Triangle> m_OnTriangleCreate;
        protected System.Action<Triangle> m_OnTriangleShrink;
        protected System.Action<Triangle> m_OnTriangleBroken;
        protected System.Action<Triangle, ExColNode> m_OnTriangleEaten;
        protected System.Action m_OnShipDie;

        protected ExTask.TASK m_Update;
        protected BoundaryFX m_boundaryFX;
        protected BoundaryCircleFX m_Effect;

        public ExNode Root
        {
            get { return m_Root; }
        }

        public int ConvexPointCount
        {
            get { return m_listConvexPoint.Count; }
        }

        public bool IsActivated
        {
            get { return m_Activated; }
        }

        /// <summary>
        /// Maps content coordinates, where 1 reaches half the level size, to world space centered
        /// on the origin. For example, (1, -0.5) becomes (LEVEL_WIDTH/2, -LEVEL_HEIGHT/4, 0), and Z
        /// is always set to 0.
        /// </summary>
        public static Vector3 GetScaledPosition(Vector3 pos)
        {
            return new Vector3(
                pos.X * Config.LEVEL_WIDTH / 2.0f,
                pos.Y * Config.LEVEL_HEIGHT / 2.0f,
                0.0f);
        }

        public Map(ExNode parent, string contentFile, bool test)
        {
            // Test content is loaded straight from a file under the Test folder; otherwise the
            // content manager resolves the name.
            if (test)
            {
                // test일때만 /를 사용하고 나머지는 일정하게 지역화해서 패스 처리.
                m_Content = ExSingleton<ExContent>.Instance.LoadFromFile<MapContent>(@"Test\" + contentFile);
            }
            else
            {
                m_Content = ExSingleton<ExContent>.Instance.Load<MapContent>(contentFile);
            }

            LoadModel(parent);
            
            Init();
        }

        /// <summary>
        /// Takes already-built point lists instead of content. The list references are stored as
        /// given and m_Content is never assigned.
        /// </summary>
        protected Map(ExNode parent, List<MapPoint> listMapPoint, List<ConvexPoint> listConvexPoint)
        {
            LoadModel(parent, listMapPoint, listConvexPoint);
            Init();
        }

        private void Init()
        {
            m_Update = new ExTask.TASK(Update);
            m_listTriangle = new List<Triangle>(User.MAX_LEVEL);
            LoadAction();
            LoadBoundaryEffect();
            LoadInterval();
        }

        protected virtual void LoadAction()
        {
            m_OnRequestConvexPointList = OnRequestConvexPointList;
            m_OnTriangleCreate = OnTriangleCreate;
            m_OnTriangleShrink = OnTriangleShrink;
            m_OnTriangleBroken = OnTriangleBroken;
            m_OnTriangleEaten = OnTriangleEaten;
            m_OnShipDie = OnShipDie;
        }

        protected void LoadModel(ExNode parent)
        {
            m_Parent = parent;

            m_Root = new ExNode("MapRootNode");

            m_listMapPoint = new List<MapPoint>(m_Content.NUM_POINTS);
            // The capacity is only a starting size; the list grows past it if the content marks
            // more points as convex.
            m_listConvexPoint = new List<ConvexPoint>(User.MAX_LEVEL + Point.MAX - 1);

            for (int idx = 0; idx < m_Content.LIST_POINTS.Count; ++idx)
            {
                MapContent.Point pointData = m_Content.LIST_POINTS[idx];
                MapPoint newPoint = null;
                // Convex points go into both lists, so m_listMapPoint keeps the full boundary
                // order while m_listConvexPoint holds just the corners.
                if (pointData.IsConvex)
                {
                    newPoint = new ConvexPoint(
                        m_Root,
                        GetScaledPosition(pointData.Pos),
                        Vector3.Zero);
                    m_listConvexPoint.Add(newPoint as ConvexPoint);
                }
                else
                {
                    newPoint = new MapPoint(
                        m_Root,
                        GetScaledPosition(pointData.Pos),
                        Vector3.Zero);
                }
                m_listMapPoint.Add(newPoint);
            }
        }

        protected void LoadModel(ExNode parent, List<MapPoint> listMapPoint, List<ConvexPoint> listConvexPoint)
        {
            m_Parent = parent;

            m_Root = new ExNode("MapRootNode");

            m_listMapPoint = listMapPoint;
            m_listConvexPoint = listConvexPoint;
        }

        protected virtual void LoadBoundaryEffect()
        {
            // With no points, no boundary effect is created. Every later effect call checks for
            // null and then does nothing.
            if (m_listMapPoint.Count > 0)
            {
                m_boundaryFX = new BoundaryFX(m_listMapPoint,
                    @"Images\ParticleImages\level_boundaryLine",
                    3.0f);
            }
        }

        /// <summary>
        /// Both parallels capture each point's local position at load time. They move between
        /// Center and that stored position even if the points are moved later.
        /// </summary>
        protected virtual void LoadInterval()
        {
            m_ScaleUpInv = new ExParallel();
            for (int idx = 0; idx != m_listMapPoint.Count; ++idx) {
                var pos_back = new ExPosInterval(m_listMapPoint[idx].Root, EXTEND_TIME, m_listMapPoint[idx].Center, m_listMapPoint[idx].GetLocalPos());
                m_ScaleUpInv.Add(pos_back);
            }

            m_ScaleDownInv = new ExParallel();
            for (int idx = 0; idx != m_listMapPoint.Count; ++idx) {
                //--축소중..
                var pos_back = new ExPosInterval(m_listMapPoint[idx].Root, Triangle.SHRINK_TIME, m_listMapPoint[idx].GetLocalPos(), m_listMapPoint[idx].Center);
                m_ScaleDownInv.Add(pos_back);
            }
        }

        public virtual void Begin()
        {
            Show(true);
            // Points start collapsed at their Center, which is the position m_ScaleUpInv expands
            // from.
            ResetMapPoints();
            m_StartInv.Play();
            m_Activated = false;
            AttachBoundaryEffect();
            for( int idx = 0; idx < m_listConvexPoint.Count; ++idx)
            {
                m_listConvexPoint[idx].Begin();
            }

            // 이벤트 핸들 등록.
            ExSingleton<ExMessenger>.Instance.Register<System.Action<List<ConvexPoint>>>("MSG_REQ_CONVEX_POINT_LIST", m_OnRequestConvexPointList);
            ExSingleton<ExMessenger>.Instance.Register<Triangle>("MSG_TRIANGLE_CREATE", m_OnTriangleCreate);
            ExSingleton<ExMessenger>.Instance.Register<Triangle>("MSG_TRIANGLE_SHRINK", m_OnTriangleShrink);
            ExSingleton<ExMessenger>.Instance.Register<Triangle>("MSG_TRIANGLE_BROKEN", m_OnTriangleBroken);
            ExSingleton<ExMessenger>.Instance.Register<Triangle, ExColNode>("MSG_TRIANGLE_EATEN", m_OnTriangleEaten);
            ExSingleton<ExMessenger>.Instance.Register("MSG_SHIP_DIE", m_OnShipDie);
            // From here Update runs each frame to keep the boundary line matched to the moving
            // points, until End unregisters it.
            ExSingleton<ExTask>.Instance.Register(m_Update);
        }

        public virtual void End()
        {
            Show(false);
            m_ScaleUpInv.Stop();
            m_ScaleDownInv.Stop();
            m_StartInv.Stop();
            m_CloseInv.Stop();
            DetachBoundaryEffect();
            for (int idx = 0; idx < m_listConvexPoint.Count; ++idx)
            {
                m_listConvexPoint[idx].End();
            }
            // Tracked triangles are dropped so that the next Begin starts with none.
            m_listTriangle.Clear();

            // 이벤트 핸들 해제
            ExSingleton<ExMessenger>.Instance.UnRegister<System.Action<List<ConvexPoint>>>("MSG_REQ_CONVEX_POINT_LIST", m_OnRequestConvexPointList);
            ExSingleton<ExMessenger>.Instance.UnRegister<Triangle>("MSG_TRIANGLE_CREATE", m_OnTriangleCreate);
            ExSingleton<ExMessenger>.Instance.UnRegister<Triangle>("MSG_TRIANGLE_SHRINK", m_OnTriangleShrink);
            ExSingleton<ExMessenger>.Instance.UnRegister<Triangle>("MSG_TRIANGLE_BROKEN", m_OnTriangleBroken);
            ExSingleton<ExMessenger>.Instance.UnRegister<Triangle, ExColNode>("MSG_TRIANGLE_EATEN", m_OnTriangleEaten);
            ExSingleton<ExMessenger>.Instance.UnRegister("MSG_SHIP_DIE", m_OnShipDie);
            ExSingleton<ExTask>.Instance.UnRegister(m_Update);
        }

        public void EndTip(bool immediately)
        {
            for (int idx = 0; idx < m_listConvexPoint.Count; ++idx)
            {
                m_listConvexPoint[idx].EndTip(immediately);
            }
        }

        private void ResetMapPoints()
        {
            for (int idx = 0; idx != m_listMapPoint.Count; ++idx)
            {
                m_listMapPoint[idx].Root.SetLocalTranslate(m_listMapPoint[idx].Center);
            }
        }

        // 핸들러 정의.
        //--------------------------------
        private void OnRequestConvexPointList(System.Action<List<ConvexPoint>> action) {
            // Answers a list request by handing the live convex point list to the caller's
            // callback, so the caller receives the list itself.
            action(m_listConvexPoint);
        }

        protected void PlayInitEffect() {
            for (int idx = 0; idx < m_listConvexPoint.Count; ++idx)
            {
                m_listConvexPoint[idx].PlayInitEffect();
            }
        }

        private void Show(bool bShow) {
            if (bShow) {
                m_Parent.AttachChild(m_Root);
            } else {
                m_Parent.DetachChild(m_Root);
            }
        }

        protected virtual void AttachBoundaryEffect() {
            if (m_boundaryFX != null)
            {
                ExScene.Render.AttachChild(m_boundaryFX);
                m_boundaryFX.SetVerticesPosition();
                m_boundaryFX.Start();

                // The circle effect is fetched anew on each attach; DetachBoundaryEffect stops it
                // and clears the field.
                m_Effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.BOUNDARY_CIRCLE) as BoundaryCircleFX;
                m_Effect.Play(ExScene.Render);
                UpdateBoundaryEffect();
            }
        }

        protected virtual void DetachBoundaryEffect()
        {
            if (m_boundaryFX != null)
            {
                m_boundaryFX.End();
                ExScene.Render.DetachChild(m_boundaryFX);

                if (m_Effect != null)
                {
                    m_Effect.Stop(ExScene.Render);
                    m_Effect = null;
                }
            }
        }

        protected virtual void OnTriangleCreate(Triangle newTriangle) {
            // A triangle is tracked only when every one of its points sits on a convex point. At
            // the first point that does not, the convex points the triangle does touch are reset
            // and it is not tracked.
            if (m_Activated)
            {
                for (int idxPoint = 0; idxPoint < newTriangle.ListPoint.Count; ++idxPoint)
                {
                    if (newTriangle.ListPoint[idxPoint].IsOnConvexPoint == false)
                    {
                        ResetConvexPointState(newTriangle);
                        return;
                    }
                }

                m_listTriangle.Add(newTriangle);
            }
        }

        /// <summary>
        /// A broken triangle, like an eaten one, is handled exactly as a shrinking one; the eaten
        /// handler ignores the colliding node.
        /// </summary>
        private void OnTriangleBroken(Triangle triangle)
        {
            OnTriangleShrink(triangle);
        }

        private void OnTriangleEaten(Triangle triangle, ExColNode colNode)
        {
            OnTriangleShrink(triangle);
        }

        // 타원이 축소가 되어 playerInit상태에 빠질 경우 처리
        private void OnTriangleShrink(Triangle triangle)
        {
            if (m_Activated) 
            {
                // A triangle flagged as clearing the map starts the close sequence. The status
                // check keeps repeated messages from restarting it while it plays.
                if (triangle.IsClearMap)
                {
                    if (m_CloseInv.GetStatus() == ExInterval.Status.Stop)
                    {
                        m_CloseInv.Play();
                    }
                }
                else
                {
                    // Otherwise the triangle stops being tracked and its convex points are freed.
                    // Remove does nothing if the triangle was never tracked, but the reset still
                    // runs.
                    m_listTriangle.Remove(triangle);
                    ResetConvexPointState(triangle);
                }
            }
        }

        // 죽는 함수
        protected virtual void OnShipDie()
        {
            // Only the tracking list is cleared; convex point states are left as they are.
            m_listTriangle.Clear();
        }

        private void ResetConvexPointState(Triangle triangle)
        {
            for (int idx = 0; idx < triangle.ListPoint.Count; ++idx)
            {
                Point point = triangle.ListPoint[idx];
                if (point.IsOnConvexPoint)
                {
                    point.ResetConvexPoint();
                }
            }
        }

        protected virtual ExTask.ReturnType Update(GameTime time)
        {
            UpdateBoundaryEffect();

            // Returns Continue on every call, so this method never asks the task to stop.
            return ExTask.ReturnType.Continue;
        }

        protected void UpdateBoundaryEffect()
        {
            if (m_boundaryFX != null)
            {
                // Only the line effect follows the points; the circle effect is not repositioned
                // here.
                m_boundaryFX.SetVerticesPosition(m_listMapPoint);
            }
        }
    }
}
