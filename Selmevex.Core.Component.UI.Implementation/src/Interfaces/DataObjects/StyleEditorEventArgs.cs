/*
 * Carries one value from a style editor control to its listeners. The generic base stores the
 * value once at construction and exposes it read-only. Each named subclass fixes its type: text
 * for fonts, sizes, colours, alignment and box settings, and a flag for bold and italic. This
 * gives every editor setting an event type of its own.
 */
using System;

namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    /// <summary>
    /// A style the user picked in the 3D view's rich-text or text-box style editor.
    /// </summary>
    public class StyleEditorEventArgs<T> : EventArgs
    {
        public StyleEditorEventArgs(T value)
        {
            Value = value;
        }

        /// <summary>
        /// There is no setter, so the value cannot change after the event is built.
        /// </summary>
        public T Value { get; }
    }

    /// <summary>
    /// Values are passed on as the given text; nothing here parses or checks them.
    /// </summary>
    public class RichTextStyleFontEventArgs : StyleEditorEventArgs<string> { public RichTextStyleFontEventArgs(string font) : base(font) { } }
    public class RichTextStyleFontSizeEventArgs : StyleEditorEventArgs<string> { public RichTextStyleFontSizeEventArgs(string size) : base(size) { } }
    public class RichTextStyleColorEventArgs : StyleEditorEventArgs<string> { public RichTextStyleColorEventArgs(string color) : base(color) { } }
    public class RichTextStyleBoldEventArgs : StyleEditorEventArgs<bool> { public RichTextStyleBoldEventArgs(bool bold) : base(bold) { } }
    public class RichTextStyleItalicEventArgs : StyleEditorEventArgs<bool> { public RichTextStyleItalicEventArgs(bool italic) : base(italic) { } }
    public class RichTextStyleAlignmentEventArgs : StyleEditorEventArgs<string> { public RichTextStyleAlignmentEventArgs(string alignment) : base(alignment) { } }
    /// <summary>
    /// The text-box settings follow the same pattern, each carrying a string value.
    /// </summary>
    public class TextBoxStyleBoxTypeEventArgs : StyleEditorEventArgs<string> { public TextBoxStyleBoxTypeEventArgs(string boxType) : base(boxType) { } }
    public class TextBoxStyleLeaderLineTypeEventArgs : StyleEditorEventArgs<string> { public TextBoxStyleLeaderLineTypeEventArgs(string leaderLineType) : base(leaderLineType) { } }
    public class TextBoxStyleBorderWidthEventArgs : StyleEditorEventArgs<string> { public TextBoxStyleBorderWidthEventArgs(string borderWidth) : base(borderWidth) { } }
    public class TextBoxStyleBorderColorEventArgs : StyleEditorEventArgs<string> { public TextBoxStyleBorderColorEventArgs(string borderColor) : base(borderColor) { } }
    public class TextBoxStyleBackgroundColorEventArgs : StyleEditorEventArgs<string> { public TextBoxStyleBackgroundColorEventArgs(string backgroundColor) : base(backgroundColor) { } }
}
