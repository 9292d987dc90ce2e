/*
 * Row type for a resource category. It carries its own title, description and category id
 * alongside the same three fields for its parent, and uses m_ItemId as an auto-incremented primary
 * key.
 */
using System;

namespace ElreTro
{
	using Windows.Storage;

	public class ResourceCategoryItem
	{
        [SQLite.PrimaryKey, SQLite.Indexed, SQLite.AutoIncrement]
        public int m_ItemId { get; set; }
		public String m_Title { get; set; }
		public String m_Description { get; set; }
		public long m_CategoryID { get; set; }
		public string m_ParentTitle { get; set; }
		public string m_ParentDescription { get; set; }
		public long m_ParentCategoryID { get; set; }


		public ResourceCategoryItem()
		{
			// In a bare instance, -1 marks both category ids as unset, and the text fields stay
			// null.
			m_CategoryID = -1;
			m_ParentCategoryID = -1;
		}
		public ResourceCategoryItem(string Title, string Description, long CategoryID, string ParentTitle, string ParentDescription, long ParentCategoryID)
		{
			m_Title = Title;
			m_Description = Description;
			m_CategoryID = CategoryID;
			m_ParentTitle = ParentTitle;
			m_ParentDescription = ParentDescription;
			m_ParentCategoryID = ParentCategoryID;
		}
	}
}
