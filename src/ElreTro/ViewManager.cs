/*
 * Keeps a reference to a form page group, plus a column count and a required-mark flag, all set at
 * construction. Clear removes every entry from the group's Items collection.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Media;
using ElreTro.Data;

namespace ElreTro
{
    public class ViewManager
    {
        /**
         * The panel used to add views to
         */
        private ElreTro.Data.FormPageGroup ContentPanel;
        private bool bShowRequiredMark;
        /// <summary>
        /// The initializer value 1 is replaced by whatever the constructor receives, including zero
        /// or negative counts.
        /// </summary>
        private int ColumnCount = 1;


        /**
         * Constructor.  Takes a reference to the panel to work with
         */
        public ViewManager(ElreTro.Data.FormPageGroup ContentPanel, int ColumnCount, bool bShowRequiredMark)
        {
            this.ContentPanel = ContentPanel;
            this.ColumnCount = ColumnCount;
            this.bShowRequiredMark = bShowRequiredMark;
        }

        public void Clear()
        {
            // Throws NullReferenceException if the constructor was given a null group.
            ContentPanel.Items.Clear();
        }

        private void AddElement(FrameworkElement Element)
        {
        }

        public void ShowHideField(int StartRow, int EndRow, bool bShow)
        {
        }

        public void AddFieldToView(FrameworkElement View, ElreTroField Field, string LayoutType)
        {
        }
    }
}
