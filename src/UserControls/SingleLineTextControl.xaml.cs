using Windows.UI.Xaml.Controls;

namespace UserControls
{
    public sealed partial class SingleLineTextControl : TextEntryControl
    {
        private bool m_bIsDarkTheme = true;

        public SingleLineTextControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// A light background (as in the repeating sequence popup) gets dark text.
        /// </summary>
        public bool IsDarkTheme
        {
            get { return m_bIsDarkTheme; }
            set
            {
                m_bIsDarkTheme = value;
                this.PromptControl.Foreground = new Windows.UI.Xaml.Media.SolidColorBrush(value ? Windows.UI.Colors.White : Windows.UI.Colors.Black);
            }
        }
    }
}
