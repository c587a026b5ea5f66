namespace Selmevex.Core.Framework.Documents
{
  /// <summary>
  /// Encapsulates an occurrence of something.
  /// </summary>
  public interface ICadChildOccurrence : ICadOccurrence
  {
    /// <summary>
    /// The definition entity that this occurrence stands for in the tree.
    /// </summary>
    ICadEntity ReferencedEntity { get; }

    /// <summary>
    /// Rebinds references to entities in the given document, used after the occurrence is moved or
    /// copied into another document.
    /// </summary>
    void FixYourReferences(ICadDocument newOwnerDoc);
  }
}
