/*
 * Formats TimeSpans compactly, and builds text blocks and separator rectangles in a StackPanel
 * from an XML document of Item elements. XMLtoWinRT parses the XML, walks the Item elements in
 * order and calls AddText and AddSeparator for them. Separators and spacers are not drawn at once:
 * they accumulate and are applied when the next text item arrives. Any separator still pending
 * after the last item is drawn at the end. MinimalSpan stands apart from the panel code.
 */
using System;
using System.Xml.Linq;

using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media.Imaging;

namespace ElreTro
{
    public class FormattingUtils
    {
        /// <summary>
        /// Picks the shortest format that covers the span, e.g. 1h 2m 3s gives "1:02:03", 90
        /// seconds gives "1:30", and 0.5 seconds gives "0:00.50".
        /// </summary>
        public static string MinimalSpan(TimeSpan Span, bool bShowMilliseconds)
        {
            string format;
            if (Span.TotalDays >= 1)
            {
                format = @"d\.hh\:mm\:ss";
            }
            else if (Span.TotalHours >= 1)
            {
                format = @"h\:mm\:ss";
            }
            else if (Span.TotalSeconds < 1)
            {
                format = @"m\:ss\.ff";
                // Sub-second spans already include hundredths, so the flag is cleared to keep them
                // from being appended twice.
                bShowMilliseconds = false;
            }
            else
            {
                format = @"m\:ss";
            }
            // The ff specifier gives hundredths, so with the flag set 90.25 seconds becomes
            // "1:30.25".
            format += bShowMilliseconds ? @"\.ff" : "";
            return Span.ToString(format);
        }

        /// <summary>
        /// Size becomes the rectangle's height, so a larger accumulated separator size draws a
        /// thicker line.
        /// </summary>
        static void AddSeparator(StackPanel Panel, Int32 Size)
        {
            var Line = new Windows.UI.Xaml.Shapes.Rectangle();
            Line.Stroke = new SolidColorBrush(Windows.UI.Colors.DarkCyan);
            Line.Fill = new SolidColorBrush(Windows.UI.Colors.DarkCyan);
            Line.Height = Size;
            Line.Margin = new Thickness(12, 6, 12, 6);
            Line.HorizontalAlignment = Windows.UI.Xaml.HorizontalAlignment.Stretch;
            Line.VerticalAlignment = Windows.UI.Xaml.VerticalAlignment.Bottom;
            Panel.Children.Add(Line);
        }

        /// <summary>
        /// Bold is shown as a larger, lighter font (size 20, opacity 0.65) rather than a heavier
        /// weight; TopMargin and LeftMargin add to fixed margins of 2 and 12.
        /// </summary>
        static void AddText(StackPanel Panel, string Text, Int32 TopMargin, Int32 LeftMargin, bool bBold, bool bUnderline, bool bItalic, string Alignment)
        {
            var n = new TextBlock();
            n.Text = Text;
            n.Foreground = new SolidColorBrush(Windows.UI.Colors.Black);
            n.Opacity = 0.8;

            if (bBold)
            {
                n.FontSize = 20;
                n.Opacity = 0.65;
            }
            else
            {
                n.FontSize = 16.6;
            }

            if (bItalic)
            {
                n.FontStyle = Windows.UI.Text.FontStyle.Italic;
            }

            // Upper-casing makes the match case-insensitive; an empty or unknown value falls back
            // to left.
            Alignment = Alignment.ToUpper();
            switch (Alignment)
            {
                case "LEFT":
                    n.TextAlignment = TextAlignment.Left; 
                    break;
                case "RIGHT":
                    n.TextAlignment = TextAlignment.Right; 
                    break;
                case "CENTER": 
                    n.TextAlignment = TextAlignment.Center; 
                    break;
                default: 
                    n.TextAlignment = TextAlignment.Left; 
                    break;
            }

            n.Margin = new Thickness(12 + LeftMargin, 2 + TopMargin, 12, 2);
            n.TextWrapping = TextWrapping.Wrap;

            // The width cap of 800 makes long text wrap instead of stretching the panel.
            n.MaxWidth = 800;
            Panel.Children.Add(n);
        }

        /// <summary>
        /// Take an XML string and convert it into Windows Store XAML elements added to a panel.
        /// </summary>
        /// <param name="XmlSource">The string containing the XML element.</param>
        /// <param name="Panel">The panel that receives the XAML elements.</param>
        public static void XMLtoWinRT(string XmlSource, StackPanel Panel)
        {
            XDocument RootDocument = null;
            try
            {
                // Malformed XML puts a single message in the panel and stops, instead of throwing.
                RootDocument = XDocument.Parse(XmlSource);
            }
            catch 
            {
                AddText(Panel, "The data was not properly formatted and cannot be displayed.", 0, 0, false, false, false, "left");
                return;
            }

            var xmlData = RootDocument.Root;

            // PendingVerticalSpacer is extra top margin for the next text; PendingSeparator is the
            // summed size of separators seen since the last text.
            Int32 PendingVerticalSpacer = 0;
            Int32 PendingSeparator = 0;

            foreach (var Item in xmlData.Elements("Item"))
            {
                string Type = (string)Item.Attribute("type") ?? "";
                // Defaults (empty strings, indent 0, size 1) apply only when an attribute is
                // absent.
                Int32 Indent = (Int32?)Item.Attribute("indent") ?? 0;
                string Alignment = (string)Item.Attribute("alignment") ?? "";
                string Style = (string)Item.Attribute("style") ?? "";
                Int32 Size = (Int32?)Item.Attribute("size") ?? 1;

                string DisplayValue = Item.Value.Trim();

                switch (Type)
                {
                    case "text":
                        // Two size-1 separators sum to 2 and draw a rectangle of height 2 before
                        // the text, while a single size-1 separator draws nothing and adds 12 to
                        // the text's top margin.
                        if (PendingSeparator > 0)
                        {
                            if (PendingSeparator > 1)
                            {
                                AddSeparator(Panel, PendingSeparator);
                            }
                            else
                            {
                                PendingVerticalSpacer += 12;
                            }
                        }
                        // An empty text item still adds a text block, but with 12 more top margin,
                        // so it acts as a blank gap.
                        if (string.IsNullOrEmpty(DisplayValue))
                        {
                            PendingVerticalSpacer += 12;
                        }
                        AddText(Panel, DisplayValue, PendingVerticalSpacer, Indent, Style == "bold", Style == "underline", Style == "italic", Alignment);
                        // Both pending values reset after each text, so they affect only the next
                        // item.
                        PendingVerticalSpacer = 0;
                        PendingSeparator = 0;
                        break;
                    case "separator":
                        PendingSeparator += Size;
                        break;
                    case "verticalSpacer":
                        // Assigning rather than adding means consecutive spacers collapse into one
                        // gap of 12.
                        PendingVerticalSpacer = 12;
                        break;
                }

            }

            // Trailing separators are drawn at their summed size even when it is 1, unlike
            // separators that come before text.
            if (PendingSeparator > 0)
            {
                AddSeparator(Panel, PendingSeparator);
            }

        }
    }
}
