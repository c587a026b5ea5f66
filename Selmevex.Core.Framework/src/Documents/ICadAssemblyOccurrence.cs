using System.Collections.Generic;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
  /// <summary>
  /// Encapsulates an occurrence of an assembly.
  /// </summary>
  public interface ICadAssemblyOccurrence : ICadComponentOccurrence, IFingerprintable
  {
    /// <summary>
    /// The assembly this occurrence places; the same assembly can be referenced by many
    /// occurrences.
    /// </summary>
    ICadAssembly ReferencedAssembly { get; }

    #region Tree Utilities
    IEnumerable<ICadComponentOccurrence> Nodes { get; }
    int NodeCount { get; }
    /// <summary>
    /// Returns the occurrence matching the name, with the count selecting among several matches.
    /// </summary>
    ICadComponentOccurrence SearchByName(string inSearchName, int inCount);
    /// <summary>
    /// The bread crumb is a list of child indices walked from this node down, one index per level.
    /// </summary>
    ICadComponentOccurrence FindByPath(IList<int> inBreadCrumb);
    void RemoveChildNode(ICadComponentOccurrence occurrence);
    void AddChild(ICadComponentOccurrence child);

    // Get children to use with visibility / explosion alg since they can appear as occurrences as well
    List<ICadOccurrence> GetVisibilityChildren();
    #endregion
  }
}
