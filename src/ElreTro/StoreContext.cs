using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;
using Windows.Storage;


namespace ElreTro
{
    /// <summary>
    /// Opens one connection per instance; dispose it to close the connection.
    /// </summary>
    public class StoreContext<T> : IDisposable where T : class, new()
    {
        // hack to work around Sqlite problem on winRT :( 
        // The table is created once for each database file that holds T.
        private static readonly HashSet<string> TablesCreated = new HashSet<string>();


        public TableQuery<T> Table;
        public SQLiteConnection Database;
        private bool disposed;


        public StoreContext(string DatabaseName)
        {
            string path = Path.Combine(ApplicationData.Current.LocalFolder.Path, DatabaseName);

            Database = new SQLiteConnection(path);

            // CreateTable is skipped after the first context of T on the same database, so a
            // second database name with the same T gets its own table.
            lock (TablesCreated)
            {
                if (TablesCreated.Add(path)) Database.CreateTable<T>();
            }

            Table = Database.Table<T>();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Dispose of any managed resources here
                    this.Database.Dispose();
                    this.Database = null;
                }

                // Dispose any unmanaged resources here and set disposed to true
                disposed = true;
            }
        }

        ~StoreContext()
        {
            this.Dispose(false);
        }

        public int Count()
        {
            // Counts via Select before Count.
            return Table.Select(Item => Item).Count(); // weird Select for type conversion
        }
    }
}
