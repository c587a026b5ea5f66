/*
 * Shows a cell through one of two data templates, an inactive one for display and an active one
 * for editing. Hovering shows the active template, but only while no editor is in focused editing.
 * Keyboard focus inside the cell keeps it active and snapshots the values of bindings that write
 * back, so Escape can restore them. Enter pushes those bindings to their sources and returns to
 * the inactive template. Every template switch is queued on the dispatcher. A switch is refused
 * while a descendant has a validation error, unless the inactive template is the one currently
 * shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Zaltaren.Controls.WPFTreeListView
{
    public class CellEditor : ContentPresenter
    {
        #region Struct

        /// <summary>
        /// One element's property value at the moment of the snapshot, written back by Escape.
        /// </summary>
        private struct PropertyValueInfo
        {
            public readonly FrameworkElement Element;
            public readonly DependencyProperty Property;
            public readonly object Value;

            public PropertyValueInfo(FrameworkElement element, DependencyProperty property, object value)
            {
                this.Element = element;
                this.Property = property;
                this.Value = value;
            }
        }

        #endregion

        #region Static Variables

        /// <summary>
        /// The editor that got the active template while holding keyboard focus. It is cleared only
        /// when that same editor switches to inactive, and while it is set, hovering over any
        /// editor activates nothing.
        /// </summary>
        private static CellEditor activeCellEditor;

        /// <summary>
        /// Changing either template replaces ContentTemplate only if the control is initialized and
        /// shows that property's old value. For example, changing ActiveContent while
        /// InactiveContent is displayed leaves the display alone.
        /// </summary>
        public static readonly DependencyProperty ActiveContentProperty = DependencyProperty.Register("ActiveContent", typeof(DataTemplate), typeof(CellEditor), new PropertyMetadata(ContentChanged));
        public static readonly DependencyProperty InactiveContentProperty = DependencyProperty.Register("InactiveContent", typeof(DataTemplate), typeof(CellEditor), new PropertyMetadata(ContentChanged));

        #endregion

        #region Private/Protected Variables

        /// <summary>
        /// Filled only with properties whose binding writes back to the source, when editing starts
        /// with keyboard focus and again on each Enter.
        /// </summary>
        private readonly List<PropertyValueInfo> originalValues = new List<PropertyValueInfo>();

        #endregion

        #region Properties

        public System.Windows.DataTemplate ActiveContent
        {
            get { return GetValue(ActiveContentProperty) as DataTemplate; }
            set { SetValue(ActiveContentProperty, value); }
        }

        public System.Windows.DataTemplate InactiveContent
        {
            get { return GetValue(InactiveContentProperty) as DataTemplate; }
            set { SetValue(InactiveContentProperty, value); }
        }

        #endregion

        #region Methods

        private static void ContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CellEditor cigListViewControlSelector = (CellEditor)d;
            if (cigListViewControlSelector.IsInitialized && cigListViewControlSelector.ContentTemplate == e.OldValue)
                cigListViewControlSelector.ContentTemplate = e.NewValue as DataTemplate;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Starts in display mode, falling back to ActiveContent when no inactive template is
            // set.
            ContentTemplate = InactiveContent ?? ActiveContent;
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            // Focus entering activates the cell and focus leaving deactivates it, both through the
            // deferred SwitchTo.
            SwitchTo(IsKeyboardFocusWithin ? ActiveContent : InactiveContent);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Re-snapshots first so the list matches the elements now in the template, then
                // calls UpdateSource on each of them.
                SaveMyOriginalValues();
                SaveNewValues();
                SwitchTo(InactiveContent);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                // Writes each snapshotted value back onto its element before leaving edit mode.
                RestoreOriginalValues();
                SwitchTo(InactiveContent);
                e.Handled = true;
            }
            // The base handler still runs after Enter or Escape has been marked handled.
            base.OnKeyDown(e);
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (activeCellEditor == null)
                SwitchTo(ActiveContent);
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // A focused editor stays active when the mouse leaves.
            if (!IsKeyboardFocusWithin)
                SwitchTo(InactiveContent);
        }

        private void RestoreOriginalValues()
        {
            foreach (PropertyValueInfo info in originalValues)
                info.Element.SetValue(info.Property, info.Value);
        }

        private void SaveNewValues()
        {
            foreach (PropertyValueInfo info in originalValues)
                info.Element.GetBindingExpression(info.Property).UpdateSource();
        }

        /// <summary>
        /// Clearing first keeps entries from earlier snapshots from piling up. Each visual child,
        /// normally the template root, is walked through its logical tree.
        /// </summary>
        private void SaveMyOriginalValues()
        {
            originalValues.Clear();
            int VisualChildrenCounter = VisualChildrenCount;
            for (int i = 0; i < VisualChildrenCounter; i++)
                SaveOriginalValues(GetVisualChild(i));
        }

        /// <summary>
        /// Recursive. For a FrameworkElement it records every dependency property carrying a
        /// Binding that writes back, then descends into logical children. Children that are not
        /// FrameworkElements end the branch.
        /// </summary>
        private void SaveOriginalValues(object content)
        {
            FrameworkElement element = content as FrameworkElement;

            if (element != null)
            {
                foreach (DependencyProperty property in GetProperties(element))
                {
                    Binding binding = BindingOperations.GetBinding(element, property);

                    if (binding != null && BindingUpdatesSource(element, binding, property))
                        originalValues.Add(new PropertyValueInfo(element, property, element.GetValue(property)));
                }

                System.Collections.IEnumerable localValueEnumerable = LogicalTreeHelper.GetChildren(element);
                var localEnumerator = localValueEnumerable.GetEnumerator();
                while (localEnumerator.MoveNext())
                {
                    object o = localEnumerator.Current;
                    SaveOriginalValues(o);
                }
            }
        }

        /// <summary>
        /// The check and the switch run later at DataBind priority, so they see the state at that
        /// time rather than at the call. Leaving any template other than InactiveContent needs
        /// IsValid to pass. A snapshot is taken and the static editor set only when activation
        /// happens with focus inside, so hover activation records nothing.
        /// </summary>
        private void SwitchTo(DataTemplate contentTemplate)
        {
            Dispatcher.BeginInvoke(
                new Action(
                    () =>
                    {
                        if (ContentTemplate == InactiveContent || IsValid(this))
                        {
                            ContentTemplate = contentTemplate;
                            if (contentTemplate == ActiveContent && IsKeyboardFocusWithin)
                            {
                                SaveMyOriginalValues();
                                activeCellEditor = this;
                            }
                            if (contentTemplate == InactiveContent && activeCellEditor == this)
                                activeCellEditor = null;
                        }
                    }),
                System.Windows.Threading.DispatcherPriority.DataBind);
        }

        /// <summary>
        /// True for TwoWay and OneWayToSource. For Default, it is true only when the property's
        /// framework metadata binds two-way by default, as with TextBox.Text. OneWay and OneTime
        /// give false.
        /// </summary>
        private static bool BindingUpdatesSource(DependencyObject element, Binding binding, DependencyProperty property)
        {
            if (binding.Mode == BindingMode.TwoWay)
                return true;

            if (binding.Mode == BindingMode.OneWayToSource)
                return true;

            if (binding.Mode == BindingMode.Default)
            {
                FrameworkPropertyMetadata metadata = property.GetMetadata(element) as FrameworkPropertyMetadata;
                return (metadata != null && metadata.BindsTwoWayByDefault);
            }

            return false;
        }

        /// <summary>
        /// Lazily yields the component-model properties that are backed by a DependencyProperty,
        /// skipping plain CLR properties.
        /// </summary>
        private static IEnumerable<DependencyProperty> GetProperties(DependencyObject element)
        {
            var localEnumerator = TypeDescriptor.GetProperties(element).GetEnumerator();
            while (localEnumerator.MoveNext())
            {
                DependencyPropertyDescriptor descriptor =
                    DependencyPropertyDescriptor.FromProperty((PropertyDescriptor)localEnumerator.Current);

                if (descriptor != null)
                    yield return descriptor.DependencyProperty;
            }
        }

        /// <summary>
        /// True when every visual child passes the recursive check; no children also gives true.
        /// </summary>
        private static bool IsValid(CellEditor parent)
        {
            int VisualChildrenCounter = parent.VisualChildrenCount;
            for (int i = 0; i < VisualChildrenCounter; i++)
            {
                if (!IsValid(parent.GetVisualChild(i)))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// An element with a validation error fails, except a non-editable ComboBox, which passes
        /// without its children being checked. Objects that are not DependencyObjects pass, and any
        /// failing logical descendant fails the whole check.
        /// </summary>
        private static bool IsValid(object parent)
        {
            DependencyObject element = parent as DependencyObject;

            if (element != null)
            {
                if (Validation.GetHasError(element))
                {
                    ComboBox cb = element as ComboBox;
                    if (cb != null)
                        return cb.IsEditable == false;

                    return false;
                }

                System.Collections.IEnumerable localValueEnumerable = LogicalTreeHelper.GetChildren(element);
                var localEnumerator = localValueEnumerable.GetEnumerator();
                while (localEnumerator.MoveNext())
                {
                    object child = localEnumerator.Current;
                    if (!IsValid(child))
                        return false;
                }
            }

            return true;
        }

        #endregion
    }

}
