/*
 * CreateTablesResult maps each table type to an integer result. SQLiteConnectionWithLock is a
 * SQLite connection with a private monitor object. Lock enters that monitor and returns an object
 * whose Dispose exits it, so callers hold the lock inside a using block.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace SQLite
{
    public class CreateTablesResult
    {
        public Dictionary<Type, int> Results { get; private set; }

        internal CreateTablesResult()
        {
            this.Results = new Dictionary<Type, int>();
        }
    }

    /// <summary>
    /// Represents an open connection to a SQLite database.
    /// </summary>
    internal class SQLiteConnectionWithLock : SQLiteConnection
    {
        private readonly object _lockPoint = new object();

        /// <summary>
        /// Passes the path and the date-as-ticks setting from the connection string to the base
        /// connection.
        /// </summary>
        public SQLiteConnectionWithLock(SQLiteConnectionString connectionString)
            : base(connectionString.DatabasePath, connectionString.StoreDateTimeAsTicks)
        {
        }

        /// <summary>
        /// Lock blocks until the monitor is free. The same thread may call it again while it
        /// already holds the monitor. The returned object must be disposed on the thread that
        /// called Lock, because Monitor.Exit needs the owning thread.
        /// </summary>
        public IDisposable Lock()
        {
            return new LockWrapper(_lockPoint);
        }

        private class LockWrapper : IDisposable
        {
            private object _lockPoint;

            public LockWrapper(object lockPoint)
            {
                _lockPoint = lockPoint;
                Monitor.Enter(_lockPoint);
            }

            public void Dispose()
            {
                Monitor.Exit(_lockPoint);
            }
        }
    }
}
