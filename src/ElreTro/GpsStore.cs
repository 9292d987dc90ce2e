/*
 * Queues GPS fixes in the amc_gps table until they can be sent. addGpsFixData copies a GpsFixData
 * into a new row. getFixesToSend reads up to MAX_ITEMS_PER_SEND rows and returns them as
 * GpsFixData copies that carry their row ids. After a send, removeItems deletes those rows by id.
 * Each method holds the store's lock while it touches the table, so adds, reads and deletes from
 * different threads do not interleave.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElreTro
{
    public class GpsStoreItem
    {
        public GpsStoreItem() { }

        /// <summary>
        /// The database assigns fix_id on insert, and callers use it as the handle for deleting the
        /// row later.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.Indexed, SQLite.AutoIncrement]
        public int fix_id { get; set; }

        public DateTime fix_time { get; set; }

        /// <summary>
        /// Position and motion values are kept as strings and copied unchanged to and from
        /// GpsFixData.
        /// </summary>
        public String latitude { get; set; }

        public String longitude { get; set; }

        public String altitude { get; set; }

        public String speed { get; set; }

        public String course { get; set; }

        public String reported_info { get; set; }
    }

    public class GpsStore : Store<GpsStoreItem>
    {
        /// <summary>
        /// Sets the most rows one getFixesToSend call returns. It is public and not readonly, so
        /// other code can change the cap.
        /// </summary>
        public static int MAX_ITEMS_PER_SEND = 200;
        public GpsStore() : base("amc_gps") {
        }

        public List<GpsFixData> getFixesToSend()
        {
            List<GpsFixData> returnValue = new List<GpsFixData>();
            lock (GetLockObject())
            {
                StoreContext<GpsStoreItem> pStoreContext = GetContext();
                // The query has no orderby, so it does not fix which rows come back. Rows beyond
                // the cap stay in the table for a later call.
                var tablestuff = (from e in pStoreContext.Table select e).Take(MAX_ITEMS_PER_SEND).ToList();
                foreach (var x in tablestuff)
                {
                    GpsFixData NewGpsFix = new GpsFixData();
                    // The row's id goes with the copy, so removeItems can delete the row once sent.
                    NewGpsFix.fix_id = x.fix_id;
                    NewGpsFix.altitude = x.altitude;
                    NewGpsFix.course = x.course;
                    NewGpsFix.fix_time = x.fix_time;
                    NewGpsFix.latitude = x.latitude;
                    NewGpsFix.longitude = x.longitude;
                    NewGpsFix.reported_info = x.reported_info;
                    NewGpsFix.speed = x.speed;
                    returnValue.Add(NewGpsFix);
                }
            }
            return returnValue;
        }

        public void removeItems(List<GpsFixData> dataList)
        {
            // The ids are gathered before the lock is taken. Ids whose row is already gone match
            // nothing and are skipped.
            List<Int64> IDList = new List<Int64>();
            foreach (var x in dataList)
            {
                IDList.Add(x.fix_id);
            }

            lock (GetLockObject())
            {
                StoreContext<GpsStoreItem> pStoreContext = GetContext();
                // The matching rows are loaded first and then deleted one at a time in the loop
                // below.
                var tablestuff = (from e in pStoreContext.Table where IDList.Contains(e.fix_id) select e).ToList();
                foreach (var x in tablestuff)
                {
                    pStoreContext.Database.Delete(x);
                }
            }
        }

        public void addGpsFixData(GpsFixData data)
        {
            lock (GetLockObject())
            {
                StoreContext<GpsStoreItem> pStoreContext = GetContext();
                // fix_id is left unset, so the insert assigns a new key.
                GpsStoreItem x = new GpsStoreItem();
                x.altitude = data.altitude;
                x.course = data.course;
                x.fix_time = data.fix_time;
                x.latitude = data.latitude;
                x.longitude = data.longitude;
                x.reported_info = data.reported_info;
                x.speed = data.speed;
                pStoreContext.Database.Insert(x);
            }
        }
    }
}
