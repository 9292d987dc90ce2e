/*
 * Fetches one string from a URL on a background runnable and reports it through the handler. On
 * success the fetched text goes to end(true, ...); on any exception a fixed connection message
 * goes to end(false, ...). Like the forms refresh, it holds for at least four seconds before
 * reporting.
 */
using System;
using System.Threading;
using System.Net;
using Windows.Storage;

namespace ElreTro
{
    public class RetrieveServerStringRunnable : Runnable
    {
        private String UrlString;
        public RetrieveServerStringRunnable(RetrieveServerStringHandler handler, String UrlString) : base(handler)
        {
            this.UrlString = UrlString;
        }

        public override void run()
        {
            string sErrorMsg = "";
            string formXml = "";

            DateTime startTime = DateTime.Now;
            // Any exception leaves formXml empty and sets the same message; only exceptions other
            // than WebException are logged.
            try
            {
                formXml = ServerUtils.retrieveServerString(m_Handler, UrlString);
            }
            catch (System.Net.WebException)
            {
                sErrorMsg = "Unable to connect to the server.";
            }
            catch (System.Exception ex)
            {
                App.application.AppendDebugStatus(ex.ToString(), true);
                sErrorMsg = "Unable to connect to the server.";
            }

            // Set busy spinner for at least 4 seconds
            TimeSpan runTime = (DateTime.Now - startTime);
            // A fetch that took 1 s (10,000,000 ticks) waits a further 30,000,000 ticks, or 3 s.
            if (runTime.Ticks < 40000000)
            {
                ManualResetEvent delayEvent = new ManualResetEvent(false);
                delayEvent.WaitOne(new TimeSpan(40000000 - runTime.Ticks));
            }

            if (!string.IsNullOrEmpty(sErrorMsg))
            {
                m_Handler.end(false, sErrorMsg);
            }
            else
            {
                m_Handler.end(true, formXml);
            }
        }
    }
}
