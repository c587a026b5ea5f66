using System;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Styled text that can be placed in 3D: text, font and colour.
    /// </summary>
    public interface IText3d : IEquatable<IText3d>
    {
        /// <summary>
        /// The field that stores the string to be printed
        /// </summary>
        string Text
        {
            // The text to be drawn.
            get;
            // Sets the text to be drawn.
            set;
        }

        /// <summary>
        /// Gets or sets the font for this text box.
        /// </summary>
        System.Drawing.Font TextFont { get; set; }

        /// <summary>
        /// The field that stores the color of the lettering
        /// </summary>
        System.Drawing.Color TextColor
        {
            // The colour of the lettering.
            get;
            // Sets the colour of the lettering.
            set;
        }

        /// <summary>
        /// The Font is disposable, so a copy should not dispose a Font it shares with the source.
        /// </summary>
        IText3d DeepCopy();
    }
}
