using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalriZa.Utility
{
    /// <summary>
    /// Shows a date as dd/MM/yyyy (DGC's "Prodotto il" label, the same form as its screen-reader
    /// name).
    /// </summary>
    public class DateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime date ? date.ToString("dd/MM/yyyy") : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
