/*
 * Declares an empty public class with only a parameterless constructor and no other members.
 */
using Windows.Graphics.Imaging;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Controls;
using Windows.Storage.Streams;
using Windows.UI.Xaml;

namespace ElreTro
{
    public class PhotoResult
    {
        public PhotoResult()
        {
        }

    }
}
