using System;

namespace ElreTro
{
    /// <summary>
    /// Runs a Runnable on a worker thread. It forwards status text and one completion callback. The
    /// Runnable reports its result by calling end() before it returns.
    /// </summary>
    public abstract class BackgroundHandler : System.ComponentModel.BackgroundWorker
    {
        public delegate void BackgroundHandlerStatusHandler(string Message);

        public delegate void BackgroundHandlerCompletionHandler(bool Success, string Message);

        protected string m_sProgressTitle;

        protected string m_sInitialStatus;

        protected Runnable m_runnable;

        protected bool m_EndSuccess = true;

        protected string m_EndMessage;

        private BackgroundHandlerStatusHandler m_OnProgressChangedEvent;

        protected BackgroundHandlerCompletionHandler m_OnWorkerCompletedEvent;

        public BackgroundHandler(string sProgressTitle, string sInitialStatus, BackgroundHandlerStatusHandler OnProgressChangedEvent, BackgroundHandlerCompletionHandler OnWorkerCompletedEvent)
        {
            m_sProgressTitle = sProgressTitle;
            m_sInitialStatus = sInitialStatus;
            m_OnProgressChangedEvent = OnProgressChangedEvent;
            this.m_OnWorkerCompletedEvent = OnWorkerCompletedEvent;
            // Both worker events are wired once, here in the constructor, so handlers replaced
            // later through the setters still receive them.
            ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.OnProgressChangedEvent);
            RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(OnRunWorkerCompletedEvent);
        }

        public void SetProgressChangedEventHandler(BackgroundHandlerStatusHandler OnProgressChangedEvent)
        {
            this.m_OnProgressChangedEvent = OnProgressChangedEvent;
        }

        public void SetWorkerCompletedEventHandler(BackgroundHandlerCompletionHandler OnWorkerCompletedEvent)
        {
            this.m_OnWorkerCompletedEvent = OnWorkerCompletedEvent;
        }

        /// <summary>
        /// Event handler for progress changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnProgressChangedEvent(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if(m_OnProgressChangedEvent != null)
            {
                // UserState must be non-null, because ToString is called on it. updateStatus
                // always passes the status string.
                m_OnProgressChangedEvent(e.UserState.ToString());
            }
        }

        /// <summary>
        /// OnWorkerCompleted called when background handler end is called.  end() should be called by the runnable.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnRunWorkerCompletedEvent(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // The completed event's own arguments are ignored. The result comes from end(), and
            // stays success with a null message if the runnable never called it.
            handleEnd(m_EndSuccess, m_EndMessage);
        }

        /// <summary>
        /// The doWork handler for the worker thread
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoWorkHandler(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Exceptions from the runnable are logged and submitted as diagnostics, not rethrown.
            // Completion is then reported as a failure with the exception's message.
            if(m_runnable != null)
            {
                try
                {
                    m_runnable.run();
                }
                catch (Exception ex)
                {
                    App.application.AppendDebugStatus(ex.ToString(), true);
                    end(false, ex.Message);
                }
            }
        }

        /// <summary>
        /// Begin the background task
        /// </summary>
        /// <param name="runnable"></param>
        public void begin(Runnable runnable)
        {
            // A second begin while a run is in progress is ignored, so the first runnable keeps
            // running.
            if(IsBusy)
            {
                return;
            }

            m_runnable = runnable;
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            // Removed first, so a handler that has run before is not subscribed twice.
            DoWork -= new System.ComponentModel.DoWorkEventHandler(DoWorkHandler);
            DoWork += new System.ComponentModel.DoWorkEventHandler(DoWorkHandler);
            // Starts the worker and returns at once. The completion callback fires later, after
            // DoWork finishes.
            RunWorkerAsync();
        }

        /// <summary>
        /// Cancel the background task
        /// </summary>
        public void Cancel()
        {
            // This only sets CancellationPending. The runnable has to check that flag itself to
            // stop early.
            CancelAsync();
        }

        /// <summary>
        /// Called by the worker thread to end the background task
        /// </summary>
        /// <param name="success">true if the task ended sucessfully</param>
        /// <param name="sMessage">error message of the task ended with errors</param>
        public void end(bool success, string sMessage)
        {
            // Called from the worker thread. The values are read only after DoWork has returned,
            // on completion.
            m_EndSuccess = success;
            m_EndMessage = sMessage;
        }

        public void updateStatus(string sStatus)
        {
            // The percentage is fixed at 100, because only the status text is passed on to the
            // callback.
            ReportProgress(100, sStatus);
        }

        protected virtual void handleEnd(bool success, string sMessage)
        {
            if (m_OnWorkerCompletedEvent != null)
            {
                m_OnWorkerCompletedEvent(m_EndSuccess, m_EndMessage);
            }
        }
    }
}
