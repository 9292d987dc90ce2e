// STAND-IN for the Windows Runtime host (see WindowsRuntime.csproj): application data, files,
// folders and streams over System.IO. The local folder is LocalState beside the running program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage.FileProperties;
using Windows.Storage.Streams;

namespace Windows.Foundation.Collections
{
    public interface IPropertySet : IDictionary<string, object>
    {
    }

    /// <summary>As with the settings of the host, a key that is not there reads as null.</summary>
    internal sealed class PropertySet : Dictionary<string, object>, IPropertySet
    {
        object IDictionary<string, object>.this[string key]
        {
            get { object value; return TryGetValue(key, out value) ? value : null; }
            set { this[key] = value; }
        }
    }
}

namespace Windows.Storage
{
    public enum CreationCollisionOption { GenerateUniqueName = 0, ReplaceExisting = 1, FailIfExists = 2, OpenIfExists = 3 }
    public enum FileAccessMode { Read = 0, ReadWrite = 1 }

    public interface IStorageItem
    {
        string Name { get; }
        string Path { get; }
        IAsyncAction DeleteAsync();
        IAsyncOperation<BasicProperties> GetBasicPropertiesAsync();
    }

    public interface IStorageFile : IStorageItem
    {
        IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode accessMode);
    }

    public interface IStorageFolder : IStorageItem
    {
        IAsyncOperation<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options);
        IAsyncOperation<StorageFile> GetFileAsync(string name);
    }

    public sealed class ApplicationData
    {
        private static readonly ApplicationData s_Current = new ApplicationData();
        /// <summary>
        /// These settings live only in memory and are lost when the process ends, whereas the
        /// Windows Runtime persists local settings across runs.
        /// </summary>
        private readonly ApplicationDataContainer m_LocalSettings = new ApplicationDataContainer();

        public static ApplicationData Current { get { return s_Current; } }
        public StorageFolder LocalFolder { get { return StorageFolder.At(global::System.IO.Path.Combine(AppContext.BaseDirectory, "LocalState")); } }
        public StorageFolder TemporaryFolder { get { return StorageFolder.At(global::System.IO.Path.Combine(AppContext.BaseDirectory, "TempState")); } }
        public ApplicationDataContainer LocalSettings { get { return m_LocalSettings; } }
    }

    public sealed class ApplicationDataContainer
    {
        private readonly IPropertySet m_Values = new PropertySet();
        public IPropertySet Values { get { return m_Values; } }
    }

    public sealed class StorageFolder : IStorageFolder
    {
        private readonly string m_Path;

        private StorageFolder(string path)
        {
            m_Path = path;
        }

        internal static StorageFolder At(string path)
        {
            Directory.CreateDirectory(path);
            return new StorageFolder(path);
        }

        public string Name { get { return global::System.IO.Path.GetFileName(m_Path); } }
        public string Path { get { return m_Path; } }

        public static IAsyncOperation<StorageFolder> GetFolderFromPathAsync(string path)
        {
            return TaskAsyncOperation<StorageFolder>.Run(() =>
            {
                if (!Directory.Exists(path))
                    throw new FileNotFoundException("No such folder", path);
                return new StorageFolder(path);
            });
        }

        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            return TaskAsyncOperation<StorageFile>.Run(() =>
            {
                string path = global::System.IO.Path.Combine(m_Path, desiredName);
                if (File.Exists(path))
                {
                    if (options == CreationCollisionOption.FailIfExists)
                        throw new IOException("The file exists: " + desiredName);
                    if (options == CreationCollisionOption.GenerateUniqueName)
                    {
                        string name = global::System.IO.Path.GetFileNameWithoutExtension(desiredName), ext = global::System.IO.Path.GetExtension(desiredName);
                        for (int i = 2; File.Exists(path); i++)
                            path = global::System.IO.Path.Combine(m_Path, name + " (" + i + ")" + ext);
                    }
                }
                if (options == CreationCollisionOption.ReplaceExisting || !File.Exists(path))
                    File.WriteAllBytes(path, new byte[0]);
                return new StorageFile(path);
            });
        }

        public IAsyncOperation<StorageFile> GetFileAsync(string name)
        {
            return TaskAsyncOperation<StorageFile>.Run(() =>
            {
                string path = global::System.IO.Path.Combine(m_Path, name);
                if (!File.Exists(path))
                    throw new FileNotFoundException("No such file", path);
                return new StorageFile(path);
            });
        }

        public IAsyncAction DeleteAsync()
        {
            return TaskAsyncAction.Run(() => Directory.Delete(m_Path, true));
        }

        public IAsyncOperation<BasicProperties> GetBasicPropertiesAsync()
        {
            return TaskAsyncOperation<BasicProperties>.Run(() => new BasicProperties(0));
        }

        public static bool operator ==(StorageFolder a, StorageFolder b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
        public static bool operator !=(StorageFolder a, StorageFolder b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is StorageFolder && ((StorageFolder)obj).m_Path == m_Path; }
        public override int GetHashCode() { return m_Path.GetHashCode(); }
    }

    public sealed class StorageFile : IStorageFile
    {
        private readonly string m_Path;

        internal StorageFile(string path)
        {
            m_Path = path;
        }

        public string Name { get { return global::System.IO.Path.GetFileName(m_Path); } }
        public string Path { get { return m_Path; } }

        /// <summary>ms-appx:/// is the program's own folder, ms-appdata:///local/ the local folder.</summary>
        public static IAsyncOperation<StorageFile> GetFileFromApplicationUriAsync(Uri uri)
        {
            return TaskAsyncOperation<StorageFile>.Run(() =>
            {
                string relative = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
                string root = AppContext.BaseDirectory;
                if (uri.Scheme == "ms-appdata")
                {
                    // Only the local/ folder is accepted here, whereas the Windows Runtime also
                    // resolves roaming/ and temp/ application data URIs.
                    if (!relative.StartsWith("local/"))
                        throw new ArgumentException("Unsupported application data URI " + uri);
                    root = ApplicationData.Current.LocalFolder.Path;
                    relative = relative.Substring(6);
                }
                else if (uri.Scheme != "ms-appx")
                    throw new ArgumentException("Not an application URI: " + uri);
                string path = global::System.IO.Path.Combine(root, relative);
                if (!File.Exists(path))
                    throw new FileNotFoundException("No such file", path);
                return new StorageFile(path);
            });
        }

        public IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode accessMode)
        {
            return TaskAsyncOperation<IRandomAccessStream>.Run(() => (IRandomAccessStream)new RandomAccessStream(
                new FileStream(m_Path, FileMode.Open, accessMode == FileAccessMode.Read ? FileAccess.Read : FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete)));
        }

        public IAsyncOperation<IRandomAccessStreamWithContentType> OpenReadAsync()
        {
            return TaskAsyncOperation<IRandomAccessStreamWithContentType>.Run(() => (IRandomAccessStreamWithContentType)new RandomAccessStream(
                new FileStream(m_Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)));
        }

        public IAsyncAction DeleteAsync()
        {
            return TaskAsyncAction.Run(() =>
            {
                if (!File.Exists(m_Path))
                    throw new FileNotFoundException("No such file", m_Path);
                File.Delete(m_Path);
            });
        }

        public IAsyncOperation<BasicProperties> GetBasicPropertiesAsync()
        {
            return TaskAsyncOperation<BasicProperties>.Run(() => new BasicProperties((ulong)new FileInfo(m_Path).Length));
        }

        public static bool operator ==(StorageFile a, StorageFile b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
        public static bool operator !=(StorageFile a, StorageFile b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is StorageFile && ((StorageFile)obj).m_Path == m_Path; }
        public override int GetHashCode() { return m_Path.GetHashCode(); }
    }

    public static class FileIO
    {
        public static IAsyncOperation<string> ReadTextAsync(IStorageFile file)
        {
            return TaskAsyncOperation<string>.Run(() => File.ReadAllText(file.Path));
        }

        public static IAsyncAction WriteTextAsync(IStorageFile file, string contents)
        {
            return TaskAsyncAction.Run(() => File.WriteAllText(file.Path, contents, new UTF8Encoding(false)));
        }

        public static IAsyncAction WriteBufferAsync(IStorageFile file, IBuffer buffer)
        {
            // Only buffers made by this stub's AsBuffer work here; any other IBuffer throws an
            // InvalidCastException, whereas the Windows Runtime accepts any IBuffer.
            return TaskAsyncAction.Run(() => File.WriteAllBytes(file.Path, ((Streams.Buffer)buffer).Bytes));
        }
    }
}

namespace Windows.Storage.FileProperties
{
    public sealed class BasicProperties
    {
        private readonly ulong m_Size;
        internal BasicProperties(ulong size) { m_Size = size; }
        public ulong Size { get { return m_Size; } }
    }
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Capacity { get; }
        uint Length { get; set; }
    }

    public interface IInputStream : IDisposable
    {
    }

    public interface IOutputStream : IDisposable
    {
        IAsyncOperationWithProgress<uint, uint> WriteAsync(IBuffer buffer);
        IAsyncOperation<bool> FlushAsync();
    }

    public interface IRandomAccessStream : IDisposable, IInputStream, IOutputStream
    {
        ulong Size { get; set; }
        IInputStream GetInputStreamAt(ulong position);
        IOutputStream GetOutputStreamAt(ulong position);
        void Seek(ulong position);
    }

    public interface IRandomAccessStreamWithContentType : IRandomAccessStream
    {
    }

    internal sealed class Buffer : IBuffer
    {
        public Buffer(byte[] bytes) { Bytes = bytes; }
        public byte[] Bytes;
        public uint Capacity { get { return (uint)Bytes.Length; } }
        /// <summary>
        /// Setting Length here resizes the array and so changes Capacity as well, whereas the
        /// Windows Runtime throws when Length exceeds Capacity and never reallocates.
        /// </summary>
        public uint Length { get { return (uint)Bytes.Length; } set { Array.Resize(ref Bytes, (int)value); } }
    }

    /// <summary>A stream of the host: a file, or bytes a transfer received.</summary>
    internal sealed class RandomAccessStream : IRandomAccessStreamWithContentType
    {
        public readonly Stream Stream;
        public RandomAccessStream(Stream stream) { Stream = stream; }
        public ulong Size { get { return (ulong)Stream.Length; } set { Stream.SetLength((long)value); } }
        public IInputStream GetInputStreamAt(ulong position) { Stream.Position = (long)position; return this; }
        /// <summary>
        /// The same object is returned, so the new stream shares its position with this one and
        /// with every other stream taken from it, whereas the Windows Runtime returns a separate
        /// stream.
        /// </summary>
        public IOutputStream GetOutputStreamAt(ulong position) { Stream.Position = (long)position; return this; }
        public void Seek(ulong position) { Stream.Position = (long)position; }
        public IAsyncOperationWithProgress<uint, uint> WriteAsync(IBuffer buffer)
        {
            byte[] bytes = ((Buffer)buffer).Bytes;
            Stream.Write(bytes, 0, bytes.Length);
            return new TaskAsyncOperationWithProgress<uint, uint>(Task.FromResult((uint)bytes.Length), null);
        }
        public IAsyncOperation<bool> FlushAsync() { Stream.Flush(); return new TaskAsyncOperation<bool>(Task.FromResult(true)); }
        public void Dispose() { Stream.Dispose(); }
    }

    public sealed class DataReaderLoadOperation : IAsyncOperation<uint>
    {
        private readonly TaskAsyncOperation<uint> m_Operation;
        internal DataReaderLoadOperation(Task<uint> task) { m_Operation = new TaskAsyncOperation<uint>(task); }
        internal Task<uint> Task { get { return m_Operation.Task; } }
        public uint Id { get { return m_Operation.Id; } }
        public AsyncStatus Status { get { return m_Operation.Status; } }
        public Exception ErrorCode { get { return m_Operation.ErrorCode; } }
        /// <summary>
        /// Cancel and Close do nothing, and the Completed handler is stored but never invoked,
        /// whereas the Windows Runtime calls it when the load finishes.
        /// </summary>
        public void Cancel() { }
        public void Close() { }
        public AsyncOperationCompletedHandler<uint> Completed { get; set; }
        public uint GetResults() { return m_Operation.GetResults(); }
    }

    public sealed class DataReader : IDisposable
    {
        private readonly Stream m_Stream;
        private readonly MemoryStream m_Loaded = new MemoryStream();

        public DataReader(IInputStream inputStream)
        {
            // Only streams made by this stub are accepted; any other IInputStream throws an
            // InvalidCastException here.
            m_Stream = ((RandomAccessStream)inputStream).Stream;
        }

        public DataReaderLoadOperation LoadAsync(uint count)
        {
            byte[] bytes = new byte[count];
            int read = 0, n;
            while (read < count && (n = m_Stream.Read(bytes, read, (int)count - read)) > 0)
                read += n;
            long position = m_Loaded.Position;
            m_Loaded.Seek(0, SeekOrigin.End);
            m_Loaded.Write(bytes, 0, read);
            m_Loaded.Position = position;
            return new DataReaderLoadOperation(global::System.Threading.Tasks.Task.FromResult((uint)read));
        }

        public string ReadString(uint codeUnitCount)
        {
            byte[] bytes = new byte[codeUnitCount];
            // No check is made that enough bytes were loaded, so a short read leaves zero bytes at
            // the end of the string, whereas the Windows Runtime throws when too little data has
            // been loaded.
            m_Loaded.Read(bytes, 0, bytes.Length);
            return Encoding.UTF8.GetString(bytes);
        }

        public void ReadBytes(byte[] value)
        {
            // A short read here leaves the rest of the array unchanged instead of throwing, as the
            // Windows Runtime DataReader does.
            m_Loaded.Read(value, 0, value.Length);
        }

        public void Dispose()
        {
            m_Stream.Dispose();
        }
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStreamExtensions
    {
        public static Stream AsStreamForRead(this IInputStream windowsruntimeStream)
        {
            return ((RandomAccessStream)windowsruntimeStream).Stream;
        }

        public static Stream AsStream(this IRandomAccessStream windowsruntimeStream)
        {
            return ((RandomAccessStream)windowsruntimeStream).Stream;
        }
    }

    public static class WindowsRuntimeStorageExtensions
    {
        public static Task<Stream> OpenStreamForReadAsync(this global::Windows.Storage.IStorageFile windowsRuntimeFile)
        {
            return Task.FromResult<Stream>(new FileStream(windowsRuntimeFile.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
        }

        public static Task<Stream> OpenStreamForReadAsync(this global::Windows.Storage.IStorageFolder rootDirectory, string relativePath)
        {
            return Task.Run<Stream>(() => new FileStream(Path.Combine(rootDirectory.Path, relativePath), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
        }

        public static Task<Stream> OpenStreamForWriteAsync(this global::Windows.Storage.IStorageFile windowsRuntimeFile)
        {
            return Task.FromResult<Stream>(new FileStream(windowsRuntimeFile.Path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete));
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static IBuffer AsBuffer(this byte[] source)
        {
            return new global::Windows.Storage.Streams.Buffer(source);
        }

        public static IBuffer AsBuffer(this byte[] source, int offset, int length)
        {
            byte[] bytes = new byte[length];
            Array.Copy(source, offset, bytes, 0, length);
            return new global::Windows.Storage.Streams.Buffer(bytes);
        }

        public static byte[] ToArray(this IBuffer source)
        {
            return (byte[])((global::Windows.Storage.Streams.Buffer)source).Bytes.Clone();
        }
    }
}
