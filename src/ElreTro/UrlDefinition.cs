namespace ElreTro
{
    /**
     * Defines an URL link, includes the UrlString and the title to display on the UI
     */
    public class UrlDefinition
    {
        /**
         * The title that should be displayed in Ui
         */
        public string m_sTitle { get; set; }

        /**
         * The URL that should be followed if the link is clicked
         */
        public string m_sUrl { get; set; }

        /**
         * Constructor
         */
        public UrlDefinition(string sTitle, string sUrl)
        {
            // Both values are stored as given, nulls included.
            m_sTitle = sTitle;
            m_sUrl = sUrl;
        }
    }
}
