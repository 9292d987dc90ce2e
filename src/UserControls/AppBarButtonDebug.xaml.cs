/*
 * A user control whose code-behind only loads its XAML-defined content and adds no logic of its
 * own.
 */
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;

namespace UserControls
{
    public partial class AppBarButtonDebug : Windows.UI.Xaml.Controls.UserControl
    {
        public AppBarButtonDebug()
        {
            // Builds the element tree declared in the paired XAML file.
            this.InitializeComponent();
        }
    }
}
