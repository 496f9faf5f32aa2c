/*
 * Formats a sequence of strings as one comma-separated text for one-way bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Converter
{
    public class JoinListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that isn't a string sequence, null included, converts to null.
            if (value is IEnumerable<string> list)
            {
                // For example, ["a", "b"] gives "a, b", and an empty list gives an empty string.
                return string.Join(", ", list.Select(m => m));
            }
            return null;
        }

        /// <summary>
        /// Always null, so values don't flow back from the view.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
