using ElreTro.Common;
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace ElreTro
{
    public sealed partial class VideoPlayer : LayoutAwarePage
    {
        public VideoPlayer() { this.InitializeComponent(); }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            String FormIdString = e.Parameter as String;

            // e.Parameter must be a string holding an absolute URI; a null or relative value makes
            // the Uri constructor throw.
            mediaControl.Source = new Uri(FormIdString);

            // Hide the app bar after 4.5 seconds (good time to read text)
            DelayedAppBarHide(4500);
        }

        /// <summary>
        /// Normally the Appbar displays until touched, but we want it to show briefly then hide
        /// </summary>
        async private void DelayedAppBarHide(Int32 Time)
        {
            // Hide the app bar after X milliseconds;
            await Task.Delay(Time);

            // Runs after the delay even if the user has reopened the bar or left the page;
            // overlapping calls from navigation and Play each close it when their own delay ends.
            BottomAppBar.IsOpen = false;
        }

        /// <summary>
        /// This button begins playing the video
        /// </summary>
        private void Button_ClickPlay(object sender, RoutedEventArgs e)
        {
            // Play hides the bar after 1.6 s, sooner than the 4.5 s used on arrival, since the
            // user has already found the controls.
            mediaControl.Play();

            // Give slight time before hiding the app bar
            DelayedAppBarHide(1600);
        }

        /// <summary>
        /// This button pauses the video
        /// </summary>
        private void Button_ClickPause(object sender, RoutedEventArgs e)
        {
            mediaControl.Pause();
        }

        /// <summary>
        /// This button allows replaying the video
        /// </summary>
        private void Button_ClickRewind(object sender, RoutedEventArgs e)
        {
            // Seeks to the start without changing play or pause state.
            mediaControl.Position = new TimeSpan(0);
        }

        /// <summary>
        /// This button returns to the main page
        /// </summary>
        private void Button_ClickClose(object sender, RoutedEventArgs e)
        {
            // Stops playback before navigating back so the media doesn't keep playing after the
            // page is left.
            mediaControl.Stop();
            this.Frame.GoBack();
        }

        private void mediaControl_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Show or hide the AppBar
            this.BottomAppBar.IsOpen = !this.BottomAppBar.IsOpen;
        }

        private void bottomAppBar_Closed(object sender, object e)
        {
        }
    }
}
