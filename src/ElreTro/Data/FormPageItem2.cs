/*
 * Defines a form page item that passes its id and title to the FormPageItem constructor and then
 * sets RowCount to 2.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace ElreTro.Data
{
    public class FormPageItem2 : FormPageItem
    {
        public FormPageItem2(String uniqueId, String title) : base(uniqueId, title)
        {
            // The base constructor runs first, so this assignment replaces any RowCount the base
            // set.
            RowCount = 2;
        }
    }
}
