using Windows.UI.Xaml.Controls;

namespace ElreTro
{
    //
    // Summary:
    //     Allows a group style to be selected by an application.
    public class ColumnStyleSelector : GroupStyleSelector
    {
        //
        // Summary:
        //     Gets or sets the groupStyle value for this item.
        //
        // Returns:
        //     The groupStyle value.
        public GroupStyle groupStyle { get; set; }
    }
}
