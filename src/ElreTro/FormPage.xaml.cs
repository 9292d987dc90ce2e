/*
 * Displays the form at the top of the app's form stack and turns its commands into buttons. On
 * navigation, the page checks that the stacked form matches the form id passed as the parameter.
 * It then hooks each field's wait-screen and update callbacks and the system back button, and
 * builds the view. ShowForm rebuilds the view from scratch after every command, and whenever a
 * field change alters which groups or fields are hidden. Leaving pops both the form stack and the
 * master-list selection stack before going back.
 */
using System;
using System.Collections.Generic;
using ElreTro.Common;
using Windows.ApplicationModel.Core;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace ElreTro
{
    public sealed partial class FormPage : FormPageBase
    {
        public FormPage()
        {
            this.InitializeComponent();
        }
    }

    /// <summary>
    /// Shows the form on top of the form stack: its current group's fields (every group on a
    /// single-page form), or its verify display, with the commands the form gives for them.
    /// </summary>
    public class FormPageBase : LayoutAwarePage
    {
        private ElreTroForm m_Form;

        private StackPanel GroupPanel { get { return (StackPanel)FindName("GroupPanel"); } }
        private StackPanel CommandPanel { get { return (StackPanel)FindName("CommandPanel"); } }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            m_Form = AppSettings.m_FormStack.Get();
            App.SetCurrentPage(this);
            ((App)Application.Current).HideWaitPopup();
            // The parameter must be the form's id as a long; a missing form or any other parameter
            // counts as a mismatch.
            if (m_Form == null || !(e.Parameter is long) || m_Form.getId() != (long)e.Parameter)
            {
                // A page restored after the app was ended has no loaded form behind it.
                var ignored = Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => Frame.Navigate(typeof(MainPage), "AllGroups"));
                return;
            }
            if (!m_Form.isAvailable())
            {
                // launch showed no group, so there is nothing to show but the reason.
                string message = m_Form.getUnavailableMessage();
                await MessageBox.Show(m_Form.getTitle(), string.IsNullOrEmpty(message) ? "Form \"" + m_Form.getTitle() + "\" is unavailable." : message);
                // Passing false skips the form's exit call, but both stacks are still popped and
                // the page is left.
                LeaveForm(false);
                return;
            }
            ((TextBlock)FindName("TitleText")).Text = m_Form.getTitle();
            foreach (ElreTroField field in m_Form.getFields())
            {
                // Fields may call these from any thread; both callbacks move their work onto the
                // UI dispatcher.
                field.SetShowWaitScreenDelegate(ShowWaitScreen);
                field.SetUpdateUIDelegate(FieldUpdated);
            }
            // OnNavigatedFrom removes this handler, so a page that has been left no longer reacts
            // to the back button.
            SystemNavigationManager.GetForCurrentView().BackRequested += OnBackRequested;
            ShowForm();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            SystemNavigationManager.GetForCurrentView().BackRequested -= OnBackRequested;
            DetachViews();
            base.OnNavigatedFrom(e);
        }

        private void ShowWaitScreen(string Message, bool bShow)
        {
            // Runs on the main view's dispatcher, so a field can show or hide the shared wait
            // popup from a background thread.
            CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                if (bShow)
                    ((App)Application.Current).ShowWaitPopup(Message);
                else
                    ((App)Application.Current).HideWaitPopup();
            });
        }

        /// <summary>
        /// A changed value may show or hide other fields and groups; only then is the page laid
        /// out again, so the control the user moved into keeps its focus.
        /// </summary>
        private void FieldUpdated(ElreTroField Field)
        {
            CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                if (m_Form.getDisplayMode() != ElreTroForm.Display.GROUP_DISPLAY)
                    return;
                // Snapshot of the hidden flags, taken before the hide rules are rechecked on the
                // form and then on each field.
                string before = HiddenStates();
                ((WinRTElreTroForm)m_Form).checkAllForHide(m_Form.getLayoutType());
                foreach (ElreTroField field in m_Form.getFields())
                    field.checkForHide(m_Form.getLayoutType());
                if (HiddenStates() != before)
                    ShowForm();
            });
        }

        private string HiddenStates()
        {
            // One character per group, then one per field, with '1' meaning hidden. For example,
            // two groups and three fields, where only the second group and the first field are
            // hidden, give "01100".
            string states = "";
            for (int i = 0; i < m_Form.groupCount(); i++)
                states += m_Form.getGroup(i).isHidden() ? "1" : "0";
            foreach (ElreTroField field in m_Form.getFields())
                states += field.isHidden() ? "1" : "0";
            return states;
        }

        private void DetachViews()
        {
            // m_Form is null when the page redirected before a form was set; no field is touched
            // then.
            foreach (ElreTroField field in m_Form != null ? m_Form.getFields() : new List<ElreTroField>())
                ((WinRTElreTroField)field).detachFromVisualParent();
            GroupPanel.Children.Clear();
        }

        private void ShowForm()
        {
            DetachViews();
            ElreTroCommand[] commands;
            // Three layouts: the verify display with Back and Submit; every group of a single-page
            // form with Exit and Verify; or the current group with that group's own commands.
            if (m_Form.getDisplayMode() == ElreTroForm.Display.VERIFY_DISPLAY)
            {
                GroupPanel.Children.Add(((WinRTElreTroForm)m_Form).getVerifyDataDisplay());
                commands = new ElreTroCommand[] { ElreTroFormCommands.FORM_COMMAND_CURRENT_BACK, ElreTroFormCommands.FORM_COMMAND_SUBMIT };
            }
            else if (m_Form.isSinglePage())
            {
                for (int i = 0; i < m_Form.groupCount(); i++)
                    ShowGroup(m_Form.getGroup(i), true);
                commands = new ElreTroCommand[] { ElreTroFormCommands.FORM_COMMAND_EXIT, ElreTroFormCommands.FORM_COMMAND_VERIFY };
            }
            else
            {
                ElreTroFieldGroup group = m_Form.getGroup(m_Form.getCurrentGroupIndex());
                ShowGroup(group, false);
                commands = group.getCommands();
            }
            CommandPanel.Children.Clear();
            foreach (ElreTroCommand command in commands)
            {
                Button button = new Button();
                button.Content = command.getDisplay();
                button.Margin = new Thickness(12, 0, 0, 0);
                button.Click += (s, args) => ExecuteCommand(command);
                CommandPanel.Children.Add(button);
            }
        }

        private void ShowGroup(ElreTroFieldGroup Group, bool bShowTitle)
        {
            if (Group.isHidden())
                return;
            if (bShowTitle && !string.IsNullOrEmpty(Group.getGroupTitle()))
            {
                TextBlock title = new TextBlock();
                title.Style = (Style)Application.Current.Resources["GroupHeaderTextStyle"];
                title.Text = Group.getGroupTitle();
                GroupPanel.Children.Add(title);
            }
            for (int i = 0; i < Group.size(); i++)
            {
                ElreTroField field = Group.getField(i);
                // Hidden fields add no view, and a field whose getView returns null is skipped.
                // VisualParent records the panel the view was added to.
                FrameworkElement view = field.isHidden() ? null : ((WinRTElreTroField)field).getView(true);
                if (view != null)
                {
                    GroupPanel.Children.Add(view);
                    field.VisualParent = GroupPanel;
                }
            }
        }

        private async void ExecuteCommand(ElreTroCommand Command)
        {
            if (Command == ElreTroFormCommands.FORM_COMMAND_EXIT)
            {
                LeaveForm(true);
                return;
            }
            if (Command == ElreTroFormCommands.FORM_COMMAND_SUBMIT)
            {
                // OK submits (and the form exits); Cancel stays on the verify display.
                if (await SubmitDialog.Show(m_Form.getTitle(), null, null) == 0)
                    LeaveForm(false);
                return;
            }
            // A single-page form shows every group, so Verify checks every group that is shown.
            string sError = "";
            long ErrorFieldId;
            if (Command == ElreTroFormCommands.FORM_COMMAND_VERIFY && m_Form.isSinglePage())
                for (int i = 0; i < m_Form.groupCount() && sError == ""; i++)
                    if (!m_Form.getGroup(i).isHidden())
                        m_Form.getGroup(i).validate(out sError, out ErrorFieldId);
            // With a verify error, the || short-circuits, so the form's own command never runs and
            // that error is shown instead. Otherwise, a failed command supplies the message in
            // sError.
            if (sError != "" || !m_Form.executeCommand(Command, out sError))
                await MessageBox.Show(m_Form.getTitle(), sError);
            // The page is redrawn after every command, failed ones included, because a command can
            // change the display mode or the current group.
            ShowForm();
        }

        /// <summary>
        /// Back on the first group leaves the form; elsewhere it goes to the previous group.
        /// </summary>
        private void OnBackRequested(object sender, BackRequestedEventArgs e)
        {
            // Marking the request handled stops the system from navigating back by itself.
            e.Handled = true;
            // On the verify display, Back always goes through the form's Back command, even on a
            // single-page form.
            if (m_Form.getDisplayMode() == ElreTroForm.Display.GROUP_DISPLAY && (m_Form.isSinglePage() || m_Form.getCurrentGroupIndex() <= 0))
                LeaveForm(true);
            else
                ExecuteCommand(ElreTroFormCommands.FORM_COMMAND_BACK);
        }

        private void LeaveForm(bool bExit)
        {
            // Only an exit by the user calls the form's exit; a submitted or unavailable form is
            // left without it.
            if (bExit)
                m_Form.exit();
            AppSettings.m_FormStack.Pop();
            AppSettings.m_MasterListSelections.Pop();
            // With no page to go back to, the main page is opened with the "AllGroups" parameter.
            if (Frame.CanGoBack)
                Frame.GoBack();
            else
                Frame.Navigate(typeof(MainPage), "AllGroups");
        }
    }
}
