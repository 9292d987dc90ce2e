/*
 * Saves the navigation state of one registered frame to a text file in the app's local folder, and
 * sets it back on that frame. RegisterFrame must run before SaveAsync or RestoreAsync can act,
 * because both use the static frame field.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.UI.Xaml.Controls;

namespace ElreTro.Common
{
    /// <summary>
    /// Keeps the registered frame's navigation state across a suspension, in a file of the
    /// local folder.
    /// </summary>
    internal sealed class SuspensionManager
    {
        private const string StateFileName = "_sessionState.txt";
        private static Frame m_Frame;

        public static void RegisterFrame(Frame frame, string sessionStateKey)
        {
            m_Frame = frame;
        }

        public static async Task SaveAsync()
        {
            if (m_Frame == null)
                return;
            string state;
            try
            {
                state = m_Frame.GetNavigationState();
            }
            catch (Exception)
            {
                // A page was given a parameter that can't be serialized; nothing is kept.
                state = "";
            }
            // ReplaceExisting keeps a single state file, so a restore reads only the latest save,
            // including the empty text written after a serialization failure.
            StorageFile file = await ApplicationData.Current.LocalFolder.CreateFileAsync(StateFileName, CreationCollisionOption.ReplaceExisting);
            await FileIO.WriteTextAsync(file, state);
        }

        public static async Task RestoreAsync()
        {
            try
            {
                StorageFile file = await ApplicationData.Current.LocalFolder.GetFileAsync(StateFileName);
                string state = await FileIO.ReadTextAsync(file);
                // An empty state is skipped, so the frame keeps whatever page it already shows.
                if (m_Frame != null && !string.IsNullOrEmpty(state))
                    m_Frame.SetNavigationState(state);
            }
            catch (Exception e)
            {
                // Every failure, including a missing state file, reaches the caller as this one
                // exception type with the cause inside.
                throw new SuspensionManagerException(e);
            }
        }
    }

    public class SuspensionManagerException : Exception
    {
        public SuspensionManagerException(Exception e) : base("SuspensionManager failed", e)
        {
        }
    }
}
