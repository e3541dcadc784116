/*
 * Keeps, for one control type, a list of that control's elements, where a slot's position in the
 * list is its element index and unused slots hold null. AddElement stores a clone of the element
 * at the given slot, and Clone copies every non-null element.
 */
using System;
using System.Collections.Generic;

using ExEngine.UI;

namespace ExEngine.UI
{
   
     /// <summary>
    /// Stores the element properties of a control at run-time.
    /// </summary>
    public class ExUIElementHolder
    {
        public ExUIControlType ControlType;
        public List<ExUIElement> Element;

        public ExUIElementHolder()
        {
            Element = new List<ExUIElement>();
        }

        public void AddElement(int elementIndex, ExUIElement element)
        {
            // An existing slot is overwritten with a clone, so later edits to the caller's element
            // do not reach the holder.
            if (elementIndex < Element.Count)
            {
                Element[elementIndex] = element.Clone();
            }
            else
            {
                // Example: with a Count of 1 and elementIndex 3, nulls fill slots 1 and 2, and the
                // clone goes into slot 3.
                for (int i = Element.Count; i < elementIndex; ++i)
                {
                    Element.Add(null);
                }
                Element.Add(element.Clone());
            }
        }

        public ExUIElementHolder Clone()
        {
            ExUIElementHolder holder = new ExUIElementHolder();
            holder.ControlType = ControlType;
            for (int i = 0; i < Element.Count; ++i)
            {
                // Null gaps are kept as null, so element indices line up in the copy.
                holder.Element.Add(Element[i] == null ? null : Element[i].Clone());
            }

            return holder;
        }
    }
}
