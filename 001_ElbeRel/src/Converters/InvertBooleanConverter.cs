using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElbeRel.Converters
{
    /// <summary>
    /// Shows an error label while the bound IsValid is false.
    /// </summary>
    public class InvertBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
