/*
 * A scene-graph collision node that keeps two sets of node ids: "from" ids, each paired with an
 * optional ExColHandler, and "into" ids. It registers itself with the ExTraverser singleton when
 * its first from or into id is added, and unregisters when that list becomes empty. Each into id
 * also gets a node/id mapping in the traverser. The from pairs are kept in an ExSortedList whose
 * CompareTo orders them by id, which CheckFromId's binary search relies on. The into ids live in a
 * plain list that is searched linearly. SetColSolid must be called before InvalidateWorldUpdate,
 * which forwards the invalidation to the solid's cache.
 */
using System.Collections.Generic;
using System;

namespace ExEngine
{
    /*
     * 类 ExColNode
     *  注: 碰撞图节点
     */
    public class ExColNode : ExEngine.SceneGraph.ExNode
    {
        //碰撞世界包围盒
        private ExColSolid colSolid;
        public ExColSolid ColSolid { get { return colSolid; } }

        //from node id
        private struct PairIdHandler : IComparable<PairIdHandler>
        {
            public PairIdHandler(int id, ExColHandler handler)
            {
                Id = id;
                Handler = handler;
            }

            public int CompareTo(PairIdHandler other)
            {
                // Orders pairs by ascending Id by subtraction; a negative result means this pair
                // sorts first.
                return Id - other.Id;
            }

            public int Id;
            public ExColHandler Handler;
        }

        private ExSortedList<PairIdHandler> fromInfo = new ExSortedList<PairIdHandler>();
        public int FromIdCount { get { return fromInfo.Count; } }

        //目标节点
        private List<int> intoID = new List<int>();
        public int IntoIdCount { get { return intoID.Count; } }

        public ExColNode(string colNodeName)
            : base(colNodeName)
        {

        }

        /*
         * 方法 SetColSolid
         *  参数:
         *      solid       碰撞世界包围盒
         *  注: 为此碰撞节点设置碰撞世界包围盒
         */
        public void SetColSolid(ExColSolid solid)
        {
            colSolid = solid;
            // Back-link so the solid can reach the node that owns it.
            colSolid.ColNode = this;
        }

        /*
         * 方法 GetFromId
         *  参数:
         *      index       索引号
         *  返回值:
         *      返回from节点的ID
         *  说明: 遍历每一个from节点
         */
        public int GetFromId(int index)
        {
            return fromInfo[index].Id;
        }

        /*
         * 方法 GetIntoId
         *  参数:
         *      index       索引号
         *  返回值:
         *      返回into节点的ID
         *  说明: 遍历每一个into节点
         */
        public int GetIntoId(int index)
        {
            return intoID[index];
        }

        public ExColHandler GetFromIdHandler(int index)
        {           
            return fromInfo[index].Handler;
        }

        //二分查找
        public int CheckFromId(int id)
        {
            // Binary search over the sorted from ids, returning the index or -1. Example with ids
            // [2,5,9] looking for 9: mid=1 (5) so low=2, then mid=2 matches and 2 is returned.
            int low = 0;
            int high = fromInfo.Count - 1;

            while (low <= high)
            {
                int mid = (low + high) / 2;
                int midId = fromInfo[mid].Id;

                if (midId == id)
                    return mid;
                else if (id < midId)
                    high = mid - 1;
                else
                    low = mid + 1;
            }

            return -1;
        }


        public void AddFromID(int id, ExColHandler colHandler)
        {
            // A duplicate id is ignored, so the first handler registered for that id is kept.
            if (CheckFromId(id) >= 0)
                return;

            fromInfo.Add(new PairIdHandler(id, colHandler));

            // Only the step from zero to one entry registers the node, so it is added to the
            // traverser once.
            if (fromInfo.Count == 1)
                ExSingleton<ExTraverser>.Instance.AddFromNode(this);
        }

        public void RemoveFromID(int id)
        {
            // Linear scan that removes the first pair with a matching id.
            for (int i = 0; i < fromInfo.Count; i++)
            {
                if (fromInfo[i].Id == id)
                {
                    fromInfo.RemoveAt(i);
                    break;
                }
            }

            // This check also runs when the id was not found, so it can call RemoveFromNode on a
            // list that was already empty.
            if (fromInfo.Count == 0)
                ExSingleton<ExTraverser>.Instance.RemoveFromNode(this);
        }


        public void AddIntoID(int id)
        {
            if (intoID.IndexOf(id) >= 0)
                return;

            intoID.Add(id);

            if (intoID.Count == 1)
                ExSingleton<ExTraverser>.Instance.AddIntoNode(this);

            // Runs for every newly added into id; a duplicate has already returned above.
            ExSingleton<ExTraverser>.Instance.AddListMap(this, id);
        }

        public void RemoveIntoID(int id)
        {
            // List.Remove does nothing for an absent id, but the count check and RemoveListMap
            // below still run.
            intoID.Remove(id);

            if (intoID.Count == 0)
                ExSingleton<ExTraverser>.Instance.RemoveIntoNode(this);

            ExSingleton<ExTraverser>.Instance.RemoveListMap(this, id);
        }

        public void ResetColHandler()
        {
            // Entries without a handler are skipped; every other handler is reset.
            for (int i = 0; i < fromInfo.Count; i++)
            {
                if (fromInfo[i].Handler != null)
                    fromInfo[i].Handler.Reset();
            }
        }

        public override void InvalidateWorldUpdate()
        {
            base.InvalidateWorldUpdate();
            // Throws if SetColSolid was never called, because colSolid is null until then.
            colSolid.InvalidateCache();
        }
    }
}
