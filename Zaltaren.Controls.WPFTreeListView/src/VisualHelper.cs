using System.Windows.Media;

namespace Zaltaren.Controls.WPFTreeListView
{
    /// <summary>
    /// Provides methods for working with the visual tree.
    /// </summary>
    public static class VisualHelper
    {
        /// <summary>
        /// Finds the visual child.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="visual">The visual.</param>
        /// <returns></returns>
        public static T FindVisualChild<T>(Visual visual)
            where T : Visual
        {
            // This searches depth-first, but checks each child itself before descending into it,
            // so it returns the first match in pre-order.
            var numVisuals = VisualTreeHelper.GetChildrenCount(visual);

            for (var i = 0; i < numVisuals; i++)
            {
                var v = (Visual) VisualTreeHelper.GetChild(visual, i);
                // Null children are skipped rather than searched.
                if (v == null)
                {
                    continue;
                }

                var child = v as T;

                if (child != null)
                {
                    return child;
                }

                child = FindVisualChild<T>(v);

                if (child != null)
                {
                    return child;
                }
            }


            // The result is null when no descendant of type T exists.
            return null;
        }
    }
}
