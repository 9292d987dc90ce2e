/*
 * Shows a modal message box and hands back the index of the button the user pressed. Show builds a
 * popup that covers the window and puts a MessageBox page in it, then starts a task that blocks on
 * BoxDoneEvent. When a button is clicked, Button_Click closes the popup on the UI dispatcher,
 * stores the button index in Result and signals the event. The task wakes, disposes the event and
 * returns Result to the awaiting caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.Foundation;
using Windows.Networking.Connectivity;
using ElreTro.Common;

using Windows.UI.ApplicationSettings;
using Windows.UI.Popups;

using System.Threading;
using Windows.ApplicationModel.Core;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Core;
using Windows.UI.Text;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Xaml.Automation.Peers;
using Windows.UI.Xaml.Automation.Provider;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;

namespace ElreTro
{
    public sealed partial class MessageBox : LayoutAwarePage
    {
        /// <summary>
        /// Signaled by Button_Click once Result is written; the task started in Show waits on it a
        /// single time and then disposes it.
        /// </summary>
        private AutoResetEvent BoxDoneEvent;
        /// <summary>
        /// Index of the pressed button, or -1 when the sender's CommandParameter is not a string
        /// holding an integer.
        /// </summary>
        private int Result;
        

        /// <summary>
        /// A null Title or Text collapses that element instead of showing it empty, and a null or
        /// empty Buttons list leaves one "OK" button.
        /// </summary>
        private MessageBox(string Title, string Text, bool bShowIcon, string IconImageSource,List<string> Buttons)
        {
            BoxDoneEvent = new AutoResetEvent(false);
            InitializeComponent();
            if (Title == null)
                this.Title.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            else
                this.Title.Text = Title;
            if (Text == null)
                this.Text.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            else
                this.Text.Text = Text;
            if ((Buttons == null) || (Buttons.Count == 0))
                FirstButton.Content = "OK";
            else
            {
                FirstButton.Content = Buttons[0];
                // The first button is index 0 from the XAML, and added buttons are 1, 2, and so
                // on. Example: ["Yes","No","Cancel"] returns 0, 1 or 2. The caller's list is left
                // as it was.
                int i = 1;
                foreach(string ButtonText in Buttons.Skip(1))
                {
                    // Extra buttons copy size, border and margin from FirstButton so the row looks
                    // uniform, but their colours are fixed here.
                    Button b = new Button();
                    b.Height = FirstButton.Height;
                    b.BorderThickness = FirstButton.BorderThickness;
                    b.MinWidth = FirstButton.MinWidth;
                    b.Margin = FirstButton.Margin; // they all have the same margin as the first
                    b.Content = ButtonText;
                    b.Background = new SolidColorBrush(Windows.UI.Colors.Silver);
                    b.Foreground = new SolidColorBrush(Windows.UI.Colors.Black);
                    b.Click += Button_Click;
                    // The index travels as a string because Button_Click parses CommandParameter
                    // back with int.TryParse.
                    b.CommandParameter = i.ToString();
                    ButtonStack.Children.Add(b);
                    i++;
                }
            }
            // The icon source is set only for a non-empty string; otherwise the image keeps
            // whatever source the markup gave it.
            if (bShowIcon)
            {
                if (IconImageSource != null)
                {
                    if (!string.IsNullOrEmpty(IconImageSource))
                        IconImage.Source = new Windows.UI.Xaml.Media.Imaging.BitmapImage() { UriSource = new Uri(IconImageSource) };
                }
            }
            else
                IconImage.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // We force a LoseFocusOnInputDevices by adding a dummy button and putting focus on it, this must be done when it's hidden, we just set Width/Height to 0
            Button dummyButton = new Button();
            dummyButton.Height = 0;
            dummyButton.Width = 0;
            LayoutRoot.Children.Add(dummyButton);
            dummyButton.Focus(FocusState.Programmatic); // Must be programmatic, can't use keyboard here.
            // Don't wait for the result from the await, it's okay to let this finish by itself.
            CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            { // Close the popup if needed.
                
                // The cast holds because Show always makes this page the Child of a Popup.
                Popup myPopup = (Popup)this.Parent;
                myPopup.IsOpen = false;
                // Result is reset before parsing, so a sender without a numeric string parameter
                // reports -1.
                Result = -1;
                if ((sender is Button) && (((Button)sender).CommandParameter is string))
                {
                    int ButtonPressed = 0;
                    if (int.TryParse((string)((Button)sender).CommandParameter, out ButtonPressed))
                        Result = ButtonPressed;
                }
                // This must come after Result is written, because the waiting task reads Result as
                // soon as it wakes.
                BoxDoneEvent.Set();
            });

           
        }

        /// <summary>
        /// Every overload funnels into the five-argument Show; for example, Show(Title, Text) gives
        /// no icon and a single OK button.
        /// </summary>
        public static Task<int> Show(string Text,List<string> Buttons)
        {
            return Show(null, Text, false, null, Buttons);
        }

        public static Task<int> Show(string Title, string Text)
        {
            return Show(Title, Text, false, null, null);
        }

        public static Task<int> Show(string Title, string Text, List<string> Buttons)
        {
            return Show(Title, Text, false, null, Buttons);
        }

        public static Task<int> Show(string Title, string Text, bool bShowIcon, List<string> Buttons)
        {
            return Show(Title, Text, bShowIcon, null, Buttons);
        }

        /// <summary>
        /// Passing an image source implies the icon should be shown, so bShowIcon is forced to
        /// true.
        /// </summary>
        public static Task<int> Show(string Title, string Text, string IconImageSource, List<string> Buttons)
        {
            return Show(Title, Text, true, IconImageSource, Buttons);
        }

        public static Task<int> Show(string Title, string Text, bool bShowIcon, string IconImageSource, List<string> Buttons)
        {
            Task<int> t;
            Popup flyoutPopup = new Popup();
          
            // Light dismiss is off, so only a button click closes the box; nothing else sets
            // BoxDoneEvent.
            flyoutPopup.IsLightDismissEnabled = false;
            // The popup and the page take the window bounds at call time, so the box covers the
            // whole app.
            flyoutPopup.Width = Window.Current.Bounds.Width;
            flyoutPopup.Height = Window.Current.Bounds.Height;
            MessageBox mypane = new MessageBox(Title, Text, bShowIcon, IconImageSource, Buttons);
            mypane.Width = Window.Current.Bounds.Width;
            mypane.Height = Window.Current.Bounds.Height;
            flyoutPopup.Child = mypane;
            flyoutPopup.SetValue(Canvas.TopProperty, 0);
            flyoutPopup.SetValue(Canvas.LeftProperty, 0);
            flyoutPopup.IsOpen = true;
            // WaitOne blocks the task's own thread rather than the UI thread, so the dispatcher
            // can still run the close and set Result while the caller awaits this task.
            t = new Task<int>(() =>
            {
                mypane.BoxDoneEvent.WaitOne();
                mypane.BoxDoneEvent.Dispose();
                return mypane.Result;
            });
            t.Start();
            return t;
        }

         
        
    }
}
