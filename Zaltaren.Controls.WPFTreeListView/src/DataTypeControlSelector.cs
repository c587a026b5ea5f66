/*
 * Displays the panel's DataContext with the first of its DataTemplates whose DataType is
 * assignable from the context's type. A TreeNode context is matched by its TreeModel, and the
 * first matching DataTypeMapping substitutes a target type before lookup. Each template type gets
 * one cached DataTypeContentControl child, which is reused and shown while the previous one is
 * collapsed. Only the visible view is measured and arranged. Type-to-template results are cached
 * per mapped type. Nothing is displayed unless Initialized found every entry to be a DataTemplate
 * with content.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Data;

namespace Zaltaren.Controls.WPFTreeListView
{
    /// <summary>
    /// Child elements declared in XAML go into the DataTemplates dictionary.
    /// </summary>
    [ContentProperty("DataTemplates")]
    public sealed class DataTypeControlSelector : Panel
    {
        private static readonly Size zeroSize = new Size(0, 0);

        #region Constructors

        public DataTypeControlSelector()
        {
            Initialized += DataTypeControlSelector_Initialized;
            DataContextChanged += DataTypeControlSelector_DataContextChanged;
            DataTypeMappings = new List<DataTypeMapping>();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The setter throws, so only this existing dictionary can be filled.
        /// </summary>
        public IOrderedDictionary DataTemplates
        {
            get
            {
                return dataTemplates;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Checked in list order; the first match wins.
        /// </summary>
        public List<DataTypeMapping> DataTypeMappings { get; set; }

        #endregion

        #region Private/Protected Variables

        private readonly OrderedDictionary dataTemplates = new OrderedDictionary();
        /// <summary>
        /// Maps a template type to its template. It is filled during matching and read when a view
        /// for that type is first created.
        /// </summary>
        private Dictionary<Type, DataTemplate> templateLookupDictionary = new Dictionary<Type, DataTemplate>();
        /// <summary>
        /// Maps a template type to its cached view.
        /// </summary>
        private OrderedDictionary contents = new OrderedDictionary();
        private Type previousContentKey;
        private object previousDataContext;
        private DataTypeContentControl currentlyActiveContent;
        private bool _contentInitialized;
        private Panel content;

        /// <summary>
        /// Maps a mapped context type to a template type, including null when nothing matched. It
        /// is backed by a one-entry cache made of lastType and lastContentKey.
        /// </summary>
        private Dictionary<Type, Type> typeXref = new Dictionary<Type, Type>();
        private Type lastType;
        private Type lastContentKey;

        #endregion

        #region Public Methods

        /// <summary>
        /// Measures only the visible view, clamping negative constraints to zero.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            DataTypeContentControl activeConent = currentlyActiveContent;

            if (activeConent == null)
            {
                return zeroSize;
            }

            Size maxWidth = new Size(Math.Max(0, constraint.Width), Math.Max(0, constraint.Height));

            activeConent.Measure(maxWidth);

            return activeConent.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            DataTypeContentControl activeConent = currentlyActiveContent;

            if (activeConent == null)
            {
                return zeroSize;
            }

            activeConent.Arrange(new Rect(arrangeSize));

            return arrangeSize;
        }

        #endregion

        #region Private/Protected Methods

        private void DataTypeControlSelector_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RefreshDataContext();
        }

        private void DataTypeControlSelector_Initialized(object sender, EventArgs e)
        {
            if (_contentInitialized == false)
            {
                // New views are added as children of this panel.
                content = this;

                Binding b = new Binding("VerticalAlignment");
                b.Source = this;
                SetBinding(Control.VerticalContentAlignmentProperty, b);

                Binding binding = new Binding("HorizontalAlignment");
                binding.Source = this;
                SetBinding(Control.HorizontalContentAlignmentProperty, binding);

                // If any entry is not a DataTemplate with content, the method returns with
                // _contentInitialized false, and RefreshDataContext keeps returning early.
                for (int i = 0; i < dataTemplates.Count; i++)
                {
                    if (dataTemplates[i] as DataTemplate == null || 
                        (dataTemplates[i] as DataTemplate).HasContent == false)
                        return;
                }
                _contentInitialized = true;
                RefreshDataContext();
            }
        }

        private void RefreshDataContext()
        {
            object contextToMatch = DataContext;

            // WPF's placeholder for a disconnected item is treated as having no context.
            if (contextToMatch != null && contextToMatch.ToString() == "{DisconnectedItem}")
                contextToMatch = null;

            // If there's no new context, do nothing
            if (contextToMatch == previousDataContext || !_contentInitialized)
                return;

            previousDataContext = contextToMatch;

            Type dataTypeOfNewContext = GetMatchingTypeFromTemplateList(contextToMatch);
            DataTypeContentControl newActiveContent = currentlyActiveContent;
            DataTypeContentControl nextViewToActivate = newActiveContent;

            // A different template type collapses the old view and finds or creates the new one.
            // The same type keeps the view and only updates its Content; for example, moving
            // between two items of one class reuses the same child.
            if (dataTypeOfNewContext != previousContentKey)
            {
                if (newActiveContent != null)
                    newActiveContent.Visibility = Visibility.Collapsed;

                if (dataTypeOfNewContext != null && contextToMatch != null)
                {
                    // The lookup entry already exists here, because matching adds it whenever it
                    // returns a non-null type.
                    if (!contents.Contains(dataTypeOfNewContext))
                    {
                        var content = new DataTypeContentControl();
                        content.Content = contextToMatch;
                        content.ContentTemplate = templateLookupDictionary[dataTypeOfNewContext];
                        contents.Add(dataTypeOfNewContext, content);
                    }

                    nextViewToActivate = contents[dataTypeOfNewContext] as DataTypeContentControl;

                    // The view is added to the panel only once; afterwards it is just shown or
                    // collapsed.
                    if (nextViewToActivate.Parent == null)
                    {
                        this.content.Children.Add(nextViewToActivate);
                    }
                }
                else
                {
                    // With no match or no context, nothing is shown and measuring returns zero.
                    nextViewToActivate = null;
                }
            }

            if (nextViewToActivate != null)
            {
                if (nextViewToActivate.Content != contextToMatch)
                {
                    nextViewToActivate.Content = contextToMatch;
                }
                nextViewToActivate.Visibility = Visibility.Visible;
            }

            currentlyActiveContent = nextViewToActivate;
            previousContentKey = dataTypeOfNewContext;
        }

        private Type GetMatchingTypeFromTemplateList(object contextToMatch)
        {
            // Only the match uses TreeModel; the view's Content remains the TreeNode itself.
            if (contextToMatch != null && contextToMatch is TreeNode)
                contextToMatch = (contextToMatch as TreeNode).TreeModel;

            Type contextType = contextToMatch == null ? null : contextToMatch.GetType();

            // If there's no new context, make sure no content gets selected
            if (contextType == null)
                return null;

            // For example, with SourceType Base, TargetType X and CheckForSubclass true, a Derived
            // context is matched as X.
            foreach (DataTypeMapping map in DataTypeMappings)
            {
                if (map.SourceType == contextType)
                {
                    contextType = map.TargetType;
                    break;
                }
                else if (map.CheckForSubclass && map.SourceType.IsAssignableFrom(contextType))
                {
                    contextType = map.TargetType;
                    break;
                }
            }

            if (contextType == lastType)
            {
                return lastContentKey;
            }

            if (typeXref.ContainsKey(contextType))
            {
                return typeXref[contextType];
            }

            Type dataTypeMatch = null;

            // Templates are tried in insertion order, so a base-class template listed before a
            // derived one catches both.
            foreach (DataTemplate dataTemplate in DataTemplates.Values)
            {
                Type templateType = dataTemplate.DataType as Type;

                if (templateType != null && templateType.IsAssignableFrom(contextType))
                {
                    dataTypeMatch = templateType;

                    if (templateLookupDictionary.ContainsKey(templateType))
                        break;

                    templateLookupDictionary.Add(templateType, dataTemplate);
                    break;
                }
            }

            // A null result is cached as well, so a type with no template is not searched again.
            typeXref.Add(contextType, dataTypeMatch);
            lastContentKey = dataTypeMatch;
            lastType = contextType;

            return dataTypeMatch;
        }

        #endregion
    }
}
