/*
 * Holds pending submissions in the Outbox table. It also keeps a process-wide count of the
 * non-diagnostic items. The static constructor sets that count from the rows already stored,
 * addItem raises it and removeItem lowers it, so FormCount never has to query the table.
 * getFirstItem returns the lowest id, the earliest insert still queued. Every method holds the
 * store's lock while it uses the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace ElreTro
{
    public class OutboxStore : Store<OutboxItem>
    {
        /// <summary>
        /// The count is shared by all OutboxStore instances and covers only items whose
        /// m_bDiagnosticItem is false.
        /// </summary>
        private static int OutboxFormCount;

		/// <summary>
		/// This runs once, before the type is first used. It creates its own instance to count the
		/// stored non-diagnostic rows.
		/// </summary>
		static OutboxStore() 
		{
            OutboxStore outboxStore = new OutboxStore();
            lock (outboxStore.GetLockObject())
            {
                StoreContext<OutboxItem> context = outboxStore.GetContext();
                var list = context.Table.Where(e => e.m_bDiagnosticItem == false).ToList();
                OutboxFormCount = list.Count;
            }
		}

        public OutboxStore()
            : base("Outbox")
        {
        }

        /// <summary>
        /// FormCount reads the static counter, not the table. Its setter does nothing.
        /// </summary>
        public int FormCount
        {
            get { return OutboxFormCount; }
            private set
            { 
                   ///readonly property
            }
        }

        public string getDisplay(bool bWithGuid, string Delimiter, string DateDelimiter = null) 
        {
			if (DateDelimiter == null)
				DateDelimiter = "-";
            lock (GetLockObject())
            {
                StoreContext<OutboxItem> context = GetContext();
                // An empty table returns an empty string. A table holding only diagnostic items
                // also gives an empty string, because none of its rows pass the filter below.
                if (context.Count() == 0) 
                {
                    return "";
                }
                string display = "";
                var list = context.Table.Where(e => e.m_bDiagnosticItem == false).ToList();
                foreach (OutboxItem item in list)
                {
                    // The delimiter goes only between entries. With Delimiter ";" and no GUID, two
                    // items read "<end time>-<name>;<end time>-<name>".
                    if (!string.IsNullOrEmpty(display))
                        display += Delimiter;
                    display += item.getEndTime().ToString("G") + DateDelimiter;
                    // With bWithGuid set, the GUID and a newline sit between the date delimiter
                    // and the name.
                    if (bWithGuid)
                        display += item.m_SubmissionGuid + "\n";
                    display += item.getName();
                }
                return display;
            }
        }

        public long? addItem(OutboxItem item) 
        {
            lock (GetLockObject())
            {
                StoreContext<OutboxItem> context = GetContext();
                try
                {
                    // Insert writes the new key into item.m_ItemId, and the lookup below uses that
                    // key.
                    context.Database.Insert(item);
                    context.Database.Update(item);
                    // Looks the row up again by the id the insert gave it; a missing row throws
                    // into the catch.
                    OutboxItem outbox = context.Table.Where(e => e.m_ItemId == item.m_ItemId).FirstOrDefault();
                    // Only non-diagnostic rows raise the count. This matches the filter in the
                    // static constructor.
                    if (!outbox.m_bDiagnosticItem)
                        OutboxFormCount++;
                    return item.m_ItemId;
                }
                catch (Exception e)
                {
                    App.application.AppendDebugStatus(e.ToString());
                    // A failure is written to the debug status and returned as 0. An autoincrement
                    // key is never 0, so 0 marks the failure, and the method never returns null.
                    return 0;
                }
            }
        }

        public List<Int64> getItemIdList() 
        {
            lock (GetLockObject())
            {
                StoreContext<OutboxItem> context = GetContext();
                List<Int64> items = new List<Int64>();
                // Returns ids for every row, diagnostic or not.
                foreach (OutboxItem item in context.Table)
                {
                    items.Add(item.m_ItemId);
                }
                return items;
            }
        }

        public OutboxItem getItem(Int64 iItemId)
        {
            lock (GetLockObject())
            {
                var context = GetContext();
                return context.Table.Where(e => e.m_ItemId == iItemId).FirstOrDefault();
            }
        }

        public List<OutboxItem> GetAll()
        {
            lock (GetLockObject())
            {
                StoreContext<OutboxItem> context = GetContext();
                return context.Table.Select(Entry => Entry).ToList();
            }
        }

        public OutboxItem getFirstItem()
        {
            lock (GetLockObject())
            {
                var context = GetContext();

                // The lowest id is the earliest insert still queued. The result is null when the
                // table is empty.
                return context.Table.OrderBy(e => e.m_ItemId).FirstOrDefault();
            }
        }

        /// <summary>
        /// The row is read again by id, so the diagnostic flag used for the count comes from the
        /// database. An unknown id changes nothing.
        /// </summary>
        public void removeItem(Int64 iItemId) 
        {
            lock (GetLockObject())
            {
                var context = GetContext();
                var OutboxItem = context.Table.Where(e => e.m_ItemId == iItemId).FirstOrDefault();
                if (OutboxItem != null)
                {
                    context.Database.Delete(OutboxItem);
                    if (!OutboxItem.m_bDiagnosticItem)
                        OutboxFormCount--;
                }
            }
        }

        /// <summary>
        /// The count is adjusted using the flag on the object passed in, not the stored row. A null
        /// item is ignored.
        /// </summary>
        public void removeItem(OutboxItem Item)
        {
            lock (GetLockObject())
            {
                StoreContext<OutboxItem> context = GetContext();
                if (Item != null)
                {
                    context.Database.Delete(Item);
                    if (!Item.m_bDiagnosticItem)
                        OutboxFormCount--;
                }
            }
        }
    }
}
