namespace ExEngine
{
  public partial class ExPriorityQueue<T>
  {
    /// <summary>
    /// Removes the item in slot index: the last item takes its place and is moved up or down.
    /// </summary>
    public void RemoveAt(int index)
    {
      --numElement;
      if (index < numElement)
      {
        elements[index] = elements[numElement];
        UpdateAt(index);
      }
    }

    /// <summary>
    /// The item in slot index was replaced: lifts or sinks it to its place in the heap.
    /// </summary>
    public void UpdateAt(int index)
    {
      if (index > 0 && elements[(index - 1) / 2].CompareTo(elements[index]) < 0)
        bubbleUp(index);
      else
        trickleDown(index);
    }

    private void trickleDown(int index)
    {
      T item = elements[index];

      // The children of slot i are 2i + 1 and 2i + 2; the greater child moves up while it
      // compares higher than the item.
      for (int child = 2 * index + 1; child < numElement; index = child, child = 2 * index + 1)
      {
        if (child + 1 < numElement && elements[child].CompareTo(elements[child + 1]) < 0)
          ++child;
        if (elements[child].CompareTo(item) <= 0)
          break;
        elements[index] = elements[child];
      }

      elements[index] = item;
    }
  }
}
