/*
 * A background handler labelled "Querying Server" that passes the given progress and completion
 * callbacks to BackgroundHandler, with null as the first argument.
 */
namespace ElreTro
{
    public class RetrieveServerStringHandler : BackgroundHandler
    {
        public RetrieveServerStringHandler(BackgroundHandlerStatusHandler OnProgressChangedEvent,
            BackgroundHandlerCompletionHandler OnWorkerCompletedEvent)
            :base(null, "Querying Server", OnProgressChangedEvent, OnWorkerCompletedEvent)
        {

        }
    }
}
