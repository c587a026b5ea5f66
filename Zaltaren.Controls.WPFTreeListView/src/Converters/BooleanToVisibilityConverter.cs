using System;
using System.Windows;
using System.Windows.Data;

namespace Zaltaren.Controls.WPFTreeListView.Converters
{
    /// <summary>
    /// Converts <see langword="bool"/> and <see cref="Visibility"/> values.
    /// </summary>
    public sealed class BooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// The static instance
        /// </summary>
        public static readonly BooleanToVisibilityConverter Instance = new BooleanToVisibilityConverter();

        /// <summary>
        /// Converts a <see langword="bool"/> value to a <see cref="Visibility"/> value.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">Not used in this converter.</param>
        /// <param name="parameter">Pass "invert" to invert the function, i.e. let false values show up as visible and vice versa.</param>
        /// <param name="culture">Not used in this converter.</param>
        /// <returns>A <see cref="Visibility"/> enum value.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var result = false;

            // Any value that is not a bool, including null, is treated as false and so gives
            // Collapsed.
            if (value is bool)
            {
                var bValue = (bool)value;
                result = bValue;
            }

            if (parameter != null)
            {
                // The parameter must be a string. "invert" in any case, or text that parses as
                // true, inverts the result. "false" leaves it as it is, and other text makes
                // bool.Parse throw.
                if (String.Compare((string)parameter, "invert", true) == 0 || bool.Parse((string)parameter))
                {
                    result = !result;
                }
            }

            if (result)
            {
                return Visibility.Visible;
            }

            // False maps to Collapsed rather than Hidden, so the element takes up no layout space.
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Converts a <see cref="Visibility"/> value to a <see langword="bool"/> value.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">Not used in this converter.</param>
        /// <param name="parameter">Pass "invert" to invert the function, i.e. let false values show up as visible and vice versa.</param>
        /// <param name="culture">Not used in this converter.</param>
        /// <returns>A <see langword="bool"/> value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value other than Visibility.Visible, including Hidden, Collapsed and
            // non-Visibility values, gives false before any inversion.
            var result = (value is Visibility && (Visibility)value == Visibility.Visible);

            if (parameter != null)
            {
                // Here, unlike Convert, a parameter that cannot be cast or parsed is ignored and
                // the result is not inverted.
                try
                {
                    if (String.Compare((string)parameter, "invert", true) == 0 || bool.Parse((string)parameter))
                    {
                        result = !result;
                    }
                }
                catch (Exception)
                {
                }
            }

            return result;
        }
    }
}
