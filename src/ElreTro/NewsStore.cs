/*
 * Keeps news entries and news categories together in one table named "News", told apart by the
 * m_bCategory flag. NewsItem is the row type: m_Id is the auto-incremented primary key, while
 * m_ItemId is the lookup key most methods use. Every method locks on the Store base's lock object
 * before touching the context. addItem deduplicates only non-category entries by m_ItemId.
 * GetCategories and ClearCategories read or remove all category rows. GetAll returns every row,
 * categories included, ordered by m_Timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElreTro
{
	using Windows.Storage;

	public class NewsItem
	{
        [SQLite.PrimaryKey, SQLite.AutoIncrement, SQLite.Indexed]
        public int m_Id { get; set; }
		public long m_ItemId { get; set; }
		public String m_Title { get; set; }
		public String m_Subtitle { get; set; }
		public String m_ImagePath { get; set; }
		public String m_ImageExtension { get; set; }
		public long m_ImageFileSize { get; set; }
		public String m_Text { get; set; }
		public long m_CategoryID { get; set; }
		public long m_Timestamp { get; set; }
		public Boolean m_bCategory { get; set; }
		public Int32 m_Order { get; set; }


		/// <summary>
		/// Strings default to empty and the category id and timestamp to 0. m_ImageExtension stays
		/// null and m_Order stays 0.
		/// </summary>
		public NewsItem()
		{
			m_Title = "";
			m_Subtitle = "";
			m_ImagePath = "";
			m_Text = "";
			m_CategoryID = 0;
			m_Timestamp = 0;
			m_bCategory = false;
		}
		public NewsItem(String Title, String Subtitle, String ImagePath, String ImageExtension, String Text, long ItemId, long CategoryID, long Timestamp)
		{
			m_ItemId = ItemId;
			m_Title = Title;
			m_Subtitle = Subtitle;
			m_ImagePath = ImagePath;
			m_ImageExtension = ImageExtension;
			m_Text = Text;
			m_CategoryID = CategoryID;
			m_Timestamp = Timestamp;
			// Entries built with this constructor always start as news items, never categories.
			m_bCategory = false;
		}
	}


	public class NewsStore : Store<NewsItem>
	{
		// CONSTRUCTOR
		public NewsStore() : base("News")
		{
		}
		
		// ADD ITEM
		// IF ITEM ALREADY EXISTS DOES NOT ADD
		public long? addItem(NewsItem item)
		{
			// Category rows skip the duplicate check, so adding the same category twice stores two
			// rows.
			if (item.m_bCategory == false)
			{
				if (getItem(item.m_ItemId) != null)
					return item.m_ItemId;
			}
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
					return -1;
				}

			}
		}


		// GET ITEM
		public NewsItem getItem(long iItemId)
		{
			lock (GetLockObject())
			{
				var ctx = GetContext();
				return ctx.Table.Where(e => e.m_ItemId == iItemId).FirstOrDefault();
			}
		}

		// GET ALL ITEMS
		public List<NewsItem> GetAll()
		{
			lock (GetLockObject())
			{
				var ctx = GetContext();
				return ctx.Table.OrderBy(Entry => Entry.m_Timestamp).ToList();
			}
		}

		// GET ALL CATEGORIES
		public List<NewsItem> GetCategories()
		{
			lock (GetLockObject())
			{
				var ctx = GetContext();
				return ctx.Table.Where(Entry => (Entry.m_bCategory == true)).ToList();
			}
		}

		// CLEAR CATEGORIES
		public void ClearCategories()
		{
			lock (GetLockObject())
			{
				var ctx = GetContext();

				// The categories are collected into a list with ToList first, so the loop deletes
				// from a fixed snapshot instead of enumerating the table while rows are removed.
				List<NewsItem> Categories = ctx.Table.Where(Entry => (Entry.m_bCategory == true)).ToList();
				foreach(NewsItem one in Categories)  {
					ctx.Database.Delete(one);
				}
			}
		}


		// GET FIRST ITEM
		public NewsItem getFirstItem()
		{
			lock (GetLockObject())
			{
				var ctx = GetContext();
				// The row with the lowest m_ItemId comes first, and category rows take part in
				// this ordering. The result is null when the table is empty.
				return ctx.Table.OrderBy(e => e.m_ItemId).FirstOrDefault();
			}
		}
		
		// REMOVE ITEM
		public void removeItem(NewsItem Item)
		{
			lock (GetLockObject())
			{
				var ctx = GetContext();
                // A null Item is ignored. Otherwise sqlite-net deletes by the instance's primary
                // key m_Id, so the object must carry the stored key.
                if(Item != null) {
					ctx.Database.Delete(Item);
				}	
			}
		}

		
		// UPDATE ITEM
		public void Update(NewsItem Item)
		{
			lock (GetLockObject())
			{
				var ctx = GetContext();
                // The lookup by m_ItemId only confirms that a matching row exists. The update
                // itself is issued with the passed Item, whose primary key m_Id selects the row to
                // change.
                var item = ctx.Table.Where(e => (e.m_ItemId == Item.m_ItemId)).FirstOrDefault();
                if (item != null)
                {
                    ctx.Database.Update(Item);
                }
			}
		}


		// PURGE ORPHAN IMAGES
		public void PurgeOrphanImages()
		{
			lock (GetLockObject())
			{
			}
		}

	}
}
