using System;
using System.Collections.Generic;

namespace LandaRia
{
    /// <summary>
    /// Binary min-heap in a list. data[0] is smallest by CompareTo, and the children of i are at
    /// 2i+1 and 2i+2. Equal items do not keep insertion order. Every member locks m_LockList.
    /// </summary>
    public class PriorityQueue<T> where T : IComparable<T>
    {
        private List<T> data;
        private object m_LockList = new object();

        public PriorityQueue()
        {
            this.data = new List<T>();
        }

        public PriorityQueue(int capacity)
        {
            this.data = new List<T>(capacity);
        }

        /// <summary>
        /// Builds by enqueueing each item, which costs O(n log n).
        /// </summary>
        public PriorityQueue(ICollection<T> collection)
        {
            this.data = new List<T>(collection.Count);
            foreach (T item in collection)
            {
                Enqueue(item);
            }
        }

        public virtual bool IsSynchronized
        {
            get { return true; }
        }

        public virtual void Clear()
        {
            lock (m_LockList)
            {
                this.data.Clear();
            }
        }

        public virtual object SyncRoot
        {
            get { return m_LockList; }
        }

        public void Enqueue(T item)
        {
            lock (m_LockList)
            {
                data.Add(item);

                int ci = data.Count - 1;
                // Sift up: swap with the parent at (ci-1)/2 while strictly smaller.
                while (ci > 0)
                {
                    int pi = (ci - 1) >> 1; // parent index
                    if (data[ci].CompareTo(data[pi]) >= 0)
                        break; // child item is larger than (or equal) parent so we're done
                    T tmp = data[ci]; data[ci] = data[pi]; data[pi] = tmp;
                    ci = pi;
                }
            }
        }

        public T Dequeue()
        {
            lock (m_LockList)
            {
                // An empty queue returns default(T) instead of throwing, so it looks the same as a
                // stored default value.
                if (data.Count == 0) return default(T);

                int li = data.Count - 1; // last index (before removal)
                T frontItem = data[0];   // fetch the front
                // Moves the last item to the root, then sifts down toward the smaller child.
                data[0] = data[li];
                data.RemoveAt(li);

                --li; // last index (after removal)
                int pi = 0; // parent index. start at front of queue
                while (true)
                {
                    int ci = pi * 2 + 1; // left child index of parent
                    if (ci > li) break;  // no children so done

                    int rc = ci + 1;     // right child
                    if (rc <= li && data[rc].CompareTo(data[ci]) < 0) // if there is a rc (ci + 1), and it is smaller than left child, use the rc instead
                        ci = rc;

                    if (data[pi].CompareTo(data[ci]) <= 0) break; // parent is smaller than (or equal to) smallest child so done
                    T tmp = data[pi]; data[pi] = data[ci]; data[ci] = tmp; // swap parent and child
                    pi = ci;
                }

                return frontItem;
            }
        }

        public T Peek()
        {
            // Unlike Dequeue, Peek on an empty queue throws ArgumentOutOfRangeException.
            lock (m_LockList) { return data[0]; }
        }

        public int Count()
        {
            lock (m_LockList) { return data.Count; }
        }

        public override string ToString()
        {
            lock (m_LockList)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder(4096);

                sb.AppendLine(string.Format("PriorityQueue {0:n0} items:", data.Count));
                foreach (T item in data)
                {
                    sb.AppendLine(item.ToString());
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Checks that every parent is less than or equal to both of its children.
        /// </summary>
        public bool IsConsistent()
        {
            lock (m_LockList)
            {
                // is the heap property invariant maintained?
                if (data.Count == 0) return true;

                int li = data.Count - 1; // last index
                for (int pi = 0; pi < data.Count; ++pi)
                {
                    int lci = 2 * pi + 1; // left child index
                    int rci = 2 * pi + 2; // right child index

                    if (lci <= li && data[pi].CompareTo(data[lci]) > 0) return false; // if lc exists and it's greater than parent then bad.
                    if (rci <= li && data[pi].CompareTo(data[rci]) > 0) return false; // check the right child too.
                }
                return true; // passed all checks
            } // IsConsistent
        } // public bool IsConsistent()
    }
}
