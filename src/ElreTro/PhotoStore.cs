/*
 * Keeps a SQLite table of PhotoIndex rows, each linking a local photo file to an outbox item and a
 * form, and deletes the matching local files when rows are removed. Every database access runs
 * inside the lock returned by GetLockObject and works on the context from GetContext. A photo is
 * inserted by AddPhoto with OutboxId -1. markSaved later sets OutboxId to a real outbox item. Rows
 * whose OutboxId is still negative count as orphans for the purge methods, and
 * RemovePhotosForOutboxItemId clears the photos of one outbox item.
 */
using System;
using System.Linq;
using SQLite;
using System.Collections.Generic;

namespace ElreTro
{
    #region PhotoInxdex
    public class PhotoIndex
    {
        /// <summary>
        /// Sets -1 for OutboxId and FormId to mean "not linked"; the orphan queries test OutboxId
        /// &lt; 0, so this default makes any new photo an orphan until markSaved runs.
        /// </summary>
        public PhotoIndex()
        {
            FileName = "";
            SaveDate = DateTime.Now;
            OutboxId = -1;
            FormId = -1;
        }
        /// <summary>
        /// Filled in by SQLite when the row is inserted; AddPhoto returns this value as the photo's
        /// id.
        /// </summary>
        [PrimaryKey, AutoIncrement, Indexed]
        public int RecordId { get; set; }
        public string FileName { get; set; }
        public DateTime SaveDate { get; set; }
        public long OutboxId { get; set; }
        public long FormId { get; set; }
    }
    #endregion

    public class PhotoStore : Store <PhotoIndex> 
    {

        public PhotoStore()
            : base("Photos")
        {
        }


        /// <summary>
        /// Returns null when no row has this RecordId.
        /// </summary>
        public PhotoIndex GetPhoto(long Id)
        {
            lock (GetLockObject())
            {
                StoreContext<PhotoIndex> context = GetContext();
                var dbRecord = context.Table.Where(e => e.RecordId == Id).FirstOrDefault();
                return dbRecord;
            }
        }

        public void PurgeOrphans(long FormId)
        {
            lock (GetLockObject())
            {
                StoreContext<PhotoIndex> context = GetContext();

                // Both conditions must hold: the photo is unlinked and belongs to this form.
                // ToList reads all matches before the loop starts deleting rows.
                var list = context.Table.Where(e => (e.OutboxId < 0)&&(e.FormId == FormId)).ToList();
                foreach (PhotoIndex image in list)
                {
                    // The file is deleted before the row, so the file name is still in hand when
                    // the file is removed.
                    FileUtils.DeleteLocalFile(image.FileName);
                    context.Database.Delete(image);
                }
            }
        }

        /// <summary>
        /// Same purge as the overload above, but across every form.
        /// </summary>
        public void PurgeOrphans()
        {
            lock (GetLockObject())
            {
                StoreContext<PhotoIndex> context = GetContext();
                var list = context.Table.Where(e => e.OutboxId < 0).ToList();
                foreach (PhotoIndex image in list)
                {
                    FileUtils.DeleteLocalFile(image.FileName);
                    context.Database.Delete(image);
                }
            }
        }

        public void PurgeAll()
        {
            lock (GetLockObject())
            {
                StoreContext<PhotoIndex> context = GetContext();
                // Loads every row so that each file can be deleted along with its row, rather than
                // only clearing the table.
                var list = context.Table.Select(Entry => Entry).ToList();
                foreach (PhotoIndex image in list)
                {
                    FileUtils.DeleteLocalFile(image.FileName);
                    context.Database.Delete(image);
                }
            }
        }

        public void RemovePhoto(long PhotoID)
        {
            lock (GetLockObject())
            {
                StoreContext<PhotoIndex> context = GetContext();
                var dbRecord = context.Table.Where(e => e.RecordId == PhotoID).FirstOrDefault();
                if (dbRecord != null)
                {
                    FileUtils.DeleteLocalFile(dbRecord.FileName);
                    context.Database.Delete(dbRecord);
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown id, so callers must tell "no photo" apart from a file name.
        /// </summary>
        public string GetFileName(long PhotoID)
        {
            lock (GetLockObject())
            {
                StoreContext<PhotoIndex> context = GetContext();
                var dbRecord = context.Table.Where(e => e.RecordId == PhotoID).FirstOrDefault();
                if (dbRecord == null)
                    return null;
                else
                    return dbRecord.FileName;
            }
        }

        /// <summary>
        /// Deletes the files and rows of one outbox item, for example once it has been sent or
        /// discarded.
        /// </summary>
        public void RemovePhotosForOutboxItemId(long ID)
        {
            lock (GetLockObject())
            {
                StoreContext<PhotoIndex> context = GetContext();
                var list = context.Table.Where(e => e.OutboxId == ID).ToList();
                foreach (PhotoIndex image in list)
                {
                    FileUtils.DeleteLocalFile(image.FileName);
                    context.Database.Delete(image);
                }
            }
        }

        /// <summary>
        /// Builds "photo_", then the 14-digit yyyyMMddHHmmss time, then a non-negative random
        /// integer with no separator, then ".jpg". Two calls in the same second differ only by the
        /// random part.
        /// </summary>
        public string GetNewPhotoFileName()
        {
            string sFileName = "photo_";
            sFileName += string.Format("{0:yyyyMMddHHmmss}", DateTime.Now);
            sFileName += string.Format("{0:0}", new Random().Next());
            sFileName += ".jpg";
            return sFileName;
        }

        public void markSaved(List<long> photoIdList, long outboxItemIdInteger)
        {
            // Returns without a query on null or empty input.
            if (photoIdList == null || photoIdList.Count == 0)
                return;
            lock (GetLockObject())
            {
                StoreContext<PhotoIndex> context = GetContext();
                // The Contains test on the id list picks out just these photos; ids with no row
                // are ignored.
                var photoList = context.Table.Where(e => photoIdList.Contains(e.RecordId)).ToList();
                foreach (var photo in photoList)
                {
                    photo.OutboxId = outboxItemIdInteger;
                    context.Database.Update(photo);
                }
            }
        }

        public long AddPhoto(string FileName)
        {
            GetNewPhotoFileName();
            PhotoIndex PhotoItem = new PhotoIndex();
            PhotoItem.FileName = FileName;
            PhotoItem.SaveDate = DateTime.Now;
            StoreContext<PhotoIndex> context;
            lock (GetLockObject())
            {
                context = GetContext();
                context.Database.Insert(PhotoItem);
            }
            // After Insert, RecordId holds the key that SQLite assigned.
            return PhotoItem.RecordId;
        }

        /// <summary>
        /// Does nothing when the id is unknown; the file on disk is neither renamed nor moved.
        /// </summary>
        public void UpdateFileName(Int64 ID, string NewFilename) 
        {
            lock (GetLockObject())
            {
                StoreContext<PhotoIndex> context = GetContext();
                var PhotoItem = context.Table.Where(e => e.RecordId == ID).FirstOrDefault();
                if (PhotoItem == null)
                    return;
                PhotoItem.FileName = NewFilename;
                context.Database.Update(PhotoItem);
            }
        }
    }
}
