/*
 * Contract for an attached document tied to a PDF path: an entity with hierarchy, a page list with
 * a count and a lookup by page number, a bindable cached image list, and truncation details
 * through IsTruncated and TruePageCount.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.Documents
{
  public interface ICadDocDocument : ICadEntity, IDisposable, IDynamicObjectWithHierarchy
  {
    IEnumerable<ICadDocDocumentPage> Pages { get; }
    int PageCount { get; }
    string PathToPdfFile { get; }
    BindingList<DisplayedDocumentImageInfo> CachedImageSource { get; set; }
    bool IsTruncated { get; }
    int TruePageCount { get; }

    ICadDocDocumentPage GetPage(int pageNumber);
  }
}
