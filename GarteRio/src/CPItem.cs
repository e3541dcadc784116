/*
 * Runs one collectible that waits on the map, fades, and dies unless a ship touches it, in which
 * case it flies into an empty convex point and fills it. Init builds the timed sequences, the
 * collision sphere and the message delegates once; Begin then reuses them for each placement and
 * starts the item in STATE_STAY, and End undoes what Begin and the flight set up. A touch moves
 * the FSM to STATE_EATEN, which claims a target point in the static ListCPFilled, flies there and
 * calls FillConvexPoint before End. That list is shared by every CPItem, so two items never fly to
 * the same point at once.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ExEngine;

namespace GarteRio
{
    public class CPItem : Item
    {
        // 状态
        private const string STATE_STAY = "STATE_STAY";
        /// <summary>
        /// STATE_DIE, which ends the item, is not declared here and is reached both from the wait
        /// sequence and from the eaten path.
        /// </summary>
        private const string STATE_EATEN = "STATE_EATEN";
        private const string STATE_FADEOUT = "STATE_FADEOUT";

        // 飞行时间
        private const float FLY_TIME = 2f;
        /// <summary>
        /// Fly divides the distance to the target by this to get the flight time, so a point 250
        /// units away takes 2.5; FLY_TIME only seeds the position interval until Fly overwrites its
        /// Time.
        /// </summary>
        private const float FLY_VEL = 100f;

        // 配置
        private static CPItemContent m_Content;

        // 碰撞
        private ExColNode m_ColNode;				// 碰撞结点
        /// <summary>
        /// Held as a field so that EnableCollision can add the same delegate each time the item is
        /// placed.
        /// </summary>
        private ExColCallBack m_EnergyShipCallback;	// 回调

        // 行为
        private ExSequence m_WaitInv;			// 等待序列
        private ExSequence m_FlyInv;			// 飞行动画

        // 目标凹点
        private ConvexPoint m_ConvexPoint;      // 目标凹点
        /// <summary>
        /// A point is added when an item claims it and removed when the item fills it or ends, so
        /// while an item is flying the point stays out of other items' searches.
        /// </summary>
        private static List<ConvexPoint> ListCPFilled = new List<ConvexPoint>();    // 正在被飞行的凹点
        /// <summary>
        /// Replaced by whatever list OnUpdateConvexPointList receives; SetConvexPoint reads it
        /// right after sending its request.
        /// </summary>
        private List<ConvexPoint> m_listConvexPoint;                        // 地图内凹点列表
        private Action<List<ConvexPoint>> m_OnUpdateConvexPointList;        // 地图内凹点列表回调
        private Action m_OnMapActivated;    // 地图激活消息回调

        // 效果
        private ParticleEffect m_StayEffect;	// 停留效果
        private ParticleEffect m_FlyEffect;		// 飞行尾气效果

        // 模型
        private PulsatingBubbles m_Model;
        /// <summary>
        ///  载入配置文件
        /// </summary>
        public static void LoadConfig()
        {
            // Must run before any item is created or POOL_COUNT is read, since both read
            // m_Content.
            m_Content = ExSingleton<ExContent>.Instance.Load<CPItemContent>("Config\\CPItem");
        }
        /// <summary>
        /// Reads the loaded config, so it fails if LoadConfig has not been called.
        /// </summary>
        public static int POOL_COUNT { get { return m_Content.POOL_COUNT; } }

        /// <summary>
        /// 初始化
        /// </summary>
        public override void Init()
        {
            // The base call has to provide m_FSM and m_Root first, because the wait sequence binds
            // m_FSM.SetState and the collision node attaches to m_Root.
            base.Init();

            // The wait sequence switches to STATE_FADEOUT after LIFE_TIME minus FADEOUT_TIME and
            // to STATE_DIE after FADEOUT_TIME more; with LIFE_TIME 10 and FADEOUT_TIME 3, fading
            // starts at 7 and death comes at 10.
            LoadInterval();
            SetCollision();
            // The delegates are built once so Register and UnRegister in Begin and End get the
            // same instance each time.
            LoadAction();
        }

        /// <summary>
        /// 载入模型
        /// </summary>
        protected override void LoadModel()
        {
            base.LoadModel();
            m_Model = new PulsatingBubbles(m_Root);
            // Offset and scale come from config and are applied relative to m_Root, so the model
            // moves with the item.
            m_Model.SetPosition(m_Content.TRANSLATION);
            m_Model.SetScale(m_Content.SCALE);
        }

        /// <summary>
        /// 状态机
        /// </summary>
        protected override void LoadFSM()
        {
            base.LoadFSM();

            m_FSM.AddState(STATE_STAY, EnterStay, UpdateStay, LeaveStay);
            m_FSM.AddState(STATE_EATEN, EnterEaten, UpdateEaten, LeaveEaten);
            m_FSM.AddState(STATE_FADEOUT, EnterFadeOut, UpdateFadeOut, LeaveFadeOut);
        }

        /// <summary>
        /// 提示效果
        /// </summary>
        protected override void LoadTip()
        {
            m_Tip = new ItemTip(m_Root, TutorialTip.DEFAULT_TIP_SCALE, TutorialTip.DEFAULT_TIP_POS, Item.Type.CP, "TouchMe");
        }

        /// <summary>
        /// 设置碰撞
        /// </summary>
        private void SetCollision()
        {
            // 碰撞体
            m_ColNode = new ExColNode("EnergyColNode");
            // The sphere's centre and radius come from config; the node is attached to m_Root so
            // the sphere follows the item.
            m_ColNode.SetColSolid(new ExColSphere("EnergyColSphere", m_Content.CENTER, m_Content.RADIUS));
            m_EnergyShipCallback = new ExColCallBack(OnColShip);
            m_Root.AttachChild(m_ColNode);
        }

        /// <summary>
        /// 设置动画
        /// </summary>
        private void LoadInterval()
        {
            // 原地等待消亡
            m_WaitInv = new ExSequence(
                // 等待消失，开始闪烁
                new ExWaitInterval(m_Content.LIFE_TIME - m_Content.FADEOUT_TIME),
                // 进入消失状态
                new ExFuncInterval<string>(m_FSM.SetState, STATE_FADEOUT),
                // 闪烁的动画
                new ExWaitInterval(m_Content.FADEOUT_TIME),
                // 结束死亡
                new ExFuncInterval<string>(m_FSM.SetState, STATE_DIE)
            );

            // 飞向凹点
            m_FlyInv = new ExSequence(
                // 飞向目的地
                new ExPosInterval(m_Root, FLY_TIME, Vector3.Zero, Vector3.Zero),
                // 凹点激活
                new ExFuncInterval(FillConvexPoint),
                // 飞行完成
                new ExFuncInterval(End)
            );
        }

        /// <summary>
        /// 设置回调
        /// </summary>
        private void LoadAction()
        {
            // OnUpdateConvexPointList is the reply target passed with MSG_REQ_CONVEX_POINT_LIST.
            m_OnUpdateConvexPointList = new System.Action<List<ConvexPoint>>(OnUpdateConvexPointList);
            m_OnMapActivated = new System.Action(OnMapActivated);
        }

        /// <summary>
        /// 位置安排
        /// </summary>
        public override void Begin(Vector3 pos)
        {
            base.Begin(pos);

            // Clears any target left from an earlier use of this pooled item, so End does not
            // release a point this use never claimed.
            m_ConvexPoint = null;

            // Resets the sphere's stored previous position after the base call has placed the
            // item.
            m_ColNode.ColSolid.InvalidatePreviousPosition();

            // 开始模型更新
            m_Model.Start(m_Content.TEXTURE);

            EnableCollision(true);

            // Entering STATE_STAY starts the wait sequence, so the lifetime counts from this call.
            m_FSM.SetState(STATE_STAY);

            // Paired with the UnRegister in End; while registered, a map activation kills the item
            // unless it is already eaten.
            ExSingleton<ExMessenger>.Instance.Register("MSG_MAP_ACTIVATED", m_OnMapActivated);
        }

        /// <summary>
        /// 销毁
        /// </summary>
        public override void End()
        {
            base.End();

            // Non-null here only if the item ends mid-flight, because FillConvexPoint already
            // releases and clears the point on arrival.
            if (null != m_ConvexPoint)
            {
                ListCPFilled.Remove(m_ConvexPoint);
            }

            EnableCollision(false);
            // 停止模型更新
            m_Model.End();

            // 停止动画
            m_WaitInv.Stop();
            // Both sequences are stopped because End can come from the wait sequence's death, from
            // a failed target search, or from the flight finishing.
            m_FlyInv.Stop();

            // 停止效果
            if (m_StayEffect != null)
            {
                m_StayEffect.Stop(m_Root);
                // Nulled so a later End does not stop the same effect again.
                m_StayEffect = null;
            }

            if (m_FlyEffect != null)
            {
                m_FlyEffect.Stop(m_Root);
                m_FlyEffect = null;
            }

            ExSingleton<ExMessenger>.Instance.UnRegister("MSG_MAP_ACTIVATED", m_OnMapActivated);
        }

        /// <summary>
        /// 碰撞开关
        /// </summary>
        public void EnableCollision(bool enable)
        {
            if (enable)
            {
                // The same ID is passed to RemoveFromID when collision is switched off, so the two
                // branches must keep matching IDs.
                m_ColNode.AddFromID(5, m_EnergyShipCallback);
            }
            else
            {
                m_ColNode.RemoveFromID(5);
            }
        }

        /// <summary>
        /// 碰撞回调
        /// </summary>
        private void OnColShip(ref ExColInfo info)
        {
            // Any hit on the sphere goes straight to STATE_EATEN; EnterEaten disables collision,
            // so later hits do not re-enter it.
            m_FSM.SetState(STATE_EATEN);
        }

        /// <summary>
        ///  请求凹点列表
        /// </summary>
        private void ReqConvexPointList()
        {
            // The reply arrives through m_OnUpdateConvexPointList, which stores the list in
            // m_listConvexPoint.
            ExSingleton<ExMessenger>.Instance.Send<Action<List<ConvexPoint>>>("MSG_REQ_CONVEX_POINT_LIST", m_OnUpdateConvexPointList);
        }

        /// <summary>
        /// 更新凹点列表回调
        /// </summary>
        private void OnUpdateConvexPointList(List<ConvexPoint> listConvexPoint)
        {
            m_listConvexPoint = listConvexPoint;
        }

        /// <summary>
        /// 地图激活
        /// </summary>
        private void OnMapActivated()
        {
            // An eaten item keeps flying to its point, while a waiting or fading item is removed
            // once the map is activated.
            if (m_FSM.GetState() != STATE_EATEN)
            {
                m_FSM.SetState(STATE_DIE);
            }
        }

        /// <summary>
        /// 进入停留状态
        /// </summary>
        private void EnterStay()
        {
            // 初始化效果
            m_StayEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.CP_WAIT_BLINK) as ParticleEffect;
            // Kept in m_StayEffect so LeaveStay and End can stop it.
            m_StayEffect.Play(m_Root, Vector3.Zero);

            //音效
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.CP_CREATED, 0.1f);

            // 动画
            m_WaitInv.Play();
        }

        /// <summary>
        /// 停留状态
        /// </summary>
        private void UpdateStay(GameTime time)
        {

        }

        /// <summary>
        /// 离开停留状态
        /// </summary>
        private void LeaveStay()
        {
            // 销毁效果
            m_StayEffect.Stop(m_Root);
        }

        /// <summary>
        /// 进入被吃掉状态
        /// </summary>
        private void EnterEaten()
        {
            // 物品消亡发生
            ExSingleton<ExMessenger>.Instance.Send<Item.Type, Item>("MSG_ITEM_EATEN", Item.Type.CP, this);
            //音效
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.CP_COLLECTED, 0.1f);
            // 动画
            m_WaitInv.Stop();

            // 停止模型更新
            m_Model.StopFadeOut();

            // 碰撞
            EnableCollision(false);

            // 设置空的凹点
            if (SetConvexPoint())
            {
                // 设置飞行
                Fly();
            }
            else
            {
                // No free point is available, so the item dies where it was touched.
                m_FSM.SetState(STATE_DIE);
            }
        }

        /// <summary>
        /// 被吃状态
        /// </summary>
        private void UpdateEaten(GameTime time)
        {

        }

        /// <summary>
        /// 离开被吃状态
        /// </summary>
        private void LeaveEaten()
        {
        }

        /// <summary>
        /// 设置飞行的目标凹点
        /// </summary>
        private bool SetConvexPoint()
        {
            // 请求凹点列表
            ReqConvexPointList();

            // 获取地图内的未填充凹点
            for (int i = 0; i != m_listConvexPoint.Count; ++i)
            {
                // A point qualifies only if it is empty and no other flying item has claimed it;
                // the first match in list order wins.
                if (m_listConvexPoint[i].GetState() == "STATE_EMPTY" && false == ListCPFilled.Contains(m_listConvexPoint[i]))
                {
                    m_ConvexPoint = m_listConvexPoint[i];
                    // Claiming before the flight starts keeps other items that are eaten meanwhile
                    // from picking the same point.
                    ListCPFilled.Add(m_ConvexPoint);
                    return true;
                }
            }

            // Returned both when the list has no empty point and when every empty one is already
            // claimed.
            return false;
        }

        /// <summary>
        /// 飞行动画
        /// </summary>
        private void Fly()
        {
            // 设置飞行动画
            ExPosInterval flyInv = m_FlyInv.Children[0] as ExPosInterval;
            // The first child of the fly sequence is the position interval, so its endpoints and
            // duration are rewritten before each flight.
            flyInv.Start = m_Root.GetLocalTranslate();
            flyInv.End = m_ConvexPoint.GetWorldPos();
            float flyTime = Vector3.Distance(flyInv.Start, flyInv.End) / FLY_VEL;
            // The duration scales with distance, which keeps the flight speed at FLY_VEL whatever
            // the distance.
            flyInv.Time = flyTime;

            // 飞行效果
            m_FlyEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.CP_FLY_TAIL) as ParticleEffect;
            m_FlyEffect.Play(m_Root, Vector3.Zero);

            // 开始飞行
            m_FlyInv.Play();
        }

        /// <summary>
        /// 填充凹点
        /// </summary>
        private void FillConvexPoint()
        {
            // Disabling the point first lets the map's activation check see that this point is no
            // longer empty.
            m_ConvexPoint.SetDisable();
            // LevelMap answers this by activating the map once no convex point is empty.
            ExSingleton<ExMessenger>.Instance.Send("MSG_MAP_CHECK_ACTIVATE");

            // Releasing here, before End runs, leaves m_ConvexPoint null so End does not remove
            // the point again.
            ListCPFilled.Remove(m_ConvexPoint);
            m_ConvexPoint = null;

            // 结束飞行效果
            m_FlyEffect.Stop(m_Root, 0.5f);
        }

        /// <summary>
        /// 进入消失状态
        /// </summary>
        private void EnterFadeOut()
        {
            // Fades over FADEOUT_TIME, the same span the wait sequence waits before switching to
            // STATE_DIE.
            m_Model.FadeOut(m_Content.FADEOUT_TIME);
        }

        /// <summary>
        /// 消失状态
        /// </summary>
        private void UpdateFadeOut(GameTime time)
        { }

        /// <summary>
        /// 离开消失状态
        /// </summary>
        private void LeaveFadeOut()
        { }
    }
}
