using System.Collections.Generic;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
  /// <summary>
  /// Encapsulates an occurrence of something.
  /// </summary>
  public interface ICadOccurrence : ICadEntity, IDynamicObjectWithHierarchy
  {
    #region Get members

    /// <summary>
    /// Null at the root of the occurrence tree.
    /// </summary>
    ICadComponentOccurrence Parent { get; }
    bool IsDeleted { get; }
    #endregion Get members

    /// <summary>
    /// Marked stale occurrences are detached by RemoveStaleChildOccurrences on the parent.
    /// </summary>
    bool IsStale { get; set; }

    /// <summary>
    /// Get's the occurrences under the ancestor chain (itself included).
    /// </summary>
    IEnumerable<ICadOccurrence> GetSubtreeOccurrences();

    /// <summary>
    /// Gets and array of the occurrences under the ancestor chain (itself included).
    /// </summary>
    ICadOccurrence[] GetSubtreeOccurrences(Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap);

    /// <summary>
    /// Get's the occurrences ancestor chain.
    /// </summary>
    /// <returns></returns>
    IEnumerable<ICadOccurrence> GetAncestors();
    /// <summary>
    /// True when an ancestor assembly is collapsed, so this node is not shown on its own.
    /// </summary>
    bool IsCoveredByCollapseAssembly { get; }
  }
}
