using System;

namespace Selmevex.Core.Framework.Documents
{
  /// <summary>
  /// Identifies the document by Id rather than by file name, because the file may be renamed or
  /// moved.
  /// </summary>
  public interface IDocument
  {
    /// <summary>
    /// Gets the product.
    /// </summary>
    ICadProduct GetProduct();

    /// <summary>
    /// Gets the version of this document.
    /// </summary>
    Version Version { get; }

    /// <summary>
    /// A unique identifier for this document.
    /// One cannot rely on FullFilename as it may be renamed / moved.
    /// </summary>
    int Id { get; }
  }
}
