/*
 * Holds a bar code field's prompt, required marker and Scan and Clear buttons. ScanClick and
 * ClearClick pass their subscribers straight to the buttons' Click events, so the owning field
 * handles the clicks. ScanAsync is static and needs no instance: it claims the default scanner,
 * turns on decoding and waits for the first scan.
 */
using System;
using System.Threading.Tasks;
using Windows.Devices.PointOfService;
using Windows.Security.Cryptography;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace UserControls
{
    /// <summary>
    /// A bar code field's prompt with its Scan and Clear buttons; the field handles the clicks.
    /// </summary>
    public sealed partial class BarCodeControl : UserControl
    {
        public System.Func<bool> FieldChanged;

        public BarCodeControl()
        {
            this.InitializeComponent();
        }

        public event RoutedEventHandler ScanClick
        {
            add { ScanButton.Click += value; }
            remove { ScanButton.Click -= value; }
        }

        public event RoutedEventHandler ClearClick
        {
            add { ClearButton.Click += value; }
            remove { ClearButton.Click -= value; }
        }

        public string Prompt
        {
            get { return this.PromptControl.Text; }
            set
            {
                this.PromptControl.Text = value;
                // An empty or null prompt collapses the text block, so it takes no space in the
                // layout.
                this.PromptControl.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public bool Required
        {
            get { return false; }
            set { this.RequiredMarker.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool RequiredDone
        {
            get { return false; }
            set { this.RequiredMarker.Opacity = value ? 0.5 : 1.0; }
        }

        /// <summary>
        /// Reads one code from the device's default bar code scanner; null when there is none.
        /// </summary>
        public static async Task<string> ScanAsync()
        {
            BarcodeScanner Scanner = await BarcodeScanner.GetDefaultAsync();
            if (Scanner == null)
                return null;
            using (ClaimedBarcodeScanner Claimed = await Scanner.ClaimScannerAsync())
            {
                // A claim that cannot be made gives null, so the method returns null here just as
                // it does when there is no scanner.
                if (Claimed == null)
                    return null;
                TaskCompletionSource<string> Code = new TaskCompletionSource<string>();
                // Only the first scan settles the task, because TrySetResult ignores later ones;
                // the label bytes are read as UTF-8.
                Claimed.DataReceived += (s, args) => Code.TrySetResult(CryptographicBuffer.ConvertBinaryToString(BinaryStringEncoding.Utf8, args.Report.ScanDataLabel));
                Claimed.IsDecodeDataEnabled = true;
                await Claimed.EnableAsync();
                // This waits with no timeout until a scan arrives, and the using block releases
                // the claim only after that.
                return await Code.Task;
            }
        }
    }
}
