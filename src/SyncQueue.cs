/*
 * A first-in, first-out queue that several threads can share. Every access to the inner Queue
 * happens under a lock on it. An auto-reset event wakes a consumer that is blocked in Dequeue when
 * an element arrives.
 */
namespace TelnoVel.Lotus 
{
    using System;
    using System.Threading;
    using System.Collections.Generic;

    public class SyncQueue<T>
    {
        public int Count
        {
            get 
            { 
                int count;
                lock (_q)
                {
                    count = _q.Count;
                }
                return count;
            }
        }
        
        public void Clear()
        {
            lock (_q)
                _q.Clear();
        }

        public T Peek()
        {
            lock (_q)
            {
                // An empty queue yields default(T) rather than throwing.
                if (_q.Count > 0)
                    return _q.Peek();
            }

            return default(T);
        }

        public void Enqueue(T element)
        {
            lock (_q)
            {
                _q.Enqueue(element);

                if (_q.Count > 0)
                    _event.Set();
            }
        }

        public T Dequeue(int timeout_milliseconds)
        {
            try
            {
                // Each pass waits the full timeout again. A wake-up that finds the queue emptied,
                // for example by Clear, just waits once more. A timeout or a thrown exception ends
                // in default(T).
                while (_event.WaitOne(timeout_milliseconds, false))
                {
                    lock (_q)
                    {
                        if (_q.Count > 0)
                        {
                            T ret = _q.Dequeue();
                            
                            // The auto-reset event wakes only one waiter per Set, so signal again
                            // while elements remain and the next waiting consumer gets one too.
                            if (_q.Count > 0)
                                _event.Set();

                            return ret;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            
            return default(T);
        }

        public T Dequeue()
        {
            return Dequeue(Timeout.Infinite);
        }
        #region Private Members
        private AutoResetEvent _event = new AutoResetEvent(false);
        private Queue<T> _q = new Queue<T>();
        #endregion
    }
}
