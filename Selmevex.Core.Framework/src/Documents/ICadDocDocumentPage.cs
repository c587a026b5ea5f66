/*
 * One page of an ICadDocDocument, linked back through ContainingDocument, whose image is offered
 * as raw bytes, as a file path, or as an Image loaded lazily and released with DisposePageImage.
 */
using System;
using System.Drawing;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.Documents
{
  public interface ICadDocDocumentPage : ICadEntity, IDisposable, IDynamicObjectWithHierarchy
  {
    int PageNumber { get; }
    byte[] PageImageData { get; }
    ICadDocDocument ContainingDocument { get; set; }
    bool IsProcessedImageRequired { get; }
    string PageImageFile { get; }

    Image LazyLoadPageImage();
    void DisposePageImage();
  }
}
