/*
 * Opens a file bundled in the installed app package, found by its name, in the system's default
 * app for its file type.
 */
using System;

using Windows.System;
using Windows.Storage;

namespace ElreTro
{
    public class BundledFileLauncher
    {
        public async static void OpenPDF(string FileName)
        {
            StorageFile file = await Windows.ApplicationModel.Package.Current.InstalledLocation.GetFileAsync(FileName);
            if (file != null)
            {
                LauncherOptions options = new LauncherOptions();
                // Without the picker, the file goes straight to the default app and the user is
                // not asked to choose one.
                options.DisplayApplicationPicker = false;

                // Launch the retrieved file
                await Windows.System.Launcher.LaunchFileAsync(file, options);
            }
        }
    }
}
