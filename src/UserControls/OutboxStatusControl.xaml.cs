/*
 * Shows the local outbox service's major and minor status lines. It subscribes to the service's
 * StatusChanged while loaded and unsubscribes when unloaded. Each notification runs on the main
 * view's dispatcher, where both lines are read again from the service rather than from the
 * message, so Panel_Loaded can pass null to fill them at once.
 */
using Windows.ApplicationModel.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using ElreTro;

namespace UserControls
{
    /// <summary>
    /// The outbox service's status lines, kept current while the control is shown.
    /// </summary>
    public sealed partial class OutboxStatusControl : UserControl
    {
        public OutboxStatusControl()
        {
            this.InitializeComponent();
        }

        public void OutboxStatusChanged(string Message)
        {
            CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, new Windows.UI.Core.DispatchedHandler(() =>
            {
                MajorStatusText.Text = LocalOutboxService.Instance.getMajorStatus();
                MinorStatusText.Text = LocalOutboxService.Instance.getMinorStatus();
            }));
        }

        private void Panel_Loaded(object sender, RoutedEventArgs e)
        {
            LocalOutboxService.Instance.StatusChanged += OutboxStatusChanged;
            OutboxStatusChanged(null);
        }

        private void Panel_Unloaded(object sender, RoutedEventArgs e)
        {
            // Without this the service would keep calling an unloaded control and keep it alive.
            LocalOutboxService.Instance.StatusChanged -= OutboxStatusChanged;
        }
    }
}
