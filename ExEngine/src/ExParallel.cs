/*
 * Runs a set of child intervals side by side as one interval. Each control call first applies the
 * base behaviour and then forwards to the children. While playing, Update waits until every child
 * has stopped, then either replays them all (loop flag set) or stops the group.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ExEngine
{
    public class ExParallel : ExInterval
    {
        private List<ExInterval> m_listInterval;

        /// <summary>
        /// Returns the live list, so changes made through it affect which children later calls
        /// reach.
        /// </summary>
        public List<ExInterval> Children
        {
            get { return m_listInterval; }
        }

        public ExParallel()
        {
            m_listInterval = new List<ExInterval>();
        }

        public ExParallel(params ExInterval[] list)
        {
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

        public override void Stop()
        {
            base.Stop();

            foreach (ExInterval interval in m_listInterval)
            {
                interval.Stop();
            }
        }

        public override void Pause()
        {
            // Only playing children are paused, so a child that already finished stays stopped and
            // Resume below will not restart it.
            base.Pause();

            foreach (ExInterval interval in m_listInterval)
            {
                if (interval.GetStatus() == Status.Play)
                {
                    interval.Pause();
                }
            }
        }

        public override void Resume()
        {
            base.Resume();

            foreach (ExInterval interval in m_listInterval)
            {
                if (interval.GetStatus() == Status.Pause)
                {
                    interval.Resume();
                }
            }
        }

        public override void Play()
        {
            base.Play();

            foreach (ExInterval interval in m_listInterval)
            {
                interval.Play();
            }
        }

        public override void Loop()
        {
            base.Loop();

            // Children are restarted with Play rather than Loop; repetition comes from CheckStop
            // calling Loop again each time all of them stop.
            foreach (ExInterval interval in m_listInterval)
            {
                interval.Play();
            }
        }

        private void CheckStop()
        {
            foreach (ExInterval interval in m_listInterval)
            {
                // Any child still running or paused ends the check; an empty list passes at once,
                // so the group loops or stops on its first playing Update.
                if (interval.GetStatus() != Status.Stop)
                {
                    return;
                }
            }

            if (loop == true)
            {
                Loop();
            }
            else
            {
                Stop();
            }
        }

        public override ExTask.ReturnType Update(GameTime time)
        {
            switch (status)
            {
                case Status.Play:
                {
                    CheckStop();
                    return ExTask.ReturnType.Continue;
                }

                case Status.Stop:
                case Status.Pause:
                {
                    return ExTask.ReturnType.Continue;
                }
            }
            // Only a status outside Play, Stop and Pause ends the task; a stopped group still
            // returns Continue.
            return ExTask.ReturnType.Done;
        }
    }
}
