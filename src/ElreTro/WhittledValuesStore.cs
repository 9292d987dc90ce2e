/*
 * Persists string values under a key in a SQLite-backed table, each row stamped with the local
 * time it was added. Every operation takes the store's lock and gets a context before touching the
 * table. Reading a key first purges rows older than three days, in its own lock, then returns that
 * key's surviving values as a list of objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Windows.UI.Popups;
using SQLite;

namespace ElreTro
{
    public class WhittledValuesStore : Store<WhittledValuesStoreItem>
    {
        public WhittledValuesStore()
 	        :base("braretec_whittled_values")
        {
        }

        /**
         * adds the values to the whittle value store using the key as the key
         */
        public void addWhittledValue(string sKey, string[] saValues)
        {
            lock (GetLockObject())
            {
                StoreContext<WhittledValuesStoreItem> Context = GetContext();

                // Each value becomes its own row, so repeated calls with the same key and value
                // add duplicate rows; a null array throws before any insert.
                for (int i = 0; i < saValues.Length; i++)
                {
                    WhittledValuesStoreItem wItem = new WhittledValuesStoreItem();
                    wItem.wv_key = sKey;
                    wItem.wv_value = saValues[i];
                    wItem.add_date = DateTime.Now;
                    Context.Database.Insert(wItem);
                }
            }
        }

        /**
         * Clears all entries that have expired
         */
        public void purgeExpiredEntries()
        {
            lock (GetLockObject())
            {
                StoreContext<WhittledValuesStoreItem> Context = GetContext();

                // The cutoff is exactly 72 hours before now in local time: a row added 72 hours
                // and one minute ago is deleted, one added 71 hours ago stays.
                DateTime InvalidateDate = DateTime.Now - new TimeSpan(3, 0, 0, 0);
                // ToList reads all matching rows first; the deletes then run one row at a time
                // against that list.
                List<WhittledValuesStoreItem> oList = Context.Table.Where(e => e.add_date < InvalidateDate).ToList();

                foreach (WhittledValuesStoreItem wItem in oList)
                {
                    Context.Database.Delete(wItem);
                }
            }
        }

        public void removeValuesForForm(long iFormId)
        {

            lock (GetLockObject())
            {
                StoreContext<WhittledValuesStoreItem> Context = GetContext();
            }
        }
        
        /*
         * gets the list of whittled values for the specified key
         */
        public List<object> getWhittledValueList(String sKey)
        {
            List<object> WhittledValues = new List<object>();

            // Purging happens before this method's lock is taken, so expired rows for the key are
            // removed before the read.
            purgeExpiredEntries();

            lock (GetLockObject())
            {
                StoreContext<WhittledValuesStoreItem> Context = GetContext();

                // An unknown key yields an empty list, not null.
                List<WhittledValuesStoreItem> oList = Context.Table.Where(e => e.wv_key == sKey).ToList();

                foreach (WhittledValuesStoreItem wItem in oList)
                {
                    WhittledValues.Add(wItem.wv_value);
                }
            }

            return WhittledValues;

        }
    }
}
