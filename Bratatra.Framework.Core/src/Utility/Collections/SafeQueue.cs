using System.Collections.Generic;

namespace Bratatra.Framework.Core.Utility.Collections
{
    /// <summary>
    /// A thread-safe bounded queue: when full the new item is dropped, and Peek or Dequeue on an
    /// empty queue return the default value.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    public class SafeQueue<T>
    {
        private readonly Queue<T> _queue = new Queue<T>();
        private readonly int _maxSize;

        /// <summary>
        /// Initializes a new instance of the <see cref="SafeQueue{T}"/> class.
        /// </summary>
        /// <param name="pMaxSize">The number of items the queue holds at most.</param>
        public SafeQueue(int pMaxSize)
        {
            _maxSize = pMaxSize;
        }

        /// <summary>
        /// Gets the number of queued items.
        /// </summary>
        public int Count
        {
            get { lock (_queue) return _queue.Count; }
        }

        /// <summary>
        /// Enqueues the item unless the queue is full.
        /// </summary>
        /// <param name="pItem">The item.</param>
        /// <returns><c>true</c> if the item was queued.</returns>
        public bool Enqueue(T pItem)
        {
            lock (_queue)
            {
                if (_queue.Count >= _maxSize)
                    return false;

                _queue.Enqueue(pItem);
                return true;
            }
        }

        /// <summary>
        /// Removes and returns the oldest item, or the default value when empty.
        /// </summary>
        public T Dequeue()
        {
            lock (_queue)
                return _queue.Count == 0 ? default(T) : _queue.Dequeue();
        }

        /// <summary>
        /// Returns the oldest item without removing it, or the default value when empty.
        /// </summary>
        public T Peek()
        {
            lock (_queue)
                return _queue.Count == 0 ? default(T) : _queue.Peek();
        }
    }
}
