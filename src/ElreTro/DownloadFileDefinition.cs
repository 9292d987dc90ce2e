/*
 * Holds one downloadable file's metadata as public mutable fields, with no behavior, defaults or
 * validation of its own.
 */
namespace ElreTro
{
    public class DownloadFileDefinition
    {
        public long FileId;
        public long CategoryId;
        public string Title;
        public string Description;
        public string Extension;
        public long FileLength;
        public string DownloadUrl;
        public long Timestamp;
        public int Order;
        public bool bHidden;
    }
}
