/*
 * Provides bounded, table-backed message logs. StatusItem is the row shape: an autoincrement id, a
 * timestamp and text. StatusStore<T> stores rows of one item type in the table "amc_<name>_status"
 * and keeps at most m_iMaxItems of them. The constructor trims any surplus when the store is
 * opened, and each add evicts the oldest row first when the table is full. Ids give insertion
 * order, so trimming and eviction delete the lowest ids and getDisplay lists the highest first.
 * updateError skips an error identical to the one just recorded. DebugStatusStore keeps fifty
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElreTro
{
    /// <summary>
    /// Generic parent class for status items
    /// </summary>
    public class StatusItem
    {
        /// <summary>
        /// The autoincrement id stands for insertion order. The stores sort by it to find the
        /// oldest and newest rows.
        /// </summary>
        [SQLite.Indexed]
        [SQLite.AutoIncrement]
        [SQLite.PrimaryKey]
        public int m_ItemId { get; set; }

        public DateTime Timestamp { get; set; }
        public string text { get; set; }
    }

    /// <summary>
    /// Status class for Debug messages
    /// </summary>
    public class DebugStatusItem : StatusItem
    {
    }


    /// <summary>
    /// Abstract store for Generic Status messages
    /// </summary>
    public abstract class StatusStore<T> : Store<T> where T : StatusItem, new()
    {
        /// <summary>
        /// Holds the last error text added through this instance. Any non-error status clears it,
        /// so the same error is recorded again after a normal status.
        /// </summary>
        protected string m_LastError;
        protected int m_iMaxItems;

        /// <summary>
        /// For example, "gps" gives the table amc_gps_status. The trimming below runs without
        /// taking the store lock.
        /// </summary>
        public StatusStore(string StatusName, int MaxItems = 20) : base("amc_" + StatusName + "_status")
        {
            m_iMaxItems = MaxItems;

            StoreContext<T> pStoreContext = GetContext();
            int iCount = pStoreContext.Count();
            if (iCount > m_iMaxItems)
            {
                // Oldest (lowest id) first, so the surplus removed is the oldest rows.
                List<T> tablestuff = (from e in pStoreContext.Table orderby e.m_ItemId select e).ToList();
                int iMaxCounter = 0;
                // For example, 25 rows with a cap of 20 gives 5 to remove, so the 5 lowest ids are
                // deleted.
                int iItemsToRemove = iCount - m_iMaxItems;
                foreach (StatusItem x in tablestuff)
                {
                    if (iMaxCounter >= iItemsToRemove)
                        break;
                    pStoreContext.Database.Delete(x);
                    ++iMaxCounter;
                }
            }
        }

        /// <summary>
        /// Returns status in reverse chronological order
        /// </summary>
        public string getDisplay(string Delimiter, string DateDelimiter = null)
        {
            lock (GetLockObject())
            {
                if (DateDelimiter == null)
                    DateDelimiter = "-";

                StoreContext<T> pStoreContext = GetContext();
                if (pStoreContext.Count() == 0)
                    return "";

                string sResult = "";

                // Highest id first, so the newest message leads.
                List<T> tablestuff = (from e in pStoreContext.Table orderby e.m_ItemId descending select e).ToList();
                foreach (StatusItem x in tablestuff)
                {
                    if (!String.IsNullOrEmpty(sResult))
                        sResult += Delimiter;

                    string ItemText = x.text;
                    // TrimEnd removes trailing whitespace, including a final newline kept by
                    // updateStatusWithEol.
                    ItemText = ItemText.TrimEnd();

                    sResult += x.Timestamp.ToString("G") + DateDelimiter + ItemText;
                }

                return sResult;
            }
        }

        public string getDisplay()
        {
            // Uses " - " between entries and "-" between the time and the text.
            return getDisplay(" - ", null);
        }

        public string GetLastItemDisplay()
        {
            lock (GetLockObject())
            {
                StoreContext<T> pStoreContext = GetContext();
                if (pStoreContext.Count() == 0)
                    return "";

                string sResult = "";

                // The highest id is the newest row. The separator here is always " - ".
                T Item = (from e in pStoreContext.Table orderby e.m_ItemId descending select e).FirstOrDefault();
                if (Item != null)
                {
                    string ItemText = Item.text;
                    ItemText = ItemText.TrimEnd();

                    sResult += Item.Timestamp.ToString("G") + " - " + ItemText;
                }

                return sResult;
            }
        }

        public void updateError(string sStatus)
        {
            // The text is stored unchanged, but it passes the duplicate check in Add.
            Add(sStatus, true);
        }

        public void updateStatus(string sStatus)
        {
            // Newlines become spaces so each status shows on one line. updateStatusWithEol keeps
            // them.
            string SanitizedStatus = sStatus.Replace('\n', ' ');
            Add(SanitizedStatus, false);
        }

        public void updateStatusWithEol(string sStatus)
        {
            Add(sStatus, false);
        }

        private void Add(string sStatus, bool bIsErrorString)
        {
            if (bIsErrorString)
            {
                //doing this compare so that we don't make the diagnostics keep chugging if there
                // is a status update without a new error... e.g. debug connections.        
                if (sStatus.CompareTo(m_LastError) == 0)
                    return;

                // string.CompareTo(null) is nonzero for any string, so the first error after a
                // cleared m_LastError is always recorded.
                m_LastError = sStatus;
            }
            else
                m_LastError = null;

            lock (GetLockObject())
            {
                StoreContext<T> pStoreContext = GetContext();

                // With 20 rows and a cap of 20, the lowest id is deleted before the insert, so the
                // table stays at 20.
                if (pStoreContext.Count() >= m_iMaxItems)
                {
                    T Item = (from e in pStoreContext.Table orderby e.m_ItemId select e).FirstOrDefault();
                    pStoreContext.Database.Delete(Item);
                }

                T NewItem = new T();
                NewItem.Timestamp = DateTime.Now;
                NewItem.text = sStatus;
                pStoreContext.Database.Insert(NewItem);
            }
        }

    }

    /// <summary>
    /// Status store class specifically for Debug Status
    /// </summary>
    public class DebugStatusStore : StatusStore<DebugStatusItem>
    {
        /// <summary>
        /// The table name comes out as amc____debug____status, and it holds up to 50 rows.
        /// </summary>
        public DebugStatusStore() : base("___debug___", 50)
        {
        }
    }

}
