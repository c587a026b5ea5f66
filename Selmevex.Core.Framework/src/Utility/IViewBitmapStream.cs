/*
 * Receives bitmaps through Write; what is done with them is left to the implementation.
 */
using System.Drawing;

namespace Selmevex.Core.Framework.Utility
{
    public interface IViewBitmapStream
    {
        void Write(Bitmap bitmap);
    }
}
