/*
 * Builds a payload as an ordered list of segments, each either a UTF-8 encoded string held as a
 * byte array or a reference to a file in the app's local folder with a declared length, and writes
 * them out in that order. Each add recomputes the cached total returned by size(), which stays -1
 * until the first add. writeAllToStream copies either a byte range of the joined payload or all of
 * it to a .NET Stream, or all of it asynchronously to a WinRT random-access stream.
 * DeleteIncudedFiles removes the referenced local files. xxx_read walks the list byte by byte
 * using its own cursor fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;

namespace ElreTro
{
    public class SendObjectFile
    {
        /// <summary>
        /// Declared byte count, used for size() and for range positioning instead of the file's
        /// actual length.
        /// </summary>
        public long Length;
        public string Filename = "";
    }

    public class SendObject
    {
        public enum SendType
        {
            STRING = 0,
            FILE = 1,
        }

        private object m_obj;
        private int m_iPosition;
        private int m_iCurrentMaxPosition;
        private SendType m_iCurrentType;
        private byte[] m_aCurrentStringBytes;
        private long m_TotalSize = -1;
        /// <summary>
        /// Holds only byte[] and SendObjectFile items, in send order.
        /// </summary>
        private List<object> m_sendList = new List<object>();
        /// <summary>
        /// Cursor state for xxx_read: m_iObject is the index of the current item and starts at -1
        /// so the first call moves to item 0.
        /// </summary>
        private int m_iObject = -1;
        private int m_iAbsolutePosition = -1;

        public void addString(string sSegment)
        {
            m_sendList.Add(Encoding.UTF8.GetBytes(sSegment));
            // Recomputes the total over the whole list on each add, so adding n segments costs
            // O(n²) overall.
            m_TotalSize = calculateSize();
        }

        public void addFile(string Filename, long Length)
        {
            SendObjectFile file = new SendObjectFile();
            file.Filename = Filename;
            file.Length = Length;
            m_sendList.Add(file);
            m_TotalSize = calculateSize();
        }

        public long size()
        {
            return m_TotalSize;
        }

        private long calculateSize()
        {
            long total = 0;
            foreach (object item in m_sendList)
            {
                if (item is byte[])
                {
                    total += ((byte[])item).Length;
                }
                else if (item is SendObjectFile)
                {
                    total += ((SendObjectFile)item).Length;
                }
            }
            return total;
        }

        public void writeAllToStream(Stream os, long StartByte, long Length)
        {
            if (Length > 0)
            {
                // Range mode treats all items as one concatenated byte sequence. Example: a
                // 10-byte string then a 20-byte file, StartByte 5, Length 10 gives endByte 15. The
                // string writes its bytes 5 to 9, the file writes its bytes 0 to 4, then position
                // 30 reaches 15 and the loop stops.
                long endByte = StartByte + Length;
                long position = 0;
                foreach (object item in m_sendList)
                {
                    long itemLength = 0;
                    if (item is byte[])
                    {
                        itemLength = ((byte[])item).Length;
                    }
                    else if (item is SendObjectFile)
                    {
                        itemLength = ((SendObjectFile)item).Length;
                    }
                    else
                    {
                        continue;
                    }

                    // An item is written only if its span [position, position+itemLength) overlaps
                    // the requested range [StartByte, endByte).
                    if (position < endByte && position + itemLength > StartByte)
                    {
                        // start and end are offsets within the current item: start is clipped to 0
                        // when the range began in an earlier item, and end is capped at the item's
                        // length.
                        long start = Math.Max(StartByte - position, 0);
                        long end = endByte - position;
                        if (end > itemLength)
                        {
                            end = itemLength;
                        }

                        if (item is byte[])
                        {
                            if (start == 0)
                            {
                                os.Write((byte[])item, 0, (int)(end - start));
                            }
                            else
                            {
                                byte[] part = new byte[end - start];
                                Array.Copy((byte[])item, (int)start, part, 0, (int)(end - start));
                                os.Write(part, 0, (int)(end - start));
                            }
                        }
                        else if (item is SendObjectFile && FileUtils.LocalFileExists(((SendObjectFile)item).Filename))
                        {
                            Task<Stream> openTask = ApplicationData.Current.LocalFolder.OpenStreamForReadAsync(((SendObjectFile)item).Filename);
                            openTask.Wait();
                            using (Stream stream = openTask.Result)
                            {
                                // The whole file is read into memory before the requested slice is
                                // taken from it.
                                byte[] content = new byte[stream.Length];
                                stream.Read(content, 0, (int)stream.Length);
                                if (start == 0)
                                {
                                    os.Write(content, 0, (int)(end - start));
                                }
                                else
                                {
                                    byte[] part = new byte[end - start];
                                    Array.Copy(content, (int)start, part, 0, (int)(end - start));
                                    os.Write(part, 0, (int)(end - start));
                                }
                            }
                        }
                    }

                    position += itemLength;
                    // Stops scanning once the range end is reached, so later items are not
                    // examined.
                    if (position >= StartByte + Length)
                    {
                        break;
                    }
                }
            }
            else
            {
                // A Length of zero or less writes every item in full.
                foreach (object item in m_sendList)
                {
                    if (item is byte[])
                    {
                        os.Write((byte[])item, 0, ((byte[])item).Length);
                    }
                    else if (item is SendObjectFile)
                    {
                        Task<Stream> openTask = ApplicationData.Current.LocalFolder.OpenStreamForReadAsync(((SendObjectFile)item).Filename);
                        openTask.Wait();
                        using (Stream stream = openTask.Result)
                        {
                            long remaining = stream.Length;
                            // Files are copied in chunks of 256 KiB, and the loop runs until the
                            // file's current length is used up.
                            byte[] buffer = new byte[262144];
                            while (remaining > 0)
                            {
                                int read = stream.Read(buffer, 0, (int)Math.Min(262144L, remaining));
                                if (read <= 0)
                                {
                                    // Ending before stream.Length bytes are read is reported as an
                                    // IOException, which stops the remaining items from being
                                    // written.
                                    throw new IOException("Unexpected end of " + ((SendObjectFile)item).Filename);
                                }
                                os.Write(buffer, 0, read);
                                remaining -= read;
                            }
                        }
                    }
                }
            }
        }

        public async Task writeAllToStream(IRandomAccessStream os)
        {
            // Errors are caught per item and logged through App.application.AppendDebugStatus, so
            // a failing item is skipped and later items are still written.
            foreach (object item in m_sendList)
            {
                if (item is byte[])
                {
                    try
                    {
                        byte[] bytes = item as byte[];
                        IBuffer buffer = bytes.AsBuffer(0, bytes.Length);
                        await os.WriteAsync(buffer);
                    }
                    catch (Exception ex)
                    {
                        App.application.AppendDebugStatus("Adding data content to send data: " + ex.Message, false, false);
                    }
                }
                else if (item is SendObjectFile)
                {
                    try
                    {
                        Task<Stream> openTask = ApplicationData.Current.LocalFolder.OpenStreamForReadAsync(((SendObjectFile)item).Filename);
                        openTask.Wait();
                        using (Stream stream = openTask.Result)
                        {
                            try
                            {
                                // A null stream writes nothing for this item and the loop moves
                                // on.
                                if (stream != null)
                                {
                                    long remaining = stream.Length;
                                    byte[] data = new byte[262144];
                                    while (remaining > 0)
                                    {
                                        int read = stream.Read(data, 0, (int)Math.Min(262144L, remaining));
                                        if (read <= 0)
                                        {
                                            throw new IOException("Unexpected end of " + ((SendObjectFile)item).Filename);
                                        }
                                        IBuffer buffer = data.AsBuffer(0, read);
                                        await os.WriteAsync(buffer);
                                        remaining -= read;
                                    }
                                }
                            }
                            catch (Exception inner)
                            {
                                throw inner;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        App.application.AppendDebugStatus("Adding file content to send data: " + ex.Message, false, false);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every referenced local file from the list; string segments are left alone.
        /// </summary>
        public void DeleteIncudedFiles()
        {
            foreach (object item in m_sendList)
            {
                if (item is SendObjectFile)
                {
                    FileUtils.DeleteLocalFile(((SendObjectFile)item).Filename);
                }
            }
        }

        public int xxx_read()
        {
            int result = -1;
            // Moves to the next list item when nothing is loaded yet or the current byte array is
            // used up, and returns -1 once the last item has been passed.
            if (m_obj == null || m_iPosition > m_iCurrentMaxPosition)
            {
                m_iObject++;
                if (m_iObject == m_sendList.Count)
                {
                    return -1;
                }
                m_obj = m_sendList[m_iObject];
                m_iPosition = 0;
                if (m_obj is byte[])
                {
                    m_iCurrentType = SendType.STRING;
                    m_aCurrentStringBytes = (byte[])m_obj;
                    m_iCurrentMaxPosition = m_aCurrentStringBytes.Length - 1;
                }
            }
            if (m_iCurrentType == SendType.STRING)
            {
                // For byte-array items this returns each byte as a value from 0 to 255, then
                // advances the in-item and overall positions.
                result = m_aCurrentStringBytes[m_iPosition++];
            }
            m_iAbsolutePosition++;
            return result;
        }
    }
}
