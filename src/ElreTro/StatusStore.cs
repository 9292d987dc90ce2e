/*
 * Keeps a capped, newest-first history of status and error messages in a Store<StatusItem> whose
 * name is built from the constructor argument. Every update method goes through Set, which inserts
 * a timestamped item and, when the store is full, first deletes the item with the lowest m_ItemId.
 * Set also remembers the last error text so that repeating the same error adds nothing. getDisplay
 * and GetLastItemDisplay read the items back as formatted text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElreTro
{
    //////////////////////////////////////////////////////////////////////////
    //
    // Status information and history.
    //
    public abstract class StatusStore : Store<StatusItem>
    {
        /// <summary>
        /// Last error text passed to Set; any non-error update clears it, so the same error can be
        /// logged again after a status line.
        /// </summary>
        protected string m_LastError = null;
        /// <summary>
        /// Capacity of the history; Set deletes one item per insert once this count is reached, so
        /// 20 stored items stay at 20.
        /// </summary>
        protected int    m_iMaxItems = 20;

        ////////////////////////////////////////
        // Constructor
        //

        public StatusStore(string StatusName)
            : base("braretec_" + StatusName + "_status")
        { }

        public string getDisplay(bool bEolDelimited)
        {
            using (StoreContext<StatusItem> context = GetContext())
            {
                if (context.Count() == 0) return "";

                string sErrorLog = "";
                // Highest m_ItemId first, so the list reads newest to oldest.
                List<StatusItem> ordered = context.Table.OrderByDescending(e => e.m_ItemId).ToList();
                foreach (StatusItem error in ordered)
                {
                    // Separator goes only between entries; in EOL mode each entry already ends in
                    // a newline, so this adds a blank line: "T2\nt2\n\nT1\nt1\n".
                    if (!string.IsNullOrEmpty(sErrorLog)) sErrorLog += "\n";
                    // "G" gives the culture's short date plus long time; without EOL mode entries
                    // look like "T2 - t2\nT1 - t1".
                    sErrorLog +=  error.Timestamp.ToString("G") + (bEolDelimited ? "\n" : " - ") + error.text;
                    if (bEolDelimited) sErrorLog += "\n";
                }
                return sErrorLog;
            }
        }


        /////////////////////////////////////////////////////////
        //
        public string getDisplay()
        {
            return getDisplay(false);
        }


        /// <summary>
        /// Returns only the newest entry in the single-line "timestamp - text" form, or "" when the
        /// store is empty.
        /// </summary>
        public string GetLastItemDisplay()
        {
            using (StoreContext<StatusItem> context = GetContext())
            {
                if (context.Count() == 0) return "";

                string sErrorLog = "";
                StatusItem error = context.Table.OrderByDescending(e => e.m_ItemId).FirstOrDefault();
                if(error!= null) sErrorLog += error.Timestamp.ToString("G") + " - " + error.text;
                return sErrorLog;
            }
        }

        public void updateError(string sStatus)
        {
            Set(sStatus, true);
        }

        public void updateStatus(string sStatus)
        {
            // Newlines become spaces so the status stays on one line in the display.
            string sUpdateStatus = sStatus.Replace('\n', ' ');
            Set(sUpdateStatus, false);
        }
        public void updateStatusWithEol(string sStatus)
        {
            Set(sStatus, false);
        }
        private void Set(string sStatus, bool bIsErrorString)
        {
            if (bIsErrorString)
            {
                // An error equal to the previous one is dropped.
                if (sStatus.CompareTo(m_LastError) == 0) return;
                m_LastError = sStatus;
            }
            else m_LastError = null;

            using (StoreContext<StatusItem> context = GetContext())
            {
                if (context.Count() >= m_iMaxItems)
                {
                    lock (GetLockObject())
                    {
                        // Only the single lowest-id item is removed before the insert.
                        StatusItem item = context.Table.OrderBy(s => s.m_ItemId).FirstOrDefault();
                            context.Database.Delete(item);
                    }
                }

                StatusItem statusitem = new StatusItem();
                statusitem.Timestamp = DateTime.Now;
                statusitem.text = sStatus;


                context.Database.Insert(statusitem);
            }
        }
    }
}
