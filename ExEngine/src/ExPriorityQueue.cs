/*
 * Keeps a binary max-heap in the vector's elements array, so the entry that compares greatest sits
 * at index 0. Enqueue appends through Add and lifts the new entry with bubbleUp. Dequeue moves the
 * last live entry into the root and lets trickleDown settle it. The enumerator walks the array in
 * storage order, not in priority order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ExEngine
{
  public partial class ExPriorityQueue<T> : ExVector<T>, ICollection<T>
    where T : IComparable<T>
  {
    public bool Empty()
    {
      return numElement == 0;
    }

    public void Enqueue(T item)
    {
      this.Add(item);
      // After Add, the new entry sits at numElement - 1. For example, heap [9,5,7] plus 8 puts 8
      // at index 3; it moves past 5 at index 1, stops under 9, and gives [9,8,7,5].
      bubbleUp(numElement - 1);
    }

    public T Dequeue()
    {
      if (numElement <= 0)
        throw new System.Exception("Priority queue is empty!");

      T item = elements[0];
      --numElement;

      // The last live entry fills the vacated root before trickleDown reorders it. This step is
      // skipped when the queue has just become empty.
      if (numElement > 0)
      {
        elements[0] = elements[numElement];
        trickleDown(0);
      }
      return item;
    }

    public T Peek()
    {
      if (numElement <= 0)
        throw new System.Exception("Priority queue is empty!");

      return elements[0];
    }
    #region ICollection<T> Members

    new public bool IsReadOnly
    {
      get { return false; }
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
      System.Array.Copy(elements, 0, array, arrayIndex, numElement);
    }

    public bool Remove(T item)
    {
      for (int i = 0; i < numElement; ++i)
      {
        if (elements[i].Equals(item))
        {
          this.RemoveAt(i);
          return true;
        }
      }
      return false;
    }

    #endregion

    private void bubbleUp(int index)
    {
      T lastElement = elements[index];

      // Each smaller parent is shifted down into the hole rather than swapped, so the saved entry
      // is written only once, after the loop. The loop stops at the root because of the index > 0
      // test.
      for (int parentIndex = (index - 1) / 2;
           index > 0 && elements[parentIndex].CompareTo(lastElement) < 0;
           index = parentIndex, parentIndex = (index - 1) / 2)
      {
        elements[index] = elements[parentIndex];
      }

      elements[index] = lastElement;
    }

    new public IEnumerator<T> GetEnumerator()
    {
      return new Enumerator<T>(this);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return new Enumerator<T>(this);
    }

    public struct Enumerator<U> : IEnumerator<U>
      where U : IComparable<U>
    {
      private ExPriorityQueue<U> pq;
      private int index;
      private U current;


      internal Enumerator(ExPriorityQueue<U> pq)
      {
        this.pq = pq;
        this.index = 0;
        this.current = default(U);
      }

      public U Current
      {
        get
        {
          return current;
        }
      }

      /// <summary>
      /// The current value of the iterator
      /// </summary>
      object IEnumerator.Current
      {
        get
        {
          // index is 0 before the first MoveNext and Count + 1 after the end. The non-generic
          // Current throws at those positions, while the generic Current returns default.
          if (index == 0 || index == pq.Count + 1)
          {
            throw new InvalidOperationException();
          }

          return this.Current;
        }
      }

      public void Dispose()
      {
      }

      /// <summary>
      /// Advances the iterator by one element if possible
      /// </summary>
      /// <returns>True if there are more values to iterate, false otherwise</returns>
      public bool MoveNext()
      {
        // index counts the entries already returned, and entries are read in array order, so the
        // sequence follows the heap layout rather than sorted order.
        if (index < pq.Count)
        {
          current = pq.elements[index];
          index += 1;

          return true;
        }
        else
        {
          index = pq.Count + 1;
          current = default(U);

          return false;
        }
      }
      /// <summary>
      /// Resets the iterator to the first element
      /// </summary>
      void IEnumerator.Reset()
      {
        index = 0;
        current = default(U);
      }
    }
  }
}
