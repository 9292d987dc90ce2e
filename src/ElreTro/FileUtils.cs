/*
 * Wraps Windows storage calls on the app's local folder to test whether a file exists, read its
 * size, delete it, and copy one storage file over another. LocalFileExists, LocalFileSize and
 * DeleteLocalFile block on the asynchronous storage API with Wait, while CopyFileContents and
 * LocalFileExistsAsync await it. Every method turns an exception into a fallback result (false or
 * 0) rather than passing it to the caller. The methods share no state and need no call order.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media.Imaging;

using Windows.Storage;
using Windows.Storage.FileProperties;

namespace ElreTro
{
    class FileUtils
    {
        /// <summary>
        /// Test to see if a local file downloaded from the network exists
        /// </summary>
        public static bool LocalFileExists(string Filename)
        {
            try
            {
                // Existence is judged only by whether the lookup throws, so any exception, not
                // just a missing file, yields false.
                ApplicationData.Current.LocalFolder.GetFileAsync(Filename).AsTask().Wait();
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static async Task<bool> CopyFileContents(StorageFile Input, StorageFile Output)
        {
            try
            {
                // The copy goes into the folder holding Output, under Output's name, so Output is
                // used only for its path and name.
                string FolderPath = Path.GetDirectoryName(Output.Path);
                StorageFolder TempFolder = null;
                try
                {
                    TempFolder = await StorageFolder.GetFolderFromPathAsync(FolderPath);

                }
                catch
                {
                    // A destination folder that can't be opened yields false before any copy is
                    // attempted.
                    return false;
                }


                if (TempFolder != null)
                {
                    // ReplaceExisting overwrites a file already at the destination instead of
                    // failing.
                    await Input.CopyAsync(TempFolder, Output.Name, NameCollisionOption.ReplaceExisting);
                }

                return true;
            }
            catch
            {
                // Any failure during the copy also yields false.
                return false;
            }
        }

        public static async Task<bool> LocalFileExistsAsync(string Filename)
        {
            try
            {
                // Same rule as LocalFileExists, but the caller awaits instead of blocking.
                await ApplicationData.Current.LocalFolder.GetFileAsync(Filename);

            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Find the size of a file on the local disk
        /// </summary>
        /// <param name="Filename">The name of the file</param>
        public static long LocalFileSize(string Filename)
        {
            long lSize = 0;
            try
            {
                // The size comes from the file's basic properties; a missing file and an empty
                // file both return 0, so the result can't tell them apart.
                var file = ApplicationData.Current.LocalFolder.GetFileAsync(Filename);
                file.AsTask().Wait();
                StorageFile tempFile = file.GetResults();
                var result = tempFile.GetBasicPropertiesAsync();
                result.AsTask().Wait();
                lSize = (long)result.GetResults().Size;
            }
            catch
            {
                return 0;
            }

            return lSize;
        }

        /// <summary>
        /// Delete a file on the local disk
        /// </summary>
        /// <param name="Filename">The name of the file</param>
        public static bool DeleteLocalFile(string Filename)
        {
            try
            {
                var file = ApplicationData.Current.LocalFolder.GetFileAsync(Filename);
                file.AsTask().Wait();

                StorageFile tempFile = file.GetResults();
                // Deletion reports false on any failure, including a file that doesn't exist.
                var result = tempFile.DeleteAsync();
                result.AsTask().Wait();
            }
            catch
            {
                return false;
            }
            return true;
        }

    }
}
