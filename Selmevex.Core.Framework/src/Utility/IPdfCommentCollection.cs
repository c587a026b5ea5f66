/*
 * A growing list of PdfComment entries; comments can be added and read back, but this interface
 * has no removal.
 */
using System.Collections.Generic;

namespace Selmevex.Core.Framework.Utility
{
    public interface IPdfCommentCollection
    {
        void AddComment(PdfComment pdfComment);
        IEnumerable<PdfComment> GetComments();
        int Count { get; }
    }
}
