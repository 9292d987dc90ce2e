using System;

namespace ElreTro
{
    /// <summary>
    /// One running background transfer: the transfer's guid, the item's name and the id of the
    /// outbox item it carries.
    /// </summary>
    public class BackgroundTransferItem
    {
        [SQLite.AutoIncrement, SQLite.Indexed, SQLite.PrimaryKey]
        public int m_ItemId { get; set; }

        [SQLite.Indexed]
        public string m_Guid { get; set; }
        public string m_Name { get; set; }
        public long m_ReferenceItemId { get; set; }
        public bool m_bUpload { get; set; }

        public BackgroundTransferItem()
        {
        }

        public BackgroundTransferItem(string Guid, string Name, long ReferenceItemId, bool bUpload)
        {
            m_Guid = Guid;
            m_Name = Name;
            m_ReferenceItemId = ReferenceItemId;
            m_bUpload = bUpload;
        }
    }
}
