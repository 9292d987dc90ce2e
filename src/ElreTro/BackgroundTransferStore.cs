/*
 * Persists background-transfer records in a table named "BackgroundTransfers" through the generic
 * Store base. Each query or change holds the lock from GetLockObject while using the context from
 * GetContext. Records are found by m_Guid for duplicate checks, reads and deletes, or by
 * m_ReferenceItemId. addItem skips the insert when a record with the same m_Guid already exists.
 * If the insert throws, it logs the exception text to the application debug status and returns -1
 * instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElreTro
{
    public class BackgroundTransferStore : Store<BackgroundTransferItem>
    {
        // constructor
        public BackgroundTransferStore()
            : base("BackgroundTransfers")
        {
        }

        // add item
        public long? addItem(BackgroundTransferItem item)
        {
            // On a duplicate guid this returns the m_ItemId of the caller's own object, not the
            // one on the stored record.
            if (getItem(item.m_Guid) != null) // don't add the same entry twice
                return item.m_ItemId;
            lock (GetLockObject())
            {
                var ctx = GetContext();
                try
                {
                    ctx.Database.Insert(item);
                    return item.m_ItemId;
                }
                catch (Exception ex)
                {
                    App.application.AppendDebugStatus(ex.ToString());
                    // Failure is reported as -1 rather than null, so callers must test for -1 to
                    // detect a failed insert.
                    return -1;
                }
            }
        }

        // get item
        public BackgroundTransferItem getItem(string Guid)
        {
            lock (GetLockObject())
            {
                var ctx = GetContext();
                // FirstOrDefault yields null when no record has this guid, and only the first
                // match when several do.
                return ctx.Table.Where(e => e.m_Guid == Guid).FirstOrDefault();
            }
        }

        // get all items
        public List<BackgroundTransferItem> GetAll()
        {
            lock (GetLockObject())
            {
                var ctx = GetContext();
                return ctx.Table.Select(e => e).ToList();
            }
        }

        // get item
        public BackgroundTransferItem getItemByReferenceId(long Id)
        {
            lock (GetLockObject())
            {
                var ctx = GetContext();
                // This returns null when no record references this id, and only the first record
                // when several do.
                return ctx.Table.Where(e => e.m_ReferenceItemId == Id).FirstOrDefault();
            }
        }

        // delete item from the transfer table
        public void removeItem(BackgroundTransferItem item)
        {
            lock (GetLockObject())
            {
                var ctx = GetContext();
                // The stored row is re-read by m_Guid so the delete acts on the persisted record,
                // not the caller's instance. When nothing matches, the call does nothing.
                var rm = ctx.Table.Where(e => (e.m_Guid == item.m_Guid)).FirstOrDefault();
                if (rm != null)
                    ctx.Database.Delete(rm);
            }
        }
    }
}
