/*
 * Shows one downloadable resource as a tile with an icon, title, subtitle and progress indicator,
 * and keeps that tile in step with the local inbox's download state. The constructor subscribes to
 * the inbox service's status notification and also runs the same refresh when the control loads.
 * Each refresh looks up ResourceId in a new store and then rewrites the subtitle, the progress
 * indicator and, when needed, the icon. OnUnloaded removes the subscription.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Core;
using Windows.UI.Popups;
using Windows.Storage;
using Windows.UI.Core;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Markup;

using System.Net.NetworkInformation;

namespace UserControls
{
    public partial class ResourceFileControl : UserControl, IComponentConnector
    {
        private bool m_bIsRunning;
        private string m_ResourceId;
        private Int64 m_CategoryIconId;
        /// <summary>
        /// Holds the extension the current icon was built for. It starts null, so the first lookup
        /// that returns a non-null extension always loads an icon.
        /// </summary>
        private string m_Extension;
        /// <summary>
        /// Holds the caller's subtitle separately, so it can be put back after a status text has
        /// replaced it on screen.
        /// </summary>
        private string m_Subtitle;

        public ResourceFileControl()
        {
            this.InitializeComponent();
            ElreTro.LocalInboxService.Instance.InboxStatusChanged += this.InboxStatusChanged;
            // Refreshes once on load, so the tile shows the current state without waiting for the
            // next status change.
            this.Loaded += (sender, e) => InboxStatusChanged(null);
        }

        public string ResourceId
        {
            get { return m_ResourceId; }
            set { m_ResourceId = value; }
        }
        public string Title
        {
            get { return TitleBlock.Text; }
            set { TitleBlock.Text = value; }
        }
        public string Subtitle
        {
            get { return m_Subtitle; }
            set { m_Subtitle = value; SubtitleBlock.Text = m_Subtitle; }
        }
        public Int64 CategoryIconId
        {
            get { return m_CategoryIconId; }
            set { m_CategoryIconId = value; }
        }
        public ImageSource IconImageSource
        {
            get { return IconImage.Source; }
            set { IconImage.Source = value; }
        }
        public double Width
        {
            get { return this.ContainerGrid.Width; }
            set { this.ContainerGrid.Width = value; }
        }
        public bool IsRunning
        {
            get { return m_bIsRunning; }
            set
            {
                this.m_bIsRunning = value;
                ProgressControl.Visibility = m_bIsRunning ? Windows.UI.Xaml.Visibility.Visible : Windows.UI.Xaml.Visibility.Collapsed;
                ProgressControl.Foreground = new SolidColorBrush(Colors.White);
            }
        }
        public Color BackgroundColor
        {
            get { return Colors.Black; }
            set {
                IconBorder.Background = new SolidColorBrush(value);
                Color colorTranslucid = value;
                colorTranslucid.A = 51;
            }
        }

        private void InboxStatusChanged(string Message)
        {
            // Control properties are touched only inside the dispatched handler, on the main
            // view's dispatcher. RunAsync is not awaited, so this method returns before the
            // refresh runs.
            CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, new DispatchedHandler(() =>
            {
                ElreTro.ResourcesStore resources = new ElreTro.ResourcesStore();
                // An empty store or an unknown id leaves the tile exactly as it was.
                if( resources.Count() == 0 ) {
                    return;
                }

                ElreTro.ResourceItem ri = resources.getItemByFileId(this.ResourceId);
                if (ri == null)
                {
                    return;
                }

                // Pending is checked first. An item that reports both pending and downloading
                // therefore shows the waiting text, while the progress indicator below still turns
                // on.
                if (ri.isPending())
                {
                    SubtitleBlock.Text = "Waiting to Download";
                }
                else if (ri.isDownloading())
                {
                    SubtitleBlock.Text = "Downloading";
                }
                else
                {
                    SubtitleBlock.Text = m_Subtitle;
                }
                this.IsRunning = ri.isDownloading();
                // The icon is rebuilt only when the extension changes. For example, repeated
                // notifications for the same "pdf" item skip creating a new BitmapImage.
                if (ri.m_Extension != m_Extension)
                {
                    m_Extension = ri.m_Extension;
                    // Ids whose first character is 'c' get the icon for CategoryIconId, and all
                    // other ids get the icon for the extension.
                    if (this.m_ResourceId[0] == 'c')
                    {
                        BitmapImage bitmapImage = new BitmapImage();
                        bitmapImage.UriSource = new Uri(ElreTro.LocalInboxService.GetResourceIconForCategory(m_CategoryIconId));
                        this.IconImageSource = bitmapImage;
                    }
                    else
                    {
                        BitmapImage bitmapImage = new BitmapImage();
                        bitmapImage.UriSource = new Uri(ElreTro.LocalInboxService.GetResourceIconForExtension(m_Extension));
                        this.IconImageSource = bitmapImage;
                    }
                }
            }));
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ElreTro.LocalInboxService.Instance.InboxStatusChanged -= this.InboxStatusChanged;
        }
    }
}
