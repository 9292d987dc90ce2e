/*
 * Lets the user draw with a pointer on a canvas and saves the drawing as a PNG for the
 * PhotoControl passed as the navigation parameter. Each press starts a new black polyline, each
 * move extends the stroke in progress, and a release ends it. Save renders the canvas to pixels
 * and encodes them to a uniquely named temporary file. It then navigates back and hands the file
 * over.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using ElreTro.Common;
using UserControls;
using Windows.Graphics.Display;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Shapes;
using Windows.UI.Xaml.Navigation;

namespace ElreTro
{
    /// <summary>
    /// The user signs on the canvas, each stroke a line on the white area, so that the captured
    /// image holds it; Save hands the drawing, as an image file, back to the
    /// PhotoControl that opened the page.
    /// </summary>
    public sealed partial class DrawingPage : LayoutAwarePage
    {
        private PhotoControl m_PhotoControl;
        private Polyline m_Stroke;

        public DrawingPage()
        {
            this.InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Any other parameter leaves the field null, and Save then writes the file without
            // handing it on.
            m_PhotoControl = e.Parameter as PhotoControl;
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            // Removes every stroke drawn so far.
            DrawingArea.Children.Clear();
        }

        private void DrawingArea_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            // Capturing the pointer keeps move and release events coming to the canvas when the
            // pointer leaves it in the middle of a stroke.
            DrawingArea.CapturePointer(e.Pointer);
            m_Stroke = new Polyline() { Stroke = new SolidColorBrush(Colors.Black), StrokeThickness = 3 };
            m_Stroke.Points.Add(e.GetCurrentPoint(DrawingArea).Position);
            DrawingArea.Children.Add(m_Stroke);
        }

        private void DrawingArea_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            // A move with no stroke in progress, such as a hover before any press, adds nothing.
            if (m_Stroke != null)
                m_Stroke.Points.Add(e.GetCurrentPoint(DrawingArea).Position);
        }

        private void DrawingArea_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            m_Stroke = null;
            DrawingArea.ReleasePointerCapture(e.Pointer);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Frame.GoBack();
        }

        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            RenderTargetBitmap bitmap = new RenderTargetBitmap();
            await bitmap.RenderAsync(DrawingArea);
            IBuffer pixels = await bitmap.GetPixelsAsync();

            // GenerateUniqueName gives each save its own file, so an earlier drawing that is still
            // in use is not overwritten.
            StorageFile file = await ApplicationData.Current.TemporaryFolder.CreateFileAsync("signature.png", CreationCollisionOption.GenerateUniqueName);
            using (IRandomAccessStream stream = await file.OpenAsync(FileAccessMode.ReadWrite))
            {
                BitmapEncoder encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, stream);
                float dpi = DisplayInformation.GetForCurrentView().LogicalDpi;
                // The rendered pixels are premultiplied BGRA, so the encoder is told that format;
                // the view's logical DPI is written as both the horizontal and the vertical
                // resolution.
                encoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied, (uint)bitmap.PixelWidth, (uint)bitmap.PixelHeight, dpi, dpi, pixels.ToArray());
                await encoder.FlushAsync();
            }

            Frame.GoBack();
            if (m_PhotoControl != null)
            {
                m_PhotoControl.ProcessDrawing(file);
            }
        }
    }
}
