/*
 * Background handler for loading a form. It passes the initial status "Loading Form" to the base,
 * keeps the form activity, and defers completion reporting to the base handler.
 */
namespace ElreTro
{
    public class LoadFormHandler : BackgroundHandler
    {
        private FormActivity formActivity;

        public LoadFormHandler(FormActivity formActivity, BackgroundHandlerStatusHandler OnProgressChangedEvent, BackgroundHandlerCompletionHandler OnWorkerCompletedEvent) :
            base(null, "Loading Form", OnProgressChangedEvent, OnWorkerCompletedEvent)
        {
            this.formActivity = formActivity;
        }

        protected override void handleEnd(bool success, string sMessage)
        {
            base.handleEnd(success, sMessage);
        }
    }
}
