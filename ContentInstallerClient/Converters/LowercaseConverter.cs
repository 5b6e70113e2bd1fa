/*
 * A binding converter that lowercases strings using the binding's culture. Null, empty and
 * non-string input all become null, and ConvertBack returns its input unchanged.
 */
namespace ContentInstallerClient.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    [ValueConversion(typeof(string), typeof(string))]
    public class LowercaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string valueAsString = value as string;

            // For example, both "" and a boxed 42 give null, not an empty string.
            if (string.IsNullOrEmpty(valueAsString))
            {
                return null;
            }
            
            // The conversion depends on the culture; under Turkish culture "I" becomes a dotless ı
            // rather than "i".
            return valueAsString.ToLower(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
