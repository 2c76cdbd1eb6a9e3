using System;
using System.Globalization;
using EASYKASIR.Models;
using Xamarin.Forms;

namespace EASYKASIR.Views.Converters
{
    /// <summary>
    /// Shows an amount with the currency prefix and the "#,##" grouping the models use, so 12500
    /// reads "Rp 12,500".
    /// </summary>
    public class DecimalToFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Constants.currency_sign_prefix + System.Convert.ToDecimal(value).ToString("#,##");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
