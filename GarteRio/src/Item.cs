/*
 * Runs a pooled item. Init builds the root, the state machine and an optional tip, in that order.
 * Begin places the root at a position and attaches it to the render scene, and End detaches it and
 * resets the machine. Entering the die state sends the item in a message, then ends it.
 */
using System.Collections.Generic;
using ExEngine;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;

namespace GarteRio
{
    public class Item : IPoolable
    {
        public enum Type
        {
            EVOLUTION = 0,
            SCORE,
            BOMB,
            CP,
            BOSS_EP,
            LIFE,
            NONE,
        }

        /// <summary>
        /// Compares item types by value and hashes them by their enum number, for use where an
        /// equality comparer is required.
        /// </summary>
        public class TypeComparer : IEqualityComparer<Type>
        {
            public bool Equals(Type lhs, Type rhs)
            {
                return lhs == rhs;
            }

            public int GetHashCode(Type type)
            {
                return (int)type;
            }
        }

        private const float TIP_TEXT_SCALE = 50f;

        protected const string STATE_DIE = "STATE_DIE";
        
        protected ExNode m_Root;

        protected ItemTip m_Tip;

        protected ExFSM m_FSM;

        /// <summary>
        /// An item is waiting in the pool whenever its root is detached from the scene.
        /// </summary>
        public bool IsWaiting()
        {
            return m_Root.Parent == null;
        }

        public Vector3 GetPos()
        {
            return m_Root.GetWorldPosition();
        }

        public virtual void Init()
        {
            LoadModel();
            LoadFSM();
            LoadTip();
        }

        protected virtual void LoadModel()
        {
            m_Root = new ExNode("ItemRootNode");
        }

        protected virtual void LoadFSM()
        {
            m_FSM = new ExFSM(true);

            m_FSM.AddState(STATE_DIE, EnterDie, UpdateDie, LeaveDie);
        }

        /// <summary>
        /// The base creates no tip, so Begin, End and EndTip skip it unless a subclass sets m_Tip.
        /// </summary>
        protected virtual void LoadTip()
        {
        }

        public virtual void Begin(Vector3 pos)
        {
            m_Root.SetLocalTranslate(pos);

            Show(true);

            if (m_Tip != null)
                m_Tip.Begin();
        }

        public virtual void End()
        {
            Show(false);

            if (m_Tip != null)
                m_Tip.End(false);

            m_FSM.ResetState();
        }

        public void EndTip(bool immediately)
        {
            if (m_Tip != null)
                m_Tip.End(immediately);
        }

        protected void Show(bool show)
        {
            if (show)
            {
                ExScene.Render.AttachChild(m_Root);
            }
            else
            {
                ExScene.Render.DetachChild(m_Root);
            }
        }

        /// <summary>
        /// Sends the item as the message payload, then detaches it and resets its state machine
        /// through End.
        /// </summary>
        protected virtual void EnterDie()
        {
            ExSingleton<ExMessenger>.Instance.Send("MSG_ITEM_DIE", this);
            End();
        }
        
        protected virtual void UpdateDie(GameTime time)
        {
        }

        protected virtual void LeaveDie()
        {
        }
    }
}
