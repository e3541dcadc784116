/*
 * Times nested code sections with a stack of stopwatches kept in a static list. BeginProfile
 * pushes one level and restarts its stopwatch, and EndProfile pops the top level and stops it.
 * Entries are reused by depth rather than removed, so each BeginProfile needs a matching
 * EndProfile and all callers share one stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Diagnostics;

namespace GarteRio
{
    class GameProfiler
    {
        class TimeProfile
        {

            public Stopwatch Stopwatch;
            public string Name;
        }

        static List<TimeProfile> timeProfile = new List<TimeProfile>();
        static int topProfileIndex = 0;

        /// <summary>
        /// Calls are compiled away unless TRACE is defined where they are made.
        /// </summary>
        [Conditional("TRACE")]
        public static void BeginProfile(string name)
        {
            TimeProfile tp;
            if(topProfileIndex >= timeProfile.Count)
            {
                tp = new TimeProfile();
                tp.Stopwatch = new Stopwatch();
                tp.Name = name;

                timeProfile.Add(tp);
            }
            else
            {
                tp = timeProfile[topProfileIndex];
                tp.Name = name;
            }

            topProfileIndex++;
            tp.Stopwatch.Reset();
            tp.Stopwatch.Start();
        }

        [Conditional("TRACE")]
        public static void EndProfile()
        {
            topProfileIndex--;
            TimeProfile tp = timeProfile[topProfileIndex];
            tp.Stopwatch.Stop();

            for(int i=0; i<topProfileIndex; ++i)
            {
            }
        }
    }
}
