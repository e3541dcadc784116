/*
 * Runs a seven-part segmented boss: a head, five body segments and a tail are taken from a pool,
 * placed on the model's skeleton bones and chained at a fixed spacing. Init must load the parts
 * before the intervals, because the contract interval is built from the measured part spacing.
 * Each FSM state mostly starts or stops a composed interval sequence, and each sequence ends by
 * setting another state, so control loops back through a stationary check that rolls a random
 * number to pick the next move. The ship position is cached in shipPos by the callback passed with
 * a request message and read right after the request. A bomb hit forces a flip, and trap-map
 * messages move the boss into the trapped or die state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.Helper;
using ExEngine.SceneGraph;

namespace GarteRio
{
    class Enemy_13 : EnemyCluster<Enemy_13_Part>
    {
        // FSM state
        internal const String STATE_STATIONARY_CHECK    = "STATE_STATIONARY_CHECK";
        internal const String STATE_SEEK_SLOW           = "STATE_SEEK_SLOW";
        internal const String STATE_SEEK_FAST           = "STATE_SEEK_FAST";
        internal const String STATE_SELECT_ATTACK       = "STATE_SELECT_ATTACK";
        internal const String STATE_CIRCULAR_ATTACK     = "STATE_CIRCULAR_ATTACK";
        internal const String STATE_EXPAND_ATTACK       = "STATE_EXPAND_ATTACK";
        /// <summary>
        /// Entered from OnColBomb when a bomb collision reports a hit.
        /// </summary>
        internal const String STATE_FLIP                = "STATE_FLIP";
        
        // LAYOUT
        const float TERM_SLOW_UPDATE_DIRECTION      = 1.0f;
        /// <summary>
        /// Seconds between direction updates of the seek interval, used by slow seek and by the
        /// run-away phase of the flip.
        /// </summary>
        const float PROB_SLOW_UPDATE_DIRECTION      = 0.2f;
        /// <summary>
        /// Also multiplies the fast-seek speeds in EnterSeekFast, so fast seek moves at 5 × 0.5 =
        /// 2.5 times the base speed.
        /// </summary>
        const float TERM_FAST_UPDATE_DIRECTION      = 0.5f;
        const float PROB_FAST_UPDATE_DIRECTION      = 0.5f;

        /// <summary>
        /// Only used as a factor on partDist when the contract interval is built, giving 0.8 ×
        /// partDist.
        /// </summary>
        const float PROB_OUTVISION_SEEK_SLOW        = 0.8f;

        /// <summary>
        /// Cumulative thresholds for the roll in EnterStationaryCheck: a roll of at most 0.2 picks
        /// the circular attack, up to 0.4 the expand attack, up to 0.7 fast seek and anything above
        /// slow seek. That gives 20%, 20%, 30% and 30%.
        /// </summary>
        const float PROB_INVISION_CIRCULAR_ATTACK   = 0.2f;
        const float PROB_INVISION_EXPAND_ATTACK     = 0.4f;
        /// <summary>
        /// UpdateCircularAttack also uses this 0.7 as a factor on the head's angular speed.
        /// </summary>
        const float PROB_INVISION_SEEK_FAST         = 0.7f;

        /// <summary>
        /// Starting multiplier for the head's speed in the circular attack; it is lowered toward 1
        /// as the attack ends.
        /// </summary>
        internal const float CIRCULAR_SPEED_SCALE   = 3.0f;
        /// <summary>
        /// Toggled between 1 and -1 on each circular attack, so successive attacks circle in
        /// opposite directions. The first attack starts from 1 and therefore uses -1.
        /// </summary>
        float circularOrient                        = 1.0f;
        /// <summary>
        /// Seconds left before the circular attack gives up; reset to 8 on each entry.
        /// </summary>
        float circularMaxTime                       = 8.0f;
        internal const float SEEK_FAST_SPEED_SCALE  = 5.0f;

        /// <summary>
        /// Distance between parts 1 and 2 after they are placed on their bones. It is used as the
        /// link length for every part, and the contract interval returns to it.
        /// </summary>
        float partDist;

        /// <summary>
        /// Polar coordinates, about the world origin, of the point the head chases during the
        /// circular attack.
        /// </summary>
        float circularTargetAngle;
        float circularTargetRadius;
        float circularSpeed;
        /// <summary>
        /// Set once the head comes within 20 units of the first target point; from then on the
        /// circle shrinks and turns.
        /// </summary>
        bool circularTargetMove;
        /// <summary>
        /// Set when the radius drops below TARGET_MIN_RADIUS; from then on only the speed is
        /// lowered until the state ends.
        /// </summary>
        bool circularTargetSlowingDown;

        const float STATE_SEEK_SLOW_DURATION        = 5.0f;
        /// <summary>
        /// Seconds fast seek runs at full speed before the deceleration stop condition is
        /// registered.
        /// </summary>
        const float STATE_SEEK_FAST_DURATION        = 5.0f;

        /// <summary>
        /// Radius at which the shrinking circle ends. It is also the distance ahead of the head
        /// used by GetRunAwayPos.
        /// </summary>
        const float TARGET_MIN_RADIUS               = 50.0f;

        /// <summary>
        /// Holds the nine convex points built in LoadMap. The map message handlers compare incoming
        /// maps against it and ignore any others.
        /// </summary>
        EnemyMap map;

        /// <summary>
        /// Written by OnShipPos and read right after each RequestShipPos call.
        /// </summary>
        Vector3 shipPos;

        /// <summary>
        /// Each of these intervals is built once in LoadInterval and replayed for the whole life of
        /// the boss.
        /// </summary>
        Enemy_13_ContractInterval contractInv;

        Enemy_13_WatchInterval watchInv;

        Enemy_13_ExpandInterval expandInv;

        /// <summary>
        /// One seek interval is shared by slow seek, fast seek and the flip sequence. Each of them
        /// rewrites its duration, speeds, stop condition and target before playing it.
        /// </summary>
        Enemy_13_SeekInterval seekInv;

        ExInterval seekSlowInv;

        ExInterval seekFastInv;

        ExInterval flipInv;

        /// <summary>
        /// Its Arg is set to the next state just before contractAndChangeStateInv is played.
        /// </summary>
        ExFuncInterval<String> changeStateInv;

        ExInterval contractAndChangeStateInv;

        ExInterval expandAttackInv;

        /// <summary>
        /// The same stored delegates are passed to Register in Begin and UnRegister in End.
        /// </summary>
        Action<Vector3> onShipPos;
        Action<EnemyMap> onEnemyMapTrapped;
        Action<EnemyMap> onEnemyMapClear;

        // For Debug
        ExTextNode stateText;

        /// <summary>
        /// True only during the first round of an expand attack, so that round contracts at the
        /// slower speed.
        /// </summary>
        bool firstExpandAttack;

        /// <summary>
        /// Ignores the argument; the item type is always BOSS_EP.
        /// </summary>
        public override void SetItemType(Item.Type type)
        {
            // BOSS_EP
            m_ItemType = Item.Type.BOSS_EP;
        }
        /// <summary>
        /// The boss position is taken from part 3; the death effects are played there, and the
        /// outer collision sphere is attached to that part.
        /// </summary>
        public override Vector3 GetPos() { return GetEnemy(3).GetPos(); } // hard code the head pos
        public override ScoreData.Source GetScoreType() { return ScoreData.Source.Enemy_13; }
        /// <summary>
        /// The order matters: LoadParts measures partDist, LoadInterval builds the contract
        /// interval from it, and LoadMap and BossSetCollision need the parts to exist.
        /// </summary>
        public override void Init(String type, Boolean test) 
        { 
            base.Init(type, test);
            LoadParts();
            LoadInterval();
            LoadMap();
            BossSetCollision();
            stateText = new ExTextNode(ExSpriteFont.DefaultFont, "");
        }
        /// <summary>
        /// Builds the trap map from nine points, each an offset attached to a part's dummy node.
        /// The node list and the offset list are paired by index, so both must hold the same number
        /// of entries.
        /// </summary>
        void LoadMap()
        {
            List<ExNode> nodes = new List<ExNode>();
            nodes.Add(GetEnemy(0).Dummy);
            nodes.Add(GetEnemy(0).Dummy);
            nodes.Add(GetEnemy(0).Dummy);
            nodes.Add(GetEnemy(1).Dummy);
            nodes.Add(GetEnemy(5).Dummy);
            nodes.Add(GetEnemy(6).Dummy);
            nodes.Add(GetEnemy(6).Dummy);
            nodes.Add(GetEnemy(5).Dummy);
            nodes.Add(GetEnemy(1).Dummy);

            List<Vector3> sLocals = new List<Vector3>();
            sLocals.Add(new Vector3( 25,  20, 0));
            sLocals.Add(new Vector3( 40,   0, 0));
            sLocals.Add(new Vector3( 25, -20, 0));
            sLocals.Add(new Vector3(  5, -30, 0));
            sLocals.Add(new Vector3( -5, -30, 0));
            sLocals.Add(new Vector3(-30, -15, 0));
            sLocals.Add(new Vector3(-30,  15, 0));
            sLocals.Add(new Vector3( -5,  30, 0));
            sLocals.Add(new Vector3(  5,  30, 0));

            List<MapPoint> points = new List<MapPoint>();
            List<ConvexPoint> cPoints = new List<ConvexPoint>();
            // Each point goes into both lists, once as a map point and once as a convex point.
            for (int i = 0; i != sLocals.Count; ++i) {
                ConvexPoint point = new ConvexPoint(nodes[i], sLocals[i], Vector3.Zero);
                points.Add(point);
                cPoints.Add(point);
            }
            map = new EnemyMap(m_Root, points, cPoints);
        }
        void LoadInterval()
        {
            // Uses partDist, which is only set once LoadParts has run.
            contractInv = new Enemy_13_ContractInterval(this, 0, 2 * m_Content.SPEED, PROB_OUTVISION_SEEK_SLOW * partDist, partDist);
            watchInv = new Enemy_13_WatchInterval(this, 0.0f, 2 * m_Content.SPEED, 1.25f * m_Content.ANGULAR_SPEED);
            expandInv = new Enemy_13_ExpandInterval(this,
                                                    12.0f * m_Content.SPEED, m_Content.ANGULAR_SPEED,
                                                    0.0f, Vector3.Zero);
            seekInv = new Enemy_13_SeekInterval(this, 0.0f, 0.0f, 0.0f, 0.0f);
            // Slow seek runs for the seek interval's duration and then returns to the stationary
            // check.
            seekSlowInv = new ExSequence(seekInv, new ExFuncInterval<String>(m_FSM.SetState, STATE_STATIONARY_CHECK));
            // The seek interval runs here with an infinite duration. After a 5 s wait,
            // RegisterStopCondition installs the deceleration callback, and only when that
            // callback reports true does the sequence move on to the stationary check.
            seekFastInv = new ExSequence(new ExParallel(seekInv,
                                                        new ExSequence(new ExWaitInterval(STATE_SEEK_FAST_DURATION),
                                                                       new ExFuncInterval(RegisterStopCondition))),
                                         new ExFuncInterval<String>(m_FSM.SetState, STATE_STATIONARY_CHECK));
            // The flip plays the enter clip and waits for the longest copy of it across all parts.
            // It then turns the seek interval into a slow 3.5 s run toward GetRunAwayPos, starting
            // 0.5 s into a 4 s flipped phase. After the leave clip it poses swim, waits 1 s and
            // returns to slow seek. The clip lengths are read once, here.
            flipInv = new ExSequence(new ExParallel(new ExFuncInterval<String, Boolean>(PlayAnim, "flip_enter", true),
                                                    new ExWaitInterval(GetMaxAnimTime("flip_enter"))),
                                     new ExFuncInterval<float>(UpdateSeekInvWhenFlipped, 3.5f),
                                     new ExParallel(new ExSequence(new ExWaitInterval(0.5),
                                                                   seekInv),
                                                    new ExFuncInterval<String, Boolean>(PlayAnim, "flipped", true),
                                                    new ExWaitInterval(4)),
                                     new ExParallel(new ExFuncInterval<String, Boolean>(PlayAnim, "flip_leave", true),
                                                    new ExWaitInterval(GetMaxAnimTime("flip_leave"))),
                                     new ExFuncInterval<String, float>(PoseAnim, "swim", 0),
                                     new ExWaitInterval(1),
                                     new ExFuncInterval<String>(m_FSM.SetState, STATE_SEEK_SLOW));
            // The empty argument is only a placeholder; EnterStationaryCheck sets Arg before this
            // runs.
            changeStateInv = new ExFuncInterval<String>(SetState, "");
            contractAndChangeStateInv = new ExSequence(contractInv, new ExWaitInterval(1), changeStateInv);
            // One instance of this round is placed three times in expandAttackInv. Each round
            // resets the contract settings, contracts, waits 1 s, watches, aims the expand
            // interval at the ship and expands while playing the jump sound.
            ExInterval subExpandInv = new ExSequence(
                                                new ExFuncInterval(ResetVars),
                                                contractInv,
                                                new ExWaitInterval(1),
                                                watchInv,
                                                new ExFuncInterval(UpdateExpandInterval),
                                                new ExParallel(expandInv,
                                                               new ExFuncInterval(PlayExpandSoundFX)));
            // After three rounds the spacing is restored to partDist and the body contracts once
            // more before control returns to the stationary check.
            expandAttackInv = new ExSequence(subExpandInv,
                                             subExpandInv,
                                             subExpandInv,
                                             new ExFuncInterval(ContractToOriginal),
                                             contractInv,
                                             new ExFuncInterval<String>(m_FSM.SetState, STATE_STATIONARY_CHECK));
        }
        /// <summary>
        /// The actor model is hidden; it is used for its skeleton bones and their transforms, which
        /// place the parts.
        /// </summary>
        protected override void LoadModel(Boolean test)
        {
            m_Root = new ExNode("MillipedeRootNode");

            if (test)
                m_Model = ExSingleton<ExContent>.Instance.LoadFromFile<ExActorNode>("Test\\" + m_Content.NAME);
            else
                m_Model = ExSingleton<ExContent>.Instance.Load<ExActorNode>(m_Content.NAME);
            m_Model.Hide = true;
            m_Model.Interpolation = ExInterpolationMode.Spherical;
            m_Model.SetLocalScale(m_Content.SCALE);
            m_Root.AttachChild(m_Model);

            m_Dummy = new ExNode("EnemyDummyNode");
            m_Root.AttachChild(m_Dummy);

            
        }
        /// <summary>
        /// Stores the handlers as delegate fields so Begin and End can register and unregister the
        /// same instances.
        /// </summary>
        protected override void LoadAction()
        {
            base.LoadAction();

            onShipPos = OnShipPos;
            onEnemyMapTrapped = OnEnemyMapTrapped;
            onEnemyMapClear = OnEnemyMapClear;
        }
        protected override void LoadFSM()
        {
            base.LoadFSM(); // test state

            m_FSM.AddState(STATE_STATIONARY_CHECK,  EnterStationaryCheck,   UpdateStationaryCheck,  LeaveStationaryCheck);
            m_FSM.AddState(STATE_SELECT_ATTACK,     EnterSelectAttack,      UpdateSelectAttack,     LeaveSelectAttack);
            m_FSM.AddState(STATE_SEEK_SLOW,         EnterSeekSlow,          UpdateSeekSlow,         LeaveSeekSlow);
            m_FSM.AddState(STATE_SEEK_FAST,         EnterSeekFast,          UpdateSeekFast,         LeaveSeekFast);
            m_FSM.AddState(STATE_CIRCULAR_ATTACK,   EnterCircularAttack,    UpdateCircularAttack,   LeaveCircularAttack);
            m_FSM.AddState(STATE_EXPAND_ATTACK,     EnterExpandAttack,      UpdateExpandAttack,     LeaveExpandAttack);
            m_FSM.AddState(STATE_FLIP,              EnterFlip,              UpdateFlip,             LeaveFlip);
        }
        /// <summary>
        /// The outer sphere is attached to part 3's root so it moves with that part. The callback
        /// is stored so EnableCollision can add and remove it under the BOMB_ENEMY id.
        /// </summary>
        protected void BossSetCollision()
        {
            m_OuterColNode = new ExColNode("OuterColNode");
            Enemy_13_Part part = GetEnemy(3);
            m_OuterColNode.SetColSolid(new ExColSphere("BossOutterColSphere", m_Content.OUTER_COL_CENTER, m_Content.OUTER_COL_RADIUS));
            m_BombEnemyCallback = new ExColCallBack(OnColBomb);
            part.Root.AttachChild(m_OuterColNode);
        }

        protected override void EnableCollision(Boolean enable)
        {
            if (enable)
                m_OuterColNode.AddFromID((int)Config.COL_ID.BOMB_ENEMY, m_BombEnemyCallback);
            else
                m_OuterColNode.RemoveFromID((int)Config.COL_ID.BOMB_ENEMY);
        }

        // ENEMY UTILITIES
        public override void Begin(Vector3 pos)
        {
            base.Begin(pos);
            
            // Every part begins at pos, then InitVars moves each one onto its skeleton bone.
            for (int i = 0; i < PartsCount; i++)
            {
                GetEnemy(i).Begin(pos);
            }

            InitVars();
            map.Begin();
            map.Activate();

            // The handlers are registered before the first state is set, so trap and clear
            // messages are handled from the start of the fight.
            ExSingleton<ExMessenger>.Instance.Register("MSG_ENEMY_MAP_TRAPPED", onEnemyMapTrapped);
            ExSingleton<ExMessenger>.Instance.Register("MSG_ENEMY_MAP_CLEAR", onEnemyMapClear);
            // send boss appear message
            ExSingleton<ExMessenger>.Instance.Send("MSG_BOSS_START");

            // Slow seek is the first behaviour; its sequence then leads into the stationary check
            // loop.
            m_FSM.SetState(STATE_SEEK_SLOW);
        }
        /// <summary>
        /// Reverses Begin: ends the parts and the map, unregisters the same map handlers and
        /// announces the boss end.
        /// </summary>
        public override void End()
        {
            base.End();
            for (int i = 0; i < PartsCount; i++)
            {
                GetEnemy(i).End();
            }
            map.End();

            ExSingleton<ExMessenger>.Instance.UnRegister("MSG_ENEMY_MAP_TRAPPED", onEnemyMapTrapped);
            ExSingleton<ExMessenger>.Instance.UnRegister("MSG_ENEMY_MAP_CLEAR", onEnemyMapClear);

            ExSingleton<ExMessenger>.Instance.Send("MSG_BOSS_END");
        }
        // Override Die, BecomeTriangle, Revert States
        protected override void EnterDie()
        {
            // Sends the death messages and score, plays the explosion effects at part 3's
            // position, switches the music and then calls End, which unregisters the map handlers.
            ExSingleton<ExMessenger>.Instance.Send("MSG_BOSS_DIE");
            ExSingleton<ExMessenger>.Instance.Send("MSG_ENEMY_DIE", (Enemy)this);

            SendScore();

            // play effect
            ParticleEffect effect;
            effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.BOSS_EXPLOSION_FLASH) as ParticleEffect;
            effect.Play(ExScene.Render, GetPos(), 0.8f);
            effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.BOSS_EXPLOSION_RAYS) as ParticleEffect;
            effect.Play(ExScene.Render, GetPos());
            effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.BOSS_EXPLOSION_BRIGHTFLAME) as ParticleEffect;
            effect.Play(ExScene.Render, GetPos());
            effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.BOSS_EXPLOSION_FADECIRCLE) as ParticleEffect;
            effect.Play(ExScene.Render, GetPos(), 1.0f);
            effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.BOSS_EXPLOSION_SMOKE) as ParticleEffect;
            effect.Play(ExScene.Render, GetPos(), 1.5f);

            ExSingleton<SoundMan>.Instance.PlayOtherBGM(SoundMan.Other_BGM_Type.BOSS_KILLED_BGM);

            End();
        }
        /// <summary>
        /// Does no work and keeps the task running.
        /// </summary>
        protected override ExTask.ReturnType UpdateDummyJoint(Microsoft.Xna.Framework.GameTime time)
        {
            return ExTask.ReturnType.Continue;
        }

        /// <summary>
        /// Does nothing, so triangle guide, create and shrink events have no effect on this boss.
        /// </summary>
        protected override void OnTriangleGuide(List<Plane> listPlane) 
        {
        }

        protected override void OnTriangleCreate(Triangle triangle) 
        {
        }

        protected override void OnTriangleShrink(Triangle triangle) 
        {
        }

        /// <summary>
        /// Map messages are broadcast, so a message for any other map is ignored. For this map the
        /// boss takes the triangle, marks it as holding the trapped enemy and enters the trapped
        /// state.
        /// </summary>
        void OnEnemyMapTrapped(EnemyMap map)
        {
            if (this.map != map)
                return;
            m_Triangle = map.GetTriangle();
            m_Triangle.EnemyTrapped = true;
            m_FSM.SetState(STATE_TRAPPED);
        }

        void OnEnemyMapClear(EnemyMap map)
        {
            if (this.map != map)
                return;
            m_FSM.SetState(STATE_DIE);
        }

        /// <summary>
        /// The state check means a second bomb hit during a flip does not call SetState again.
        /// </summary>
        protected override void OnColBomb(ref ExColInfo info)
        {
            if (m_FSM.GetState() != STATE_FLIP)
                m_FSM.SetState(STATE_FLIP);
        }

        // UTILITIES
        internal Vector3 GetShipPos() 
        {
            // Sends a request whose callback updates shipPos, then returns the cached value.
            RequestShipPos();
            return shipPos;
        }
        /// <summary>
        /// Turns the current heading by a random angle between -15 and 15 degrees around Z. It
        /// returns the point TARGET_MIN_RADIUS units from the head along that heading, which is 50
        /// units if m_Direction has unit length.
        /// </summary>
        internal Vector3 GetRunAwayPos() 
        {
            Vector3 newDir = Vector3.Transform(m_Direction, Matrix.CreateRotationZ(MathHelper.ToRadians(ExMathHelper.Random(-15.0f, 15.0f))));
            return GetEnemy(0).GetPos() + newDir * TARGET_MIN_RADIUS; 
        }
        /// <summary>
        /// Returns the longest duration of the named clip across all parts, so a wait of that
        /// length covers every part's animation.
        /// </summary>
        float GetMaxAnimTime(String animName) 
        {
            float maxTime = 0.0f;
            for (int i = 0; i < PartsCount; i++)
                maxTime = Math.Max(maxTime, (float)GetEnemy(i).Model.AnimationClips[animName].Duration.TotalSeconds);
            return maxTime;
        }
        /// <summary>
        /// Sums the distances between neighbouring parts; seven parts give six segments.
        /// </summary>
        public float CalculateBodyLength()
        {
            float ret = 0.0f;
            for (int i = 0; i < PartsCount - 1; i++)
                ret += Vector3.Distance(GetEnemy(i).GetPos(), GetEnemy(i + 1).GetPos());
            return ret;
        }
        // Init REGION
        // 1. Load parts
        // 2. Link parts w.r.t. SkeletonBones
        void LoadParts()
        {
            // create parts
            Enemy_13_Part part0 = ExSingleton<EnemyPoolMan>.Instance.GetEnemy("GarteRio.Enemy_13_Head") as Enemy_13_Part;
            // The joint names must match skeleton bone names so that the link loop below can find
            // each part by its bone.
            AddEnemy("joint0", part0);
            Enemy_13_Part part1 = ExSingleton<EnemyPoolMan>.Instance.GetEnemy("GarteRio.Enemy_13_Body") as Enemy_13_Part;
            AddEnemy("joint1", part1);
            Enemy_13_Part part2 = ExSingleton<EnemyPoolMan>.Instance.GetEnemy("GarteRio.Enemy_13_Body") as Enemy_13_Part;
            AddEnemy("joint2", part2);
            Enemy_13_Part part3 = ExSingleton<EnemyPoolMan>.Instance.GetEnemy("GarteRio.Enemy_13_Body") as Enemy_13_Part;
            AddEnemy("joint3", part3);
            Enemy_13_Part part4 = ExSingleton<EnemyPoolMan>.Instance.GetEnemy("GarteRio.Enemy_13_Body") as Enemy_13_Part;
            AddEnemy("joint4", part4);
            Enemy_13_Part part5 = ExSingleton<EnemyPoolMan>.Instance.GetEnemy("GarteRio.Enemy_13_Body") as Enemy_13_Part;
            AddEnemy("joint5", part5);
            // hard code the tail
            Enemy_13_Part part6 = ExSingleton<EnemyPoolMan>.Instance.GetEnemy("GarteRio.Enemy_13_Tail") as Enemy_13_Part;
            AddEnemy("joint6", part6);

            // link parts
            for (int p = 0; p < m_Model.SkeletonBones.Count; p++)
            {
                // Bones with no part of the same name return null and are skipped.
                String jointName = m_Model.SkeletonBones[p].Name;
                Enemy_13_Part curPart = GetEnemy(jointName);

                if (curPart != null)
                {
                    // The bone's local translation is carried through the model's world transform
                    // and set as the part's local position.
                    Vector3 v = m_Model.CalculateLocalBoneTransform(p).Translation;
                    curPart.Root.SetLocalTranslate(Vector3.Transform(v, m_Model.GetWorldTransform()));
                }
            }

            // Measured after the parts are placed, so the link length comes from the spacing of
            // the model's bones.
            partDist = Vector3.Distance(part1.GetPos(), part2.GetPos());

            // The head has no parent; each later part is linked to the one before it at partDist.
            part0.LinkTo(null, 0);
            part1.LinkTo(part0, partDist);
            part2.LinkTo(part1, partDist);
            part3.LinkTo(part2, partDist);
            part4.LinkTo(part3, partDist);
            part5.LinkTo(part4, partDist);
            part6.LinkTo(part5, partDist);
        }
        // global utilities
        void RequestShipPos()
        {
            // The reply arrives through onShipPos, which overwrites shipPos.
            ExSingleton<ExMessenger>.Instance.Send("MSG_REQ_SHIP_POS", onShipPos);
        }
        void OnShipPos(Vector3 shipPos) { this.shipPos = shipPos; }
        /// <summary>
        /// Compares the head's heading with the direction to the ship. For maxAngle 90 the
        /// half-angle is 45 degrees, so the dot product must be above about 0.707.
        /// </summary>
        bool IsShipInVision(float maxAngle) 
        {
            RequestShipPos();
            Enemy part = GetEnemy(0);
            Vector3 v0 = m_Direction;
            Vector3 v1 = shipPos - part.GetPos();
            v0.Normalize();
            v1.Normalize();
            float dot = Vector3.Dot(v0, v1);
            if (dot < 0)
                return false;
            return dot > Math.Cos(MathHelper.ToRadians(maxAngle / 2));
        }
        /// <summary>
        /// Call this when state is initialized
        /// </summary>
        void InitVars()
        {
            // Repeats the bone placement from LoadParts so that every Begin starts from the
            // model's rest layout.
            for (int i = 0; i < m_Model.SkeletonBones.Count; i++)
            {
                String jointName = m_Model.SkeletonBones[i].Name;
                Enemy_13_Part curPart = GetEnemy(jointName);

                if (curPart != null)
                {
                    Vector3 v = m_Model.CalculateLocalBoneTransform(i).Translation;
                    curPart.Root.SetLocalTranslate(Vector3.Transform(v, m_Model.GetWorldTransform()));
                }
            }
            // The head faces +Y, then each following part updates its own direction in index
            // order.
            GetEnemy(0).SetDirection(null, Vector3.UnitY, 0);
            for (int i = 1; i < PartsCount; i++)
            {
                GetEnemy(i).UpdateDirection();
            }
        }
        /// <param name="h0">Head position</param>
        /// <param name="hdir">Head direction, normalized</param>
        /// <param name="hr">Head radius</param>
        /// <returns>true if the body is near the head</returns>
        public bool HasObstacle(Vector3 h0, Vector3 hdir, float hr)
        {
            // Treats each pair of neighbouring parts as a 2D segment and intersects it with the
            // line through h0 along hdir using cross products. For h0 = (0,0), hdir = (0,1), c1 =
            // (1,5) and c0 = (-1,5): n1 = 1, n2 = 2, a = 0.5, so the crossing point (0,5) lies on
            // the segment and the method returns true.
            for (int i = 1; i < PartsCount; ++i)
            {
                Vector3 c1 = GetEnemy(i).GetPos();
                Vector3 c0 = GetEnemy(i-1).GetPos();
                float hcx = c1.X - h0.X;
                float hcy = c1.Y - h0.Y;
                float hsx = c1.X - c0.X;
                float hsy = c1.Y - c0.Y;
                float n1 = hcx * hdir.Y - hcy * hdir.X;
                float n2 = hsx * hdir.Y - hsy * hdir.X;
                // A zero n2 means the segment is parallel to hdir; that segment is skipped,
                // including the distance check.
                if (!ExMathHelper.IsZero(n2))
                {
                    // Intersection point position.
                    float a = n1 / n2;
                    // The parameter a runs from c1 at 0 to c0 at 1, and the test covers both sides
                    // of h0 along the line, not only ahead of it.
                    if (0 <= a && a <= 1)
                    {
                        Vector3 v = Vector3.Lerp(c1, c0, a);
                        // For the first segment c0 is the head, so when h0 is the head's position
                        // the line always meets that segment at a = 1, exactly at h0; that hit is
                        // ignored.
                        if (!ExMathHelper.Equals(v, h0))
                            return true;
                    }
                    // Also counts a part whose centre lies within three head radii of the line.
                    if (ExMathHelper.DistancePointToLine(c1, h0, hdir) < 3 * hr)
                        return true;
                }
            }
            return false;
        }
        // All States
        void EnterStationaryCheck()
        {
            // select next inv based on prob
            float prob = ExMathHelper.Random(0f, 1f);
            // Circular attack and fast seek first contract the body and wait 1 s before changing
            // state; expand attack contracts inside its own sequence.
            if (prob <= PROB_INVISION_CIRCULAR_ATTACK)
            {
                // Arg has to be set before Play, because changeStateInv runs at the end of the
                // contract sequence.
                changeStateInv.Arg = STATE_CIRCULAR_ATTACK;
                contractAndChangeStateInv.Play();
            }
            else if (prob <= PROB_INVISION_EXPAND_ATTACK)
            {
                m_FSM.SetState(STATE_EXPAND_ATTACK);
            }
            else if (prob <= PROB_INVISION_SEEK_FAST)
            {
                changeStateInv.Arg = STATE_SEEK_FAST;
                contractAndChangeStateInv.Play();
            }
            else
            {
                m_FSM.SetState(STATE_SEEK_SLOW);
            }
        }
        void UpdateStationaryCheck(GameTime gameTime) { }
        void LeaveStationaryCheck()
        {
            // Stopping the sequence keeps a pending contract-and-change from firing after this
            // state has been left.
            contractAndChangeStateInv.Stop();
        }

        void EnterSelectAttack() { }
        void UpdateSelectAttack(GameTime time) { }
        void LeaveSelectAttack() { }

        /// <summary>
        /// Sets up the shared seek interval for 5 s of slow pursuit of the ship: direction updates
        /// every second, twice the base speed and 1.5 times the base angular speed.
        /// </summary>
        void EnterSeekSlow()
        {
            PlayAnim("swim", true);
            seekInv.Duration = STATE_SEEK_SLOW_DURATION;
            seekInv.UpdateDirPeriod = TERM_SLOW_UPDATE_DIRECTION;
            seekInv.Speed = 2 * m_Content.SPEED;
            seekInv.AngularSpeed = 1.5f * m_Content.ANGULAR_SPEED;
            // Clears any deceleration callback left behind by fast seek.
            seekInv.ShouldStop = null;
            seekInv.GetTargetPos = GetShipPos;
            seekSlowInv.Play();
        }
        void UpdateSeekSlow(GameTime time) { }
        void LeaveSeekSlow() 
        {
            seekSlowInv.Stop();
        }

        /// <summary>
        /// Aims the head straight at the ship unless the body blocks that line. If it is blocked
        /// but the current heading is clear, the heading is kept. If both are blocked, the reversed
        /// ship direction is reflected with m_Direction as the normal.
        /// </summary>
        public void UpdateDirection()
        {
            RequestShipPos();
            Enemy head = GetEnemy(0);
            Vector3 hPos = head.GetPos();
            float hr = head.GetRadius();
            Vector3 toShip = shipPos - head.GetPos();
            toShip.Normalize();
            // update the direction
            // if has obstacle
            if (HasObstacle(hPos, toShip, hr))
            {
                // and the head is going to the obstacle
                if (HasObstacle(hPos, m_Direction, hr))
                {
                    m_Direction = Vector3.Reflect(-toShip, m_Direction);
                }
            }
            else
                m_Direction = toShip;
        }

        /// <summary>
        /// Runs 5 s into fast seek; from then on the seek interval asks SeekFastDecel every update
        /// whether to stop.
        /// </summary>
        void RegisterStopCondition()
        {
            seekInv.ShouldStop = SeekFastDecel; 
        }

        /// <returns>true if should stop, for exparallel</returns>
        bool SeekFastDecel(GameTime time, Enemy_13_Interval interval)
        {
            // Lowers speed by 30 and angular speed by 20 per second, and stops once speed is down
            // to the base SPEED. If SPEED were 10, fast seek starting at 25 would stop after 0.5
            // s. Angular speed is clamped so it never drops below the base value.
            float dt = (float)time.ElapsedGameTime.TotalSeconds;
            interval.Speed -= dt * 30.0f;
            if (interval.Speed <= m_Content.SPEED)
                return true;

            interval.AngularSpeed -= dt * 20.0f;
            if (interval.AngularSpeed < m_Content.ANGULAR_SPEED)
                interval.AngularSpeed = m_Content.ANGULAR_SPEED;
            return false;
        }
        void EnterSeekFast() 
        {
            // An infinite duration leaves the stop to the deceleration callback registered by
            // seekFastInv.
            seekInv.Duration = float.PositiveInfinity;
            seekInv.UpdateDirPeriod = TERM_FAST_UPDATE_DIRECTION;
            seekInv.Speed = SEEK_FAST_SPEED_SCALE * m_Content.SPEED * TERM_FAST_UPDATE_DIRECTION;
            seekInv.AngularSpeed = SEEK_FAST_SPEED_SCALE * m_Content.ANGULAR_SPEED * TERM_FAST_UPDATE_DIRECTION;
            seekInv.ShouldStop = null;
            seekInv.GetTargetPos = GetShipPos;
            seekFastInv.Play();
        }
        void UpdateSeekFast(GameTime time) { }
        void LeaveSeekFast() 
        {
            seekFastInv.Stop();
        }

        /// <summary>
        /// The target circle is centred on the world origin, not on the ship. The first target sits
        /// at radius 100 in the direction of the ship's position from the origin.
        /// </summary>
        void EnterCircularAttack()
        {
            // init the interval
            RequestShipPos();
            circularTargetAngle = (float)Math.Atan2(shipPos.Y, shipPos.X);
            circularTargetRadius = 100;
            circularTargetMove = false;
            circularTargetSlowingDown = false;
            circularSpeed = CIRCULAR_SPEED_SCALE;
            circularMaxTime = 8;

            if (ExMathHelper.Equals(circularOrient, -1))
                circularOrient = 1;
            else
                circularOrient = -1;
        }
        /// <summary>
        /// The head first heads for the target point. Within 20 units, the radius shrinks by 7 per
        /// second while the angle advances by 100 / r × 70 degrees per second, which is 70 degrees
        /// per second at r = 100 and 140 at r = 50. Below radius 50, the speed factor drops by 2
        /// per second to 1 and the state changes. The 8 s timer also ends the attack, but the rest
        /// of that frame's movement still runs. The head turns at angular speed × circularSpeed ×
        /// 0.7.
        /// </summary>
        void UpdateCircularAttack(GameTime time)
        {
            circularMaxTime -= (float)time.ElapsedGameTime.TotalSeconds;
            if (circularMaxTime < 0)
            {
                circularSpeed = 1f;
                m_FSM.SetState(STATE_STATIONARY_CHECK);
            }
            Enemy head = GetEnemy(0);
            Vector3 targetPos = new Vector3(circularTargetRadius * (float)Math.Cos(circularTargetAngle), circularTargetRadius * (float)Math.Sin(circularTargetAngle), 0);
            m_Direction = targetPos - head.GetPos();
            m_Direction.Normalize();
            if (circularTargetSlowingDown)
            {
                circularSpeed -= (float)time.ElapsedGameTime.TotalSeconds * 2;
                if (circularSpeed <= 1)
                {
                    circularSpeed = 1;
                    m_FSM.SetState(STATE_STATIONARY_CHECK);
                }
            }
            else
            {
                if (!circularTargetMove)
                {
                    if (Vector3.Distance(head.GetPos(), targetPos) < 20.0f)
                    {
                        circularTargetMove = true;
                    }
                }
                else
                {
                    circularTargetRadius -= 7 * (float)time.ElapsedGameTime.TotalSeconds;
                    if (circularTargetRadius < TARGET_MIN_RADIUS)
                    {
                        circularTargetSlowingDown = true;
                    }
                    else
                    {
                        // rad = length / r
                        circularTargetAngle += 100 / circularTargetRadius * MathHelper.ToRadians(70) * (float)time.ElapsedGameTime.TotalSeconds * circularOrient;
                        targetPos = new Vector3(circularTargetRadius * (float)Math.Cos(circularTargetAngle), circularTargetRadius * (float)Math.Sin(circularTargetAngle), 0);
                    }
                }
            }
            // update the head
            GetEnemy(0).SetDirection(time, m_Direction, m_Content.ANGULAR_SPEED * circularSpeed * PROB_INVISION_SEEK_FAST);
            GetEnemy(0).Move(time, m_Content.SPEED * circularSpeed);
            // update the body
            for (int i = 1; i < PartsCount; i++)
            {
                // Parts are updated in index order, so each one follows a predecessor that has
                // already moved this frame.
                GetEnemy(i).UpdatePosition();
                GetEnemy(i).UpdateDirection();
            }
        }
        void LeaveCircularAttack() { }
        /// <summary>
        /// Turns off collision on the boss and on every part, stops triangle guide messages, and
        /// shows the model half transparent with additive blending while the death clip plays.
        /// </summary>
        protected override void EnterTrapped()
        {
            // parts disable collision
            EnableCollision(false);
            for (int i = 0; i < PartsCount; ++i)
            {
                GetEnemy(i).DisableCollision();
            }
            ExSingleton<ExMessenger>.Instance.UnRegister<List<Plane>>("MSG_TRIANGLE_GUIDE", OnTriangleGuide);
            m_Model.SetAlphaBlending(ExAlphaBlendingMode.AdditiveBlending, true);
            m_Model.ColorScale = new Vector4(1, 1, 1, 0.5f);
            PlayAnim("death", true);
            m_Tip.End(false);
        }

        protected override void UpdateTrapped(GameTime time) 
        {

        }

        /// <summary>
        /// Restores opaque blending and full alpha, and stops the death clip.
        /// </summary>
        protected override void LeaveTrapped() 
        {
            m_Model.SetAlphaBlending(ExAlphaBlendingMode.AdditiveBlending, false);
            m_Model.ColorScale = new Vector4(1, 1, 1, 1);
            StopAnim();
        }

        /// <summary>
        /// Called inside flipInv between the enter clip and the flipped phase. It turns the shared
        /// seek interval into a slow run at half the base speed toward points just ahead of the
        /// head.
        /// </summary>
        void UpdateSeekInvWhenFlipped(float duration)
        {
            seekInv.Duration = duration;
            seekInv.UpdateDirPeriod = TERM_SLOW_UPDATE_DIRECTION;
            seekInv.Speed = 0.5f * m_Content.SPEED;
            seekInv.AngularSpeed = m_Content.ANGULAR_SPEED;
            seekInv.ShouldStop = null;
            seekInv.GetTargetPos = GetRunAwayPos;
        }
        void EnterFlip() 
        {
            flipInv.Play();
        }
        void UpdateFlip(GameTime time) 
        {

        }
        /// <summary>
        /// Posing swim here restores the normal pose even when the flip is left before its sequence
        /// finishes.
        /// </summary>
        void LeaveFlip() 
        {
            flipInv.Stop();
            PoseAnim("swim", 0);
        }

        /// <summary>
        /// Marks the first round so ResetVars uses the slower contract speed for it.
        /// </summary>
        void EnterExpandAttack() 
        {
            firstExpandAttack = true;
            expandAttackInv.Play();
        }
        void UpdateExpandAttack(GameTime time) { }
        void LeaveExpandAttack() 
        {
            expandAttackInv.Stop();
        }

        /// <summary>
        /// Runs at the start of each of the three rounds: the first contracts at 2 times the base
        /// speed and the later two at 4 times. Each round contracts from index 0 and watches for 5
        /// s.
        /// </summary>
        void ResetVars()
        {
            if (firstExpandAttack)
            {
                contractInv.Speed = 2 * m_Content.SPEED;
                firstExpandAttack = false;
            }
            else
            {
                contractInv.Speed = 4 * m_Content.SPEED;
            }
            contractInv.StartIndex = 0;
            watchInv.Time = 5;
        }
        /// <summary>
        /// The ship position is sampled after the watch phase, just before the expand starts, with
        /// a reach of 150.
        /// </summary>
        void UpdateExpandInterval()
        {
            expandInv.MaxDistance = 150;
            expandInv.TargetPos = GetShipPos();
        }
        /// <summary>
        /// Sets the contract spacing back to partDist so the final contract returns the body to its
        /// measured spacing.
        /// </summary>
        void ContractToOriginal()
        {
            contractInv.PartDistance = partDist;
        }
        void PlayExpandSoundFX()
        {
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.BOSS_JUMP_1);
        }
    }
}
