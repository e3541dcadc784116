/*
 * An unordered list that keeps its backing List from shrinking. m_Count marks how many leading
 * slots are live, and Add reuses a stale slot past m_Count before it grows the list. Every Remove
 * moves the last live item into the gap and decrements m_Count, so item order is not kept.
 */
using System;
using System.Collections.Generic;

namespace ExEngine {
  public class ExArray<T> {
    private List<T> m_List;

    /// <summary>
    /// Live item count; slots from this index to the end of m_List hold stale values left by
    /// removals.
    /// </summary>
    private int m_Count;
    public int Count {
      get { return m_Count; }
    }

    public T this[int i] {
      get { return m_List[i]; }
      set { m_List[i] = value; }
    }

    public ExArray () {
      m_List = new List<T>();
    }

    public ExArray (int capacity) {
      m_List = new List<T>(capacity);
    }

    public void Add (T t) {
      if (m_Count == m_List.Count) {
        m_List.Add (t);
      } else {
        m_List[m_Count] = t;
      }
      m_Count++;
    }

    public void Add (ref T t) {
      if (m_Count == m_List.Count) {
        m_List.Add (t);
      } else {
        m_List[m_Count] = t;
      }
      m_Count++;
    }

    public bool Contains (T t) {
      for (int i = 0; i != m_Count; i++) {
        if (m_List[i].Equals(t)){
          return true;
        }
      }
      return false;
    }

    public bool Contains (ref T t) {
      for (int i = 0; i != m_Count; i++) {
        if (m_List[i].Equals(t)){
          return true;
        }
      }
      return false;
    }

    public bool Remove (T t) {
      for (int i = 0; i != m_Count; i++) {
        if (m_List[i].Equals(t)){
          // Example: with live [a, b, c], Remove(a) copies c into slot 0, leaving live [c, b] and
          // a stale c in slot 2.
          if (i != m_Count - 1) {
            m_List[i] = m_List[m_Count - 1];
          }
          m_Count--;
          return true;
        }
      }
      return false;
    }

    public bool Remove (ref T t) {
      for (int i = 0; i != m_Count; i++) {
        if (m_List[i].Equals(t)){
          if (i != m_Count - 1) {
            m_List[i] = m_List[m_Count - 1];
          }
          m_Count--;
          return true;
        }
      }
      return false;
    }

    public bool Remove (int index) {
      if (index >= m_Count) return false;
      if (index != m_Count - 1) {
        m_List[index] = m_List[m_Count - 1];
      }
      m_Count--;
      return true;
    }
  }
}
