using System.Windows;
using System.Windows.Controls;

namespace Zaltaren.Controls.WPFTreeListView
{
    /// <summary>
    /// A Toggle button control style that overrides the margin attribute for the border property.
    /// </summary>
    public class RowExpanderNoMargin : Control
    {
        static RowExpanderNoMargin()
        {
            // Points the default style key at this type, so the theme style for
            // RowExpanderNoMargin applies instead of the one for Control.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RowExpanderNoMargin), new FrameworkPropertyMetadata(typeof(RowExpanderNoMargin)));
        }
    }
}
