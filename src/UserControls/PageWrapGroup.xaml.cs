using Windows.UI.Xaml.Controls;

namespace UserControls
{
    /// <summary>
    /// A column of the verify page; the form fills its ContentPanel.
    /// </summary>
    public sealed partial class PageWrapGroup : UserControl
    {
        public PageWrapGroup()
        {
            this.InitializeComponent();
        }
    }
}
