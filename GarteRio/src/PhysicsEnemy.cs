/*
 * Adds speed and turning state to an enemy. Minimum and current speeds and an acceleration are
 * kept in fields here, while the maximums read and write m_Content. SetDirection normalizes the
 * requested heading, steers m_Dummy toward it, then updates the model from the dummy's new
 * rotation.
 */
using System;
using ExEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GarteRio
{
    internal abstract class PhysicsEnemy: Enemy
    {
        protected Single minSpeed;
        protected Single minAngularSpeed;
        protected Single currentSpeed;
        protected Single currentAngularSpeed;
        protected Single currentSpeedAccel;

#region ACCESSORS

        public Single MinSpeed { get { return minSpeed; } set { minSpeed = value; } }
        /// <summary>
        /// The maximum has no field of its own: reading or setting it goes straight to
        /// m_Content.SPEED.
        /// </summary>
        public Single MaxSpeed { get { return m_Content.SPEED; } set { m_Content.SPEED = value; } }
        public Single MinAngularSpeed { get { return minAngularSpeed; } set { minAngularSpeed = value; } }
        public Single MaxAngularSpeed { get { return m_Content.ANGULAR_SPEED; } set { m_Content.ANGULAR_SPEED = value; } }

        public Single GetCurrentSpeed() { return currentSpeed; }
        public Single GetCurrentAngularSpeed() { return currentAngularSpeed; }
        public Single GetCurrentAccel() { return currentSpeedAccel; }

        public void SetCurrentSpeed(Single currentSpeed) { this.currentSpeed = currentSpeed; }
        public void SetCurrentAngularSpeed(Single currentAngularSpeed) { this.currentAngularSpeed = currentAngularSpeed; }
        public void SetAnimSpeed(Single speed) { m_Model.Speed = speed; }
        public void SetSpeedAccel(Single accel) { currentSpeedAccel = accel; }

        public void SetDirection(GameTime time, Vector3 direction, Single angularSpeed)
        {
            // A zero direction vector normalizes to NaN components, which would then reach Steer.
            m_Direction = Vector3.Normalize(direction);

            ModelDirection.Steer(time, m_Dummy, m_Direction, angularSpeed * Config.SPEED_SCALE);
            // This must follow Steer, since it reads the rotation that Steer just gave m_Dummy.
            ModelDirection.Correction(m_Dummy.GetLocalRotate(), m_Model, m_Content.DIRECTIONS);
        }
#endregion
    }
}
