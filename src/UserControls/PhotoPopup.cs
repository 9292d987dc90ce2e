using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using ElreTro;

namespace UserControls
{
    public sealed partial class PhotoPopup : UserControl
    {
        private int m_ViewingIndex = 0;
        private PhotoControl m_PhotoControl = null;

		public PhotoPopup()
        {
            this.InitializeComponent();

            this.ShowImage(m_ViewingIndex);
        }

		public PhotoPopup(string Title, PhotoControl FormPhotoControl, bool bGetDrawing)
		{
			this.InitializeComponent();

			this.TheTitle.Text = ElreTro.StringUtils.removeTrailingColon(Title);
			m_PhotoControl = FormPhotoControl;

            // no paging needed when there is only one photo
			int count = m_PhotoControl.GetImageCount();
			if (count < 2)
			{
				this.LeftButton.Visibility = Visibility.Collapsed;
				this.RightButton.Visibility = Visibility.Collapsed;
			}

			// Open on the photo the form is showing. ShowImage clamps the index if it is out of
			// range.
			this.ShowImage(m_PhotoControl.GetVisibleIndex());
		}

        private void Grid_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Mark the tap handled so it stops here once the popup is closed.
            e.Handled = true;

            // the top element of the usercontrol is the popup. Hide it (close it)
            if (this.Parent is Popup)
            {
                Popup ThePopup = (Popup)this.Parent;
                ThePopup.IsOpen = false;
            }
        }

        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            // the top element of the usercontrol is the popup. Hide it (close it)
            if (this.Parent is Popup)
            {
                Popup ThePopup = (Popup)this.Parent;
                ThePopup.IsOpen = false;
            }
        }

        private void Left_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // wrap around to the last photo
            m_ViewingIndex--;
            if (m_ViewingIndex < 0)
            {
                // With 3 photos, stepping left from index 0 gives -1, which wraps to 2.
                m_ViewingIndex = m_PhotoControl.GetImageCount() - 1;
            }
            this.ShowImage(m_ViewingIndex);
        }

        private void Right_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // wrap around to the first photo
            m_ViewingIndex++;
            if (m_ViewingIndex >= m_PhotoControl.GetImageCount())
            {
                // With 3 photos, stepping right from index 2 gives 3, which wraps to 0.
                m_ViewingIndex = 0;
            }
            this.ShowImage(m_ViewingIndex);
        }

        private void ShowImage(int Index)
        {
            this.PhotoContainer.Children.Clear();

            // A popup made without a photo control has no photos to show.
            int count = (m_PhotoControl == null) ? 0 : m_PhotoControl.GetImageCount();
            // Hidden while no photo is shown, so there is nothing to delete.
            this.TrashButton.Visibility = Visibility.Collapsed;
            if (count == 0)
            {
                return;
            }
            this.TrashButton.Visibility = Visibility.Visible;

            // keep the index within the available photos
            if (Index < 0)
            {
                Index = 0;
            }
            else if (Index >= count)
            {
                Index = count - 1;
            }
            // Store the clamped index so paging and delete act on the photo actually shown.
            m_ViewingIndex = Index;

            Image FormImage = m_PhotoControl.GetImage(Index);
            // A XAML element can have only one parent, so a new Image shares the form's image
            // source instead of moving the form's own element into this popup.
            Image ShownImage = new Image();
            ShownImage.Source = FormImage.Source;
            this.PhotoContainer.Children.Add(ShownImage);
        }

        private void DeleteVisibleImage()
        {
            int count = m_PhotoControl.GetImageCount();
            // Bounds check, because m_ViewingIndex may be stale if the form's photo list changed.
            if (count > 0 && m_ViewingIndex < count)
            {
                m_PhotoControl.RemovePhotoAt(m_ViewingIndex);
                // Showing the same index after removal moves to the photo that followed the
                // deleted one. When the last photo was deleted, ShowImage clamps back, e.g.
                // deleting index 2 of 3 leaves count 2 and shows index 1. When none remain, the
                // container stays empty.
                this.ShowImage(m_ViewingIndex);
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The photo is deleted only once the confirmation's Yes is clicked.
            this.ConfirmationBox.Visibility = Visibility.Visible;
        }

        private void DismissConfirmation_Tapped(object sender, TappedRoutedEventArgs e)
        {
            this.ConfirmationBox.Visibility = Visibility.Collapsed;
        }

        private void DeleteYes_Click(object sender, RoutedEventArgs e)
        {
            this.ConfirmationBox.Visibility = Visibility.Collapsed;
            this.DeleteVisibleImage();
        }

        private void DeleteNo_Click(object sender, RoutedEventArgs e)
        {
            this.ConfirmationBox.Visibility = Visibility.Collapsed;
        }

        private void PopupBorder_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // keep taps inside the popup from closing it
            e.Handled = true;
        }
    }
}
