using Windows.UI.Xaml.Controls;

namespace ElreTro.Common
{
    /// <summary>
    /// The Page that the flyouts and dialogs derive from.
    /// </summary>
    public class LayoutAwarePage : Page
    {
        public LayoutAwarePage()
        {
        }
    }
}
