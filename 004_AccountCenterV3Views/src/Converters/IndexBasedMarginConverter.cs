/*
 * Chooses a Thickness for a list item from its position in a collection. The multi-binding
 * supplies the item in values[0] and the enumerable in values[1]. The collection is copied into a
 * list and the item is found by equality with IndexOf. The first, last and middle margins are
 * settable properties, but a collection holding a single item gets a fixed thickness instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using AccountCenterV3.Views.Languages;

namespace AccountCenterV3.Views.Converters
{
    /// <summary>
    /// Converts item data and source collection to Margin based on item index in the ItemsControl
    /// First item uses (20,12,20,7), middle items use (20,7,20,7), last item uses (20,7,20,7)
    /// </summary>
    public class IndexBasedMarginConverter : IMultiValueConverter
    {
        /// <summary>
        /// Each default can be replaced from XAML where the converter is declared.
        /// </summary>
        public Thickness FirstItemMargin { get; set; } = new Thickness(20, 12, 20, 7);
        public Thickness MiddleItemMargin { get; set; } = new Thickness(20, 7, 20, 7);
        public Thickness LastItemMargin { get; set; } = new Thickness(20, 7, 20, 7);

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A binding with fewer than two values cannot supply a position, so the middle margin
            // is used.
            if (values.Length < 2)
            {
                return MiddleItemMargin;
            }

            var currentItem = values[0];
            var collection = values[1] as IEnumerable;

            if (currentItem == null || collection == null)
            {
                return MiddleItemMargin;
            }

            // The collection is copied so that Count and IndexOf are available. The whole
            // collection is enumerated on every conversion.
            var items = new List<object>();
            foreach (var item in collection)
            {
                items.Add(item);
            }

            if (items.Count == 0)
            {
                return MiddleItemMargin;
            }

            // IndexOf matches with Equals, so a duplicated item always gets the margin of its
            // first occurrence. An item that is not found gives -1, which falls through to the
            // middle margin because Count is at least 1 here.
            int index = items.IndexOf(currentItem);

            // The sole item of a one-element collection takes this fixed value and not
            // FirstItemMargin.
            if (index == 0 && items.Count == 1)
            {
                return new Thickness(20, 10, 20, 0);
            }

            // For example, with three items, index 0 gives the first margin, index 2 gives the
            // last margin and index 1 gives the middle margin.
            if (index == 0)
            {
                return FirstItemMargin;
            }
            else if (index == items.Count - 1)
            {
                return LastItemMargin;
            }
            else
            {
                return MiddleItemMargin;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The margin cannot be mapped back to an item, so only one-way bindings work.
            throw new NotSupportedException();
        }
    }
}
