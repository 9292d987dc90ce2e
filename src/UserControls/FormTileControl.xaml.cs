using System;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media.Imaging;

namespace UserControls
{
    /// <summary>
    /// A tile of a form list: the form it opens, and the title, description and task that the
    /// list entry gives it.
    /// </summary>
    public sealed partial class FormTileControl : UserControl
    {
        public FormTileControl(string Title, long FormId, string ForceTitle, string ForceDescription, string TaskId, string ImageSource)
        {
            this.InitializeComponent();
            this.TileTitle.Text = Title;
            this.FormId = FormId;
            this.ForceTitle = ForceTitle;
            this.ForceDescription = ForceDescription;
            this.TaskId = TaskId;
            if (!string.IsNullOrEmpty(ImageSource))
                this.TileImage.Source = new BitmapImage(new Uri(ImageSource));
        }

        public long FormId { get; private set; }
        public string ForceTitle { get; private set; }
        public string ForceDescription { get; private set; }
        public string TaskId { get; private set; }
    }
}
