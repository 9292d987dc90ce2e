using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI;
using Windows.UI.Xaml.Media;

namespace ElreTro
{
    /// <summary>
    /// Builds the outbox status list as text blocks in a panel, one entry per "|"-separated item.
    /// </summary>
    public class StatusDisplayHandler
    {
        public static void DisplayStatus(StackPanel StatusPanel, string Status)
        {
            TextBlock oTextBlock;

            if (!String.IsNullOrEmpty(Status))
            {
                // first count how many status items there are since we only want to add 150 of them
                // and then tack on the word (additional items not shown) so we don't include all of
                // these for dramatic performance hit when we only have 30 shown.
                string[] aStatus = Status.Split('|');
                int ItemCount = 0;


                foreach (string StatusItem in aStatus)
                {
                    if (ItemCount >= 150)
                    {
                        oTextBlock = new TextBlock();
                        oTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
                        oTextBlock.VerticalAlignment = VerticalAlignment.Center;
                        oTextBlock.TextWrapping = TextWrapping.Wrap;
                        oTextBlock.Text = "(additional items not shown)";
                        oTextBlock.Margin = new Thickness(0, 0, 12, 0);
                        oTextBlock.Foreground = new SolidColorBrush(Colors.Black);
                        // In this overload the notice goes to the top of the panel, ahead of the
                        // items already shown.
                        StatusPanel.Children.Insert(0, oTextBlock);

                        return;
                    }
                    AppendStatusItem(StatusPanel, StatusItem, true);
                    ItemCount++;
                }
            }
        } // end DisplayStatus

        /// <summary>
        /// Reads the outbox display text joined with "|" and lays it out the same way as the string
        /// overload.
        /// </summary>
        public static void DisplayStatus(StackPanel StatusPanel, OutboxStore Store)
        {
            string Status = Store.getDisplay(false, "|", null);
            if (!String.IsNullOrEmpty(Status))
            {
                // first count how many status items there are since we only want to add 150 of them
                // and then tack on the word (additional items not shown) so we don't include all of
                // these for dramatic performance hit when we only have 30 shown.
                string[] aStatus = Status.Split('|');
                int ItemCount = 0;

                
                foreach (string StatusItem in aStatus)
                {
                    if (ItemCount >= 150)
                    {
                        TextBlock oTextBlock;
                        oTextBlock = new TextBlock();
                        oTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
                        oTextBlock.VerticalAlignment = VerticalAlignment.Center;
                        oTextBlock.TextWrapping = TextWrapping.Wrap;
                        oTextBlock.Text = "(aditional items not shown)";
                        oTextBlock.Margin = new Thickness(0, 0, 12, 0);
                        oTextBlock.Foreground = new SolidColorBrush(Colors.Black);
                        // Here the notice is added at the end of the panel, after the shown items.
                        StatusPanel.Children.Add(oTextBlock);
                        return;
                    }
                    AppendStatusItem(StatusPanel, StatusItem, true);
                    ItemCount++;
                }
            }
        }

        public static void AppendStatusItem(StackPanel StatusPanel, string StatusDisplay, bool bWrap)
        {
            string sMessage = null;

            // Only the first dash splits the item, e.g. "Sent - form 12 - ok" gives the title
            // "Sent" and the message "form 12 - ok".
            int iPosOfSep = StatusDisplay.IndexOf('-');
            if (iPosOfSep >= 0)
            {
                // With no dash the whole item is the title and no message block is added.
                sMessage = StatusDisplay.Substring(iPosOfSep + 1).Trim();
                StatusDisplay = StatusDisplay.Substring(0, iPosOfSep).Trim();
            }

            // The title block never wraps; only the message block follows the wrap flag.
            TextBlock oTextBlock = new TextBlock();
            oTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
            oTextBlock.VerticalAlignment = VerticalAlignment.Center;
            oTextBlock.Text = StatusDisplay;
            oTextBlock.Margin = new Thickness(0, 12, 12, 0);
            oTextBlock.FontSize = 15;
            oTextBlock.Foreground = new SolidColorBrush(Colors.Black);
            StatusPanel.Children.Add(oTextBlock);

            if (sMessage != null)
            {
                oTextBlock = new TextBlock();
                oTextBlock.HorizontalAlignment = HorizontalAlignment.Stretch;
                oTextBlock.VerticalAlignment = VerticalAlignment.Center;
                oTextBlock.TextWrapping = bWrap ? TextWrapping.Wrap : TextWrapping.NoWrap;
                oTextBlock.Text = sMessage;
                oTextBlock.Margin = new Thickness(0, 0, 12, 0);
                oTextBlock.FontSize = 12;
                oTextBlock.Foreground = new SolidColorBrush(Colors.Black);
                StatusPanel.Children.Add(oTextBlock);
            }
        }
    }
}
