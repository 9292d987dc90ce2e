/*
 * A text entry whose parts TextEntryControl finds by name in this XAML.
 */
namespace UserControls
{
    public sealed partial class NumericTextControl : TextEntryControl
    {
        public NumericTextControl()
        {
            this.InitializeComponent();
        }
    }
}
