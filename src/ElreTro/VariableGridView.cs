/*
 * Grid view that sizes each item's container from the item's own ColumnSpan and RowSpan, set as
 * VariableSizedWrapGrid spans before the base preparation runs, so items can occupy differing cell
 * counts.
 */
using ElreTro.Data;
using System;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace ElreTro
{
    public class VariableGridView : GridView
    {

        protected override void PrepareContainerForItemOverride(DependencyObject element, Object item)
        {
            IResizable resizableItem = item as IResizable;
            element.SetValue(VariableSizedWrapGrid.ColumnSpanProperty, resizableItem.ColumnSpan);
            element.SetValue(VariableSizedWrapGrid.RowSpanProperty, resizableItem.RowSpan);
            base.PrepareContainerForItemOverride(element, item);
        }

    }
}
