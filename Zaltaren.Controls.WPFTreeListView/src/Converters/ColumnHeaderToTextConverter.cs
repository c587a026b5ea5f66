using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Zaltaren.Controls.WPFTreeListView.Converters
{
    /// <summary>
    /// Converts a GridViewHeader that may contain a CheckBox, Panel or Text Content as into a string value.
    /// </summary>
    public class ColumnHeaderToTextConverter : IValueConverter
    {
        /// <summary>
        /// Converts from binding target to binding source.
        /// </summary>
        /// <param name="value">The value produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null header gives an empty string, not null.
            if (value == null)
            {
                return string.Empty;
            }
            var cb = value as CheckBox;
            if (cb != null)
            {
                // A bare CheckBox header gives the text of its content.
                return cb.Content == null ? string.Empty : cb.Content.ToString();
            }

            if (value is GridViewColumnHeader && (value as GridViewColumnHeader).HasContent)
            {
                var gh = value as GridViewColumnHeader;
                if (gh.Content is CheckBox)
                {
                    var innerCb = gh.Content as CheckBox;
                    return innerCb.Content == null ? string.Empty : innerCb.Content.ToString();
                }

                if (gh.Content is Panel)
                {
                    // For a Panel, the text of the first TextBlock among its direct visual
                    // children is used. If there is none, the method falls through to
                    // value.ToString().
                    for (var i = 0; i < VisualTreeHelper.GetChildrenCount((Panel) gh.Content); i++)
                    {
                        var child = VisualTreeHelper.GetChild((Panel) gh.Content, i);
                        if (child is TextBlock)
                        {
                            return (child as TextBlock).Text;
                        }
                    }
                }
                else
                {
                    return gh.Content.ToString();
                }
            }

            // This is the fallback for headers without content and for any other value type.
            return value.ToString();
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>
        /// <param name="value">The value produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Never returns.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
