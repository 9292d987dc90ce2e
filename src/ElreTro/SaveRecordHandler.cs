
/*
 * A "Saving" background handler that, when the work ends, calls afterSubmission and then exit on
 * the form being saved, and only then passes the result to the base handleEnd.
 */
namespace ElreTro
{
    public class SaveRecordHandler : BackgroundHandler
    {
        ElreTroForm m_saveForm;
        public SaveRecordHandler(ElreTroForm saveForm,
            BackgroundHandlerStatusHandler OnProgressChangedEvent,
            BackgroundHandlerCompletionHandler OnWorkerCompletedEvent)
            :base(null, "Saving", OnProgressChangedEvent, OnWorkerCompletedEvent)
        {

            m_saveForm = saveForm;
        }

        protected override void handleEnd(bool success, string sMessage)
        {
			m_saveForm.afterSubmission();
			m_saveForm.exit();
			base.handleEnd(success, sMessage);
        }
    }
}
