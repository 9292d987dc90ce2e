/*
 * A Runnable is the work a BackgroundHandler runs on its worker thread. LoadFormRunnable takes a
 * form by id from the in-memory store, or builds it from the stored XML and caches it, and
 * otherwise resets a cached form. It then launches the form and pushes it on the form stack. The
 * finally block always passes the outcome to the handler through end, so the handler's completion
 * callback sees success or failure and a message.
 */
using System;
using ElreTro;
using Windows.Foundation;
using Windows.ApplicationModel.Core;
using Windows.UI.Core;

namespace ElreTro
{
    public abstract class Runnable
    {
        protected BackgroundHandler m_Handler;

        public Runnable(BackgroundHandler Handler)
        {
            m_Handler = Handler;
        }

        public abstract void run();

    }


    public class LoadFormRunnable : Runnable
    {
        private FormActivity formActivity;
        private long FormId = -1;
        private string ForceTitle;
        private string ForceDescription;
        private string TaskId;

        private bool bDiscardPreviousValues = true;

        public LoadFormRunnable(BackgroundHandler Handler, FormActivity formActivity, long FormId, string ForceTitle, string ForceDescription, string TaskId, bool bDiscardPreviousValues) : base(Handler)
        {
            this.formActivity = formActivity;
            this.FormId = FormId;
            this.ForceTitle = ForceTitle;
            this.ForceDescription = ForceDescription;
            this.TaskId = TaskId;
            this.bDiscardPreviousValues = bDiscardPreviousValues;
        }

        public override void run()
        {
            Boolean bSuccess = true;
            string sMessage = null;
            try
            {
                // A cached form is reused; a null result means the form has to be built from the
                // persistent store.
                formActivity.Form = NonPersistentFormStore.getForm(FormId);
                if(formActivity.Form == null)
                {
                    FormStore formStore = new FormStore();
                    FormIndex formIndex = formStore.GetIndex(FormId);
                    // The return still runs the finally block, so the handler is told failure
                    // along with this message.
                    if (formIndex == null)
                    {
                        bSuccess = false;
                        sMessage = "The form data was not found on this device.";
                        return;
                    }

                    // The new form is cached so that a later load with the same id takes the reuse
                    // branch.
                    formActivity.Form = App.application.getClientFactory().createForm(App.application, formIndex.FormXml, formIndex.Id);

                    //Add the newly loaded form to our non-persistentFormStore 
                    NonPersistentFormStore.setForm(FormId, formActivity.Form);

                    formActivity.Form.ConfigureForTSValues(bDiscardPreviousValues);
                }
                else
                {
                    // A reused form has its view moved back to the origin and its zoom set to 1.
                    formActivity.Form.m_CurrentViewerLocation = new Point(0.0, 0.0);
                    formActivity.Form.m_CurrentViewerZoom = 1.0f;
                    
                    formActivity.Form.ConfigureForTSValues(bDiscardPreviousValues);

                    // Reset and initialize run on the UI thread. From the worker thread they are
                    // queued to the dispatcher, and Wait blocks until they finish, so Launch sees
                    // the form already reinitialized.
                    if (CoreApplication.MainView.CoreWindow.Dispatcher.HasThreadAccess)
                    {
                        formActivity.Form.reset();
                        formActivity.Form.initialize(null, null);
                    }
                    else
                    {
                        CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                        {
                            formActivity.Form.reset();
                            formActivity.Form.initialize(null, null);
                        }).AsTask().Wait();
                    }
                }

                // The layout type comes from the panorama setting: "panorama" when it is set,
                // otherwise "standard".
                formActivity.Form.setLayoutType(AppSettings.GetBoolValue(AppSettings.FORMS_SHOW_PANORAMAS) ? "panorama" : "standard");
                formActivity.Form.Launch(bDiscardPreviousValues, ForceTitle, ForceDescription, TaskId);

                //after launching a form that was a location launch point, after
                //we have had a chance to setup the default data, we need to
                //set the modified flag for the form
                if (!bDiscardPreviousValues)
                {
                    formActivity.Form.setModified();
                }

                // The form is pushed only after Launch returns; an exception skips both pushes.
                AppSettings.m_FormStack.Push(formActivity.Form);
                AppSettings.m_MasterListSelections.Push();
            }
            catch (Exception ex)
            {
                // The message stays null, so completion reports failure with no message. The
                // exception is logged and diagnostics are submitted, and since it is not rethrown
                // the handler's own catch never sees it.
                bSuccess = false;
                App.application.AppendDebugStatus(ex.ToString(), true);
            }
            finally
            {
                m_Handler.end(bSuccess, sMessage);
            }
        }
    }
}
