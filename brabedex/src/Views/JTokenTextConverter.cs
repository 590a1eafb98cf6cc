using System;
using System.Globalization;
using System.Windows.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace brabedex.Views
{
    /// <summary>
    /// Lets a text box edit a JToken value override: shown as its text, read back as JSON when the
    /// text is JSON (a number, true, an object...), else as a string; empty text means no override.
    /// </summary>
    public class JTokenTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is JValue jValue ? jValue.ToString(CultureInfo.InvariantCulture)
                : (value as JToken)?.ToString(Formatting.None);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string;
            if (string.IsNullOrWhiteSpace(text))
                return null;
            try
            {
                return JToken.Parse(text);
            }
            catch (JsonReaderException)
            {
                return new JValue(text);
            }
        }
    }
}
