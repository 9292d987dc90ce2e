/*
 * Background handler with no extra behavior, created with the status "Initializing" and the
 * caller's progress and completion callbacks.
 */
namespace ElreTro
{
    public class RetrieveFormsHandler : BackgroundHandler
    {
        public RetrieveFormsHandler(BackgroundHandlerStatusHandler OnProgressChangedEvent, BackgroundHandlerCompletionHandler OnWorkerCompletedEvent) :
            base(null, "Initializing", OnProgressChangedEvent, OnWorkerCompletedEvent)
        {

        }
    }
}
