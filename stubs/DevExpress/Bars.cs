// Stand-in for the bar (menu and toolbar) items of DevExpress WPF (DevExpress.Xpf.Bars; not served),
// with only what the Workstation calls: a button and a check button that run a command and can be
// hidden.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.Bars
{
    public class BarButtonItem : Button
    {
        public new bool IsVisible
        {
            get => Visibility == Visibility.Visible;
            set => Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public class BarCheckItem : ToggleButton
    {
        public new bool IsVisible
        {
            get => Visibility == Visibility.Visible;
            set => Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
