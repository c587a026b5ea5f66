// Stand-in for the docking panels of DevExpress WPF (DevExpress.Xpf.Docking; not served), with only
// what the Workstation calls: panels laid out in groups, closed and restored, and the layout (which
// panels are closed) written to and read from a stream as XML.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;

namespace DevExpress.Xpf.Docking
{
    /// <summary>
    /// A docked panel: a caption over its content.
    /// </summary>
    public class LayoutPanel : HeaderedContentControl
    {
        private bool isActive;

        public object Caption
        {
            get => Header;
            set => Header = value;
        }

        /// <summary>Whether the user may hide (close) the panel.</summary>
        public bool AllowHide { get; set; } = true;

        /// <summary>Whether the panel's caption offers its context menu.</summary>
        public bool AllowContextMenu { get; set; } = true;

        /// <summary>The active panel has the keyboard focus.</summary>
        public bool IsActive
        {
            get => isActive;
            set
            {
                isActive = value;
                if (value)
                    Focus();
            }
        }
    }

    /// <summary>
    /// A group of panels and groups side by side (Horizontal) or one above the other (Vertical).
    /// </summary>
    public class LayoutGroup : UniformGrid
    {
        private Orientation orientation;

        public LayoutGroup()
        {
            Orientation = Orientation.Horizontal;
        }

        public Orientation Orientation
        {
            get => orientation;
            set
            {
                orientation = value;
                Rows = value == Orientation.Horizontal ? 1 : 0;
                Columns = value == Orientation.Horizontal ? 0 : 1;
            }
        }
    }

    public class DockItemClosedEventArgs : EventArgs
    {
        public DockItemClosedEventArgs(LayoutPanel item)
        {
            Item = item;
        }

        public LayoutPanel Item { get; }
    }

    /// <summary>
    /// Closes and restores the panels of its manager.
    /// </summary>
    public class DockController
    {
        private readonly DockLayoutManager manager;

        internal DockController(DockLayoutManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// The panel leaves the layout and is kept among the closed panels.
        /// </summary>
        public void Close(LayoutPanel panel)
        {
            if (manager.ClosedPanels.Contains(panel))
                return;
            panel.Visibility = Visibility.Collapsed;
            manager.ClosedPanels.Add(panel);
            manager.OnItemClosed(panel);
        }

        /// <summary>
        /// A closed panel comes back to its place in the layout.
        /// </summary>
        public void Restore(LayoutPanel panel)
        {
            manager.ClosedPanels.Remove(panel);
            panel.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// The docking area: its content is the root group of the layout.
    /// </summary>
    public class DockLayoutManager : ContentControl
    {
        public DockLayoutManager()
        {
            DockController = new DockController(this);
        }

        public ObservableCollection<LayoutPanel> ClosedPanels { get; } = new ObservableCollection<LayoutPanel>();

        public DockController DockController { get; }

        public event EventHandler<DockItemClosedEventArgs> DockItemClosed;

        internal void OnItemClosed(LayoutPanel panel) => DockItemClosed?.Invoke(this, new DockItemClosedEventArgs(panel));

        /// <summary>
        /// Writes the layout: each named panel and group, and whether a panel is closed. The
        /// stream is left open.
        /// </summary>
        public void SaveLayoutToStream(Stream stream)
        {
            var layout = new XElement("Layout", Items().Select(item => new XElement("Item",
                new XAttribute("Name", item.Name), new XAttribute("Type", item.GetType().Name),
                new XAttribute("Closed", item is LayoutPanel panel && ClosedPanels.Contains(panel)))));
            var writer = new StreamWriter(stream);
            writer.Write(layout.ToString());
            writer.Flush();
        }

        /// <summary>
        /// Closes or restores each named panel of the layout read.
        /// </summary>
        public void RestoreLayoutFromStream(Stream stream)
        {
            Dictionary<string, LayoutPanel> panels = Items().OfType<LayoutPanel>().ToDictionary(p => p.Name);
            foreach (XElement item in XElement.Load(stream).Elements("Item"))
            {
                if (!panels.TryGetValue((string)item.Attribute("Name") ?? "", out LayoutPanel panel))
                    continue;
                if ((bool?)item.Attribute("Closed") == true)
                {
                    if (!ClosedPanels.Contains(panel))
                    {
                        panel.Visibility = Visibility.Collapsed;
                        ClosedPanels.Add(panel);
                    }
                }
                else
                {
                    DockController.Restore(panel);
                }
            }
        }

        private IEnumerable<FrameworkElement> Items() => Descendants(Content as DependencyObject)
            .Where(item => (item is LayoutPanel || item is LayoutGroup) && !string.IsNullOrEmpty(item.Name));

        private static IEnumerable<FrameworkElement> Descendants(DependencyObject parent)
        {
            if (parent == null)
                yield break;
            if (parent is FrameworkElement element)
                yield return element;
            foreach (DependencyObject child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
            {
                foreach (FrameworkElement descendant in Descendants(child))
                    yield return descendant;
            }
        }
    }
}
