using System;
using SQLite;

namespace ElreTro
{
	/// <summary>
	/// Row keyed by wv_key; the primary key allows one value per key.
	/// </summary>
	public class WhittledValuesStoreItem
	{
		[PrimaryKey] public string wv_key { get; set; }
		public string wv_value { get; set; }
		public DateTime add_date { get; set; }
	}
}
