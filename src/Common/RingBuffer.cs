using System;
using System.Collections.Generic;

namespace DRAVEVIA.CIU.Common
{
    /// <summary>
    /// A bounded first-in first-out buffer, safe between threads. An enqueue that finds it full
    /// raises BufferOverflow (outside the lock, so a handler may drain it) and then stores the item
    /// if there is room by then, dropping the oldest otherwise.
    /// </summary>
    public class RingBuffer<T>
    {
        private readonly Queue<T> m_Queue = new Queue<T>();
        private readonly object m_SyncRoot = new object();

        public RingBuffer(int capacity)
        {
            Capacity = Math.Max(1, capacity);
        }

        public int Capacity { get; }

        public event EventHandler BufferOverflow;

        public int BufferCount
        {
            get { lock (m_SyncRoot) { return m_Queue.Count; } }
        }

        public void Enqueue(T item)
        {
            if (BufferCount >= Capacity)
            {
                BufferOverflow?.Invoke(this, EventArgs.Empty);
            }
            lock (m_SyncRoot)
            {
                if (m_Queue.Count >= Capacity)
                {
                    m_Queue.Dequeue();
                }
                m_Queue.Enqueue(item);
            }
        }

        public bool TryDequeue(out T item)
        {
            lock (m_SyncRoot)
            {
                return m_Queue.TryDequeue(out item);
            }
        }
    }
}
