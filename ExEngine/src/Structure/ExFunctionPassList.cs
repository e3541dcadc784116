/*
 * Keeps function passes in an ExSortedList ordered by their CompareTo, and caches each pass's
 * position in its Index so removal by pass needs no search. Each insert, removal or priority
 * change rewrites the affected range of Index values. The list subscribes to PriorityChanged on
 * every pass it holds, so a priority change moves that pass to its new slot.
 */
using System;
using System.Linq;

namespace ExEngine.Structure
{
    public class ExFunctionPassList
    {
        ExSortedList<ExFunctionPass> list = new ExSortedList<ExFunctionPass>();

        public int Count { get { return list.Count; } }

        public ExFunctionPass this[int index] { get { return list[index]; } }

        public bool Add(ExFunctionPass functionPass)
        {
            // A pass already in the list is refused, with no second event subscription.
            if (list.IndexOf(functionPass) >= 0)
            {
                return false;
            }

            int index = list.Insert(functionPass);

            functionPass.PriorityChanged += OnPriorityChanged;

            functionPass.Index = index;
            functionPass.IndexValid = true;
            // Only passes after the insertion point shift down by one, so only their cached
            // indices are rewritten.
            for (int i = index + 1; i < list.Count; i++)
            {
                list[i].Index = i;
            }

            return true;
        }

        public ExFunctionPass Find(string name)
        {
            for (int i = 0; i < list.Count; ++i)
            {
                if (list[i].Name == name)
                {
                    return list[i];
                }
            }

            return null;
        }

        public bool Remove(string name)
        {
            // Find returns the first match in sorted order, so when names repeat only that pass is
            // removed.
            ExFunctionPass functionPass = Find(name);
            if (functionPass == null)
            {
                return false;
            }

            Remove(functionPass.Index);
            return true;
        }

        public bool Remove(ExFunctionPass functionPass)
        {
            if (functionPass == null)
            {
                return false;
            }

            // A pass that was never added, or whose Index points at another pass, is refused.
            int index = functionPass.Index;
            if (index < 0 || index >= list.Count || !ReferenceEquals(list[index], functionPass))
            {
                return false;
            }

            Remove(index);
            return true;
        }

        void Remove(int index)
        {
            // Resetting the index and unsubscribing before RemoveAt leaves the removed pass
            // unowned, and its later priority changes no longer reach this list.
            list[index].Index = -1;
            list[index].IndexValid = false;

            list[index].PriorityChanged -= OnPriorityChanged;

            list.RemoveAt(index);
            for (int i = index; i < list.Count; ++i)
            {
                list[i].Index = i;
            }
        }

        void OnPriorityChanged(ExFunctionPass sender)
        {
            // UpdateItem returns the pass's new slot, and only the slots between the old and new
            // positions change; a move from 5 to 2 renumbers slots 2 through 5.
            int newPosition = list.UpdateItem(sender.Index);
            int lowerBound, upperBound;
            if (newPosition < sender.Index)
            {
                lowerBound = newPosition;
                upperBound = sender.Index;
            }
            else
            {
                lowerBound = sender.Index;
                upperBound = newPosition;
            }

            for (int i = lowerBound; i <= upperBound; ++i)
            {
                list[i].Index = i;
            }

            sender.IndexValid = true;
        }
    }
}
