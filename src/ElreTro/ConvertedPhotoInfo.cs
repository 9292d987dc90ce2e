/*
 * Holds settable properties for one converted photo: a record ID, node start and end positions, an
 * order string, a file name and its length.
 */
using Windows.Storage;

namespace ElreTro
{
    public class ConvertedPhotoInfo
    {
        public long RecordID { get; set; }
        public int NodeStartPosition { get; set; }
        public int NodeEndPosition { get; set; }
        public string Order { get; set; }
        public string FileName { get; set; }
        public int FileLength { get; set; }
    }
}
