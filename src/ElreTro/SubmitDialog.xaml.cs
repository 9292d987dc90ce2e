/*
 * Shows a full-window confirmation pane for submitting the active form, which is read from
 * AppSettings.m_FormStack. Show hosts the pane in a Popup and returns a task that blocks a
 * thread-pool thread on BoxDoneEvent until one of the completion paths sets it, then yields
 * Result. OK and Show-content each hide the buttons and start a SaveRecordHandler with a
 * SaveRecordRunnable. They differ in the runnable's last flag and in the callback: OnSubmitDone or
 * OnShowXmlDone. Each path signals the event and closes the popup to finish the dialog.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;

namespace ElreTro
{
    public sealed partial class SubmitDialog : ElreTro.Common.LayoutAwarePage
    {
        /// <summary>
        /// Kept so OnShowXmlDone can read the name of the local file the runnable saved.
        /// </summary>
        private SaveRecordRunnable srRunnable;

        /// <summary>
        /// The task returned by Show waits on this; an auto-reset event releases one waiter and
        /// then resets.
        /// </summary>
        private AutoResetEvent BoxDoneEvent = new AutoResetEvent(false);
        /// <summary>
        /// Read by Show's task: Cancel sets 1, while the submit and show paths leave the default of
        /// 0.
        /// </summary>
        private Int32 Result;

        public SubmitDialog()
        {
            this.InitializeComponent();
            ElreTroForm Form = AppSettings.m_FormStack.Get();
            
            if (Form != null)
            {
                Title.Text = Form.getTitle();
            }

            if (ServerUtils.IsConnectedToNetwork())
            {
                NoNetwork.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            }
            // The show-content button stays visible only when the ID setting equals this literal
            // or a debugger is attached; ShowButton_Click repeats the same check.
            if (AppSettings.IDSetting != "0000000001" && !System.Diagnostics.Debugger.IsAttached)
            {
                ShowContentButton.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            }
            if (AppSettings.IsTestId())
            {
                Subtitle.Text = "Would you like to submit this to the test server?";
                Subtitle.Foreground = new SolidColorBrush(Windows.UI.Colors.Red);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // When the pane is not hosted in a Popup, nothing is signalled.
            if (!(this.Parent is Popup))
            { return; }
            // Set before signalling so the waiting task reads 1.
            Result = 1;
            this.BoxDoneEvent.Set();
            ((Popup)(this.Parent)).IsOpen = false;
        }

        private void OnSubmitDone(Boolean Success, string Message)
        {
            // Only a successful save marks the active form's value as "false"; on failure it is
            // left unchanged.
            if (Success)
            {
                ElreTroForm Form = AppSettings.m_FormStack.Get();
                if (Form != null)
                {
                    ElreTroForm.saveLastTSFormValue(Form.getId(), "false");
                }
            }
            // The event is set only when the pane is hosted in a Popup, so the task from Show
            // keeps waiting otherwise.
            if (!(this.Parent is Popup))
            { return; }
            this.BoxDoneEvent.Set();
            ((Popup)(this.Parent)).IsOpen = false;
        }

        private async void OnShowXmlDone(Boolean Success, string Message)
        {
            // Opens the saved file with the application picker, so the user chooses which app
            // displays it.
            if (srRunnable != null)
            {
                string SavedLocalFile = this.srRunnable.m_SavedLocalFile;
                var launcherOptions = new Windows.System.LauncherOptions();
                launcherOptions.DisplayApplicationPicker = true;
                var file = await ApplicationData.Current.LocalFolder.GetFileAsync(SavedLocalFile);
                await Launcher.LaunchFileAsync(file, launcherOptions);
            }

            this.BoxDoneEvent.Set();
            ((Popup)(this.Parent)).IsOpen = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            ElreTroForm Form = AppSettings.m_FormStack.Get();
            if (Form == null)
            {
                // Throws rather than submitting when the form stack is empty.
                throw (new Exception("There is no active form to process."));
            }

            // Swaps the buttons for the progress area so a second press cannot start another save.
            ProgressContainer.Visibility = Windows.UI.Xaml.Visibility.Visible;
            SubtitleContainer.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            OkButton.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            CancelButton.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            
            // Pairs the handler and runnable as ShowButton_Click does, but passes false as the
            // last argument and OnSubmitDone as the callback.
            SaveRecordHandler SRHandler = new SaveRecordHandler(Form, null, OnSubmitDone);
            srRunnable = new SaveRecordRunnable(Form, SRHandler, AppSettings.IDSetting, false);
            SRHandler.begin(srRunnable);
        }

        public static Task<Int32> Show(string Title, string Text, List<string> Buttons)
        {
            Popup p = new Popup();
            // With light dismiss off, a tap outside cannot close the popup without signalling the
            // event.
            p.IsLightDismissEnabled = false;
            p.Width = Windows.UI.Xaml.Window.Current.Bounds.Width;
            p.Height = Windows.UI.Xaml.Window.Current.Bounds.Height;
            SubmitDialog mypane = new SubmitDialog();
            mypane.Width = Windows.UI.Xaml.Window.Current.Bounds.Width;
            mypane.Height = Windows.UI.Xaml.Window.Current.Bounds.Height;
            // Progress stays hidden until OK or Show is pressed.
            mypane.ProgressContainer.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            p.Child = mypane;
            p.SetValue(Canvas.TopProperty, 0);
            p.SetValue(Canvas.LeftProperty, 0);
            
            p.IsOpen = true;

            // The wait runs on a pool thread, so the UI thread stays free to run the button
            // handlers that set the event.
            Task<Int32> t = new Task<Int32>(() =>
            {
                mypane.BoxDoneEvent.WaitOne();
                return (mypane.Result);
            });
            t.Start();
            return t;
        }

        private void ShowButton_Click(object sender, RoutedEventArgs e)
        {
            // Repeats the constructor's visibility check, so the handler does nothing when the
            // button should be hidden.
            if (AppSettings.IDSetting != "0000000001" && !System.Diagnostics.Debugger.IsAttached)
            {
                return;
            }
            ElreTroForm Form = AppSettings.m_FormStack.Get();
            if (Form == null)
            {
                throw (new Exception("There is no active form to process."));
            }

            ProgressContainer.Visibility = Windows.UI.Xaml.Visibility.Visible;
            SubtitleContainer.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            OkButton.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            CancelButton.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            
            SaveRecordHandler SRHandler = new SaveRecordHandler(Form, null, OnShowXmlDone);
            // Passing true here routes completion to OnShowXmlDone, which opens the saved file.
            srRunnable = new SaveRecordRunnable(Form, SRHandler, AppSettings.IDSetting, true);
            SRHandler.begin(srRunnable);
        }
    }
}
