using System;

using Windows.UI.Xaml.Data;

namespace ElreTro
{
    // logic that is applied to each item added as to when these values should be included
    // if the item is a lisbox item.  If the item has no text then it should be ignored
    public class StringToVisibiltyConverter : IValueConverter
    {
        /// <summary>
        /// Only list box items with an empty or null subtitle are collapsed; any other value,
        /// including null, is shown.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is UserControls.MultilineListboxItem)
            {
                UserControls.MultilineListboxItem Item = (UserControls.MultilineListboxItem)value;
                if (String.IsNullOrEmpty(Item.SubTitle))
                {
                    return Windows.UI.Xaml.Visibility.Collapsed;
                }
            }

            return Windows.UI.Xaml.Visibility.Visible;
        }

        // No need to implement converting back on a one-way binding
        public object ConvertBack(object value, Type targetType,
            object parameter, string language)
        {
            // Only one-way bindings may use this converter; a two-way binding would throw here.
            throw new NotImplementedException();
        }
    }
}
