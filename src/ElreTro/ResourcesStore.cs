/*
 * Persists ResourceItem rows through the base store named "Resources". The public methods take the
 * lock from GetLockObject, open a context from GetContext for that one call, query its Table and
 * write through its Database connection, then dispose the context. Removal is usually two steps:
 * SetToDelete marks a row with a time 30 minutes ahead, and PurgeOldDeletions later deletes the
 * marked rows whose time has passed, along with their files in the app's local folder.
 * PurgeOrphans and DeleteFile remove rows at once instead. Rows are matched by m_FileID for
 * duplicate checks and marking, and by m_ItemId elsewhere.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Storage;

namespace ElreTro
{
    public class ResourcesStore : Store<ResourceItem>
    {
        public ResourcesStore() : base("Resources")
        {
        }

        /// <summary>
        /// Returns the new id after a successful insert, or -1 when the insert throws; no path here
        /// returns null.
        /// </summary>
        public long? addItem(ResourceItem item)
        {
            // Duplicate FileIDs are not inserted; the id of the row already stored is returned.
            ResourceItem existing = getItemByFileId(item.getFileID());
            if (existing != null)
            {
                return existing.m_ItemId;
            }

            lock (GetLockObject())
            {
                using (var context = GetContext())
                {
                    try
                    {
                        context.Database.Insert(item);

                        // SQLite-net writes the assigned autoincrement key into the passed object
                        // during Insert, so the new id is read from item itself.
                        return item.m_ItemId;
                    }
                    catch (Exception e)
                    {
                        // The failure is only logged; the caller gets -1 in place of an id.
                        App.application.AppendDebugStatus(e.ToString(), true);

                        return -1L;
                    }
                }
            }
        }

        public ResourceItem getItem(long iItemId)
        {
            lock (GetLockObject())
            {
                using (var context = GetContext())
                {
                    ResourceItem item = (from e in context.Table
                                         where e.m_ItemId == iItemId
                                         select e).FirstOrDefault();

                    return item;
                }
            }
        }

        /// <summary>
        /// Matches the row by FileID, not by item id. Setting the mark gives a deletion time 30
        /// minutes ahead: a row marked at 10:00 is removed by PurgeOldDeletions from 10:30 on.
        /// Clearing the mark leaves the old date in place, and the purges ignore it while m_bDelete
        /// is false.
        /// </summary>
        public void SetToDelete(ResourceItem Item, bool bSet)
        {
            lock (GetLockObject())
            {
                using (var context = GetContext())
                {
                    ResourceItem item = (from e in context.Table
                                         where e.m_FileID == Item.m_FileID
                                         select e).FirstOrDefault();
                    if (item != null)
                    {
                        item.m_bDelete = bSet;
                        if (bSet)
                        {
                            item.m_DeleteDate = DateTime.Now + new TimeSpan(0, 30, 0);
                        }
                        context.Database.Update(item); // write back to the database
                    }
                }
            }
        }

        /// <summary>
        /// The lookup only confirms that a row with this id exists; the caller's object is then
        /// written, so every column takes the caller's values. An unknown id changes nothing.
        /// </summary>
        public void Update(ResourceItem Item)
        {
            lock (GetLockObject())
            {
                using (var context = GetContext())
                {
                    ResourceItem item = (from e in context.Table
                                         where e.m_ItemId == Item.m_ItemId
                                         select e).FirstOrDefault();
                    if (item != null)
                    {
                        context.Database.Update(Item);
                    }
                }
            }
        }

        public ResourceItem getItemByFileId(string FileId)
        {
            lock (GetLockObject())
            {
                using (var context = GetContext())
                {
                    ResourceItem item = (from e in context.Table
                                         where e.m_FileID == FileId
                                         select e).FirstOrDefault();
                    return item;
                }
            }
        }

        public List<ResourceItem> GetAll()
        {
            lock (GetLockObject())
            {
                using (var context = GetContext())
                {
                    // Sorts by ascending m_Order, so items still holding the default 999999 come
                    // after those with a smaller order.
                    return context.Table.OrderBy(Entry => Entry.m_Order).ToList<ResourceItem>();
                }
            }
        }

        /// <summary>
        /// Returns the row with the smallest m_Order, or null when the table is empty.
        /// </summary>
        public ResourceItem getFirstItem()
        {
            lock (GetLockObject())
            {
                using (var context = GetContext())
                {
                    ResourceItem item = (from e in context.Table
                                         orderby e.m_Order ascending
                                         select e).FirstOrDefault();
                    return item;
                }
            }
        }

        /// <summary>
        /// Unlike Update, this changes only the three state flags and keeps every other column as
        /// stored. An unknown id is ignored.
        /// </summary>
        public void setItemState(long iItemId, bool bPending, bool bDownloading, bool bError)
        {
            lock (GetLockObject())
            {
                using (var context = GetContext())
                {
                    ResourceItem item = (from e in context.Table
                                         where e.m_ItemId == iItemId
                                         select e).FirstOrDefault();
                    if (item != null)
                    {
                        item.setState(bPending, bDownloading, bError);
                        context.Database.Update(item); // write back to the database
                    }
                }
            }
        }

        /// <summary>
        /// Removes every row marked for deletion, together with its local file, without waiting for
        /// m_DeleteDate as PurgeOldDeletions does.
        /// </summary>
        public void PurgeOrphans()
        {
            lock (GetLockObject())
            {
                using (var context = GetContext())
                {
                    List<ResourceItem> delItems = (from e in context.Table
                                     where e.m_bDelete == true
                                     select e).ToList<ResourceItem>();

                    foreach (ResourceItem item in delItems)
                    {
                        // The file goes first; because the helper swallows file errors, a missing
                        // file does not stop the row from being deleted.
                        DeleteFile(item.m_Filename);
                        context.Database.Delete(item);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the local file and then the row for this id; an unknown id does nothing.
        /// </summary>
        public void DeleteFile(long iItemId)
        {
            lock (GetLockObject())
            {
                using (var context = GetContext())
                {
                    ResourceItem item = (from e in context.Table
                                         where e.m_ItemId == iItemId
                                         select e).FirstOrDefault();
                    if (item != null)
                    {
                        DeleteFile(item.m_Filename);
                        context.Database.Delete(item); // write back to the database
                    }
                }
            }
        }

        // internal helper function
        private void DeleteFile(string FileName)
        {
            // Blocks the calling thread on each asynchronous step, so a caller's lock stays held
            // until the file is gone. Any failure of the lookup or the delete is swallowed, and
            // callers go on to delete the row.
            try
            {
                var t = ApplicationData.Current.LocalFolder.GetFileAsync(FileName);
                t.AsTask().Wait();
                var file = t.GetResults(); // if FileName not found, an exception is generated by AsTask

                var t2 = file.DeleteAsync();
                t2.AsTask().Wait();
            }
            catch
            {
                // missing file or inaccessible file are ok
            }
        }

        public void PurgeOldDeletions()
        {
            // The threshold is simply the current time: a marked row is purged once its
            // m_DeleteDate is no later than now.
            DateTime dtNowMinusThreshold = DateTime.Now;

            lock (GetLockObject())
            {
                using (var context = GetContext())
                {
                    List<ResourceItem> delItems = (from e in context.Table
                                     where e.m_bDelete == true
                                     select e).ToList<ResourceItem>();

                    foreach (ResourceItem item in delItems)
                    {
                        // Rows whose deletion time is still in the future stay in the table, and
                        // SetToDelete with false can still unmark them.
                        if (item.m_DeleteDate <= dtNowMinusThreshold)
                        {
                            DeleteFile(item.m_Filename);
                            context.Database.Delete(item);
                        }
                    }
                }
            }
        }

    }
}
