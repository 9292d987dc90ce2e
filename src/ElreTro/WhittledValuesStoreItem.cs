using System;
using SQLite;

namespace ElreTro
{
	/// <summary>
	/// One value of a key; a key holds as many rows as it has values.
	/// </summary>
	public class WhittledValuesStoreItem
	{
		[PrimaryKey, AutoIncrement] public int wv_id { get; set; }
		[Indexed] public string wv_key { get; set; }
		public string wv_value { get; set; }
		public DateTime add_date { get; set; }
	}
}
