using ExEngine;

namespace GarteRio
{
    /// <summary>
    /// Counts the trapping triangles made in a row. Enemy adds SCORE * (Count - 1) to each kill,
    /// and from a count of 2 the combo card plays.
    /// </summary>
    public class Combo : ExSingleton<Combo>
    {
        private int m_Count;

        public int Count
        {
            get { return m_Count; }
        }

        public void Start()
        {
            m_Count = 0;
        }

        public void Add()
        {
            ++m_Count;

            if (m_Count > 1)
            {
                ComboEffect effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.COMBO) as ComboEffect;
                effect.Play(m_Count);
            }
        }

        public void Stop()
        {
            m_Count = 0;
        }
    }
}
