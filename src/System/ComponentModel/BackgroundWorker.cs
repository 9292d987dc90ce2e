/*
 * Minimal BackgroundWorker built on Task.Run. RunWorkerAsync runs the DoWork handlers on a
 * thread-pool task, then raises RunWorkerCompleted with the result and cancel flag, or with the
 * exception. ReportProgress raises ProgressChanged directly on the calling thread. CancelAsync
 * only sets a flag that the work itself has to check.
 */
using System;
using System.Threading.Tasks;

namespace System.ComponentModel
{
    public class BackgroundWorker
    {
        public event ProgressChangedEventHandler ProgressChanged;

        public event DoWorkEventHandler DoWork;

        public event RunWorkerCompletedEventHandler RunWorkerCompleted;

        public BackgroundWorker()
        {
        }

        public bool CancellationPending { get; private set; }

        public bool WorkerReportsProgress { get; set; }

        public bool WorkerSupportsCancellation { get; set; }

        /// <summary>
        /// True only while RunWorkerAsync is running the work; the setter is public, so callers can
        /// change it too.
        /// </summary>
        public bool IsBusy { get; set; }

        public void CancelAsync()
        {
            // Cancellation must be enabled first, or this throws NotSupportedException.
            if (!WorkerSupportsCancellation)
            {
                throw new NotSupportedException();
            }
            CancellationPending = true;
        }

        public void ReportProgress(int percentProgress)
        {
            ReportProgress(percentProgress, null);
        }

        public void ReportProgress(int percentProgress, object userState)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressChangedEventArgs(percentProgress, userState));
            }
        }

        protected virtual void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            if (RunWorkerCompleted != null)
            {
                RunWorkerCompleted(this, e);
            }
        }

        public void RunWorkerAsync()
        {
            RunWorkerAsync(null);
        }

        /// <summary>
        /// async void, so callers get control back at the first await and cannot wait for
        /// completion; RunWorkerCompleted is the only completion signal.
        /// </summary>
        public async void RunWorkerAsync(object userState)
        {
            // With no DoWork handlers it returns at once, raises no completion and leaves IsBusy
            // unchanged.
            if (DoWork == null)
            {
                return;
            }

            CancellationPending = false;
            IsBusy = true;
            DoWorkEventArgs args = new DoWorkEventArgs();
            try
            {
                args.Argument = userState;
                // The await resumes on the caller's synchronization context when there is one, so
                // when started from a UI thread, completion is raised on that thread.
                await Task.Run(() => DoWork(this, args));
            }
            catch (Exception ex)
            {
                // IsBusy is cleared before completion is raised, so a completion handler can start
                // new work. The exception travels in Error, and Result stays unset.
                IsBusy = false;
                OnRunWorkerCompleted(new RunWorkerCompletedEventArgs() { Error = ex });
                return;
            }
            IsBusy = false;
            OnRunWorkerCompleted(new RunWorkerCompletedEventArgs() { Result = args.Result, Cancelled = args.Cancel });
        }
    }

    public class DoWorkEventArgs : EventArgs
    {
        public DoWorkEventArgs()
        {
        }

        public DoWorkEventArgs(object argument)
        {
            Argument = argument;
        }

        public object Argument { get; set; }

        public bool Cancel { get; set; }

        public object Result { get; set; }
    }

    public class RunWorkerCompletedEventArgs : EventArgs
    {
        public RunWorkerCompletedEventArgs()
        {
        }

        public RunWorkerCompletedEventArgs(object result, Exception error, bool cancelled)
        {
            Result = result;
            Error = error;
            Cancelled = cancelled;
        }

        public Exception Error { get; set; }

        public object Result { get; set; }

        public bool Cancelled { get; set; }
    }
}
