using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace ExEngine
{
    /// <summary>
    /// <remarks>
    /// Run all your ExEngine.ExInterval one by one sequentially . 
    /// </remarks>
    /// </summary>
    public class ExSequence : ExInterval
    {
        /// <summary>
        /// Index of the child currently running. Play, Loop and Stop reset it to 0, and CheckStop
        /// moves it forward.
        /// </summary>
        private int index;

        /// <summary>
        /// If you want to order your ExInterval 's execution , put it in this
        /// list . 
        /// </summary>
        private List<ExInterval> m_listInterval;

        /// <summary>
        ///  To access all of ExInterval owned by this Sequence .
        /// </summary>
        public List<ExInterval> Children
        {
            get
            {
                return m_listInterval;
            }
        }

        public ExSequence()
        {
            index = 0;
            m_listInterval = new List<ExInterval>();
        }

        public ExSequence(params ExInterval[] list)
        {
            index = 0;
            m_listInterval = new List<ExInterval>();
            m_listInterval.AddRange(list);
        }

        public void Add(ExInterval interval)
        {
            m_listInterval.Add(interval);
        }

        public void Remove(ExInterval interval)
        {
            m_listInterval.Remove(interval);
        }

        /// <summary>
        /// Play, Loop, Stop, Pause and Resume all index the current child, so the sequence needs at
        /// least one child before any of them is called.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            // The running child is stopped before index is reset, so the one actually playing is
            // halted rather than the first.
            m_listInterval[index].Stop();
            index = 0;
        }

        public override void Pause()
        {
            base.Pause();
            m_listInterval[index].Pause();
        }

        public override void Resume()
        {
            base.Resume();
            m_listInterval[index].Resume();
        }

        public override void Play()
        {
            base.Play();
            index = 0;
            m_listInterval[index].Play();
        }

        public override void Loop()
        {
            base.Loop();
            index = 0;
            m_listInterval[index].Play();
        }

        private void CheckStop()
        {
            // If Children had other Sequence or Lerp , we know we can't
            // directly Stop it , we have to wait until children all done . 
            if (m_listInterval[index].GetStatus() == Status.Stop)
            {
                // The next child starts in the same update that sees the previous one stop. After
                // the last child, the loop flag chooses between restarting from the first child
                // and stopping.
                if (index + 1 < m_listInterval.Count)
                {
                    index++;
                    m_listInterval[index].Play();
                }
                else
                {
                    if (loop)
                    {
                        Loop();
                    }
                    else
                    {
                        Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Only Play advances the sequence. Stop and Pause return Continue so the task stays
        /// registered, and any other status returns Done.
        /// </summary>
        public override ExTask.ReturnType Update(GameTime time)
        {
            switch (status)
            {
                case Status.Play:
                    CheckStop();
                    break;
                case Status.Stop:
                case Status.Pause:
                    return ExTask.ReturnType.Continue;
                default:
                    return ExTask.ReturnType.Done;
            }

            return ExTask.ReturnType.Continue;
        }
    }
}
