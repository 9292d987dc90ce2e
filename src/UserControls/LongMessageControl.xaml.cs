/*
 * Shows a long message fetched from a server in a content panel, with a progress note while the
 * fetch runs. SetServerQueryFieldInformation stores the field, shows progress and starts a
 * retrieval whose callback is handleQueryResponse. That callback hides the progress, then either
 * renders the returned text or clears the field's value on failure.
 */
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;

namespace UserControls
{
    public sealed partial class LongMessageControl : UserControl
    {
        public LongMessageControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Read back only on the failure path of handleQueryResponse, where it is cast to
        /// DisplayElreTroField.
        /// </summary>
        ElreTro.ElreTroField m_DisplayField;
        private Popup PopupContainer;

        private void Grid_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Swallows taps on the message so they do not bubble up to ancestor tap handlers.
            e.Handled = true;
        }

        public void ShowProgress(bool bShow, string Text)
        {
            ProgressIndicator.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
            // A null Text becomes an empty string, so passing null clears the label.
            ProgressText.Text = Text == null ? "" : Text;
        }

        private void FillTextBlock(string Message)
        {
            // FormattingUtils.XMLtoWinRT receives the raw message together with ContentPanel and
            // builds the displayed content into that panel.
            ElreTro.FormattingUtils.XMLtoWinRT(Message, ContentPanel);
        }

        public void handleQueryResponse(bool success, string sMessage)
        {
            // Progress is hidden for both outcomes before either branch runs.
            ShowProgress(false, null);
            if (success)
                FillTextBlock(sMessage);
            else
                ((ElreTro.DisplayElreTroField)m_DisplayField).setValue(null, false);
        }

        /// <summary>
        /// Starts the server fetch at once, so the field must already be a DisplayElreTroField
        /// with a query URL. Any other field type fails the cast before the progress note shows.
        /// </summary>
        public void SetServerQueryFieldInformation(string Title, ElreTro.ElreTroField DisplayField, Popup Container)
        {
            PopupContainer = Container;
            m_DisplayField = DisplayField;
            string sMessageURL = ((ElreTro.DisplayElreTroField)DisplayField).GetQueryActionUrl();

            ShowProgress(true, "Getting data from the server");

            ElreTro.RetrieveServerStringHandler RetrieveHandler = new ElreTro.RetrieveServerStringHandler(null, handleQueryResponse);
            ElreTro.RetrieveServerStringRunnable retrieveString = new ElreTro.RetrieveServerStringRunnable(RetrieveHandler, sMessageURL);

            // The handler was built with handleQueryResponse as its callback, so the success flag
            // and fetched string arrive there rather than being returned here.
            RetrieveHandler.begin(retrieveString);
        }


    }
}
