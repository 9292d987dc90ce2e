/*
 * Keeps one string value per string key in the database named "amc_tombstone_value", with
 * field_key as the primary key. getLastFieldValue reads a key's value and setLastFieldValue
 * inserts or overwrites it, both under the store's lock and each with its own short-lived context.
 */
using System;
using System.Linq;
using SQLite;
using Windows.Storage;

namespace ElreTro
{
	public class TombstoneIndex
	{
		public TombstoneIndex ()
		{
		}

		[Indexed, PrimaryKey] public string field_key { get; set; }
		public string field_value { get; set; }
	}

	public class TombstoneStore : Store<TombstoneIndex>
	{
		public TombstoneStore () : base("amc_tombstone_value")
		{
		}

		/// <summary>
		/// Returns "" for a null or empty key or when the read throws, null when the key has no
		/// row, and otherwise the stored value.
		/// </summary>
		public string getLastFieldValue(string sFieldKey)
		{
			string sReturnValue;
			if ((string.IsNullOrEmpty(sFieldKey))) {
				return "";
			}

			try {
				lock (GetLockObject()) {
					using (var context = GetContext ()) {
						 TombstoneIndex item = (from e in context.Table
                                         where e.field_key == sFieldKey
                                         select e).FirstOrDefault();
						 sReturnValue = (item == null) ? null : item.field_value;
					}
				}
			} catch {
				sReturnValue = "";
			}
			return sReturnValue;
		}

		public void setLastFieldValue(string sFieldKey, string sFieldValue)
		{
			// Null is stored as "", so a later read returns ""; only keys that were never set read
			// back as null.
			if (sFieldValue == null) sFieldValue = "";

			try {
				lock (GetLockObject()) {
					using (var context = GetContext ()) {
			             TombstoneIndex item = (from e in context.Table
                                         where e.field_key == sFieldKey
                                         select e).FirstOrDefault();
			             if (item == null) {
							item = new TombstoneIndex();
							item.field_key = sFieldKey;
							item.field_value = sFieldValue;

							context.Database.Insert (item); // create new entry in the database
						} else {
							item.field_key = sFieldKey;
							item.field_value = sFieldValue;
							context.Database.Update (item); // update the original entry in the database
						}
					}
				}
			} catch (Exception e) {
				// Errors are logged and not rethrown, so the caller cannot tell that the write
				// failed.
				App.application.AppendDebugStatus(e.ToString(), true);
			}
		}
	}
}
