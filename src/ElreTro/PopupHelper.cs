using Windows.UI.Xaml;

namespace ElreTro
{
    /// <summary>
    /// Provides attached properties for working with a Popup, in particular
    /// </summary>
    public class PopupHelper : DependencyObject
    {
        /// <summary>
        /// EnsureVisible property
        /// </summary>
        public static readonly DependencyProperty EnsureVisible =
            DependencyProperty.RegisterAttached(
                "EnsureVisible",
                typeof(bool),
                typeof(PopupHelper),
                new PropertyMetadata(false));

        /// <summary>
        /// Attached property on any UIElement; it defaults to false when never set.
        /// </summary>
        public static void SetEnsureVisible(UIElement element, bool value)
        {
            element.SetValue(EnsureVisible, value);
        }

        /// <summary>
        /// The cast is sound because the property is registered as bool with a bool default.
        /// </summary>
        public static bool GetEnsureVisible(UIElement element)
        {
            return (bool)element.GetValue(EnsureVisible);
        }
    }
}
