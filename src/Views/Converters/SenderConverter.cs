/*
 * Passes bound values through untouched in both directions, ConvertBack included, so a binding
 * that uses it acts as if no converter were set and can still write back.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EASYKASIR.Views.Converters
{
    /// <summary>
    /// Hands its value on unchanged.
    /// </summary>
    public class SenderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
