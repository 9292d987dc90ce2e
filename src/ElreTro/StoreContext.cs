using System;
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
        private static bool bTableCreated = false;

        public TableQuery<T> Table;
        public SQLiteConnection Database;
        private bool disposed;


        public StoreContext(string DatabaseName)
        {
            string path = Path.Combine(ApplicationData.Current.LocalFolder.Path, DatabaseName);

            Database = new SQLiteConnection(path);

            // CreateTable is skipped after the first context of T, so a second database name with
            // the same T gets no table created.
            if (!bTableCreated) Database.CreateTable<T>();
            bTableCreated = true;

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
