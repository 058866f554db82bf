using System;
using System.Windows.Data;

namespace Obvilin.RRASDetector.Provider
{
    /// <summary>
    /// A standard IValueConverter that lets a bool be inverted through XAML bindings.
    /// Useful for editing rules, where the UI often wants to operate through 'Ignore X instead of Only X'.
    /// </summary>
    public class InvertBoolConverter : IValueConverter
    {
        /// <summary>
        /// Non-bool input, including null, converts to false rather than true.
        /// </summary>
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                return !(bool)value;
            }
            return false;    // default when there is no real value
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                return !(bool)value;
            }
            return false;    // default when there is no real value
        }
    }
}
