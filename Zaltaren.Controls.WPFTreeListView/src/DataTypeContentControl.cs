/*
 * A plain ContentControl that DataTypeControlSelector creates once per template type to host that
 * view.
 */
using System.Windows.Controls;

namespace Zaltaren.Controls.WPFTreeListView
{
    public class DataTypeContentControl : ContentControl
    {
        public DataTypeContentControl()
        {
        }
    }
}
