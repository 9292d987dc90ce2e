using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Xaml.Media.Imaging;

namespace ElreTro
{
    public class ImageUtils
    {

        /// <summary>
        /// Saves a WriteableBitmap to a file in JPEG format.
        /// </summary>
        public static Task SaveToJPegFile(WriteableBitmap writeableBitmap, StorageFile outputFile)
        {
            return SaveToFile(writeableBitmap, outputFile, BitmapEncoder.JpegEncoderId);
        }

        /// <summary>
        /// Saves a WriteableBitmap to a file in the specified encoding.
        /// </summary>
        public static async Task SaveToFile(WriteableBitmap writeableBitmap, StorageFile outputFile, Guid encoderId)
        {
            var stream = writeableBitmap.PixelBuffer.AsStream();
            // WriteableBitmap stores premultiplied BGRA with 4 bytes per pixel, so a 100x50 bitmap
            // gives 20,000 bytes.
            var pixels = new byte[stream.Length];
            await stream.ReadAsync(pixels, 0, pixels.Length);

            using (var outputStream = await outputFile.OpenAsync(FileAccessMode.ReadWrite))
            {
                // An older, larger image in the file is cut off first.
                outputStream.Size = 0;
                var encoder = await BitmapEncoder.CreateAsync(encoderId, outputStream);
                // The format, alpha mode and dimensions must match the buffer layout, or the
                // encoder misreads the bytes. Both DPI values are fixed at 96.
                encoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied,
                    (uint)writeableBitmap.PixelWidth,
                    (uint)writeableBitmap.PixelHeight, 96, 96, pixels);

                // The encoded image is written to the file stream only when FlushAsync runs.
                await encoder.FlushAsync();
                using (var stm = outputStream.GetOutputStreamAt(0))
                {
                    await stm.FlushAsync();
                }
            }
        }
    }
}
