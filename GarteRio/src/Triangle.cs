/*
 * Each Triangle is a reusable game object built from a list of points. The constructor builds the
 * scene node, the collision segments, the effects and the timed sequences once, and each Begin/End
 * pair re-arms and releases them. Begin adopts the points, centres the root on them, turns on edge
 * collision, starts the shrink sequence and registers a per-frame task. That task keeps the
 * lightning effects and the edge planes in step with the points. The triangle ends in one of three
 * ways: it shrinks when its wait runs out, a breaker hit breaks it, or an eater hit makes it fly
 * into the eater. All three paths finish in End.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.Helper;
using ExEngine.SceneGraph;
using Point = GarteRio.Point;

namespace GarteRio
{
  /// <summary>
  /// Instances are meant to be recycled: nothing is allocated in Begin, and End returns the object
  /// to the detached state that IsWaiting reports.
  /// </summary>
  public class Triangle : IPoolable
  {
    /// <summary>
    /// Passed as the second argument to PlaySoundFX whenever the shrink sound is played.
    /// </summary>
    const float SHRINK_SOUND_INTERVAL = 0.1f;
    // An eater pulses SHRINK_COUNT times while eating, as long as the eaten shrink (SHRINK_TIME * 3).
    public const int SHRINK_COUNT = 3;
    public const float SHRINK_RATIO = 0.8f;

    /// <summary>
    /// Filled only by LoadConfig, and every static timing property reads from it. LoadConfig must
    /// therefore run before the first Triangle is constructed, because LoadInterval reads WAIT_TIME
    /// and SHRINK_TIME.
    /// </summary>
    static TriangleContent m_Content;

    //////////////////////////////////////////////////////////////////////////
    int m_Handle;

    // Scene
    ExNode m_Root;

    // CPoint로 이루어진 삼각형
    List<Point> m_listPoint;
    /// <summary>
    /// Holds one collision node per edge. Edge i runs from point i to point (i + 1) % Point.MAX,
    /// the same indexing used by UpdateEffect and UpdateCollision.
    /// </summary>
    List<ExColNode> m_ColNode;
    ExPrimitiveNode m_Lines;

    // 타이머
    ExSequence m_NormalShrinkInv;
    /// <summary>
    /// Played only by SetClearMap; it takes no part in the normal Begin flow.
    /// </summary>
    ExSequence m_MapShrinkInv;
    ExSequence m_EatenInv;

    // 충돌처리 콜백
    ExColCallBack m_BreakerCallback;
    /// <summary>
    /// Both delegates are created once, so EnableCollision registers the same instances each time
    /// it switches collision on.
    /// </summary>
    ExColCallBack m_EaterCallback;

    // 셋의 첫부분 삼각형
    bool m_FirstInSet;

    // 적이 트랩되었는지
    bool m_EnemyTrapped;
    // Set이 완성되었는지
    bool m_SetCompleted;

    // 맵의 삼각형인지
    bool m_MapTriangle;

    // 클리어지점에서 사라지는 삼각형인가
    bool m_ClearMap;

    // 이펙트
    List<LightningEffect> m_listLineEffect;
    TriangleInsideEffectNormal m_TriangleEffect;

    // 업데이트 함수
    ExTask.TASK m_Update;

    //////////////////////////////////////////////////////////////////////////
    public static void LoadConfig()
    {
      m_Content = ExSingleton<ExContent>.Instance.Load<TriangleContent>(@"Config\Triangle");
    }

    //////////////////////////////////////////////////////////////////////////
    public static float SHRINK_TIME
    {
      get { return m_Content.SHRINK_TIME; }
    }

    public static int MAX
    {
      get { return m_Content.MAX; }
    }

    public static float WAIT_TIME
    {
      get { return m_Content.WAIT_TIME; }
    }

    public static float MAP_WAIT_TIME
    {
      get { return m_Content.MAP_WAIT_TIME; }
    }

    //////////////////////////////////////////////////////////////////////////
    public int Handle
    {
      get { return m_Handle; }
    }

    public List<Point> ListPoint
    {
      get { return m_listPoint; }
    }

    public bool EnemyTrapped
    {
      get { return m_EnemyTrapped; }
      set { m_EnemyTrapped = value; }
    }

    public bool SetCompleted
    {
      get { return m_SetCompleted; }
      set { m_SetCompleted = value; }
    }

    public bool IsMapTriangle
    {
      get { return m_MapTriangle; }
    }

    //맵을 클리어했을 때의 삼각형
    public bool IsClearMap
    {
      get { return m_ClearMap; }
    }

    /// <summary>
    /// CheckCombo gives negative-handle triangles their own combo rules.
    /// </summary>
    public bool IsShadow
    {
      get { return m_Handle < 0; }
    }

    public ExNode Root
    {
      get { return m_Root; }
    }

    //////////////////////////////////////////////////////////////////////////
    public Triangle()
    {
      m_listPoint = new List<Point>(Point.MAX);
      m_listLineEffect = new List<LightningEffect>(Point.MAX);

      // Created once so that Register in Begin and UnRegister in End receive the same delegate
      // instance.
      m_Update = new ExTask.TASK(Update);

      LoadModel();
      LoadCollision();
      // Must follow LoadModel, because the sequences capture m_Root when they are built.
      LoadInterval();
    }

    public bool IsWaiting()
    {
      // A freshly constructed triangle also counts as waiting, because its root gets a parent only
      // in SetTransform.
      return (m_Root.Parent == null);
    }

    public Vector3 GetPos()
    {
      return m_Root.GetLocalTranslate();
    }

    //////////////////////////////////////////////////////////////////////////
    //Load
    void LoadModel()
    {
      m_Root = new ExNode("TriangleRootNode");

      //Effect_Load
      for (int i = 0; i != Point.MAX; i++)
      {
        // These are placeholder endpoints; UpdateEffect supplies the real edge positions once the
        // triangle has points.
        LightningEffect effect = new LightningEffect(Vector3.Zero, Vector3.Zero, 10f, 10f, "L_");
        m_listLineEffect.Add(effect);
      }

      m_TriangleEffect = new TriangleInsideEffectNormal(Vector3.Zero, Vector3.Zero, Vector3.Zero);
    }

    /// <summary>
    /// Calls to this method are compiled away in non-DEBUG builds.
    /// </summary>
    [Conditional("DEBUG")]
    void LoadPrimitiveLines()
    {
      // Point.MAX + 1 vertices, so the line strip can repeat the first corner and close the
      // outline.
      m_Lines = new ExPrimitiveNode("TriangleLinesPrimitiveNode", Point.MAX + 1, PrimitiveType.LineStrip);
      m_Lines.SetRenderState(ExRenderState.DepthBufferEnable, false);

      for (int i = 0; i != Point.MAX; i++)
      {
        m_Lines.AddVertex(new VertexPositionColor(new Vector3(0.0f, 0.0f, 0.0f), Color.White));
      }

      m_Lines.AddVertex(new VertexPositionColor(new Vector3(0.0f, 0.0f, 0.0f), Color.White));
    }

    void LoadCollision()
    {
      m_ColNode = new List<ExColNode>();

      for (int i = 0; i != Point.MAX; i++)
      {
        ExColNode node = new ExColNode("TriangleColNode" + i);
        // A zero-length placeholder; UpdateCollision fills in the origin, destination and normal
        // from the current points.
        node.SetColSolid(new ExColPlaneSegment("TriangleColPlaneSegment", Vector3.Zero, Vector3.Zero, Vector3.UnitX));

        m_ColNode.Add(node);
      }

      m_BreakerCallback = new ExColCallBack(OnColBreaker);
      m_EaterCallback = new ExColCallBack(OnColEater);
    }

    void LoadInterval()
    {
      // The steps run in order after the wait: collision off, combo scoring, missed effect, shrink
      // message, sound, a scale from one to zero over SHRINK_TIME, then End. StartShrink,
      // ResetMapShrinkTime and ForceShrink all rewrite Children[0] as the wait, so it must stay
      // first.
      m_NormalShrinkInv = new ExSequence(
        new ExWaitInterval(WAIT_TIME),
        new ExFuncInterval<bool>(EnableCollision, false),
        new ExFuncInterval(CheckCombo),
        new ExFuncInterval(CheckMissedEffect),
        new ExFuncInterval(SendShrinkMsg),
        new ExFuncInterval(PlayShrinkSound),
        new ExScaInterval(m_Root, SHRINK_TIME, Vector3.One, Vector3.Zero),
        new ExFuncInterval(End));

      // The clear-map variant does no combo scoring, plays no sound and does no scaling; it only
      // waits SHRINK_TIME before End.
      m_MapShrinkInv = new ExSequence(
        new ExWaitInterval(WAIT_TIME),
        new ExFuncInterval<bool>(EnableCollision, false),
        new ExFuncInterval(SendShrinkMsg),
        new ExWaitInterval(SHRINK_TIME),
        new ExFuncInterval(End));

      // The zero start and end positions are placeholders. OnColEater sets them through
      // Children[0].Children[1] before playing, so the parallel layout must not change.
      m_EatenInv = new ExSequence(
        new ExParallel(
          new ExScaInterval(m_Root, SHRINK_TIME * 3f, Vector3.One, Vector3.Zero),
          new ExPosInterval(m_Root, SHRINK_TIME * 3f, Vector3.Zero, Vector3.Zero)),
        new ExFuncInterval(End));
    }

    //////////////////////////////////////////////////////////////////////////
    //Begin-End 관련 함수
    void ResetValues()
    {
      // The handle and m_FirstInSet are not reset here, because Begin assigns them directly.
      m_EnemyTrapped = false;
      m_SetCompleted = false;
      m_MapTriangle = false;
      m_ClearMap = false;
    }

    /// <summary>
    /// The order matters here. CheckMapTriangle decides whether SetPointList shows the points.
    /// SetPointList must fill m_listPoint before EnableCollision and StartEffect, because both of
    /// those read the points.
    /// </summary>
    public void Begin(int handle, bool firstInSet, List<Point> listPoint)
    {
      m_Handle = handle;
      m_FirstInSet = firstInSet;

      ResetValues();

      CheckMapTriangle(listPoint);

      SetTransform(listPoint);
      SetPointList(listPoint);

      EnableCollision(true);

      StartShrink();

      // Effects are held back only for map triangles on boss levels; MakeConvexToNormal starts
      // them later if the triangle is converted.
      if (!m_MapTriangle || !ExSingleton<LevelMan>.Instance.IsBossLevel)
      {
        StartEffect();
      }

      ExSingleton<ExTask>.Instance.Register(m_Update);
    }

    public void End()
    {
      // End needs the root to be attached, so it cannot be called on a waiting triangle.
      ExNode root = m_Root.Parent;
      root.DetachChild(m_Root);

      // End is the last step of every sequence and is also called directly by OnColBreaker, so it
      // stops all three sequences.
      m_EatenInv.Stop();

      StopShrink();
      // Each point's End runs before the list is emptied; the next Begin then inserts into an
      // empty list.
      ClearPoints();

      EnableCollision(false);
      EndEffect();

      ExSingleton<ExTask>.Instance.UnRegister(m_Update);
    }

    void ClearPoints()
    {
      foreach (Point point in m_listPoint)
      {
        point.End();
      }

      m_listPoint.Clear();
    }

    public void StartEffect()
    {
      //Effect_Start
      for (int i = 0; i != Point.MAX; i++)
      {
        ExScene.Render.AttachChild(m_listLineEffect[i]);
        m_listLineEffect[i].Start();
      }

      ExScene.Render.AttachChild(m_TriangleEffect);
      m_TriangleEffect.Start();

      // The first positions are applied right away, so the effects do not show at their zero
      // placeholders until the next Update.
      UpdateEffect();
    }

    public void EndEffect()
    {
      //Effect_End
      for (int i = 0; i != Point.MAX; i++)
      {
        ExScene.Render.DetachChild(m_listLineEffect[i]);
        m_listLineEffect[i].End();
      }

      ExScene.Render.DetachChild(m_TriangleEffect);
      m_TriangleEffect.End();
    }

    /// <summary>
    /// The wait time is restored here because ResetMapShrinkTime and ForceShrink overwrite the wait
    /// on this shared sequence.
    /// </summary>
    void StartShrink()
    {
      (m_NormalShrinkInv.Children[0] as ExWaitInterval).WaitTime = WAIT_TIME;
      m_NormalShrinkInv.Play();
    }

    void StopShrink()
    {
      m_NormalShrinkInv.Stop();
      m_MapShrinkInv.Stop();
    }

    /// <summary>
    /// Restarts the normal sequence, not the map one, with MAP_WAIT_TIME as the wait.
    /// </summary>
    public void ResetMapShrinkTime()
    {
      StopShrink();

      (m_NormalShrinkInv.Children[0] as ExWaitInterval).WaitTime = MAP_WAIT_TIME;
      m_NormalShrinkInv.Play();
    }

    /// <summary>
    /// A zero wait makes the shrink steps start on the next sequence tick. Converting a map
    /// triangle first makes its points visible while it scales away.
    /// </summary>
    public void ForceShrink()
    {
      StopShrink();

      MakeConvexToNormal();

      (m_NormalShrinkInv.Children[0] as ExWaitInterval).WaitTime = 0;
      m_NormalShrinkInv.Play();
    }

    /// <summary>
    /// This acts only once: after the flag is cleared, later calls do nothing. SetTransform
    /// re-centres and reattaches the root, and the points are shown here because SetPointList
    /// skipped them.
    /// </summary>
    void MakeConvexToNormal()
    {
      if (m_MapTriangle)
      {
        m_MapTriangle = false;

        SetTransform(m_listPoint);

        foreach (Point point in m_listPoint)
        {
          point.Show(m_Root);
        }

        //보스 레벨에서는 클리어지점만 Effect 출력 안함.
        if (ExSingleton<LevelMan>.Instance.IsBossLevel)
        {
          StartEffect();
        }
      }
    }

    //////////////////////////////////////////////////////////////////////////
    //Set 관련 함수
    void CheckMapTriangle(List<Point> listPoint)
    {
      // The result is true only when every point sits on a convex point; an empty list also yields
      // true.
      foreach (Point point in listPoint)
      {
        if (point.IsOnConvexPoint == false)
        {
          m_MapTriangle = false;
          return;
        }
      }

      m_MapTriangle = true;
    }

    /// <summary>
    /// The scale is reset to one because the normal shrink leaves the root at zero scale. Example:
    /// points at (0,0,0), (3,0,0) and (0,3,0) sum to (3,3,0), so the centre is (1,1,0).
    /// </summary>
    void SetTransform(List<Point> listPoint)
    {
      m_Root.SetLocalScale(1f);

      Vector3 center = new Vector3(0f, 0f, 0f);

      foreach (Point point in listPoint)
      {
        center += point.GetWorldPos();
      }

      center = center / (float)listPoint.Count;

      m_Root.SetLocalTranslate(center);

      // Detaching first keeps the root a child of ExScene.Render exactly once, even when called
      // again from MakeConvexToNormal.
      if (m_Root.Parent != null)
      {
        m_Root.Parent.DetachChild(m_Root);
      }

      ExScene.Render.AttachChild(m_Root);
    }

    /// <summary>
    /// Each point loses its own collision and gets a back-reference to this triangle. The list
    /// order sets the edge order used everywhere else.
    /// </summary>
    void SetPointList(List<Point> listPoint)
    {
      foreach (Point point in listPoint)
      {
        //맵 삼각형일 때는 Show하지 않는다.
        if (IsMapTriangle == false)
        {
          point.Show(m_Root);
        }

        point.EnableCollision(false);
        point.SetTriangle(this);
      }

      m_listPoint.InsertRange(0, listPoint);
    }

    [Conditional("DEBUG")]
    void SetPrimitiveLines()
    {
      for (int i = 0; i != Point.MAX; i++)
      {
        m_Lines[i] = new VertexPositionColor(m_listPoint[i].GetLocalPos(), Color.White);
      }

      m_Lines[Point.MAX] = new VertexPositionColor(m_listPoint[0].GetLocalPos(), Color.White);
    }

    //////////////////////////////////////////////////////////////////////////
    //Update 관련 함수
    ExTask.ReturnType Update(GameTime time)
    {
      // Returning Continue keeps the task registered until End unregisters it.
      UpdateEffect();
      UpdateCollision();

      return ExTask.ReturnType.Continue;
    }

    void UpdateEffect()
    {
      for (int i = 0; i != Point.MAX; i++)
      {
        //Lightning Effect
        m_listLineEffect[i].SetPosition(
          m_listPoint[i].GetWorldPos(),
          m_listPoint[(i + 1) % Point.MAX].GetWorldPos());
      }

      m_TriangleEffect.SetPositions(
        m_listPoint[0].GetWorldPos(),
        m_listPoint[1].GetWorldPos(),
        m_listPoint[2].GetWorldPos());
    }

    /// <summary>
    /// The sign makes every edge normal point outward whatever the winding. For (0,0,0), (1,0,0),
    /// (0,1,0), n is UnitZ and the sign is 1. Edge 0 then gives Cross((1,0,0), UnitZ) = (0,-1,0),
    /// which points away from the triangle. For clockwise winding, n differs from UnitZ, equal is
    /// true and the normal is flipped.
    /// </summary>
    void UpdateCollision()
    {
      Vector3 u = m_listPoint[1].GetWorldPos() - m_listPoint[0].GetWorldPos();
      Vector3 v = m_listPoint[2].GetWorldPos() - m_listPoint[0].GetWorldPos();

      Vector3 n = Vector3.Cross(u, v);
      n.Normalize();

      bool equal = !ExMathHelper.Equals(n, Vector3.UnitZ);
      float sign = ((equal) ? -1.0f : 1.0f);

      for (int i = 0; i != Point.MAX; i++)
      {
        // Coincident endpoints would give a zero edge vector and so a zero normal. Such an edge is
        // skipped and its segment keeps its last values.
        if (!ExMathHelper.Equals(m_listPoint[i].GetWorldPos(), m_listPoint[(i + 1) % Point.MAX].GetWorldPos()))
        {
          ExColPlaneSegment segment = m_ColNode[i].ColSolid as ExColPlaneSegment;
          segment.Origin = m_listPoint[i].GetWorldPos();
          segment.Destination = m_listPoint[(i + 1) % Point.MAX].GetWorldPos();
          segment.Normal = Vector3.Cross(segment.Destination - segment.Origin, Vector3.UnitZ) * sign;
          segment.Normal.Normalize();
        }
      }
    }

    //////////////////////////////////////////////////////////////////////////
    //Collision 관련 - 충돌을 넘어가는 삼각형 인지 체크
    bool CheckSharedMapTriangle()
    {
      // The result is true only for a map triangle in which no point's convex point has exactly
      // one user point; both collision callbacks ignore those triangles.
      if (m_MapTriangle == false)
      {
        return false;
      }

      for (int i = 0; i != m_listPoint.Count; i++)
      {
        if (m_listPoint[i].ConvexPoint.NumberOfUserPoints == 1)
        {
          return false;
        }
      }

      return true;
    }

    //////////////////////////////////////////////////////////////////////////
    //Collision-Callback
    void OnColBreaker(ref ExColInfo colInfo)
    {
      //맵을 클리어한 삼각형은 충돌 일어나지 않게 return
      if (IsClearMap)
      {
        return;
      }

      //다음 프레임에 또 이 함수가 불렸을 때 딴소리안하기위한.
      if (CheckSharedMapTriangle() == true)
      {
        return;
      }

      //차단기랑 충돌했을 때 셋이 완성 될건데 dicShrinkTime에서 수축시간 때문에
      //지워지지 않은 삼각형이 task때문에 또 보내지는 것을 방지한다.
      StopShrink();

      EnableCollision(false);

      ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.TRIANGLE_BREAKER_BREAKTRIANGLE);

      ParticleEffect effect = ExSingleton<EffectMan>.Instance.
        GetEffect(GameEffect.Type.TRIANGLE_BROKEN) as ParticleEffect;

      // The corners must be read before End, because End clears the point list.
      effect.Play(
        ExScene.Render,
        ListPoint[0].GetWorldPos(),
        ListPoint[1].GetWorldPos(),
        ListPoint[2].GetWorldPos());

      ExSingleton<ExMessenger>.Instance.Send<Triangle>("MSG_TRIANGLE_BROKEN", this);

      End();
    }

    void OnColEater(ref ExColInfo colInfo)
    {
      //맵을 클리어한 삼각형은 충돌 일어나지 않게 return
      if (IsClearMap)
      {
        return;
      }

      if (CheckSharedMapTriangle() == true)
      {
        return;
      }

      StopShrink();

      EnableCollision(false);

      // The conversion runs before the root position is read, because SetTransform may re-centre
      // the root.
      MakeConvexToNormal();

      ExSingleton<ExMessenger>.Instance.
        Send<Triangle, ExColNode>
        ("MSG_TRIANGLE_EATEN", this, colInfo.IntoSolid.ColNode);

      // The triangle flies from its current centre to the eater's collision node while scaling to
      // zero, and then the sequence calls End.
      ExPosInterval interval = ((m_EatenInv.Children[0] as ExParallel).Children[1] as ExPosInterval);
      interval.Start = m_Root.GetLocalTranslate();
      interval.End = colInfo.IntoSolid.ColNode.GetWorldPosition();

      m_EatenInv.Play();
    }

    //////////////////////////////////////////////////////////////////////////
    //배틀 필드의 삼각형 관련
    void EnableCollision(bool enable)
    {
      for (int i = 0; i < m_ColNode.Count; i++)
      {
        if (enable == true)
        {
          // Enabling registers the IDs and callbacks, attaches the node and refreshes the
          // segments, so they match the current points before the next collision pass.
          m_ColNode[i].AddIntoID((int)Config.COL_ID.ENEMY_TRIANGLE);
          m_ColNode[i].AddFromID((int)Config.COL_ID.TRIANGLE_BREAKER, m_BreakerCallback);
          m_ColNode[i].AddFromID((int)Config.COL_ID.TRIANGLE_EATER, m_EaterCallback);

          ExScene.Render.AttachChild(m_ColNode[i]);
          UpdateCollision();
        }
        else
        {
          m_ColNode[i].RemoveIntoID((int)Config.COL_ID.ENEMY_TRIANGLE);
          m_ColNode[i].RemoveFromID((int)Config.COL_ID.TRIANGLE_BREAKER);
          m_ColNode[i].RemoveFromID((int)Config.COL_ID.TRIANGLE_EATER);

          ExScene.Render.DetachChild(m_ColNode[i]);
        }
      }
    }

    /// <summary>
    /// This runs only inside the normal shrink sequence after the wait. A triangle that is broken,
    /// eaten or cleared never scores, because StopShrink comes first. Only a real triangle that
    /// trapped no enemy stops the combo; shadow triangles never stop it.
    /// </summary>
    void CheckCombo()
    {
      // IsShadow == true 는 셋이 완성된 마지막 삼각형 혹은 debug키로 만들어진 가짜 삼각형
      if (IsShadow)   
      {
        if (m_FirstInSet) // 만약에 첫번쨰 삼각형이면 Combo시작
        {
          ExSingleton<Combo>.Instance.Start();
        }

        if (m_EnemyTrapped) // 적이 트랩됐다면 Combo 추가
        {
          ExSingleton<Combo>.Instance.Add();
        }
      }
      else   // 실제 플레이어가 만든 삼각형이면
      {
        if (m_EnemyTrapped == false) // 적이 트랩되지 않았다면
        {
          ExSingleton<Combo>.Instance.Stop();
        }
        else
        {
          if (m_FirstInSet) // 만약에 첫번쨰 삼각형이면 Combo시작
          {
            ExSingleton<Combo>.Instance.Start();
            ExSingleton<Combo>.Instance.Add();
          }
          else
          {
            ExSingleton<Combo>.Instance.Add();
          }
        }
      }
    }

    /// <summary>
    /// Called right after CheckCombo, so the missed effect plays at the triangle's centre in
    /// exactly the cases where no enemy was trapped.
    /// </summary>
    void CheckMissedEffect()
    {
      if (m_EnemyTrapped == false)
      {
        MissedEffect effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.MISSED) as MissedEffect;
        effect.Play(m_Root.GetWorldPosition());
      }
    }

    void SendShrinkMsg()
    {
      ExSingleton<ExMessenger>.Instance.Send<Triangle>("MSG_TRIANGLE_SHRINK", this);
    }

    void PlayShrinkSound()
    {
      ExSingleton<SoundMan>.Instance.PlaySoundFX(
        SoundMan.SoundFX_Type.SHRINK, SHRINK_SOUND_INTERVAL);
    }

    //////////////////////////////////////////////////////////////////////////
    public bool CheckInside(Vector3 pos, float radius)
    {
      // The distance to each edge plane is negated and must be at least radius. The first edge
      // that comes closer returns false, so true means the circle lies far enough on the same side
      // of every edge.
      for (int i = 0; i != Point.MAX; i++)
      {
        ExColPlaneSegment segment = m_ColNode[i].ColSolid as ExColPlaneSegment;

        float distance = ExMathHelper.DistancePointToPlane(
          pos, segment.OriginInWorldSpace, segment.NormalInWorldSpace) * -1.0f;

        if (distance < radius)
        {
          return false;
        }
      }

      return true;
    }

    //tri_pair 들 중에서 공유하는 변
    public bool FindSharedPoint(Point begin, Point end, out Point newBegin, out Point newEnd, out Point newLast)
    {
      // point*가 각 삼각형의 1, 2, 3번 점 중 두개를 가리키며 begin end와
      // 일치하는 두 점을 찾아본다.
      for (int i = 0; i != Point.MAX; i++)
      {
        Point point1 = m_listPoint[i];
        Point point2 = m_listPoint[(i + 1) % Point.MAX];

        if (begin.Handle == point1.Handle && end.Handle == point2.Handle)
        {
          newBegin = point1;
          newEnd = point2;
          newLast = m_listPoint[(i + 2) % Point.MAX];
          return true;
        }
        else if (begin.Handle == point2.Handle && end.Handle == point1.Handle)
        {
          newBegin = point2;
          newEnd = point1;
          newLast = m_listPoint[(i + 2) % Point.MAX];
          return true;
        }
      }

      newBegin = null;
      newEnd = null;
      newLast = null;

      return false;
    }

    /// <summary>
    /// The combo stops at once, and the map sequence ends the triangle without scoring. Setting
    /// m_ClearMap also makes both collision callbacks return early from now on.
    /// </summary>
    public void SetClearMap()
    {
      ExSingleton<Combo>.Instance.Stop();
      m_ClearMap = true;

      StopShrink();
      m_MapShrinkInv.Play();
    }
  }
}
