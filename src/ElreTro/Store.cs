using System;
using System.Collections.Generic;
using System.Threading;

namespace ElreTro
{
    /// <summary>
    /// Base of the SQLite stores. Each call to GetContext opens a new connection on the store's
    /// database; every instance of a store shares one lock object per database name.
    /// </summary>
    public class Store<T> where T : class, new()
    {
        private static readonly Dictionary<string, object> m_LockObjects = new Dictionary<string, object>();

        private readonly string m_DatabaseName;
        private readonly object m_LockObject;

        public Store(string DatabaseName)
        {
            m_DatabaseName = DatabaseName;
            lock (m_LockObjects)
            {
                if (!m_LockObjects.TryGetValue(DatabaseName, out m_LockObject))
                {
                    m_LockObject = new object();
                    m_LockObjects.Add(DatabaseName, m_LockObject);
                }
            }
        }

        protected StoreContext<T> GetContext()
        {
            return new StoreContext<T>(m_DatabaseName);
        }

        protected object GetLockObject()
        {
            return m_LockObject;
        }

        public int Count()
        {
            lock (GetLockObject())
            {
                using (var context = GetContext())
                {
                    return context.Count();
                }
            }
        }

        public void Clear()
        {
            lock (GetLockObject())
            {
                using (var context = GetContext())
                {
                    context.Database.DeleteAll<T>();
                }
            }
        }

        /// <summary>
        /// Holds the store's lock until Unlock, so a sequence of reads and writes on this thread,
        /// through this or any other instance of the store, is not interleaved with other threads.
        /// </summary>
        public void Lock()
        {
            Monitor.Enter(GetLockObject());
        }

        public void Unlock()
        {
            Monitor.Exit(GetLockObject());
        }

        /// <summary>
        /// Groups the writes made until EndTransaction; each write opens its own connection, so
        /// the group is kept whole by the store's lock.
        /// </summary>
        public void BeginTransaction()
        {
            Lock();
        }

        public void EndTransaction()
        {
            Unlock();
        }
    }
}
