/*
 * An enemy that either chases the ship alone or teams up with two others of its kind into a
 * three-member ring that circles toward the ship and then flies apart into a lightning triangle.
 * If the ship lies inside that triangle, the enemy sends a capture message. Groups live in a
 * static list shared by every instance. Coordination runs through broadcast messages carrying a
 * group index, and each instance reacts only when the index matches its own groupId. Member 0 acts
 * as leader: in the wait, move and triangle states it alone drives shared movement and moves every
 * member's root. The solo loop is turn, seek, decide; forming a group continues through join,
 * wait, move and make-triangle, and a trapped member or a failed forming dissolves the group back
 * into solo states.
 */
#region Using directives

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Helper;
#endregion

namespace GarteRio
{

class Enemy_17 : PhysicsEnemy
{
	#region variables
	#region message variables
	/// <summary>
	/// Every living instance registers for all five of these messages, so each broadcast reaches
	/// the sender too.
	/// </summary>
	const string MSG_ENEMY17_FORM_GROUP = "MSG_ENEMY17_FORM_GROUP";
	const string MSG_ENEMY17_DESTROY_GROUP = "MSG_ENEMY17_DESTROY_GROUP";
	const string MSG_ENEMY17_START_JOIN_GROUP = "MSG_ENEMY17_START_JOIN_GROUP";
	const string MSG_ENEMY17_GROUP_MOVE = "MSG_ENEMY17_GROUP_MOVE";
	const string MSG_ENEMY17_GROUP_MAKE_TRIANGLE = "MSG_ENEMY17_GROUP_MAKE_TRIANGLE";
	
	/// <summary>
	/// Tested in EnterDecideAction: a roll below 0.8 tries to form a group, otherwise the enemy
	/// turns toward the ship again.
	/// </summary>
	const float PROB_FORM_GROUP = .8f;
	
	/// <summary>
	/// The leader rolls this every 3 seconds of group move; once stopping is set, speed decays to
	/// groupMinSpeed 0, which triggers make-triangle.
	/// </summary>
	const float PROB_GROUP_STOPANDATTACK = .4f;
	
	const string STATE_SEEK_TARGET = "STATE_SEEK_TARGET";
	const string STATE_DECIDE_ACTION = "STATE_DECIDE_ACTION";
	const string STATE_TURN_TO_TARGET = "STATE_TURN_TO_TARGET";
	const string STATE_JOIN_GROUP = "STATE_JOIN_GROUP";
	const string STATE_FORM_GROUP = "STATE_FORM_GROUP";
	const string STATE_GROUP_WAIT = "STATE_GROUP_WAIT";
	const string STATE_GROUP_MOVE = "STATE_GROUP_MOVE";
	const string STATE_GROUP_MAKE_TRIANGLE = "STATE_GROUP_MAKE_TRIANGLE";
	
	/// <summary>
	/// Delegates cached in LoadAction so that Register and UnRegister are passed the same delegate
	/// objects.
	/// </summary>
	Action<Vector3> onShipPos;
	Action<float> onShipRadius;
	Action<int> onGroupFormed;
	Action<int> onGroupDestroyed;
	Action<int> onStartJoinGroup;
	Action<int> onGroupMove;
	Action<int> onGroupMakeTriangle;
	Action<Vector3> onRandomPointInMap;
	
	/// <summary>
	/// Edge effects for the triangle; BeginTriangleEffect uses indices 0 to 2 as edges 1-2, 2-3 and
	/// 3-1.
	/// </summary>
	List<LightningEffect> m_listLightningEffect;
	
	/// <summary>
	/// Written by the callbacks passed with the request messages; the getters return these fields
	/// after Send.
	/// </summary>
	Vector3 shipPos;
	Vector3 pointInMap;
	float shipRadius;
	#endregion
	
	#region variables
	/// <summary>
	/// Phases of the leader's make-triangle sequence, walked in declared order by
	/// UpdateGroupMakeTriangle.
	/// </summary>
	enum MakeTriangleState
	{
		MakeTriangle,
		WaitToShowTriangle,
		ShowTriangle,
		ReformGroup
	}
	
	/// <summary>
	/// Value type, so group[i] yields a copy: changing AssemblyLoc requires storing a new GroupInfo
	/// back, while Members is a shared list reference that can be changed through the copy.
	/// </summary>
	struct GroupInfo
	{
		public int GroupId;
		public List<Enemy_17> Members;
		
		/// <summary>
		/// Stays zero until EnterFormGroup fills it once the group reaches three members.
		/// </summary>
		public Vector3 AssemblyLoc;
		
		public int Count
		{
			get { return Members.Count; }
		}
		
		public GroupInfo(int groupId, List<Enemy_17> members, Vector3 assemblyLoc)
		{
			GroupId = groupId;
			Members = members;
			AssemblyLoc = assemblyLoc;
		}
	}
	
	/// <summary>
	/// Reuses the first slot with no members, else appends a slot whose GroupId equals its index.
	/// For counts [3,0] it returns 1; for [3,3] it appends and returns 2.
	/// </summary>
	int GetEmptyGroup()
	{
		for (int i = 0; i < group.Count; i++)
		{
			if (group[i].Count == 0)
				return i;
		}
		
		GroupInfo info = new GroupInfo();
		info.GroupId = group.Count;
		info.Members = new List<Enemy_17>();
		info.AssemblyLoc = Vector3.Zero;
		group.Add(info);
		return info.GroupId;
	}
	
	/// <summary>
	/// memberId is the list position at joining time: the first joiner gets 0 (leader), then 1 and
	/// 2. It is not renumbered when another member leaves.
	/// </summary>
	void JoinGroup(int groupId)
	{
		group[groupId].Members.Add(this);
		this.groupId = groupId;
		this.memberId = group[groupId].Count - 1;
	}
	
	void LeaveGroup(int groupId)
	{
		group[groupId].Members.Remove(this);
		this.groupId = -1;
		this.memberId = -1;
	}
	
	/// <summary>
	/// Slots are never removed, only emptied, so a group id stays a valid index for the list's
	/// lifetime.
	/// </summary>
	static List<GroupInfo> group = new List<GroupInfo>();
	int groupId;
	int memberId;
	/// <summary>
	/// Sphere used only by the leader during group move to catch enemy-triangle hits for the whole
	/// ring.
	/// </summary>
	ExColNode groupColNode;
	/// <summary>
	/// A non-zero entry count marks the group as bumped, which freezes its translation in
	/// UpdateGroupMove.
	/// </summary>
	ExColQueue enemyTriColQueue;
	ExColStopper enemyTriangleStopper; // for make triangle
	/// <summary>
	/// finalDir is a unit vector at 90 + 120 * memberId degrees in the XY plane; finalDest is where
	/// that member parks around the assembly point.
	/// </summary>
	Vector3 finalDir;
	Vector3 finalDest;
	
	float seekTargetTime;
	float updateDirTime;
	Vector3 targetVector;
	Vector3 currentDirection;
	float updateGroupDirRemainTime;
	float checkStopRemainTime;
	
	/// <summary>
	/// The group fields below are read only on the leader, since the leader moves all members.
	/// </summary>
	float makeTriangleCooldown;
	Vector3 groupPivot;
	float groupMaxSpeed;
	float groupMinSpeed;
	float groupCurrentSpeed;
	float groupSpeedAccel;
	float groupRotationSign;
	Vector3 groupDirection;
	/// <summary>
	/// Distance from the ring pivot to each member, used both when assembling and while moving.
	/// </summary>
	float groupRadius = 7f;
	bool stopping;
	MakeTriangleState makeTriangleState;
	float attackTime;
	float waitToShowTriangleTime;
	float triangleRemainTime;
	
	/// <summary>
	/// Its rotation gives the group heading: the leader steers it toward the ship, and its Right
	/// axis scaled by speed is the ring's translation.
	/// </summary>
	ExNode groupDummy = new ExNode("groupDummy");
	#endregion

#endregion

	#region PhysicsEnemy methods
    /// <summary>
    /// Get scoreType, point to be counted if kill this enemy.
    /// </summary>
    /// <returns>scoreType</returns>
    public override ScoreData.Source GetScoreType()
    {
        return ScoreData.Source.Enemy_17;
    }

	/// <summary>
	/// Init enemy.
	/// </summary>
	/// <param name="type">Enemy type</param>
	public override void Init(string type, bool test)
	{
		base.Init(type, test);
		
		// The edge effects are created once here and reused by each make-triangle sequence.
		CreateTriangleEffect();
		LoadInterval();
	}

    /// <summary>
    /// Each state gets enter, update and leave handlers; transitions happen only through
    /// m_FSM.SetState calls in this class.
    /// </summary>
    protected override void LoadFSM()
    {
        base.LoadFSM();
        
        m_FSM.AddState(STATE_SEEK_TARGET, EnterSeekTarget, UpdateSeekTarget, LeaveSeekTarget);
        m_FSM.AddState(STATE_DECIDE_ACTION, EnterDecideAction, UpdateDecideAction, LeaveDecideAction);
        m_FSM.AddState(STATE_TURN_TO_TARGET, EnterTurnToTarget, UpdateTurnToTarget, LeaveTurnToTarget);
        m_FSM.AddState(STATE_FORM_GROUP, EnterFormGroup, UpdateFormGroup, LeaveFormGroup);
        m_FSM.AddState(STATE_JOIN_GROUP, EnterJoinGroup, UpdateJoinGroup, LeaveJoinGroup);
        m_FSM.AddState(STATE_GROUP_WAIT, EnterGroupWait, UpdateGroupWait, LeaveGroupWait);
        m_FSM.AddState(STATE_GROUP_MOVE, EnterGroupMove, UpdateGroupMove, LeaveGroupMove);
        m_FSM.AddState(STATE_GROUP_MAKE_TRIANGLE, EnterGroupMakeTriangle, UpdateGroupMakeTriangle, LeaveGroupMakeTriangle);
    }

	void LoadInterval()
	{
	}
	
    protected override void LoadAction()
    {
        base.LoadAction();
        // Initial heading is +X.
        m_Direction = Vector3.UnitX;
        
        onShipPos = OnShipPos;
        onShipRadius = OnShipRadius;
        onGroupFormed = OnGroupFormed;
        onGroupDestroyed = OnGroupDestroyed;
        onStartJoinGroup = OnStartJoinGroup;
        onGroupMove = OnGroupMove;
        onGroupMakeTriangle = OnGroupMakeTriangle;
        onRandomPointInMap = OnRandomPointInMap;
    } 
	
	/// <summary>
	/// Begin the battle, called after model created, you can add effect after this function.
	/// </summary>
	/// <param name="pos">Initial position</param>
	public override void Begin(Vector3 pos)
	{
		base.Begin(pos);
		
		minSpeed = 20f;
		// -1 marks an ungrouped enemy; OnGroupFormed, EnableGroupMoveCollision and EnterTrapped
		// depend on it.
		groupId = -1;
		memberId = -1;
		RegisterMessages(true);
		
		m_FSM.SetState(STATE_TURN_TO_TARGET);
	}
	
	public override void End()
	{
		base.End();
		
		// EnableGroupMoveCollision returns early when ungrouped, so End is harmless for solo
		// enemies.
		EnableEnemyTriCollision(false);
		EnableMakeTriCollision(false);
		EnableGroupMoveCollision(false);
		RegisterMessages(false);
	}
	
	protected override void SetCollision()
	{
		base.SetCollision();
		
		groupColNode = new ExColNode("GroupColNode");
		// Offset (0,-2,0) with twice the outer radius, wider than the enemy's own outer sphere.
		groupColNode.SetColSolid(new ExColSphere("GroupColSphere", new Vector3(0, -2, 0), m_Content.OUTER_COL_RADIUS * 2));
		m_Model.AttachChild(groupColNode);
		
		enemyTriColQueue = new ExColQueue();
		// Built on m_Root and swapped in place of the usual slider while making the triangle.
		enemyTriangleStopper = new ExColStopper(m_Root);
	}
	
	protected override void EnableCollision(bool enable)
	{
		if (enable)
		{
			m_InnerColNode.AddIntoID((int)Config.COL_ID.SHIP_ENEMY);
			m_OuterColNode.AddFromID((int)Config.COL_ID.ENEMY_TRIANGLE, m_EnemyTriangleSlider);
			m_OuterColNode.AddFromID((int)Config.COL_ID.TRIANGLEBOMB_ENEMY, m_EnemyTriangleBombSlider);
			m_OuterColNode.AddFromID((int)Config.COL_ID.BOMB_ENEMY, m_BombEnemyCallback);
		}
		else
		{
			m_InnerColNode.RemoveIntoID((int)Config.COL_ID.SHIP_ENEMY);
			m_OuterColNode.RemoveFromID((int)Config.COL_ID.ENEMY_TRIANGLE);
			m_OuterColNode.RemoveFromID((int)Config.COL_ID.TRIANGLEBOMB_ENEMY);
			m_OuterColNode.RemoveFromID((int)Config.COL_ID.BOMB_ENEMY);
		}
	}
	
	/// <summary>
	/// Internal so the leader can toggle this on other members.
	/// </summary>
	internal void EnableEnemyTriCollision(bool enable)
	{
		if (enable)
		{
			m_OuterColNode.AddFromID((int)Config.COL_ID.ENEMY_TRIANGLE, m_EnemyTriangleSlider);
		}
		else
		{
			m_OuterColNode.RemoveFromID((int)Config.COL_ID.ENEMY_TRIANGLE);
		}
	}
	
	/// <summary>
	/// Uses the same collision id as EnableEnemyTriCollision, so enabling one replaces the other's
	/// handler on the outer node.
	/// </summary>
	void EnableMakeTriCollision(bool enable)
	{
		if (enable)
		{
			m_OuterColNode.AddFromID((int)Config.COL_ID.ENEMY_TRIANGLE, enemyTriangleStopper);
		}
		else
		{
			m_OuterColNode.RemoveFromID((int)Config.COL_ID.ENEMY_TRIANGLE);
		}
	}
	
	/// <summary>
	/// While moving, the leader removes each member's own enemy-triangle handler and lets the group
	/// sphere receive those hits instead; disabling restores them. The early return avoids indexing
	/// group with -1.
	/// </summary>
	void EnableGroupMoveCollision(bool enable)
	{
		if (!enable && groupId == -1)
			return;
		
		if (enable)
		{
			for (int i = 0; i < group[groupId].Count; i++)
				group[groupId].Members[i].EnableEnemyTriCollision(false);
			
			groupColNode.AddFromID((int)Config.COL_ID.ENEMY_TRIANGLE, enemyTriColQueue);
		}
		else
		{
			groupColNode.RemoveFromID((int)Config.COL_ID.ENEMY_TRIANGLE);
			
			for (int i = 0; i < group[groupId].Count; i++)
				group[groupId].Members[i].EnableEnemyTriCollision(true);
		}
	}
	
	void CreateTriangleEffect()
	{
		m_listLightningEffect = new List<LightningEffect>(Point.MAX);
		for (int i = 0; i != Point.MAX; i++)
		{
			LightningEffect Lightning = new LightningEffect(Vector3.Zero, Vector3.Zero, 10, 10, "L_red_");
			m_listLightningEffect.Add(Lightning);
		}
	}
	
	/// <summary>
	/// The three edges close the triangle: 1 to 2, 2 to 3, and 3 back to 1.
	/// </summary>
	void BeginTriangleEffect(Vector3 pos1, Vector3 pos2, Vector3 pos3)
	{
		ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.TRIANGLE_MAKER_MAKETRIANGLE);
		
		ExScene.Render.AttachChild(m_listLightningEffect[0]);
		m_listLightningEffect[0].SetPosition(pos1, pos2);
		m_listLightningEffect[0].Start();
		
		ExScene.Render.AttachChild(m_listLightningEffect[1]);
		m_listLightningEffect[1].SetPosition(pos2, pos3);
		m_listLightningEffect[1].Start();
		
		ExScene.Render.AttachChild(m_listLightningEffect[2]);
		m_listLightningEffect[2].SetPosition(pos3, pos1);
		m_listLightningEffect[2].Start();
	}
	
	void UpdateTriangleEffect(Vector3 pos1, Vector3 pos2, Vector3 pos3)
	{
		m_listLightningEffect[0].SetPosition(pos1, pos2);
		m_listLightningEffect[1].SetPosition(pos2, pos3);
		m_listLightningEffect[2].SetPosition(pos3, pos1);
	}
	
	void EndTriangleEffect()
	{
		ExScene.Render.DetachChild(m_listLightningEffect[0]);
		m_listLightningEffect[0].End();
		
		ExScene.Render.DetachChild(m_listLightningEffect[1]);
		m_listLightningEffect[1].End();
		
		ExScene.Render.DetachChild(m_listLightningEffect[2]);
		m_listLightningEffect[2].End();
	}
	
	/// <summary>
	/// Takes the first three members of the group as vertices. For each edge, UnitZ crossed with
	/// the edge gives an XY normal on the left of start-to-end. The result is true only when the
	/// ship's distance to every edge plane is at least its radius.
	/// </summary>
	bool CheckShipInsideTriangle(int groupId)
	{
		Vector3 shipPos = GetShipPos(); 
		float shipRadius = GetShipRadius();
		
		Vector3[] pos = new Vector3[3];
		// Members sit at 90, 210 and 330 degrees around the pivot, a counter-clockwise order, so
		// the left-side normals point into the triangle.
		pos[0] = group[groupId].Members[0].GetPos();
		pos[1] = group[groupId].Members[1].GetPos();
		pos[2] = group[groupId].Members[2].GetPos();
		
		for (int i = 0; i < pos.Length; i++)
		{
			Vector3 start = pos[i];
			Vector3 end = pos[(i + 1) % pos.Length];
			
			Vector3 normal = Vector3.Cross(Vector3.UnitZ, end - start);
			normal.Normalize();
			
			float distance = ExMathHelper.DistancePointToPlane(shipPos, start, normal);
			if (distance < shipRadius)
				return false;
		}
		return true;
	}
	#endregion
	
	#region public
	/// <summary>
	/// Lets the leader poll other members' states in UpdateGroupWait.
	/// </summary>
	public string GetState()
	{
		return m_FSM.GetState();
	}
	#endregion

	#region private

	protected override void RegisterMessages(bool register)
	{
		base.RegisterMessages(register);
		
		if (register)
		{
			ExSingleton<ExMessenger>.Instance.Register<int>(MSG_ENEMY17_FORM_GROUP, onGroupFormed);
			ExSingleton<ExMessenger>.Instance.Register<int>(MSG_ENEMY17_DESTROY_GROUP, onGroupDestroyed);
			ExSingleton<ExMessenger>.Instance.Register<int>(MSG_ENEMY17_START_JOIN_GROUP, onStartJoinGroup);
			ExSingleton<ExMessenger>.Instance.Register<int>(MSG_ENEMY17_GROUP_MOVE, onGroupMove);
			ExSingleton<ExMessenger>.Instance.Register<int>(MSG_ENEMY17_GROUP_MAKE_TRIANGLE, onGroupMakeTriangle);
		}
		else
		{
			ExSingleton<ExMessenger>.Instance.UnRegister<int>(MSG_ENEMY17_FORM_GROUP, onGroupFormed);
			ExSingleton<ExMessenger>.Instance.UnRegister<int>(MSG_ENEMY17_DESTROY_GROUP, onGroupDestroyed);
			ExSingleton<ExMessenger>.Instance.UnRegister<int>(MSG_ENEMY17_START_JOIN_GROUP, onStartJoinGroup);
			ExSingleton<ExMessenger>.Instance.UnRegister<int>(MSG_ENEMY17_GROUP_MOVE, onGroupMove);
			ExSingleton<ExMessenger>.Instance.UnRegister<int>(MSG_ENEMY17_GROUP_MAKE_TRIANGLE, onGroupMakeTriangle);
		}
	}
	
	protected override void OnTriangleCreate(Triangle triangle)
	{
		// The enemy is trapped if it was already targeted or its outer node lies inside the new
		// triangle; an enemy already trapped is ignored.
		if (m_Targeted || triangle.CheckInside(m_OuterColNode.GetWorldPosition(), 0f))
		{
			if (m_FSM.GetState() != STATE_TRAPPED)
			{
				m_Triangle = triangle;
				triangle.EnemyTrapped = true;
				m_Targeted = false;
				StopTargetEffect();
				
				// Breaking a triangle in progress plays a red broken-triangle effect over the
				// three member positions.
				if (m_FSM.GetState() == STATE_GROUP_MAKE_TRIANGLE)
				{
					ParticleEffect triangleMakeTriangleBroken = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.TRIANGLE_BROKEN_RED) as ParticleEffect;
					triangleMakeTriangleBroken.Play(ExScene.Render, group[groupId].Members[0].GetPos(), group[groupId].Members[1].GetPos(), group[groupId].Members[2].GetPos());
					ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.TRIANGLE_MAKER_TRIANGLEBROKEN);
				}
				
				// Entering the trapped state broadcasts group destruction through EnterTrapped.
				m_FSM.SetState(STATE_TRAPPED);
			}
		}
	}

	Vector3 GetShipPos()
	{
		// The callback stores the reply into shipPos, and the method returns that field as it
		// stands after Send.
		ExSingleton<ExMessenger>.Instance.Send<Action<Vector3>>("MSG_REQ_SHIP_POS", onShipPos);
		return shipPos;
	}
	
	float GetShipRadius()
	{
		ExSingleton<ExMessenger>.Instance.Send<Action<float>>("MSG_REQ_SHIP_RADIUS", onShipRadius);
		return shipRadius;
	}
	
	Vector3 GetAssemblyLoc()
	{
		// The assembly point is whatever map point the responder supplies.
		ExSingleton<ExMessenger>.Instance.Send<Action<Vector3>>("MSG_REQ_POINT_IN_MAP", onRandomPointInMap);
		return pointInMap;
	}

	void OnShipPos(Vector3 pos)
	{
		shipPos = pos;
	}
	
	void OnShipRadius(float radius)
	{
		shipRadius = radius;
	}
	
	/// <summary>
	/// Recruits an ungrouped enemy that is seeking or turning. Each eligible listener joins at
	/// once, so the first two to receive the message fill the group. The former already has a
	/// groupId, so it skips its own broadcast.
	/// </summary>
	void OnGroupFormed(int groupId)
	{
		if (this.groupId != -1)
			return;
		
		string state = m_FSM.GetState();
		if (state == STATE_SEEK_TARGET || state == STATE_TURN_TO_TARGET)
		{
			// only full group can be created
			if (group[groupId].Count >= 3)
				return;
			
			JoinGroup(groupId);
		}
	}
	
	void OnGroupDestroyed(int groupId)
	{
		// Only members of the dissolved group react; everyone else receives the broadcast and
		// ignores it.
		if (this.groupId == groupId)
		{
			// The leader must drop the group collision before LeaveGroup resets groupId to -1,
			// because EnableGroupMoveCollision indexes group with it.
			if (memberId == 0 && m_FSM.GetState() == STATE_GROUP_MOVE)
				EnableGroupMoveCollision(false);
			
			LeaveGroup(groupId);
			
			string state = m_FSM.GetState();
			if (state != STATE_TRAPPED && state != STATE_DIE)
			{
				// Each enemy owns its own edge effects, so each ends its own; solo behaviour then
				// resumes with a 50/50 pick.
				EndTriangleEffect();
				if (ExMathHelper.Random(0f, 1f) < 0.5f)
				{
					m_FSM.SetState(STATE_SEEK_TARGET);
				}
				else
				{
					m_FSM.SetState(STATE_TURN_TO_TARGET);
				}
			}
		}
	}
	
	/// <summary>
	/// Sent by the former once the group reaches three members, moving all of them into the join
	/// state together.
	/// </summary>
	void OnStartJoinGroup(int groupId)
	{
		if (this.groupId == groupId)
		{
			m_FSM.SetState(STATE_JOIN_GROUP);
		}
	}
	
	void OnGroupMove(int groupId)
	{
		if (this.groupId == groupId)
		{
			m_FSM.SetState(STATE_GROUP_MOVE);
		}
	}
	
	void OnGroupMakeTriangle(int groupId)
	{
		if (this.groupId == groupId)
		{
			m_FSM.SetState(STATE_GROUP_MAKE_TRIANGLE);
		}
	}
	
	void OnRandomPointInMap(Vector3 v)
	{
		pointInMap = v;
	}

	/// <summary>
	/// A trapped member dissolves its whole group, releasing the other members.
	/// </summary>
	protected override void EnterTrapped()
	{
		base.EnterTrapped();
		
		if (groupId != -1)
		{
			ExSingleton<ExMessenger>.Instance.Send<int>(MSG_ENEMY17_DESTROY_GROUP, groupId);
		}
	}
	
	/// <summary>
	/// The former joins an empty slot as member 0 and broadcasts the formation; recruits join
	/// synchronously within that Send. With three members, an assembly point is fetched and all
	/// start joining. With fewer, destroy is broadcast and the slot empties for reuse.
	/// </summary>
	void EnterFormGroup()
	{
		// Find empty group to form
		groupId = GetEmptyGroup();
		Console.WriteLine("EnterFormGroup {0}", groupId);
		
		// join the group
		JoinGroup(groupId);
		
		ExSingleton<ExMessenger>.Instance.Send<int>(MSG_ENEMY17_FORM_GROUP, groupId);
		
		// check if group full, if full then broadcast start group join msg
		GroupInfo info = group[groupId];
		if (info.Count == 3)
		{
			Vector3 assemblyLoc = GetAssemblyLoc();
			// Rebuilt because writing to the local copy's AssemblyLoc would not change the stored
			// entry.
			group[groupId] = new GroupInfo(groupId, group[groupId].Members, assemblyLoc);
			
			ExSingleton<ExMessenger>.Instance.Send<int>(MSG_ENEMY17_START_JOIN_GROUP, groupId);
			Console.WriteLine("Success to form group {0}", groupId);
		}
		else if (group[groupId].Count < 3)
		{
			Console.WriteLine("Failed to form group {0}", groupId);
			ExSingleton<ExMessenger>.Instance.Send<int>(MSG_ENEMY17_DESTROY_GROUP, groupId);
			m_FSM.SetState(STATE_TURN_TO_TARGET);
		}
		else
		{
			// Reached only if the count exceeds 3.
			throw new Exception("Unexpected condition! A group can only consist of 3 members");
		}
	}
	
	void UpdateFormGroup(GameTime time)
	{
		// nothing
	}
	
	void LeaveFormGroup()
	{
		// nothing
	}
	
	void EnterJoinGroup()
	{
		currentSpeedAccel = 100f;
		// Member 0 gets 90 degrees, or finalDir (0,1,0), so finalDest is the assembly point
		// itself. Member 1 gets 210 degrees, or (-0.87,-0.5,0), so finalDest is assembly +
		// (-6.06,-10.5,0). All three end 7 units from assembly - 7Y, each facing outward.
		float theta = MathHelper.ToRadians(90 + 120 * memberId);
		finalDir.X = (float)Math.Cos(theta);
		finalDir.Y = (float)Math.Sin(theta);
		finalDir.Z = 0f;
		finalDest = group[groupId].AssemblyLoc + (finalDir - Vector3.UnitY) * groupRadius;
	}
	
	/// <summary>
	/// Beyond 30 units the enemy steers and moves normally toward finalDest. Within 30 units,
	/// LerpAmount blends the heading from toward the destination into finalDir, and directionScale
	/// shrinks the step from 1 toward 0.0001.
	/// </summary>
	void UpdateJoinGroup(GameTime time)
	{
		float t = (float)time.ElapsedGameTime.TotalSeconds;
		currentSpeed += currentSpeedAccel * t;
		currentSpeed = MathHelper.Clamp(currentSpeed, minSpeed, MaxSpeed);
		
		float speedScale, directionScale;
		
		float distanceToDest = Vector3.Distance(finalDest, GetPos());
		if (distanceToDest < 30)
		{
			float amount = ExMathHelper.LerpAmount(30, 0, distanceToDest);
			speedScale = ExMathHelper.Lerp(1f, 5f, amount);
			directionScale = ExMathHelper.Lerp(1f, 0.0001f , amount);
			
			m_Direction = finalDest - GetPos();
			m_Direction.Normalize();
			
			Vector3 direction = ExMathHelper.Slerp(m_Direction, finalDir, amount);
			direction.Normalize();
		    
		    ModelDirection.Steer(time, m_Dummy, direction, m_Content.ANGULAR_SPEED * 2f * Config.SPEED_SCALE);
		    ModelDirection.Correction(m_Dummy.GetLocalRotate(), m_Model, m_Content.DIRECTIONS);
		    
		    Vector3 moveVector = m_Direction * (currentSpeed * directionScale * Config.SPEED_SCALE);
		    
		    // After arriving, the enemy still waits until its Right axis is within about 8 degrees
		    // of finalDir (dot product 0.99) before entering group wait.
		    bool distanceDone = Vector3.Distance(finalDest, GetPos()) < 0.0002f;
		    
		    if (!distanceDone)
		    {
				ModelDirection.Move(time, m_Root, moveVector);
			}
			else
			{
				if (Vector3.Dot(m_Dummy.GetLocalTransform().Right, finalDir) >= 0.99f)
				{
				    ModelDirection.Steer(time, m_Dummy, finalDir, m_Content.ANGULAR_SPEED * 2f * Config.SPEED_SCALE);
				    ModelDirection.Correction(m_Dummy.GetLocalRotate(), m_Model, m_Content.DIRECTIONS);
				    
					m_FSM.SetState(STATE_GROUP_WAIT);
				}
			}
		}
		else
		{
			m_Direction = finalDest - GetPos();
			m_Direction.Normalize();
			
			speedScale = 1f;
			directionScale = 1f;
			Steer(time, m_Content.ANGULAR_SPEED * speedScale);
			Move(time, currentSpeed * directionScale);
		}
	}
	
	void LeaveJoinGroup()
	{
	}
	
	void EnterSeekTarget()
	{
		// Seeking lasts 2 to 3 seconds, and the heading to the ship is refreshed every 0.2 to 0.3
		// seconds.
		seekTargetTime = ExMathHelper.Random(2f, 3f);
		updateDirTime = ExMathHelper.Random(.2f, .3f);
		targetVector = GetPos() - GetShipPos();
		targetVector.Normalize();
		currentSpeedAccel = 100;
	}
	
	void UpdateSeekTarget(GameTime time)
	{
		float t = (float)time.ElapsedGameTime.TotalSeconds;
		updateDirTime -= t;
		if (updateDirTime <= 0f)
		{
			m_Direction = GetShipPos() - GetPos();
			m_Direction.Normalize();
			updateDirTime = ExMathHelper.Random(.2f, .3f);
		}
		
		seekTargetTime -= t;
		if (seekTargetTime <= 0f)
		{
			m_FSM.SetState(STATE_DECIDE_ACTION);
			return;
		}
		
		currentSpeed += currentSpeedAccel * t;
		currentSpeed = MathHelper.Clamp(currentSpeed, minSpeed, MaxSpeed); // leave to decide action to handle maxSpeed
		
		// Above 40% of the speed range, the turn rate drops to a fixed 20 instead of the content's
		// angular speed.
		if (currentSpeed <= ExMathHelper.Lerp(MinSpeed, MaxSpeed, 0.4f))
		{
			Steer(time, m_Content.ANGULAR_SPEED);
		}
		else
		{
			Steer(time, 20f);
		}
		Move(time, currentSpeed);
	}
	
	void LeaveSeekTarget()
	{
	}
	
	void EnterDecideAction()
	{
		// The decision happens on entry, so UpdateDecideAction never has to act.
		float decideValue = ExMathHelper.Random(0f, 1f);
		if (decideValue < PROB_FORM_GROUP)
		{
			m_FSM.SetState(STATE_FORM_GROUP); // form for group
		}
		else
		{
			m_FSM.SetState(STATE_TURN_TO_TARGET);
		}
	}
	
	void UpdateDecideAction(GameTime time)
	{
		// nothing
	}
	
	void LeaveDecideAction()
	{
		// notthing
	}
	
	void EnterTurnToTarget()
	{
		// The enemy decelerates at 100 to 200 per second while still drifting along the heading
		// captured here; only its facing steers toward the ship.
		currentSpeedAccel = ExMathHelper.Random(-200f, -100f);
		currentDirection = GetCurrentDirection();
	}
	
	void UpdateTurnToTarget(GameTime time)
	{
		float t = (float)time.ElapsedGameTime.TotalSeconds;
		m_Direction = GetShipPos() - GetPos();
		m_Direction.Normalize();
		
		// Once speed falls to 20% of the speed range, chasing resumes.
		if (currentSpeed <= ExMathHelper.Lerp(MinSpeed, MaxSpeed, 0.2f))
		{
			m_FSM.SetState(STATE_SEEK_TARGET);
			return;
		}
		
		currentSpeed += currentSpeedAccel * t;
		currentSpeed = MathHelper.Clamp(currentSpeed, MinSpeed, MaxSpeed);
		Steer(time, m_Content.ANGULAR_SPEED);
		ModelDirection.Move(time, m_Root, currentDirection * currentSpeed * Config.SPEED_SCALE);
	}
	
	void LeaveTurnToTarget()
	{
	}
	
	Vector3 GetCurrentDirection()
	{
		// The dummy's local Right axis is treated as the forward heading throughout this class.
		Vector3 direction = m_Dummy.GetLocalTransform().Right;
		direction.Normalize();
		return direction;
	}
	
	void EnterGroupWait()
	{
		EnableEnemyTriCollision(false);
	}
	
	/// <summary>
	/// The flag is set when any member is not yet in group wait, so the move message goes out only
	/// once every member, the leader included, is waiting. The leader is faced +Y first.
	/// </summary>
	void UpdateGroupWait(GameTime time)
	{
		if (memberId == 0)
		{
			bool allMemberAssembled = false;
			for (int i = 0; i < group[groupId].Count; i++)
			{
				if (group[groupId].Members[i].GetState() != STATE_GROUP_WAIT)
				{
					allMemberAssembled = true;
					break;
				}
			}
			
			if (!allMemberAssembled)
			{
				group[groupId].Members[0].SetDirection(null, Vector3.UnitY, 0f);
				ExSingleton<ExMessenger>.Instance.Send<int>(MSG_ENEMY17_GROUP_MOVE, groupId);
			}
		}
	}
	
	void LeaveGroupWait()
	{
		EnableEnemyTriCollision(true);
	}
	
	void EnterGroupMove()
	{
		if (memberId == 0)
		{
			groupMinSpeed = 0;
			// A random factor of 0.7 to 1.2 lets the top speed exceed MaxSpeed.
			groupMaxSpeed = ExMathHelper.Lerp(MinSpeed, MaxSpeed, ExMathHelper.Random(0.7f, 1.2f));
			groupCurrentSpeed = 0.1f;
			groupSpeedAccel = 200f;
			groupRotationSign = ExMathHelper.Random(0f, 1f) < .5f ? -1 : 1;
			
			// The leader faces outward from the ring, so stepping back by groupRadius against its
			// direction lands on the ring's centre.
			groupPivot = group[groupId].Members[0].GetPos() - group[groupId].Members[0].GetDirection() * groupRadius;
			updateGroupDirRemainTime = .1f;
			checkStopRemainTime = 3f;
			makeTriangleCooldown = 1f;
			stopping = false;
			
			EnableGroupMoveCollision(true);
		}
		
		EnableEnemyTriCollision(false);
	}
	
	/// <summary>
	/// The leader alone runs this state. It triggers make-triangle when speed has decayed to the
	/// minimum, or when the ship is within 70 units, a coin flip passes and the 1-second cooldown
	/// has elapsed. Otherwise it spins and translates the ring.
	/// </summary>
	void UpdateGroupMove(GameTime time)
	{
		if (memberId == 0)
		{
			float t = (float)time.ElapsedGameTime.TotalSeconds;
			bool bumped = enemyTriColQueue.GetColInfoCount() > 0;
			
			makeTriangleCooldown -= t;
			// groupCurrentSpeed starts at 0.1, so the first condition cannot fire until stopping
			// has decelerated it.
			if (groupCurrentSpeed <= groupMinSpeed ||
				(Vector3.Distance(GetShipPos(), GetPos()) < 70f &&
				 ExMathHelper.Random(0f, 1f) < 0.5f &&
				 makeTriangleCooldown <= 0f))
			{
				ExSingleton<ExMessenger>.Instance.Send<int>(MSG_ENEMY17_GROUP_MAKE_TRIANGLE, groupId);
				makeTriangleCooldown = 1f;
			}
			else
			{
				// update direction
				if (!bumped)
				{
					updateGroupDirRemainTime -= t;
					if (updateGroupDirRemainTime <= 0f)
					{
						updateGroupDirRemainTime = .3f;
						groupDirection = GetShipPos() - groupPivot;
						groupDirection.Normalize();
						ModelDirection.Steer(time, groupDummy, groupDirection, m_Content.ANGULAR_SPEED * 5f * Config.SPEED_SCALE);
					}
				}

				// check if group change to accelerate or decelerate
				checkStopRemainTime -= t;
				// Nothing in this state resets stopping; only EnterGroupMove clears it, so once
				// set the group always ends in make-triangle.
				if (checkStopRemainTime <= 0f && !stopping)
				{
					checkStopRemainTime = 3f;
					if (ExMathHelper.Random(0f, 1f) < PROB_GROUP_STOPANDATTACK)
					{
						stopping = true;
					}
				}
				
				#region accelerate
				if (!stopping)
				{
					groupCurrentSpeed += groupSpeedAccel * t;
					groupCurrentSpeed = MathHelper.Clamp(groupCurrentSpeed, groupMinSpeed, groupMaxSpeed);
				}
				else
				{
					groupCurrentSpeed -= groupSpeedAccel * t;
					groupCurrentSpeed = MathHelper.Clamp(groupCurrentSpeed, groupMinSpeed, groupMaxSpeed);
				}
				#endregion
				
				// Already scaled by t, and moves at half the group speed.
				Vector3 moveVector = groupDummy.GetLocalTransform().Right * (groupCurrentSpeed * Config.SPEED_SCALE * 0.5f) * t;
				
				for (int i = 0; i < group[groupId].Count; i++)
				{
					Vector3 start = group[groupId].Members[i].GetPos();
					Vector3 direction = start - groupPivot;
					// Each member's offset from the pivot is rotated about Z by sign * angular
					// speed * SPEED_SCALE * t * 0.01 radians, and the member then faces outward
					// along it.
					direction = Vector3.TransformNormal(direction, Matrix.CreateRotationZ(groupRotationSign * m_Content.ANGULAR_SPEED * Config.SPEED_SCALE * t * .01f));
					direction.Normalize();
					group[groupId].Members[i].SetDirection(time, direction, 0f);
					
					direction *= groupRadius;
					// delta runs from the current position to the exact rotated ring point, so
					// each frame also corrects drift off the radius.
					Vector3 delta = direction + groupPivot - start;
					
					if (!bumped)
					{
						delta += moveVector;
					}
					
					group[groupId].Members[i].Root.AddLocalTranslate(delta);
				}
				
				// When bumped, the ring keeps spinning in place but neither members nor pivot
				// translate.
				if (!bumped)
				{
					groupPivot += moveVector;
				}
			}
		}
	}
	
	void LeaveGroupMove()
	{
		// The leader restores each member's own handler via EnableGroupMoveCollision before every
		// member re-enables its own.
		if (memberId == 0)
		{
			EnableGroupMoveCollision(false);
		}
		
		EnableEnemyTriCollision(true);
	}
	
	void EnterGroupMakeTriangle()
	{
		if (memberId == 0)
		{
			makeTriangleState = MakeTriangleState.MakeTriangle;
			groupMinSpeed = 0;
			// Speed here can reach twice MaxSpeed, accelerating at 250 per second from 0.1.
			groupMaxSpeed = MaxSpeed * 2;
			groupCurrentSpeed = 0.1f;
			groupSpeedAccel = 250f;
			// The pivot is recomputed from the leader so the reform phase returns the members to a
			// ring around it.
			groupPivot = group[groupId].Members[0].GetPos() - group[groupId].Members[0].GetDirection() * groupRadius;
			attackTime = ExMathHelper.Random(0.55f, 0.6f);
			
			BeginTriangleEffect(group[groupId].Members[0].GetPos(), group[groupId].Members[1].GetPos(), group[groupId].Members[2].GetPos());
		}
		
		EnableEnemyTriCollision(false);
		// For the rest of the sequence, enemy-triangle hits on each member go to the stopper
		// instead of the slider.
		EnableMakeTriCollision(true);
	}
	
	/// <summary>
	/// The leader runs every phase. Members first fly outward along their facing for 0.55 to 0.6
	/// seconds while the lightning edges follow them. Then the triangle is shown for 1.5 seconds,
	/// sending a capture message on every frame the ship is inside. Finally the members return to
	/// the ring and group move is resent.
	/// </summary>
	void UpdateGroupMakeTriangle(GameTime time)
	{
		if (memberId == 0)
		{
			float t = (float)time.ElapsedGameTime.TotalSeconds;
			
			switch (makeTriangleState)
			{
			case MakeTriangleState.MakeTriangle:
				
				UpdateTriangleEffect(group[groupId].Members[0].GetPos(), group[groupId].Members[1].GetPos(), group[groupId].Members[2].GetPos());
				
				attackTime -= t;
				if (attackTime > 0f)
				{
					groupCurrentSpeed += groupSpeedAccel * t;
					groupCurrentSpeed = MathHelper.Clamp(groupCurrentSpeed, groupMinSpeed, groupMaxSpeed);
					float speed = groupCurrentSpeed * t * Config.SPEED_SCALE;
					for (int i = 0; i < group[groupId].Count; i++)
					{
						Vector3 moveVector = group[groupId].Members[i].GetDirection() * speed;
						group[groupId].Members[i].Root.AddLocalTranslate(moveVector);
					}
				}
				else
				{
					// Zero delay, so ShowTriangle begins on the next leader update.
					waitToShowTriangleTime = 0f;
					makeTriangleState = MakeTriangleState.WaitToShowTriangle;
				}
				break;
			case MakeTriangleState.WaitToShowTriangle:
				waitToShowTriangleTime -= t;
				if (waitToShowTriangleTime <= 0f)
				{
					makeTriangleState = MakeTriangleState.ShowTriangle;
					triangleRemainTime = 1.5f;
				}
				break;
			case MakeTriangleState.ShowTriangle:
				if (CheckShipInsideTriangle(groupId))
				{
					ExSingleton<ExMessenger>.Instance.Send("MSG_SHIP_CAPTURED");
				}
				
				triangleRemainTime -= t;
				if (triangleRemainTime <= 0f)
				{
					makeTriangleState = MakeTriangleState.ReformGroup;
					EndTriangleEffect();
					
					groupCurrentSpeed = 0f;
				}
				break;
			case MakeTriangleState.ReformGroup:					
				groupCurrentSpeed += groupSpeedAccel * t;
				groupCurrentSpeed = MathHelper.Clamp(groupCurrentSpeed, groupMinSpeed, groupMaxSpeed);
				
				bool allMemberInPosition = true;
				for (int i = 0; i < group[groupId].Count; i++)
				{
					Vector3 start = group[groupId].Members[i].GetPos();
					// The member moves inward, against its outward facing, at the reform speed.
					Vector3 moveVector = -group[groupId].Members[i].GetDirection() * groupCurrentSpeed * t * Config.SPEED_SCALE; 
					// If the next step would cross inside the radius, the member snaps to pivot +
					// 7 * direction and counts as placed. Otherwise it steps inward and the group
					// waits another frame.
					if (Vector3.Distance(start + moveVector, groupPivot) < groupRadius)
					{
						group[groupId].Members[i].Root.SetLocalTranslate(groupPivot + groupRadius * group[groupId].Members[i].GetDirection());
					}
					else
					{
						group[groupId].Members[i].Root.AddLocalTranslate(moveVector);
						allMemberInPosition = false;
					}
				}
				
				if (allMemberInPosition)
				{
					// Once every member is placed, the broadcast returns the whole group to group
					// move, whose entry picks new speeds and rotation sign.
					ExSingleton<ExMessenger>.Instance.Send<int>(MSG_ENEMY17_GROUP_MOVE, groupId);
				}
				break;
			}
		}
	}
	
	void LeaveGroupMakeTriangle()
	{
		if (memberId == 0)
		{
			// Ends the edge effects here too, in case the state is left before ShowTriangle has
			// finished.
			EndTriangleEffect();
		}
		
		EnableMakeTriCollision(false);
		EnableEnemyTriCollision(true);
	}
	#endregion
}
}
