/*
 * Shows an image field with a prompt, a required marker and a progress indicator. The image comes
 * either from a URI given directly as LocalPath or from a ResourceId looked up in the resources
 * store. For a ResourceId, the control listens to the local inbox service's status changes and
 * checks the item again on each one. Once the item is downloaded, it shows the file from app local
 * data and stops listening. When a bitmap opens, its stretch mode is chosen by comparing its pixel
 * width with the panel width.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

// The User Control item template is documented at http://go.microsoft.com/fwlink/?LinkId=234236

namespace UserControls
{
	public sealed partial class ImageControl : UserControl
	{
		public RoutedEventHandler OnClick = null;

		public ImageControl()
		{
			this.InitializeComponent();
		}


		public string Prompt
		{
			get
			{
				return this.PromptControl.Text;
			}
			set
			{
				this.PromptControl.Text = value;
				this.PromptControl.Visibility = String.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
			}
		}

		public bool Required
		{
			get
			{
				return false;
			}
			set
			{
				this.RequiredMarker.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		public bool RequiredDone
		{
			get
			{
				return false;
			}
			set
			{
				this.RequiredMarker.Opacity = value ? 0.5 : 1.0;
			}
		}

		public string LocalPath
		{
			get
			{
				return "";
			}
			set
			{
				// A null or empty path leaves the current image and indicator unchanged.
				if (String.IsNullOrEmpty(value))
					return;
				
				TheProgressControl.Visibility = Visibility.Collapsed;
				TheImage.Visibility = Visibility.Visible;
				// Kept in a field so that the stretch handlers can read its pixel width.
				bitmapImage = new Windows.UI.Xaml.Media.Imaging.BitmapImage();
				bitmapImage.UriSource = new Uri(value);
				bitmapImage.ImageOpened += bitmapImage_ImageOpened;
				TheImage.Source = bitmapImage;
			}

		}

		private string m_ResourceId = null;

		public string ResourceId
		{
			get
			{
				return m_ResourceId;
			}
			set
			{
				if (String.IsNullOrEmpty(value))
					return;

				m_ResourceId = value;

				ElreTro.ResourcesStore store = new ElreTro.ResourcesStore();

				// An empty store cannot hold the item, so the progress indicator and the image are
				// both hidden and no subscription is made.
				if (store.Count() == 0)
				{
					Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
								 delegate ()
								 {
									 this.TheProgressControl.Visibility = Visibility.Collapsed;
									 this.TheImage.Visibility = Visibility.Collapsed;
								 });

					return;
				};
				
				// Removing the handler before adding it keeps a single subscription when
				// ResourceId is set more than once. The direct call handles an item that is
				// already in the store.
				ElreTro.LocalInboxService.Instance.InboxStatusChanged -= InboxStatusChanged;

				InboxStatusChanged(null);

				ElreTro.LocalInboxService.Instance.InboxStatusChanged += InboxStatusChanged;

				return;
			}
		}

		private void InboxStatusChanged(string Message)
		{
			ElreTro.ResourcesStore store = new ElreTro.ResourcesStore();

			if (store.Count() == 0)
			{
				return;
			};

			store.GetAll();

			ElreTro.ResourceItem item = store.getItemByFileId(m_ResourceId);

			if (item != null)
			{
				// Visibility and image changes are run on the main view's dispatcher.
				Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
				 delegate ()
				 {
					 // A pending or downloading item shows the progress indicator. The handler
					 // stays subscribed, so a later status change can show the image.
					 if (item.isDownloading() || item.isPending())
					 {
						 this.TheProgressControl.Visibility = Visibility.Visible;
						 this.TheImage.Visibility = Visibility.Collapsed;
					 }
					 else
						 if (item.isError())
						 {
							 this.TheProgressControl.Visibility = Visibility.Collapsed;
							 this.TheImage.Visibility = Visibility.Collapsed;
						 }
						 else
						 {
							 this.TheProgressControl.Visibility = Visibility.Collapsed;
							 this.TheImage.Visibility = Visibility.Visible;

							 bitmapImage = new Windows.UI.Xaml.Media.Imaging.BitmapImage();
							 bitmapImage.UriSource = new Uri("ms-appdata:///local/" + item.getFilename());

							 bitmapImage.ImageOpened += bitmapImage_ImageOpened;
							 TheImage.Source = bitmapImage;

							 // Unsubscribes only once the image is shown. An item in the error
							 // state keeps the subscription.
							 ElreTro.LocalInboxService.Instance.InboxStatusChanged -= InboxStatusChanged;
						 }
				 });
			}
		}
		private Windows.UI.Xaml.Media.Imaging.BitmapImage bitmapImage = null;
		public Func<bool> FieldChanged = null;

		private void bitmapImage_ImageOpened(object sender, RoutedEventArgs e)
		{
			// Example: a 1200-pixel-wide bitmap in an 800-wide panel gets UniformToFill, while a
			// 400-wide bitmap gets None and shows at its natural size. A panel width of zero
			// leaves the stretch untouched.
			if (ThePanel.ActualWidth != 0)
			{
				if (bitmapImage.PixelWidth >= ThePanel.ActualWidth)
					TheImage.Stretch = Windows.UI.Xaml.Media.Stretch.UniformToFill;
				else
					TheImage.Stretch = Windows.UI.Xaml.Media.Stretch.None;
			};
		}

		private void TheButton_Click(object sender, RoutedEventArgs e)
		{
			if (OnClick != null)
			{
				OnClick(sender, e);
			};

			if (FieldChanged != null)
			{
				bool ok = FieldChanged();

				this.RequiredDone = ok;
			}
		}

		private void TheImage_Loaded(object sender, RoutedEventArgs e)
		{
			// Makes the same stretch choice on load. It is skipped when there is no bitmap, when
			// its pixel width is still zero, or when the panel has no width.
			if ((bitmapImage != null) && (bitmapImage.PixelWidth != 0) && (ThePanel.ActualWidth != 0))
			{
				if (bitmapImage.PixelWidth >= ThePanel.ActualWidth)
					TheImage.Stretch = Windows.UI.Xaml.Media.Stretch.UniformToFill;
				else
					TheImage.Stretch = Windows.UI.Xaml.Media.Stretch.None;
			};
		}
	}
}
