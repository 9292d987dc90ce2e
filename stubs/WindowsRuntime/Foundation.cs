// STAND-IN for the Windows Runtime host (see WindowsRuntime.csproj): asynchronous operations as
// Tasks, and the extensions that awaits and AsTask calls use.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public enum AsyncStatus { Started = 0, Completed = 1, Canceled = 2, Error = 3 }

    public delegate void AsyncActionCompletedHandler(IAsyncAction asyncInfo, AsyncStatus asyncStatus);
    public delegate void AsyncOperationCompletedHandler<TResult>(IAsyncOperation<TResult> asyncInfo, AsyncStatus asyncStatus);
    public delegate void AsyncOperationProgressHandler<TResult, TProgress>(IAsyncOperationWithProgress<TResult, TProgress> asyncInfo, TProgress progressInfo);
    public delegate void AsyncOperationWithProgressCompletedHandler<TResult, TProgress>(IAsyncOperationWithProgress<TResult, TProgress> asyncInfo, AsyncStatus asyncStatus);
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncInfo
    {
        uint Id { get; }
        AsyncStatus Status { get; }
        Exception ErrorCode { get; }
        void Cancel();
        void Close();
    }

    public interface IAsyncAction : IAsyncInfo
    {
        AsyncActionCompletedHandler Completed { get; set; }
        void GetResults();
    }

    public interface IAsyncOperation<TResult> : IAsyncInfo
    {
        AsyncOperationCompletedHandler<TResult> Completed { get; set; }
        TResult GetResults();
    }

    public interface IAsyncOperationWithProgress<TResult, TProgress> : IAsyncInfo
    {
        AsyncOperationProgressHandler<TResult, TProgress> Progress { get; set; }
        AsyncOperationWithProgressCompletedHandler<TResult, TProgress> Completed { get; set; }
        TResult GetResults();
    }

    /// <summary>An asynchronous operation over a Task.</summary>
    internal class TaskAsyncInfo
    {
        protected readonly Task m_Task;
        protected readonly CancellationTokenSource m_Cancel;

        public TaskAsyncInfo(Task task, CancellationTokenSource cancel = null)
        {
            m_Task = task;
            m_Cancel = cancel;
        }

        public Task Task { get { return m_Task; } }
        public uint Id { get { return (uint)m_Task.Id; } }
        public AsyncStatus Status
        {
            get
            {
                if (m_Task.IsCanceled) return AsyncStatus.Canceled;
                if (m_Task.IsFaulted) return AsyncStatus.Error;
                return m_Task.IsCompleted ? AsyncStatus.Completed : AsyncStatus.Started;
            }
        }
        public Exception ErrorCode { get { return m_Task.Exception == null ? null : m_Task.Exception.InnerException; } }
        /// <summary>
        /// Cancel reaches only a token source given to the constructor. TaskAsyncAction and
        /// TaskAsyncOperation give none, so for them it does nothing, while a Windows Runtime
        /// operation is asked to stop.
        /// </summary>
        public void Cancel() { if (m_Cancel != null) m_Cancel.Cancel(); }
        public void Close() { }
        protected void Finish() { m_Task.GetAwaiter().GetResult(); }
    }

    internal class TaskAsyncAction : TaskAsyncInfo, IAsyncAction
    {
        public TaskAsyncAction(Task task) : base(task) { }
        public static IAsyncAction Run(Action work)
        {
            return new TaskAsyncAction(global::System.Threading.Tasks.Task.Run(work));
        }
        /// <summary>
        /// Completed is only stored and is never called when the task ends, whereas the Windows
        /// Runtime calls this handler once the operation finishes.
        /// </summary>
        public AsyncActionCompletedHandler Completed { get; set; }
        public void GetResults() { Finish(); }
    }

    internal class TaskAsyncOperation<TResult> : TaskAsyncInfo, IAsyncOperation<TResult>
    {
        public TaskAsyncOperation(Task<TResult> task) : base(task) { }
        public static IAsyncOperation<TResult> Run(Func<TResult> work)
        {
            return new TaskAsyncOperation<TResult>(global::System.Threading.Tasks.Task.Run(work));
        }
        public new Task<TResult> Task { get { return (Task<TResult>)m_Task; } }
        public AsyncOperationCompletedHandler<TResult> Completed { get; set; }
        public TResult GetResults() { return Task.GetAwaiter().GetResult(); }
    }

    internal class TaskAsyncOperationWithProgress<TResult, TProgress> : TaskAsyncInfo, IAsyncOperationWithProgress<TResult, TProgress>
    {
        public TaskAsyncOperationWithProgress(Task<TResult> task, CancellationTokenSource cancel) : base(task, cancel) { }
        public new Task<TResult> Task { get { return (Task<TResult>)m_Task; } }
        public AsyncOperationProgressHandler<TResult, TProgress> Progress { get; set; }
        public AsyncOperationWithProgressCompletedHandler<TResult, TProgress> Completed { get; set; }
        public TResult GetResults() { return Task.GetAwaiter().GetResult(); }
    }
}

namespace Windows.Foundation.Metadata
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class WebHostHiddenAttribute : Attribute
    {
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        private static Task TaskOf(IAsyncInfo source)
        {
            if (source is global::Windows.Storage.Streams.DataReaderLoadOperation)
                return ((global::Windows.Storage.Streams.DataReaderLoadOperation)source).Task;
            return ((TaskAsyncInfo)source).Task;
        }

        public static Task AsTask(this IAsyncAction source) { return TaskOf(source); }
        public static TaskAwaiter GetAwaiter(this IAsyncAction source) { return TaskOf(source).GetAwaiter(); }
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source) { return (Task<TResult>)TaskOf(source); }
        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source) { return source.AsTask().GetAwaiter(); }
        public static Task<TResult> AsTask<TResult, TProgress>(this IAsyncOperationWithProgress<TResult, TProgress> source) { return (Task<TResult>)TaskOf(source); }
        /// <summary>
        /// The progress argument is ignored and gets no reports, unlike the Windows Runtime AsTask,
        /// which passes each progress update to it.
        /// </summary>
        public static Task<TResult> AsTask<TResult, TProgress>(this IAsyncOperationWithProgress<TResult, TProgress> source, IProgress<TProgress> progress) { return source.AsTask(); }
        public static TaskAwaiter<TResult> GetAwaiter<TResult, TProgress>(this IAsyncOperationWithProgress<TResult, TProgress> source) { return source.AsTask().GetAwaiter(); }
    }
}
