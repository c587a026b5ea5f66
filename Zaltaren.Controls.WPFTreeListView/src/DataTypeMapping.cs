/*
 * Makes DataTypeControlSelector treat SourceType, and its subclasses by default, as TargetType.
 */
using System;

namespace Zaltaren.Controls.WPFTreeListView
{
    public class DataTypeMapping
    {
        public DataTypeMapping()
        {
            CheckForSubclass = true;
        }

        public Type SourceType { get; set; }
        public Type TargetType { get; set; }
        public bool CheckForSubclass { get; set; }
    }
}
