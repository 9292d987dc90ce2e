/*
 * Delegate signatures for DoWork and RunWorkerCompleted handlers: a sender plus event arguments.
 */
namespace System.ComponentModel
{
    public delegate void DoWorkEventHandler(object sender, DoWorkEventArgs e);
    public delegate void RunWorkerCompletedEventHandler(object sender, RunWorkerCompletedEventArgs e);
}
