using ExEngine;
using Microsoft.Xna.Framework;

namespace GarteRio
{
    /// <summary>
    /// One segment of Enemy_13. Each part trails its parent at the linked distance; the head has
    /// no parent and is steered by the boss. Parts only hurt the ship: traps and bombs are the
    /// boss's business.
    /// </summary>
    class Enemy_13_Part : Enemy
    {
        private Enemy_13_Part m_Parent;
        private float m_Distance;

        /// <summary>
        /// A part stays with the boss that took it, so its pool never hands it out again.
        /// </summary>
        public override bool IsWaiting()
        {
            return false;
        }

        public void LinkTo(Enemy_13_Part parent, float distance)
        {
            m_Parent = parent;
            m_Distance = distance;
        }

        /// <summary>
        /// Zero angular speed turns at once, so time may be null then.
        /// </summary>
        public void SetDirection(GameTime time, Vector3 dir, float angularSpeed)
        {
            m_Direction = dir;
            Steer(time, angularSpeed);
        }

        /// <summary>
        /// Pulled along only when the parent is farther than the linked distance, so a contracted
        /// body stretches out again as the head moves away.
        /// </summary>
        public void UpdatePosition()
        {
            Vector3 toParent = m_Parent.GetPos() - GetPos();
            float length = toParent.Length();
            if (length > m_Distance)
            {
                m_Root.AddTranslate(toParent * ((length - m_Distance) / length));
            }
        }

        public void UpdateDirection()
        {
            if (m_Parent != null)
            {
                SetDirection(null, m_Parent.GetPos() - GetPos(), 0);
            }
        }

        public void DisableCollision()
        {
            EnableCollision(false);
        }

        protected override void EnableCollision(bool enable)
        {
            if (enable)
                m_InnerColNode.AddIntoID(2);
            else
                m_InnerColNode.RemoveIntoID(2);
        }

        protected override void RegisterMessages(bool enable)
        {
        }
    }

    class Enemy_13_Head : Enemy_13_Part
    {
    }

    class Enemy_13_Body : Enemy_13_Part
    {
    }

    class Enemy_13_Tail : Enemy_13_Part
    {
    }
}
