using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;


namespace ElreTro
{
    //
    // Summary:
    //     Allows a template to be selected by an application.
    public class TileTemplateSelector : DataTemplateSelector
    {
        //
        // Summary:
        //     Gets or sets the normal template for the selected Airmen to Airmen.
        //
        // Returns:
        //     The News style.
        public DataTemplate NewsTemplate { get; set; }
        //
        // Summary:
        //     Gets or sets the normal template for the Links.
        //
        // Returns:
        //     The Standard style.
        public DataTemplate StandardTemplate { get; set; }
        //
        // Summary:
        //     Gets or sets the normal template for the Forms.
        //
        // Returns:
        //     The Form style.
        public DataTemplate ItemTemplate { get; set; }
        //
        // Summary:
        //     Gets or sets the normal template for the Local Resources.
        //
        // Returns:
        //     The Local Resource style.
        public DataTemplate LocalResourceTemplate { get; set; }
        //
        // Summary:
        //     Gets or sets the normal template for the Local Resources when the URL is not specified.
        //
        // Returns:
        //     The No Local Resource style.
        public DataTemplate NoLocalResourceTemplate { get; set; }
        public DataTemplate ResourceTemplate { get; set; }
        //
        // Summary:
        //     Gets or sets the normal template for the spacing.
        //
        // Returns:
        //     The Spacing style.
        public DataTemplate SpacingTemplate { get; set; }

        //
        // Summary:
        //     When overridden in a derived class, returns a template based on custom logic.
        //
        // Parameters:
        //   item:
        //     The data content.
        //
        //   container:
        //     The element to which the template is applied.
        //
        // Returns:
        //     Returns the applicable Windows.UI.Xaml.DataTemplate; otherwise, the spacing template.
        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            // Assumes the window content is a Frame; if it is not, rootFrame is null and the next
            // line throws.
            var rootFrame = Window.Current.Content as Frame;
            var mainPage = rootFrame.Content as Page;

            // Until the frame shows a Page, or for a null item, every item gets the spacing
            // template.
            if (item != null && mainPage != null)
            {
                // Exact type comparison, so a subclass of any of these item types falls through to
                // the spacing template.
                if (item.GetType() == typeof(Data.NewsDataItem)) return this.NewsTemplate;
                // ResourceDataItem maps to StandardTemplate; ResourceTemplate is never returned
                // here.
                if (item.GetType() == typeof(Data.ResourceDataItem)) return this.StandardTemplate;
                if (item.GetType() == typeof(Data.FormDataItem)) return this.ItemTemplate;
                if (item.GetType() == typeof(Data.LocalResourceDataItem)) return this.LocalResourceTemplate;
                if (item.GetType() == typeof(Data.NoLocalResourceDataItem)) return this.NoLocalResourceTemplate;
                // Any item type not listed above is drawn with the spacing template.
                return this.SpacingTemplate;
            }
            return this.SpacingTemplate;
        }
    }
}
