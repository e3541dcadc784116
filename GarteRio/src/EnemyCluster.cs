using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GarteRio
{
    /// <summary>
    /// An enemy made of part enemies, each named after the joint it was placed on. Parts keep the
    /// order they were added in, so index 0 is the first part added.
    /// </summary>
    public class EnemyCluster<T> : Enemy where T : Enemy
    {
        private List<T> m_Parts = new List<T>();
        private Dictionary<string, T> m_PartMap = new Dictionary<string, T>();

        public int PartsCount
        {
            get { return m_Parts.Count; }
        }

        public void AddEnemy(string jointName, T part)
        {
            m_Parts.Add(part);
            m_PartMap.Add(jointName, part);
        }

        public T GetEnemy(int index)
        {
            return m_Parts[index];
        }

        /// <summary>
        /// Null when no part was added for this joint.
        /// </summary>
        public T GetEnemy(string jointName)
        {
            T part;
            m_PartMap.TryGetValue(jointName, out part);
            return part;
        }

        /// <summary>
        /// The cluster has no model of its own to turn; this sets the direction its parts steer
        /// toward.
        /// </summary>
        public void SetDirection(GameTime time, Vector3 dir, float angularSpeed)
        {
            m_Direction = dir;
        }

        public void PlayAnim(string anim, bool loop)
        {
            foreach (T part in m_Parts)
                part.Model.Play(anim, loop);
        }

        public void PoseAnim(string anim, float time)
        {
            foreach (T part in m_Parts)
                part.Model.Pose(anim, time);
        }

        public void StopAnim()
        {
            foreach (T part in m_Parts)
                part.Model.Stop();
        }
    }
}
