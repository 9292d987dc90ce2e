// STAND-IN for the Windows Runtime host (see WindowsRuntime.csproj): a wired network connection,
// and background uploads posted with HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Windows.Networking.Connectivity
{
    public delegate void NetworkStatusChangedEventHandler(object sender);

    public static class NetworkInformation
    {
        /// <summary>
        /// Nothing in this stub raises this event, whereas the Windows Runtime raises it whenever
        /// the network status changes.
        /// </summary>
        public static event NetworkStatusChangedEventHandler NetworkStatusChanged;

        public static ConnectionProfile GetInternetConnectionProfile()
        {
            // A profile is always returned here, unlike the Windows Runtime, which gives null when
            // there is no internet connection; each call also gives a new object, so two results
            // never compare equal.
            return new ConnectionProfile();
        }
    }

    public sealed class ConnectionProfile
    {
        public NetworkAdapter NetworkAdapter { get { return new NetworkAdapter(); } }
        public static bool operator ==(ConnectionProfile a, ConnectionProfile b) { return ReferenceEquals(a, b); }
        public static bool operator !=(ConnectionProfile a, ConnectionProfile b) { return !ReferenceEquals(a, b); }
        public override bool Equals(object obj) { return ReferenceEquals(this, obj); }
        public override int GetHashCode() { return 0; }
    }

    /// <summary>An Ethernet adapter (IANA interface type 6).</summary>
    public sealed class NetworkAdapter
    {
        /// <summary>
        /// The type is fixed at 6 here, whereas the Windows Runtime reports the adapter's actual
        /// interface type, such as 71 for Wi-Fi.
        /// </summary>
        public uint IanaInterfaceType { get { return 6; } }
    }
}

namespace Windows.Web
{
    public enum WebErrorStatus { Unknown = 0, ServerUnreachable = 6, Timeout = 7, CannotConnect = 14, NotFound = 404, InternalServerError = 500 }
}

namespace Windows.Networking.BackgroundTransfer
{
    public enum BackgroundTransferStatus { Idle = 0, Running = 1, PausedByApplication = 2, PausedCostedNetwork = 3, PausedNoNetwork = 4, Completed = 5, Canceled = 6, Error = 7, PausedSystemPolicy = 32 }

    public struct BackgroundUploadProgress
    {
        public ulong BytesReceived;
        public ulong BytesSent;
        public ulong TotalBytesToReceive;
        public ulong TotalBytesToSend;
        public BackgroundTransferStatus Status;
        public bool HasResponseChanged;
        public bool HasRestarted;
    }

    public static class BackgroundTransferError
    {
        public static Windows.Web.WebErrorStatus GetStatus(int hresult)
        {
            // Every HRESULT maps to Unknown here, whereas the Windows Runtime maps it to the
            // matching web error status.
            return Windows.Web.WebErrorStatus.Unknown;
        }
    }

    public sealed class ResponseInformation
    {
        private readonly uint m_StatusCode;
        internal ResponseInformation(uint statusCode) { m_StatusCode = statusCode; }
        public uint StatusCode { get { return m_StatusCode; } }
    }

    public sealed class BackgroundUploader
    {
        private static readonly HttpClient s_Client = new HttpClient();
        internal static readonly List<UploadOperation> s_Running = new List<UploadOperation>();

        public UploadOperation CreateUpload(Uri uri, IStorageFile sourceFile)
        {
            return new UploadOperation(uri, sourceFile);
        }

        public static IAsyncOperation<IReadOnlyList<UploadOperation>> GetCurrentUploadsAsync()
        {
            // Only uploads this process has started and not yet finished are listed, whereas the
            // Windows Runtime also returns uploads left over from earlier runs of the app.
            lock (s_Running)
                return new TaskAsyncOperation<IReadOnlyList<UploadOperation>>(Task.FromResult<IReadOnlyList<UploadOperation>>(s_Running.ToList()));
        }

        internal static HttpClient Client { get { return s_Client; } }
    }

    /// <summary>A POST of the file's bytes; the response is kept for GetResultStreamAt.</summary>
    public sealed class UploadOperation
    {
        private readonly Uri m_Uri;
        private readonly IStorageFile m_File;
        private readonly Guid m_Guid = Guid.NewGuid();
        private Task<UploadOperation> m_Task;
        private byte[] m_Response = new byte[0];
        private uint m_StatusCode;
        private BackgroundUploadProgress m_Progress;

        internal UploadOperation(Uri uri, IStorageFile file)
        {
            m_Uri = uri;
            m_File = file;
        }

        public Guid Guid { get { return m_Guid; } }
        public BackgroundUploadProgress Progress { get { return m_Progress; } }

        public IAsyncOperationWithProgress<UploadOperation, UploadOperation> StartAsync()
        {
            lock (BackgroundUploader.s_Running)
                BackgroundUploader.s_Running.Add(this);
            m_Task = Run();
            return new TaskAsyncOperationWithProgress<UploadOperation, UploadOperation>(m_Task, null);
        }

        public IAsyncOperationWithProgress<UploadOperation, UploadOperation> AttachAsync()
        {
            return new TaskAsyncOperationWithProgress<UploadOperation, UploadOperation>(m_Task ?? Task.FromResult(this), null);
        }

        private async Task<UploadOperation> Run()
        {
            try
            {
                byte[] body = File.ReadAllBytes(m_File.Path);
                m_Progress.TotalBytesToSend = (ulong)body.Length;
                m_Progress.Status = BackgroundTransferStatus.Running;
                using (HttpResponseMessage response = await BackgroundUploader.Client.PostAsync(m_Uri, new ByteArrayContent(body)))
                {
                    m_Progress.BytesSent = (ulong)body.Length;
                    m_StatusCode = (uint)response.StatusCode;
                    m_Response = await response.Content.ReadAsByteArrayAsync();
                    m_Progress.TotalBytesToReceive = (ulong)m_Response.Length;
                    m_Progress.BytesReceived = (ulong)m_Response.Length;
                    m_Progress.Status = BackgroundTransferStatus.Completed;
                    response.EnsureSuccessStatusCode();
                }
                return this;
            }
            finally
            {
                lock (BackgroundUploader.s_Running)
                    BackgroundUploader.s_Running.Remove(this);
            }
        }

        public ResponseInformation GetResponseInformation()
        {
            return new ResponseInformation(m_StatusCode);
        }

        public IInputStream GetResultStreamAt(ulong position)
        {
            MemoryStream stream = new MemoryStream(m_Response);
            stream.Position = (long)position;
            return new RandomAccessStream(stream);
        }

        public static bool operator ==(UploadOperation a, UploadOperation b) { return ReferenceEquals(a, b); }
        public static bool operator !=(UploadOperation a, UploadOperation b) { return !ReferenceEquals(a, b); }
        public override bool Equals(object obj) { return ReferenceEquals(this, obj); }
        public override int GetHashCode() { return m_Guid.GetHashCode(); }
    }
}
