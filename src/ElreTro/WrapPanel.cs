/*
 * Lays children out in rows from left to right, starting a new row when the next child would pass
 * the width. Measure and arrange walk the children with the same break rule. Measure returns the
 * widest row and the sum of the row heights. Arrange places each child at the DesiredSize that the
 * measure pass left on it.
 */
using System;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace ElreTro
{
    /// <summary>
    /// Lays its children out left to right, starting a new row where the next one does not fit.
    /// </summary>
    public class WrapPanel : Panel
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            double x = 0, y = 0, rowHeight = 0, width = 0;
            foreach (UIElement child in Children)
            {
                child.Measure(new Size(availableSize.Width, double.PositiveInfinity));
                Size size = child.DesiredSize;
                // The x > 0 test keeps a child wider than the panel at the start of a row instead
                // of leaving an empty row before it. For example, with width 100 and children 60
                // and 50, the second child starts row two at y equal to the first row's height.
                if (x > 0 && x + size.Width > availableSize.Width)
                {
                    y += rowHeight;
                    x = 0;
                    rowHeight = 0;
                }
                x += size.Width;
                rowHeight = Math.Max(rowHeight, size.Height);
                width = Math.Max(width, x);
            }
            return new Size(width, y + rowHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double x = 0, y = 0, rowHeight = 0;
            foreach (UIElement child in Children)
            {
                Size size = child.DesiredSize;
                if (x > 0 && x + size.Width > finalSize.Width)
                {
                    y += rowHeight;
                    x = 0;
                    rowHeight = 0;
                }
                child.Arrange(new Rect(x, y, size.Width, size.Height));
                x += size.Width;
                rowHeight = Math.Max(rowHeight, size.Height);
            }
            return finalSize;
        }
    }
}
