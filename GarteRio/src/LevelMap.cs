/*
 * Builds the level's playfield: the four world-edge segments, the inner wall polygon and the
 * answers other objects get over the messenger. At construction it turns the config's wall points
 * into inward-facing plane segments and records their vertices and bounding box for random
 * sampling. Begin switches the collision IDs on and registers the point-in-map, ship-death and
 * activation-check messages; End removes them. Each filled convex point triggers OnCheckActivate,
 * and once no point is empty Activate broadcasts MSG_MAP_ACTIVATED. The open sequence registers
 * the world-boundary query only after the map has scaled up, and the close sequence disables
 * collision before scaling down and sending MSG_LEVEL_CLEAR.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ExEngine;
using ExEngine.Helper;
using ExEngine.SceneGraph;

namespace GarteRio
{
    public class LevelMap : Map
    {
        private Action<Action<Vector3>> m_OnRequestPointInMap;		// 请求区域内点的回调
		private Action m_OnCheckActivate;							// 检查激活消息回调
        /// <summary>
        /// One node per edge of the world rectangle, indexed in the order SetWorldCollision walks
        /// its corners.
        /// </summary>
        private ExColNode[] m_ColWorldNode = new ExColNode[4];		// 世界边缘的碰撞结点
        /// <summary>
        /// Rebuilt from m_Content.LIST_POINTS each time SetWallCollision runs; the list is cleared
        /// first, so nodes do not pile up.
        /// </summary>
        private List<ExColNode> m_ColWallNode = new List<ExColNode>();	// 围墙的碰撞结点
        // 供地图内随机点的使用
        private List<Vector2> m_WallVertices = new List<Vector2>();		// 内墙上点
        /// <summary>
        /// Together with m_WallMax this forms the axis-aligned box around the wall vertices, from
        /// which GetRandomPointInWall draws its candidates.
        /// </summary>
        private Vector2 m_WallMin;                                      // 内墙最小坐标
        private Vector2 m_WallMax;                                      // 内墙最大坐标

        /// <summary>
        /// Registered only by RegisterReqWorldMsg near the end of the open sequence, and removed in
        /// End.
        /// </summary>
        private Action<Action<ExColNode[]>> m_OnReqWorldBoundary;        // 请求世界边缘回调

        public LevelMap(string xml, bool test)
            : base(ExScene.Render, xml, test)
        {
            // 设置碰撞
            SetCollision();

            // 请求世界边缘回调
            m_OnReqWorldBoundary = new Action<Action<ExColNode[]>>(OnReqWorldBoundary);

            // Built once so that the Register in Begin and the UnRegister in End use the same
            // delegate.
            m_OnCheckActivate = new Action(OnCheckActivate);
        }

        /// <summary>
        /// 返回世界的边缘信息
        /// </summary>
        private void OnReqWorldBoundary(Action<ExColNode[]> action)
        {
            // Hands over the array itself, so the receiver sees these very nodes, not copies.
            action.Invoke(m_ColWorldNode);
        }

        /// <summary>
        /// 载入动画
        /// </summary>
        protected override void LoadInterval()
        {
            // 基类的动画
            base.LoadInterval();

            // 开局动画
            m_StartInv = new ExSequence(
                // 开场特效
                new ExFuncInterval(PlayInitEffect),

                new ExWaitInterval(1),

                // 地图放大
                new ExFuncInterval<SoundMan.SoundFX_Type>(ExSingleton<SoundMan>.Instance.PlaySoundFX, SoundMan.SoundFX_Type.MAP_ENLARGE),
                m_ScaleUpInv,

                // 开始游戏
                new ExFuncInterval(RegisterReqWorldMsg),
                new ExFuncInterval(PlayLevelStartEffect),
                new ExFuncInterval(SendMapExtendedMsg)
            );

            // 结束动画
            m_CloseInv = new ExSequence(
                new ExFuncInterval<bool>(EnableCollision, false),
                // 地图缩小
                new ExFuncInterval<SoundMan.SoundFX_Type>(ExSingleton<SoundMan>.Instance.PlaySoundFX, SoundMan.SoundFX_Type.CLOSE_MAP),
                m_ScaleDownInv,

                // 关卡胜利
                new ExFuncInterval(SendLevelClear)
            );
        }

        /// <summary>
        /// 载入回调
        /// </summary>
        protected override void LoadAction()
        {
            // 基类的回调
            base.LoadAction();

            // Registered under MSG_REQ_POINT_IN_MAP in Begin.
            m_OnRequestPointInMap = new Action<Action<Vector3>>(OnRequestPointInMap);
        }

        /// <summary>
        /// 地图激活消息回调
        /// </summary>
        private void OnRequestMapActivated(Action<bool> action)
        {
            // Reports the current activation flag to the caller's callback.
            action(m_Activated);
        }

        /// <summary>
        /// 获取内墙的随机点回调。包括内墙线上的点
        /// </summary>
        private void OnRequestPointInMap(Action<Vector3> action)
        {
            // Samples are drawn again until GetRandomPointInWall reports a point inside the wall
            // polygon.
            Vector3 point;
            // Each try draws a point in the wall's bounding box and keeps it only if it lies
            // inside the wall polygon.
            while (!GetRandomPointInWall(out point))
            {
            }
            // The callback gets a point with Z set to 0, in the wall's scaled coordinates.
            action(point);
        }

        /// <summary>
        /// 开始介绍关卡
        /// </summary>
        private void PlayLevelStartEffect()
        {
            // Taken from the effect manager and played at once; it is triggered after the scale-up
            // has finished.
            LevelStartEffect effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.LEVEL_START) as LevelStartEffect;
            effect.Play();
        }

        /// <summary>
        /// 发送地图已放大消息
        /// </summary>
        private void SendMapExtendedMsg()
        {
            // 地图已放大
            ExSingleton<ExMessenger>.Instance.Send("MSG_MAP_EXTENEDED");
        }

        // 碰撞设置
        private void SetCollision()
        {
            // World edges come first, then the inner wall; both only build and attach nodes, and
            // collision IDs are added later by EnableCollision.
            SetWorldCollision();
            SetWallCollision();
        }

        /// <summary>
        /// 设置世界的边缘碰撞
        /// </summary>
        private void SetWorldCollision()
        {
            List<Vector3> listWorld = new List<Vector3>(4);
            // Corners go top-left, bottom-left, bottom-right, top-right, assuming Y points up, so
            // each edge's normal faces the centre of the world.
            listWorld.Add(new Vector3(-Config.WORLD_WIDTH / 2f, Config.WORLD_HEIGHT / 2f, 0));
            listWorld.Add(new Vector3(-Config.WORLD_WIDTH / 2f, -Config.WORLD_HEIGHT / 2f, 0));
            listWorld.Add(new Vector3(Config.WORLD_WIDTH / 2f, -Config.WORLD_HEIGHT / 2f, 0));
            listWorld.Add(new Vector3(Config.WORLD_WIDTH / 2f, Config.WORLD_HEIGHT / 2f, 0));

            // 设置世界边缘碰撞
            for (int i = 0; i != listWorld.Count; ++i)
            {
                Vector3 point1 = listWorld[i];
                // The modulo closes the rectangle: for i = 3 the edge runs from the top-right
                // corner back to the top-left corner.
                Vector3 point2 = listWorld[(i + 1) % listWorld.Count];

                // UnitZ crossed with the edge direction turns the edge 90 degrees; for the left
                // edge, running from (-w/2, h/2) to (-w/2, -h/2), the direction is (0, -h, 0) and
                // the result is (h, 0, 0), which normalizes to (1, 0, 0), pointing inward.
                Vector3 norm = Vector3.Cross(Vector3.UnitZ, point2 - point1);
                norm.Normalize();
                m_ColWorldNode[i] = new ExColNode("colWorldNode" + i);
                m_ColWorldNode[i].SetColSolid(new ExColPlaneSegment("colWorldPlaneSegment" + i, point1, point2, norm));
                m_Root.AttachChild(m_ColWorldNode[i]);
            }
        }

        /// <summary>
        /// 设置内墙的碰撞
        /// </summary>
        private void SetWallCollision()
        {
            // 清除记录的内墙点
            m_WallVertices.Clear();
            // The box starts inverted, so the first vertex sets both bounds and each later vertex
            // can only widen them.
            m_WallMin.X = float.MaxValue;
            m_WallMin.Y = float.MaxValue;
            m_WallMax.X = float.MinValue;
            m_WallMax.Y = float.MinValue;

            // 内墙集合点
            m_ColWallNode.Clear();
            for (int i = 0; i != m_Content.LIST_POINTS.Count; ++i)
            {
                Vector3 point1 = GetScaledPosition(m_Content.LIST_POINTS[i].Pos);
                // The modulo joins the last config point back to the first, closing the wall
                // polygon with one segment per point.
                Vector3 point2 = GetScaledPosition(m_Content.LIST_POINTS[(i + 1) % m_Content.LIST_POINTS.Count].Pos);
                Vector3 norm = Vector3.Cross(Vector3.UnitZ, point2 - point1);
                norm.Normalize();
                ExColNode colWallNode = new ExColNode("colWallNode" + i);
                colWallNode.SetColSolid(new ExColPlaneSegment("colWallPlaneSegment" + i, point1, point2, norm));
                m_ColWallNode.Add(colWallNode);
                m_Root.AttachChild(colWallNode);

                // 记录内墙点
                m_WallVertices.Add(new Vector2(point1.X, point1.Y));
                // 设置最大最小值
                if (point1.X < m_WallMin.X)
                {
                    // Only point1 of each segment is recorded, so every vertex enters
                    // m_WallVertices and the bounding box exactly once.
                    m_WallMin.X = point1.X;
                }
                if (point1.X > m_WallMax.X)
                {
                    m_WallMax.X = point1.X;
                }
                if (point1.Y < m_WallMin.Y)
                {
                    m_WallMin.Y = point1.Y;
                }
                if (point1.Y > m_WallMax.Y)
                {
                    m_WallMax.Y = point1.Y;
                }
            }
        }

        /// <summary>
        /// 获取围墙内任意一点
        /// </summary>
        public bool GetRandomPointInWall(out Vector3 point)
        {
            point = new Vector3();
            // X and Y are drawn on their own ranges within the bounding box, so for a
            // non-rectangular wall many draws fall outside the polygon and are rejected.
            point.X = ExMathHelper.Random(m_WallMin.X, m_WallMax.X);
            point.Y = ExMathHelper.Random(m_WallMin.Y, m_WallMax.Y);
            point.Z = 0;

            // The polygon test runs against the recorded vertices in config order.
            return ExMathHelper.PointInPolygon2D(new Vector2(point.X, point.Y), m_WallVertices);
        }

        /// <summary>
        /// 地图碰撞检测开关
        /// </summary>
        private void EnableCollision(bool bEnable)
        {
            // Both branches go over the same nodes with the same IDs, so disabling undoes exactly
            // what enabling added.
            if (bEnable) // 开启碰撞
            {
                // 世界边缘的碰撞体都属于地图ID
                for (int i = 0; i < m_ColWorldNode.Length; ++i)
                {
                    // 地图碰撞检测
                    m_ColWorldNode[i].AddIntoID(0);
                    // 光子能量发出范围碰撞
                    m_ColWorldNode[i].AddIntoID(8);
                }
                // 内墙的碰撞体属于地图ID和内墙ID
                for (int i = 0; i < m_ColWallNode.Count; ++i)
                {
                    // 地图碰撞检测
                    m_ColWallNode[i].AddIntoID(0);
                    // 内墙碰撞检测
                    m_ColWallNode[i].AddIntoID(13);
                }
            }
            else // 关闭碰撞
            {
                // Called from End and as the first step of the close sequence, so the walls stop
                // colliding before the map shrinks.
                for (int i = 0; i < m_ColWorldNode.Length; ++i)
                {
                    // 地图碰撞检测
                    m_ColWorldNode[i].RemoveIntoID(0);
                    // 光子能量发出范围碰撞
                    m_ColWorldNode[i].RemoveIntoID(8);
                }
                // 内墙的碰撞体属于地图ID和内墙ID
                for (int i = 0; i < m_ColWallNode.Count; ++i)
                {
                    // 地图碰撞检测
                    m_ColWallNode[i].RemoveIntoID(0);
                    // 内墙碰撞检测
                    m_ColWallNode[i].RemoveIntoID(13);
                }
            }
        }

        /// <summary>
        /// 注册获取世界边界的回调
        /// </summary>
        private void RegisterReqWorldMsg()
        {
            // 世界边界位置查询回调
            ExSingleton<ExMessenger>.Instance.Register<Action<ExColNode[]>>("MSG_REQ_WORLD_BOUNDARY", m_OnReqWorldBoundary);
        }

        /// <summary>
        /// 开始关卡时，地图的操作
        /// </summary>
        public override void Begin()
        {
            // Collision and the message handlers go live only here; the world-boundary query waits
            // for the open sequence.
            base.Begin();

            // 开启碰撞检测
            EnableCollision(true);

            // 飞船死亡消息
            ExSingleton<ExMessenger>.Instance.Register("MSG_SHIP_DIE", m_OnShipDie);
            // 请求区域内点的消息
            ExSingleton<ExMessenger>.Instance.Register<Action<Vector3>>("MSG_REQ_POINT_IN_MAP", m_OnRequestPointInMap);
			// 检查激活消息
			ExSingleton<ExMessenger>.Instance.Register("MSG_MAP_CHECK_ACTIVATE", m_OnCheckActivate);
        }

        /// <summary>
        /// 关卡结束时，地图的操作
        /// </summary>
        public void End()
        {
            // Unregisters every handler that Begin and RegisterReqWorldMsg registered, then
            // removes the collision IDs that Begin added.
            base.End();

            // 飞船死亡消息
            ExSingleton<ExMessenger>.Instance.UnRegister("MSG_SHIP_DIE", m_OnShipDie);
            // 世界边界位置查询回调
            ExSingleton<ExMessenger>.Instance.UnRegister<Action<ExColNode[]>>("MSG_REQ_WORLD_BOUNDARY", m_OnReqWorldBoundary);
            // 请求区域内点的消息
            ExSingleton<ExMessenger>.Instance.UnRegister<Action<Vector3>>("MSG_REQ_POINT_IN_MAP", m_OnRequestPointInMap);
			// 检查激活消息
			ExSingleton<ExMessenger>.Instance.UnRegister("MSG_MAP_CHECK_ACTIVATE", m_OnCheckActivate);

            // 关闭碰撞检测
            EnableCollision(false);
        }

        protected override void OnTriangleCreate(Triangle newTriangle)
        {
            // The base handles the new triangle; the check below then runs only once the map has
            // been activated.
            base.OnTriangleCreate(newTriangle);

            // 判断成功时
            if (m_Activated && m_listTriangle.Count == m_listConvexPoint.Count - Point.MAX + 1)
            {
                // Once the condition holds, every triangle is marked by SetClearMap.
                foreach (var triangle in m_listTriangle)
                {
                    triangle.SetClearMap();
                }
            }
        }

        /// <summary>
        /// 检查激活
        /// </summary>
        public void OnCheckActivate()
        {
            // 检查地图内是否还有空白的凹点
            for (int i = 0; i < m_listConvexPoint.Count; ++i)
            {
                // A single empty point is enough to return; the map stays inactive until a later
                // MSG_MAP_CHECK_ACTIVATE finds none.
                if (m_listConvexPoint[i].GetState() == "STATE_EMPTY")
                {
                    return;
                }
            }

            // Reached when every point is non-empty, which includes a map whose list holds no
            // points at all.
            Activate();
        }

        /// <summary>
        /// 地图完美激活
        /// </summary>
        private void Activate()
        {
            // 激活地图
            m_Activated = true;

            // 激活所有凹点
            for (int i = 0; i != m_listConvexPoint.Count; ++i)
            {
                // Every point is activated, whatever its current state.
                m_listConvexPoint[i].Activate();
            }

            // 地图激活消息
            ExSingleton<ExMessenger>.Instance.Send("MSG_MAP_ACTIVATED");
            // 音效
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.CONVEX_POINT_ACTIVATED);
            // 效果
            CloseMapEffect closeMapEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.CLOSE_MAP) as CloseMapEffect;
            // Played right after the activation message, so CPItems that are not eaten have
            // already been told to die.
            closeMapEffect.Play();
            // 声效
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MAP_ACTIVATED);
        }

        /// <summary>
        /// 地图完成后发送关卡胜利
        /// </summary>
        private void SendLevelClear()
        {
            // Sent as the last step of the close sequence, after the scale-down interval has run.
            ExSingleton<ExMessenger>.Instance.Send("MSG_LEVEL_CLEAR");
        }
    }
}
