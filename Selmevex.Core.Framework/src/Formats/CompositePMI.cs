using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Selmevex.Core.Framework.Formats
{
  /// <summary>
  /// Serializable struct to hold the information about a proitem that maps to "composite type view" when imported into CoreFramework
  /// In NX, a note and a curve created when a dotted witness line is attached to a note in some view are exported as 
  /// proitems with name "Leader Line Premium" and "Witness Line Premium" respectively.  These are not pmi/pmi set in NX.
  /// They are imported in CF as a CompositeTypeView, because in CF, dim line is a witness line in CF's parlance.
  /// </summary>
  [DataContract]
  public struct CompositePMI
  {
    /// <summary>
    /// List of ids of proitems that are interpreted as noteText in CF.
    /// </summary>
    [DataMember]
    public readonly List<uint> noteIds;

    /// <summary>
    /// List of ids of proitems that are interpreted as dimension line in CF.
    /// </summary>
    [DataMember]
    public readonly List<uint> curveIds;

    /// <summary>
    /// Keeps the caller's lists as given without copying them, so changes the caller makes later
    /// show up here. Either list may be null.
    /// </summary>
    public CompositePMI(List<uint> noteIds, List<uint> curveIds)
    {
      this.noteIds = noteIds;
      this.curveIds = curveIds;
    } // End of CompositePMI()
  } // End of NXCompositePMI
} // End of namespace
