/*
 * Registers a file browser field with the WinRT field set but builds no control for it, so every
 * UI and state hook does nothing.
 */
using Windows.UI.Xaml;

namespace ElreTro
{
    public class WinRTFileBrowserElreTroField : FileBrowserElreTroField, WinRTElreTroField 
    {
        public void restoreState(Bundle savedInstanceState)
        {
        }

        public void saveState(Bundle outState)
        {
        }

        public void detachFromVisualParent()
        {
        }

        /// <summary>
        /// No view is ever produced for this field type.
        /// </summary>
        public FrameworkElement getView(bool bFillColumn)
        {
            return null;
        }

        public WinRTFileBrowserElreTroField(long iTemplateId, long iId, string sPrompt)
			: base(iTemplateId, iId, sPrompt)
        {
        }
    }
}
