/*
 * A XAML user control that collects images for one field from the camera, the file picker or a
 * drawing page, and shows them one at a time with left and right arrows. Each source file first
 * goes through m_ImageField.ProcessCapturedPhoto. Only the file that call returns is decoded into
 * a BitmapImage, wrapped in an Image, appended to m_ImageList and displayed. SetFieldInformation
 * must run before any capture, pick or drawing, because those paths call m_ImageField. After adds
 * and removes, the FieldChanged callback decides whether the required marker is dimmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;
using ElreTro;
using Windows.Media.Capture;
using Windows.Storage;
using Windows.UI.Xaml.Media.Imaging;
using Windows.Storage.Pickers;
using Windows.System;
using Windows.UI.Popups;
using Windows.UI;

namespace UserControls
{
	public partial class PhotoControl : UserControl
	{
		/// <summary>
		/// Processes each captured or picked file and drops removed photos; it is null until
		/// SetFieldInformation assigns it.
		/// </summary>
		private WinRTPhotoElreTroField m_ImageField;
		/// <summary>
		/// Chooses signature mode over photo mode; it drives which placeholder and buttons appear.
		/// </summary>
		bool m_bGetDrawing = false;
		List<Image> m_ImageList = new List<Image>();
		/// <summary>
		/// Index of the displayed image; it stays -1 until ShowImage first runs.
		/// </summary>
		int m_ViewingImage = -1;

		public PhotoControl()
		{
			this.InitializeComponent();

			// m_bGetDrawing is still false here, so the photo placeholder is the one shown.
			this.ShowPlaceholder(true);
		}

		void ShowPlaceholder(bool bShow)
		{
			// At most one placeholder is visible: the mode picks which one and bShow decides
			// whether it shows. For example, m_bGetDrawing true with bShow true collapses the
			// photo placeholder and shows the signature one.
			PhotoPlaceholder.Visibility =  m_bGetDrawing ? Visibility.Collapsed : bShow ? Visibility.Visible : Visibility.Collapsed;
			SignaturePlaceholder.Visibility = !m_bGetDrawing ? Visibility.Collapsed : bShow ? Visibility.Visible : Visibility.Collapsed;
		}
		public string Prompt
		{
			get
			{
				return PromptControl.Text;
			}
			set
			{
				PromptControl.Text = value;
				PromptControl.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
			}

		}

		public bool Required
		{
			set
			{
				// Only the marker's visibility changes; the value is not stored.
				RequiredMarker.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
			}

			get
			{
				return false;
			}
		}

		public bool RequiredDone
		{
			set
			{
				// A value of 0.5 dims the marker once the field counts as done.
				RequiredMarker.Opacity = value ? 0.5 : 1;
			}

			get
			{
				return false;
			}
		}

		public string Text
		{
			set
			{

			}

			get
			{
				return null;
			}
		}
		/// <summary>
		/// The value it returns is copied into RequiredDone after each add or remove.
		/// </summary>
		public Func<bool> FieldChanged;
		void UpdateFieldChanged()
		{
			if (FieldChanged != null)
			{
				bool ok = FieldChanged();
				RequiredDone = ok;
			}
		}

		/// <summary>
		/// The same index is removed from both lists so they stay aligned. ShowImage then clamps
		/// the current index: viewing index 2 of 3 and removing index 2 leaves 2 images, so the
		/// index becomes 1.
		/// </summary>
		public void RemovePhotoAt(int Index)
		{
			m_ImageList.RemoveAt(Index);
			m_ImageField.RemovePhotoAtIndex(Index);
			ShowImage(m_ViewingImage);
			UpdateFieldChanged();
		}

		/// <summary>
		/// Drawing mode hides the photo and pick buttons. Photo mode hides the signature button,
		/// and hides the pick button too unless picking is allowed.
		/// </summary>
		public void SetFieldInformation(WinRTPhotoElreTroField ImageField, bool bGetDrawing, bool bAllowPick)
		{
			m_ImageField = ImageField;
			m_bGetDrawing = bGetDrawing;
			if (bGetDrawing)
			{
				PhotoButton.Visibility = Visibility.Collapsed;
				PickButton.Visibility = Visibility.Collapsed;
			}
			else
			{
				SignatureButton.Visibility = Visibility.Collapsed;
				if (!bAllowPick)
				{
					PickButton.Visibility = Visibility.Collapsed;
				}
			}

			this.ShowPlaceholder(m_ImageList.Count == 0);
		}

		/// <summary>
		/// Tags the file as a drawing; a null result from processing adds nothing.
		/// </summary>
		public async void ProcessDrawing(StorageFile file)
		{
			var NavFile = await m_ImageField.ProcessCapturedPhoto(file, PictureElreTroField.PictureSource.drawing);

			if (NavFile != null)
			{
				AddImageToList(NavFile);
			}
		}

		async void CapturePhoto()
		{
			var dialog = new CameraCaptureUI();

			// The result is null when the user cancels the camera, so nothing is processed.
			var file = await dialog.CaptureFileAsync(CameraCaptureUIMode.Photo);

			if (file != null)
			{
				var NavFile = await m_ImageField.ProcessCapturedPhoto(file, PictureElreTroField.PictureSource.camera);

				if (NavFile != null)
				{
					AddImageToList(NavFile);
				}
			}
		}

		/// <summary>
		/// Resets only the on-screen images and arrows; m_ImageField and m_ViewingImage are left
		/// unchanged.
		/// </summary>
		public void Clear()
		{
			PreviewPanel.Children.Clear();
			m_ImageList.Clear();
			LeftArrow.Visibility = Visibility.Collapsed;
			RightArrow.Visibility = Visibility.Collapsed;
			this.ShowPlaceholder(true);
		}

		private void TakeButton_Click(object sender, RoutedEventArgs e)
		{
			this.CapturePhoto();
		}

		void ShowImage(int Index)
		{
			// Clamps into the range 0 to Count-1. With an empty list nothing is indexed, because
			// the Count check below shows the placeholder instead.
			if (Index < 0)
				Index = 0;
			else if (Index >= m_ImageList.Count)
				Index = m_ImageList.Count - 1;

			m_ViewingImage = Index;
			// The panel holds at most one Image at a time, and the arrows appear only when there
			// is more than one.
			PreviewPanel.Children.Clear();
			LeftArrow.Visibility = Visibility.Collapsed;
			RightArrow.Visibility = Visibility.Collapsed;
			if (m_ImageList.Count == 0)
			{
				ShowPlaceholder(true);
			}
			else
			{
				ShowPlaceholder(false);
				PreviewPanel.Children.Add(m_ImageList[Index]);
				if (m_ImageList.Count > 1)
				{
					LeftArrow.Visibility = Visibility.Visible;
					RightArrow.Visibility = Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// Returns null for an empty list; otherwise Index is not range-checked.
		/// </summary>
		public Image GetImage(int Index)
		{
			if (m_ImageList == null || m_ImageList.Count == 0)
				return null;
			return m_ImageList[Index];
		}

		public int GetImageCount()
		{
			if (m_ImageList == null)
			{
				return 0;
			}
			return m_ImageList.Count;
		}

		/// <summary>
		/// Callers do not await this, so the image appears after they have moved on. The finally
		/// block disposes the stream even if decoding throws.
		/// </summary>
		public async void AddImageToList(StorageFile file)
		{
			var imageStream = await file.OpenAsync(Windows.Storage.FileAccessMode.Read);
			try
			{
				var image = new BitmapImage();
				await image.SetSourceAsync(imageStream);
				var uiImage = new Image();
				uiImage.Source = image;
				uiImage.Margin = new Thickness(4);
				m_ImageList.Add(uiImage);
				ShowImage(m_ImageList.Count - 1);
			}
			finally
			{
				if (imageStream != null)
				{
					imageStream.Dispose();
				}
			}
			ShowPlaceholder(false);
			UpdateFieldChanged();
		}

		/// <summary>
		/// Processes every picked file and collects the ones whose processing returned null. If any
		/// failed, it asks the user; choosing Try Again reprocesses only those failures, and any
		/// other choice ends the loop.
		/// </summary>
		private async void PickButton_Click(object sender, RoutedEventArgs e)
		{
			var picker = new FileOpenPicker();
			picker.SuggestedStartLocation = PickerLocationId.Desktop;
			picker.ViewMode = PickerViewMode.Thumbnail;
			picker.FileTypeFilter.Clear();
			picker.FileTypeFilter.Add(".bmp");
			picker.FileTypeFilter.Add(".png");
			picker.FileTypeFilter.Add(".jpeg");
			picker.FileTypeFilter.Add(".jpg");
			// Shows the wait popup through the dispatcher; the returned operation is not awaited.
			var r = Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
			{
				(App.Current as App).ShowWaitPopup("Processing Photos...");
			});
			// Cancelling the picker gives an empty list, so the loop just hides the popup and
			// exits.
			IReadOnlyList<StorageFile> FilesToProcess = await picker.PickMultipleFilesAsync();
			// Keeps the first selection's count across retries, so the wording compares failures
			// to the original batch. For example, 5 picked with 2 failing offers "Skip These
			// Files". If 1 of those then fails again, the message names that file and offers "Skip
			// This File".
			int i = FilesToProcess.Count;
			while (true)
			{
				List<StorageFile> FilesWithErrors = new List<StorageFile>();
				foreach(StorageFile file in FilesToProcess)
				{
					var NavFile = await m_ImageField.ProcessCapturedPhoto(file, PictureElreTroField.PictureSource.file);

					if (NavFile != null)
					{
						AddImageToList(NavFile);
					}
					else
					{
						FilesWithErrors.Add(file);                        
					}
				}
				(App.Current as App).HideWaitPopup();
				if (FilesWithErrors.Count > 0)
				{
					string Message;
					string Explanation;
					string CancelPhrase = "Cancel";
					// Only one file was selected, so the cancel choice stays "Cancel".
					if (i == 1)
					{
						Message = "Failed to Process " + Path.GetFileName(FilesWithErrors[0].Name);
						Explanation = "Sorry, we had a problem attaching your photo. Please use the Try Again button when using Cloud-based or other network files. If this fails, download the file separately, and then attach the file from your local drive. If you are still having a problem with the file, it may be unusable due to file corruption, file type, drive failure, or other similar problem.";
					}
					else if (FilesWithErrors.Count == 1)
					{
						Message = "Failed to Process " + Path.GetFileName(FilesWithErrors[0].Name);
						Explanation = "Sorry, we had a problem attaching your photo. Please use the Try Again button when using Cloud-based or other network files. If this fails, download the file separately, and then attach the file from your local drive. If you are still having a problem with the file, it may be unusable due to file corruption, file type, drive failure, or other similar problem.";
						CancelPhrase = "Skip This File";
					}
					else
					{
						Message = "Failed to Process Photos";
						// If every selected file failed, there is nothing to skip, so the choice
						// is "Cancel".
						if (FilesWithErrors.Count == i)
						{
							Explanation = "Sorry, we had a problem attaching your photos. Please use the Try Again button when using Cloud-based or other network files. If this fails, download the files separately, and then attach the files from your local drive. If you are still having a problem with the files, they may be unusable due to file corruption, file type, drive failure, or other similar problem.";
							CancelPhrase = "Cancel";
						}
						else
						{
							Explanation = "Sorry, we had a problem attaching some your photos. Please use the Try Again button when using Cloud-based or other network files. If this fails, download the files separately, and then attach the files from your local drive. If you are still having a problem with the files, they may be unusable due to file corruption, file type, drive failure, or other similar problem.";
							CancelPhrase = "Skip These Files";
						}
					}
					string title = Message;
					string content = Explanation;
					List<string> commands = new List<string>();
					commands.Add("Try Again");
					commands.Add(CancelPhrase);

					// Returns the index of the chosen command; 0 is "Try Again".
					int retvalue = await MessageBox.Show(title, content, commands);
					if (retvalue == 0)
					{
						FilesToProcess = FilesWithErrors;
						continue;
					}
				}
				break;
			}
		}

		private void GetButton_Click(object sender, RoutedEventArgs e)
		{
			Frame rootFrame = Window.Current.Content as Frame;
			// This control is passed as the navigation parameter to DrawingPage.
			rootFrame.Navigate(typeof(DrawingPage), this);

		}

		private void Right_Tapped(object sender, RoutedEventArgs e)
		{
			// Wraps from the last image back to the first.
			m_ViewingImage++;
			if (m_ViewingImage >= m_ImageList.Count)
				m_ViewingImage = 0;
			this.ShowImage(m_ViewingImage);
		}

		private void Left_Tapped(object sender, RoutedEventArgs e)
		{
			// Wraps from the first image to the last; on an empty list this yields -1, which
			// ShowImage then clamps.
			m_ViewingImage--;
			if (m_ViewingImage < 0)
				m_ViewingImage = m_ImageList.Count-1;
			this.ShowImage(m_ViewingImage);
		}

		public int GetVisibleIndex()
		{
			// This can be -1 before any image has been shown.
			return m_ViewingImage;
		}

		private void PreviewPanel_Tapped(object sender, TappedRoutedEventArgs e)
		{
			(App.Current as App).ShowPhotoBox(m_ImageField.getPrompt(), this, m_bGetDrawing);
		}


	}
}
