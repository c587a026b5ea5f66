using System;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A 3D text note with a leader line. It has both Font and the inherited TextFont, and
    /// implementers decide whether the two are linked.
    /// </summary>
    public interface ITextNote : IText3d, IEquatable<ITextNote>
    {
        /// <summary>
        /// Gets or sets the font for this text note.
        /// </summary>
        System.Drawing.Font Font { get; set; }

        /// <summary>
        /// Anchor location for the text note
        /// </summary>
        Utility.Math.Vector3d TextLocation { get; set; }

        /// <summary>
        /// Gets or sets the text alignment pf the leader line in the horizontal axis.
        /// </summary>
        TextHorizontalAlignment HorizontalAlignment { get; set; }

        /// <summary>
        /// Size of the is set when the leader line is made in order for uniformity
        /// in spacing between the leader line and text room for text.
        /// </summary>
        int TextBoxWidth { get; set; }

        /// <summary>
        /// Gets or sets the text alignment in the vertical axis.
        /// </summary>
        TextVerticalAlignment VerticalAlignment { get; set; }

        /// <summary>
        /// Gets or sets the leader line attached to the text note.
        /// </summary>
        Utility.Math.Vector3d LeaderLineEndLocation { get; set; }

        /// <summary>
        /// Gets or sets the color of the leader line attached to the text note.
        /// </summary>
        System.Drawing.Color LeaderLineColor { get; set; }

        /// <summary>
        /// Hides IText3d.DeepCopy so that the copy is returned as ITextNote.
        /// </summary>
        new ITextNote DeepCopy();
    }
}
