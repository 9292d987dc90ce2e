/*
 * Describes one downloadable resource stored as a SQLite row, with its download state flags and a
 * deletion mark that carries a due time. ResourcesStore finds these rows by m_ItemId or m_FileID,
 * lists them by m_Order, and uses m_bDelete with m_DeleteDate to decide when to remove a row along
 * with the local file named by m_Filename.
 */
using System;
using Windows.Storage;
using SQLite;

namespace ElreTro
{
    public class ResourceItem
    {
        /// <summary>
        /// AutoIncrement lets SQLite assign this key on Insert, so a new item keeps 0 here until it
        /// is inserted, and addItem reads the assigned value back from it afterwards.
        /// </summary>
        [Indexed, PrimaryKey, AutoIncrement]
        public int m_ItemId { get; set; }
        public string m_sUrl { get; set; }
        public string m_Title { get; set; }
        public string m_Description { get; set; }
        public string m_Filename { get; set; }
        public long m_FileLength { get; set; }
        public string m_Extension { get; set; }
        /// <summary>
        /// Indexed because duplicate checks and delete marking look rows up by this value rather
        /// than by m_ItemId.
        /// </summary>
        [Indexed]
        public string m_FileID { get; set; }
        public long m_CategoryID { get; set; }
        public long m_Timestamp { get; set; }
        public bool m_bError { get; set; }
        public bool m_bDownloading { get; set; }
        public bool m_bPending { get; set; }
        /// <summary>
        /// When m_bDelete is set, this holds the earliest time the row may be purged; both
        /// constructors start it at the current time.
        /// </summary>
        public DateTime m_DeleteDate { get; set; }
        public bool m_bDelete { get; set; }
        public bool m_bHidden { get; set; }
        /// <summary>
        /// Rows are listed in ascending order of this value, so the default 999999 places items
        /// without an assigned order after the ordered ones.
        /// </summary>
        public int m_Order { get; set; }

        public ResourceItem()
        {
            m_FileLength = -1L;
            m_FileID = "";
            m_bError = false;
            m_Timestamp = 0L;
            m_DeleteDate = DateTime.Now;
            m_bDelete = false;
            m_bPending = true;
            m_bDownloading = false;
            m_bHidden = false;
            m_Order = 999999;
        }
        public ResourceItem(string Url, string Filename, string Title, string Description, string Extension, long FileLength, string FileID, long CategoryID, long Timestamp, bool bHidden)
        {
            m_sUrl = Url;
            m_Title = Title;
            m_Description = Description;
            m_Filename = Filename;
            m_FileLength = FileLength;
            m_FileID = FileID;
            m_CategoryID = CategoryID;
            m_Timestamp = Timestamp;
            m_DeleteDate = DateTime.Now;
            m_bDelete = false;
            m_bPending = true;
            m_bDownloading = false;
            m_bHidden = bHidden;
            m_Extension = Extension;
            m_Order = 999999;
        }

        public long getTimestamp() { return m_Timestamp; }
        public void setTimestamp(long Timestamp) { m_Timestamp = Timestamp; }

        public long getFileLength() { return m_FileLength; }
        public void setFileLength(long FileLength) { m_FileLength = FileLength; }

        public string getFileID() { return m_FileID; }
        public void setFileID(string FileID) { m_FileID = FileID; }

        public string getUrl() { return m_sUrl; }
        public void setUrl(string Url) { m_sUrl = Url; }

        public string GetExtension() {
            return m_Extension;
        }

        public string getDescription() { return m_Description; }
        public void setDescription(string Description) { m_Description = Description; }

        public string getFilename() { return m_Filename; }
        public void setFilename(string Filename) { m_Filename = Filename; }

        public bool isDownloading() { return m_bDownloading; }
        public bool isError() { return m_bError; }
        public bool isPending() { return m_bPending; }
        public void setState(bool bPending, bool bDownloading, bool bError) { m_bDownloading = bDownloading; m_bPending = bPending; m_bError = bError; }

        public char GetFileIdCharacter()
        {
            // Requires a non-empty m_FileID; with the empty string left by the parameterless
            // constructor, this index throws.
            return m_FileID[0]; // return the first character of the FileID string
        }

        public long GetFileIdNumber()
        {
            long iReturn = -1L;

            // TryParse overwrites iReturn even when it fails, so "F42" gives 42 but "Fx" gives 0,
            // not -1; an empty m_FileID makes Substring throw.
            long.TryParse(m_FileID.Substring(1), out iReturn);

            return iReturn;
        }
    }
}
