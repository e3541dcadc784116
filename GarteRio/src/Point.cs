/*
 * A pooled point that sits on the render root, on a triangle's node or on a convex point's node,
 * and is eaten when an enemy's collision touches it. Begin places and parents it, turns on
 * collision and starts its particle effect; End releases its links, detaches it and stops the
 * effect, and IsWaiting reports detached points as free for reuse. The model and collision sphere
 * are built in the constructor from static config, so LoadConfig must run before any Point is
 * constructed. On an enemy hit it plays a sound and effect, sends MSG_POINT_DIE with itself and
 * ends.
 */
using Microsoft.Xna.Framework;
using ExEngine;
using ExEngine.SceneGraph;

namespace GarteRio
{
   public class Point : IPoolable
   {
      /// <summary>
      /// The configuration file name.
      /// </summary>
		const string CFG_FILE_NAME = "Config\\Point";       
		/// <summary>
		/// Shared by all points and null until LoadConfig runs, so MAX and the constructor throw
		/// before then.
		/// </summary>
		static PointContent m_Content;

      // The index in the pool.
      int m_Handle;

      // The root node that is attached to and detached from the scene.
      ExNode m_Root;

      // The model that renders the point.
      ExModelNode m_Model;
      ExColNode m_ColNode;

      // The collision callback for enemies.
      ExColCallBack m_PointEnemyCallback;

      ConvexPoint m_ConvexPoint;
      Triangle m_Triangle;
      #region PUBLIC
      public static void LoadConfig()
      {
         m_Content = ExSingleton<ExContent>.Instance.Load<PointContent>(CFG_FILE_NAME);
      }

      public static int MAX
      {
         get
         {
            return m_Content.MAX;
         }
      }

      public bool IsOnTriangle
      {
         get
         {
            if (m_Triangle == null)
               return false;
            return true;
         }

      }

      public void SetTriangle(Triangle triangle)
      {
         m_Triangle = triangle;
      }

      public bool IsOnConvexPoint
      {
         get
         {
            if (m_ConvexPoint == null)
               return false;
            return true;
         }
      }

      public ConvexPoint ConvexPoint
      {
         get
         {
            return m_ConvexPoint;
         }
      }

      public int Handle
      {
         get
         {
            return m_Handle;
         }
      }

      public Point()
      {
         LoadModel();
         SetCollision();
      }

      public bool IsWaiting()
      {
         // A point with no parent is detached, which is how End leaves it, so the pool can hand it
         // out again.
         if (m_Root.Parent == null)
            return true;
         return false;
      }

      ParticleEffect m_Effect;

      public void Begin(int handle, Vector3 pos, ConvexPoint convexPoint)
      {
         m_Handle = handle;
         m_Root.SetLocalTranslate(pos);
         m_ConvexPoint = convexPoint;

         Show(m_ConvexPoint != null ? m_ConvexPoint.Root : ExScene.Render);
         EnableCollision(true);

         // The effect instance is kept so End can stop it on this root.
         m_Effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.TRIANGLE_POINT) as ParticleEffect;
         m_Effect.Play(m_Root, Vector3.Zero);

      }

      public void End()
      {
         // ResetConvexPoint attaches the root to a triangle or the render root before Hide runs,
         // which matters because Hide dereferences Parent; m_Triangle is cleared only afterwards
         // so that call can still choose the triangle.
         ResetConvexPoint();
         m_Triangle = null;
         Hide();
         EnableCollision(false);
         if (m_Effect != null)
         {
            m_Effect.Stop(m_Root);
            m_Effect = null;
         }

      }

      public void ResetConvexPoint()
      {
         // Passes itself to the convex point's SetEnable before dropping the reference, then keeps
         // the point attached under its triangle if it has one, else under the render root.
         if (m_ConvexPoint != null)
            m_ConvexPoint.SetEnable(this);
         m_ConvexPoint = null;

         if (IsOnTriangle)
         {
            Show(m_Triangle.Root);
         }
         else
         {
            Show(ExScene.Render);
         }
      }

      public Vector3 GetLocalPos()
      {
         return m_Root.GetLocalTranslate();
      }

      public Vector3 GetWorldPos()
      {
         return m_Root.GetWorldPosition();
      }

      public void EnableCollision(bool enable)
      {
         if (enable)
         {
            m_ColNode.AddFromID((int)Config.COL_ID.POINT_ENEMY, m_PointEnemyCallback);
         }
         else
         {
            m_ColNode.RemoveFromID((int)Config.COL_ID.POINT_ENEMY);
         }
      }

      public void Show(ExNode parent)
      {
         if (m_Root.Parent == null)
         {
            parent.AttachChild(m_Root);
            
            // Under any node other than the render root the point sits at that node's origin,
            // overriding the position from Begin; e.g. Begin with pos (5,0,2) and a convex point
            // places it at the convex point's origin.
            if(parent != ExScene.Render)
               m_Root.SetLocalTranslate(Vector3.Zero);
         }
         else
         {
            // Already attached: a different parent takes the root through AttachChildWrt, and the
            // current parent leaves it where it is.
            if (parent != m_Root.Parent)
               parent.AttachChildWrt(m_Root);
         }

         // Scale is reset to 1 on every Show, whichever branch ran.
         m_Root.SetLocalScale(1);
      }

      #endregion

      #region PRIVATE
      void LoadModel()
      {
         // Offset, rotation and scale from config stay on the model under a plain root node, so
         // moving, reparenting and scaling the root leave them intact.
         m_Model = ExSingleton<ExContent>.Instance.Load<ExModelNode>(m_Content.NAME);
         m_Model.SetLocalTranslate(m_Content.TRANSLATION);
         m_Model.SetLocalRotate(m_Content.ROTATION);
         m_Model.SetLocalScale(m_Content.SCALE);
         m_Model.ColorTint = new Vector4(1, 1, 1, 1);
         
         m_Root = new ExNode("PointRootNode");
         m_Root.AttachChild(m_Model);
      }

      void SetCollision()
      {
         m_ColNode = new ExColNode("PointEnemyColNode");
         
         // Create collision solid.
         ExColSphere sphere = new ExColSphere("PointEnemyColSphere", m_Content.CENTER, m_Content.RADIUS);
         m_ColNode.SetColSolid(sphere);

         // Create callback.
         m_PointEnemyCallback = new ExColCallBack(new ExRefAction<ExColInfo>(OnColEnemy));

         // As a child of the root, the collision sphere follows the point wherever it is attached.
         m_Root.AttachChild(m_ColNode);
      }

      /// <summary>
      /// Needs the root to have a parent, which is read without a check; rotation is reset so a
      /// reused point starts unrotated.
      /// </summary>
      void Hide()
      {
         // Remove from parent.
         m_Root.Parent.DetachChild(m_Root);

         // Reset rotation.
         m_Root.SetLocalRotate(Quaternion.Identity);
      }

      /// <summary>
      /// Runs for hits from the POINT_ENEMY group registered in EnableCollision. The effect uses
      /// the world position before End detaches the root, and MSG_POINT_DIE is sent before End so
      /// receivers still see the point attached and with its links.
      /// </summary>
      void OnColEnemy(ref ExColInfo info)
      {
         ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.EP_EATEN);

         ParticleEffect pe = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.POINT_EATEN_ENEMY) as ParticleEffect;
         pe.Play(ExScene.Render, this.m_Root.GetWorldPosition());

         // Destroy it.
         ExSingleton<ExMessenger>.Instance.Send<Point>("MSG_POINT_DIE", this);
         End();
      }
      #endregion



   }


}
