/*
 * Declares an empty Context class in the ElreTro namespace, with no members or behavior.
 */
using Windows.Data.Xml.Dom;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.Media.Capture;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.Storage.Pickers;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Core;

namespace ElreTro
{
    public class Context
    {
    }
}
