/*
 * Formats stock quantities for one-way display bindings.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EASYKASIR.Views.Converters
{
    /// <summary>
    /// Shows a stock quantity without trailing zeros: 10.000 reads "10" and 2.5 reads "2.5".
    /// </summary>
    public class QuantityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Keeps at most twelve decimals and always one digit before the point, so 0.5 reads
            // "0.5", not ".5".
            return System.Convert.ToDecimal(value).ToString("0.############");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
