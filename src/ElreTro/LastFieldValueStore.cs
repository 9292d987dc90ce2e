using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace ElreTro {
    // A class for persistent storage of last chosen field values
    public class LastFieldValueStore : Store<LastFieldValueIndex> {
        /// <summary>
        /// All entries live in the "amc_last_field_value" table; every read and write below holds
        /// the store lock for its whole query and write.
        /// </summary>
        public LastFieldValueStore() : base("amc_last_field_value") 
        {

        }
        // Get a value for a given key
        public string getLastFieldValue(string sFieldKey)
        {
            string sValue = "";

            // Return "" if empty key
            if (String.IsNullOrEmpty(sFieldKey))
                return "";

            // Return key value
            try {
                lock (GetLockObject()) {
                    StoreContext<LastFieldValueIndex> context = GetContext();
                    // The key is matched exactly; only the first matching row is read, so a second
                    // row with the same key would never be returned.
                    LastFieldValueIndex index = (from e in context.Table where e.field_key == sFieldKey select e).FirstOrDefault();

                    if (index == null) {
                        // no entry found
                        sValue = "";
                    }
                    else {
                        sValue = index.field_value;
                    }
                }
            }
            catch (Exception) {
                // Any failure, not only a busy database, ends up here and is reported to the
                // caller as "", the same as a missing key.
                System.Diagnostics.Debug.WriteLine("LastFieldValueStore.getLastFieldValue: database is busy already.");
                sValue = "";
            }
            return sValue;
        }
        // Set a value for a certain key
        public void setLastFieldValue(string sFieldKey, string sFieldValue)
        {
            // Set empty string if null
            if (sFieldValue == null)
                sFieldValue = "";

            try {
                lock (GetLockObject()) {
                    StoreContext<LastFieldValueIndex> context = GetContext();
                    // A null or empty key is not rejected here, unlike in getLastFieldValue, so it
                    // is looked up and stored like any other key.
                    LastFieldValueIndex index = (from e in context.Table where e.field_key == sFieldKey select e).FirstOrDefault();

                    // Create new entry if none exists, or if the value is not null                
                    if (index == null && (sFieldValue != null)) {
                        index = new LastFieldValueIndex();

                        // Add index entry data
                        index.field_key = sFieldKey;
                        index.field_value = sFieldValue;

                        context.Database.Insert(index);
                        // The row is written again right after the insert; the update carries the
                        // same key and value.
                        context.Database.Update(index);

                    }
                    else if (sFieldValue == null) {
                        // Remove the entry if value was set to null
                        if (index != null) {
                            context.Database.Delete(index);
                        }
                    }
                    else {
                        // Update the index entry
                        // Add index entry data
                        index.field_key = sFieldKey;
                        index.field_value = sFieldValue;

                        context.Database.Update(index);                       
                    }
                }
            }
            catch (Exception e) {
                System.Diagnostics.Debug.WriteLine("LastFieldValueStore.setLastFieldValue: database is busy already." + e.ToString());
            }
        }

        public void removeLocalValues()
        {
            try {
                lock (GetLockObject()) {
                    StoreContext<LastFieldValueIndex> context = GetContext();
                    // Only keys that begin with "local_" are removed; every other last value stays
                    // in the table.
                    List<LastFieldValueIndex> values = (from e in context.Table where e.field_key.StartsWith("local_") select e).ToList();

                    // Rows are deleted one at a time; an exception part way through leaves the
                    // earlier deletions in place.
                    foreach (LastFieldValueIndex v in values) {
                        context.Database.Delete(v);                     
                    }
                }
            }
            catch (Exception e) {
                System.Diagnostics.Debug.WriteLine("LastFieldValueStore.removeLocalValues: database is busy already." + e.ToString());
            }
        }
    }
}
