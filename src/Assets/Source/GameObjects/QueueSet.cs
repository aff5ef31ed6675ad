using System.Collections;
using System.Collections.Generic;

namespace Assets.Source.GameObjects
{
    /// <summary>
    /// A bounded first-in first-out buffer that holds each item once: past its capacity the
    /// oldest item is dropped. Enumerates from the oldest item.
    /// </summary>
    public class QueueSet<T> : IEnumerable<T>
    {
        private readonly int capacity;
        private readonly Queue<T> queue = new Queue<T>();
        private readonly HashSet<T> items = new HashSet<T>();

        public QueueSet(int capacity)
        {
            this.capacity = capacity;
        }

        /// <summary>
        /// An item already held is not added again.
        /// </summary>
        public void Enqueue(T item)
        {
            if (!items.Add(item))
                return;
            queue.Enqueue(item);
            if (queue.Count > capacity)
                items.Remove(queue.Dequeue());
        }

        public void Clear()
        {
            queue.Clear();
            items.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return queue.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
