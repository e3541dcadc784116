/*
 * Pulls the parts of an Enemy_13 back together, spreading outward from one anchor part. A list of
 * per-part flags records which parts have closed in on their neighbour, and Play, Stop and Loop
 * rebuild it so that only the anchor starts done. While playing, each Update drags every
 * unfinished part next to a done one toward that neighbour until it is within PartDistance, then
 * marks it done. Once every flag is set, the interval loops or stops.
 */
namespace GarteRio
{
    using System.Collections.Generic;
    using ExEngine;
    using Microsoft.Xna.Framework;

    internal class Enemy_13_ContractInterval : ExInterval
    {
        private Enemy_13 boss;

        /// <summary>
        /// One flag per boss part, set once that part is within partDistance of the neighbour it is
        /// pulled toward.
        /// </summary>
        private List<bool> completed;

        private int startIndex;

        private float partDistance;

        private float partsMaxDistance;

        private float speed;

        public float PartDistance
        {
            get { return partDistance; }

            set { partDistance = value; }
        }

        public float PartsMaxDistance
        {
            get { return partsMaxDistance; }

            set { partsMaxDistance = value; }
        }

        public int StartIndex
        {
            get { return startIndex; }

            set { startIndex = value; }
        }

        public float Speed
        {
            get
            {
                return speed;
            }

            set
            {
                speed = value;
            }
        }

        public Enemy_13_ContractInterval(Enemy_13 boss, int startIndex, float speed, float partDistance, float partsMaxDistance)
        {
            completed = new List<bool>();

            this.speed = speed;
            this.boss = boss;
            this.startIndex = startIndex;
            this.partDistance = partDistance;
            this.partsMaxDistance = partsMaxDistance;
        }

        public override void Stop()
        {
            base.Stop();
            ResetVar();
        }

        public override void Play()
        {
            base.Play();
            ResetVar();
        }

        public override void Loop()
        {
            base.Loop();
            ResetVar();
        }

        /// <summary>
        /// Refills the flags to PartsCount entries, all false except startIndex, which must be
        /// below PartsCount or the indexer throws.
        /// </summary>
        private void ResetVar()
        {
            completed.Clear();
            for (int i = 0; i < boss.PartsCount; i++)
            {
                completed.Add(false);
            }
            completed[startIndex] = true;
        }

        private void CheckStop(GameTime time)
        {
            float dt = (float)time.ElapsedGameTime.TotalSeconds;

            // Stays true only if the scan finds no unfinished part.
            bool stop = true;
            for (int i = 0; i < boss.PartsCount; i++)
            {
                if (!completed[i])
                {
                    stop = false;

                    // Backward means the lower neighbour is done, forward the higher one; a part
                    // with neither is left for a later frame.
                    bool started_backward = i != 0 && (completed[i - 1] == true);
                    bool started_forward = i != boss.PartsCount - 1 && (completed[i + 1] == true);
                    if (started_backward || started_forward)
                    {
                        // Example: three parts, anchor 0, flags [T,F,F]: i=1 is backward, so part
                        // 1 is pulled toward part 0 and part 2 toward part 1 in the same frame;
                        // the forward bound stops one short so j+1 stays in range.
                        for (int j = i; j < (started_backward ? boss.PartsCount : boss.PartsCount - 1); j++)
                        {
                            Enemy_13_Part disturber = boss.GetEnemy(j);
                            Enemy_13_Part disturbee = started_backward ? boss.GetEnemy(j - 1) : boss.GetEnemy(j + 1);

                            if (Vector3.Distance(disturbee.GetPos(), disturber.GetPos()) > partDistance)
                            {
                                Vector3 dir = disturbee.GetPos() - disturber.GetPos();
                                dir = Vector3.Normalize(dir);

                                // Step length is speed × Config.SPEED_SCALE × frame seconds, so
                                // the pull does not depend on frame rate.
                                disturber.Root.AddTranslate(dir * speed * Config.SPEED_SCALE * dt);
                                disturber.SetDirection(time, dir, 0);
                            }
                            else
                            {
                                completed[j] = true;
                            }
                        }
                    }
                }
            }

            if (stop)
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

        public override ExTask.ReturnType Update(GameTime time)
        {
            // Only Play advances the contraction; Stop and Pause keep the task alive idle, and any
            // other status returns Done.
            switch (status)
            {
                case Status.Play:
                    CheckStop(time);
                    return ExTask.ReturnType.Continue;

                case Status.Stop:
                case Status.Pause:
                    return ExTask.ReturnType.Continue;

                default:
                    return ExTask.ReturnType.Done;
            }
        }
    }
}
