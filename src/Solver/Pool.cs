/*
 * Keeps reusable objects of type T split into an unused list and a used set, guarded by one Mutex
 * that every member after construction takes. Acquire hands out an unused object, or creates one
 * when none is left, and marks it used. Release runs the release callback and moves the object
 * back to the unused list. Reserve only pre-creates unused objects up to a total count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Solver
{
    /// <summary>
    /// A object pool is useful to minimize objects creation to GC calls to leverage on performance
    /// </summary>
    internal class Pool<T>
    {
        private readonly Func<T> m_createMethod;
        private readonly Action<T> m_resetMethod;
        private readonly Action<T> m_releaseMethod;
        private List<T> m_unusedElements;
        private HashSet<T> m_usedElements;

        private Mutex m_mutex;
        /// <summary>
        /// The reset callback runs only on objects that Acquire hands out again, never on newly
        /// created ones. The release callback runs inside Release.
        /// </summary>
        internal Pool(Func<T> createMethod, Action<T> resetMethod, Action<T> releaseMethod)
        {
            m_createMethod = createMethod;
            m_resetMethod = resetMethod;
            m_releaseMethod = releaseMethod;

            m_unusedElements = new List<T>();
            m_usedElements = new HashSet<T>();

            m_mutex = new Mutex();
        }

        internal int capacity { get { m_mutex.WaitOne(); int capacity = m_unusedElements.Count + m_usedElements.Count; m_mutex.ReleaseMutex(); return capacity; } }
        internal int usedObjectCount { get { m_mutex.WaitOne(); int usedCount = m_usedElements.Count; m_mutex.ReleaseMutex(); return usedCount; } }

        internal T Acquire()
        {
            m_mutex.WaitOne();
            T element;
            if (m_unusedElements.Count == 0)
            {
                element = m_createMethod();
            }
            else
            {
                // Reused objects come from the front of the unused list, so the object released
                // earliest is handed out first.
                element = m_unusedElements[0];
                m_unusedElements.RemoveAt(0);
                m_resetMethod(element);
            }
            m_usedElements.Add(element);
            m_mutex.ReleaseMutex();
            return element;
        }

        internal void Release(T element)
        {
            m_mutex.WaitOne();
            m_releaseMethod(element);
            m_usedElements.Remove(element);
            m_unusedElements.Add(element);
            m_mutex.ReleaseMutex();
        }

        internal bool IsUsed(T item)
        {
            m_mutex.WaitOne();
            bool used = m_usedElements.Contains(item);
            m_mutex.ReleaseMutex();
            return used;
        }

        /// <summary>
        /// Reserve is helpful to preallocate pools and then minimize memory allocation/deallocation during operation
        /// </summary>
        internal void Reserve(int count)
        {
            m_mutex.WaitOne();
            // Counts objects already in use as well, so only the shortfall is created. Example:
            // with 3 unused and 2 used, Reserve(10) creates 5, and any count of 5 or less creates
            // none.
            int unusedCountToCreate = count - (m_unusedElements.Count + m_usedElements.Count);
            for (int i = 0; i < unusedCountToCreate; ++i)
            {
                T item = m_createMethod();
                m_unusedElements.Add(item);
            }
            m_mutex.ReleaseMutex();
        }
    }
}
