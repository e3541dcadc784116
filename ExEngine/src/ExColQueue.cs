/*
 * A collision handler that appends each ExColInfo passed to Call into a growable array, so a
 * caller can read the collected entries after a pass. Reset rewinds the count to zero without
 * clearing or shrinking the array.
 */
using System;

namespace ExEngine
{
    public class ExColQueue : ExColHandler
    {
        /// <summary>
        /// Shared empty array, so the default constructor allocates nothing until the first Call.
        /// </summary>
        private static ExColInfo[] ZeroListInfo = new ExColInfo[0];
        private static int InitialCapacity = 4;

        private ExColInfo[] listInfo;
        private int colInfoCount;

        public ExColQueue()
        {
            listInfo = ZeroListInfo;
            colInfoCount = 0;
        }

        public ExColQueue(int capacity)
        {
            listInfo = new ExColInfo[capacity];
            colInfoCount = 0;
        }

        public override void Call(ref ExColInfo info)
        {
            if (colInfoCount >= listInfo.Length)
            {
                // Grows when full: capacity goes 0 to 4 to 8 to 16, and so on. A capacity of 0
                // given to the second constructor also starts at 4.
                var array = new ExColInfo[(listInfo.Length == 0) ? InitialCapacity : (2 * listInfo.Length)];
                Array.Copy(listInfo, array, listInfo.Length);
                listInfo = array;
            }

            listInfo[colInfoCount++] = info;
        }

        public override void Reset()
        {
            // Old entries stay in the array and are overwritten by later Calls.
            colInfoCount = 0;
        }

        public int GetColInfoCount()
        {
            return colInfoCount;
        }

        public ExColInfo[] GetColInfo()
        {
            // Returns the live buffer, which can be longer than the count; only the first
            // GetColInfoCount entries are valid.
            return listInfo;
        }

        public ExColInfo GetColInfo(int index)
        {
            return listInfo[index];
        }
    }
}
