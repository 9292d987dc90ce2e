/*
 * Implements a last-in-first-out stack on top of a List, with the top as the list's last element.
 * Because it is declared in the ElreTro namespace, Stack<T> written inside that namespace binds to
 * this type instead of the System.Collections.Generic one. Pop and Get return default(T) on an
 * empty stack instead of throwing, and Modify then does nothing. Enumeration runs from top to
 * bottom.
 */
using System.Collections.Generic;

namespace ElreTro
{
    public class Stack<T> : IEnumerable<T> 
    {
        // Wraps a List to give us a stack
        private List<T> m_StackList = new List<T>();
        
        public void Push(T Value)
        {
            m_StackList.Add(Value);
        }

        /// <summary>
        /// Pushes default(T), which is null for reference types, so an empty slot can be recorded.
        /// </summary>
        public void Push()
        {
            m_StackList.Add(default(T));
        }

        public T Pop()
        {
            if (m_StackList.Count == 0)
            {
                return default(T);
            }
            else
            {
                T dummy = m_StackList[m_StackList.Count - 1];
                m_StackList.RemoveAt(m_StackList.Count - 1);
                return dummy;
            }
        }

        public T Get()
        {
            if (m_StackList.Count == 0)
            {
                return default(T);
            }
            else
            {
                return m_StackList[m_StackList.Count - 1];
            }
        }

        public void Modify(T Value)
        {
            if (m_StackList.Count > 0)
            {
                m_StackList[m_StackList.Count - 1] = Value;
            }
        }

        // These implement the IEnumerable<T> interface
        public IEnumerator<T> GetEnumerator()
        {
            // Indexes the list on each step, so the stack should not be popped while an
            // enumeration is in progress.
            for (int i = m_StackList.Count - 1; i >= 0; i--)
            {
                yield return m_StackList[i];
            }

        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerable <T> TopToBottom
        {
            get
            {
                return this;  // Already in the correct order
            }
        }

        public IEnumerable<T> BottomToTop
        {
            get
            {
                for (int i = 0; i < m_StackList.Count; i++)
                {
                    yield return m_StackList[i];
                }
            }
        }

        // Return up to n elements below the top of the stack, nearest first
        public IEnumerable<T> TopN(int n)
        {
            // With 5 items and n = 2, nStart is 2 and the loop yields indices 3 and 2, skipping
            // the top at index 4. When n is too large, it yields everything below the top.
            int nStart = (n < m_StackList.Count - 1) ? m_StackList.Count - 1 - n : 0;
            int i = m_StackList.Count - 1;
            while (--i >= nStart)
            {
                yield return m_StackList[i];
            }

        }
    }
}
