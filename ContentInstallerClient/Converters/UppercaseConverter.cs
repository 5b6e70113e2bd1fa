/*
 * Turns a bound string into uppercase for display, using the culture passed in by the binding.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace ContentInstallerClient.Converters
{
    [ValueConversion(typeof(string), typeof(string))]
    public class UppercaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            var convertedValue = value as string;
            // Null, empty and non-string values all yield null rather than an empty string.
            if (string.IsNullOrEmpty(convertedValue))
            {
                return null;
            }

            return convertedValue.ToUpper(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Conversion back returns the uppercased text as it is.
            return value;
        }
    }
}
