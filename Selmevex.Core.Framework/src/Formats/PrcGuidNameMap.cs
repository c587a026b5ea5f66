using System;
using System.Collections.Generic;
using System.Globalization;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Framework.Formats
{
  /// <summary>
  /// Guid data from the PRC mesh
  /// </summary>
  [Serializable]
  public class PrcGuidData
  {
    public int entityId;
    public int entityType;
    public int fatherId;
    public string guidName;

    public PrcGuidData(int entId, int entType, int paId, string name)
    {
      entityId = entId;
      entityType = entType;
      fatherId = paId;
      guidName = name;
    } //End of PrcGuidData

    public override string ToString()
    {
      // The invariant culture keeps the output the same on every locale.
      return string.Format(CultureInfo.InvariantCulture, "entityId='{0}', entityType='{1}' fatherId='{2}' guidName='{3}'", entityId, entityType, fatherId, guidName);
    } // End of ToString()
  } // End of PrcGuidData

  /// <summary>
  /// Map of PRC Guid name to PRC name
  /// </summary>
  [Serializable]
  public class PrcGuidNameMap
  {
    // The id is of a part instance (225), body instance (232), pmi instance (262), part def (220), body (310)
    private Dictionary<int, List<PrcGuidData>> guidNameMap;

    /// <summary>
    /// The Constructor
    /// </summary>
    public PrcGuidNameMap()
    {
      guidNameMap = new Dictionary<int, List<PrcGuidData>>();
    }

    /// <summary>
    /// Returns the text before the first ".". Because this reads the ToString text, which starts
    /// with "entityId=", that is not the guid name alone. It throws if entityId is missing, if
    /// index is out of range, or if the text has no ".".
    /// </summary>
    public string QaGuid(int entityId, int index)
    {
      string sGuidNameRaw = guidNameMap[entityId][index].ToString();
      return sGuidNameRaw.Substring(0, sGuidNameRaw.IndexOf("."));
    }
    /// <summary>
    /// Adds an item to the PRC Guid name map
    /// </summary>
    /// <param name="item">The guid data to add</param>
    public void AddItem(PrcGuidData item)
    {
      // A list is created the first time an id is seen.
      if (!guidNameMap.ContainsKey(item.entityId))
      {
        guidNameMap[item.entityId] = new List<PrcGuidData>();
      } // End of if

      // The same item is stored under its own id and, when it has a father, under the father's id
      // as well. Lookups keyed on the father therefore also find the item, so the loops below
      // check entityId and fatherId again.
      PrcGuidData PGD = item;
      guidNameMap[item.entityId].Add(PGD);

      // A fatherId of -1 means the item has no father, so it is stored only under its own id.
      if (item.fatherId != -1)
      {
        if (!guidNameMap.ContainsKey(item.fatherId))
        {
          guidNameMap[item.fatherId] = new List<PrcGuidData>();
        } // End of if
        guidNameMap[item.fatherId].Add(PGD);
      } // End of if
    } // End of AddItem()

    /// <summary>
    /// Builds the PDF node name for an entity from its guid name
    /// </summary>
    /// <param name="guidName">The PRC guid name</param>
    /// <param name="entity">The entity the name belongs to</param>
    /// <returns>The PDF node name</returns>
    string BuildPdfNodeName(string guidName, ICadEntity entity)
    {
      // A guid name that does not start with "node." is returned unchanged.
      string pdfNodeName = guidName;

      // PDF commons naming uses entity name of occurrence for nodes pertinent to this occurrence. Some times we generate unnamed occurrences. 
      //  They are temporarily named "node.node". This would fix occurrence guid names and pdf commons node names when occurrences are unnamed.
      if (entity is ICadAssemblyOccurrence &&
          string.IsNullOrEmpty(entity.Name) &&
          pdfNodeName.StartsWith("node."))
      {
        // For an unnamed assembly occurrence, the text after "node." is written twice. For
        // example, "node.abc" becomes "node.abcabc".
        pdfNodeName = $"{"node."}{pdfNodeName.Substring(5)}{pdfNodeName.Substring(5)}";
      }
      else if (entity is ICadGdtOccurrence &&
               pdfNodeName.StartsWith("node."))
      {
        // MDS sends PmiOccNode{n}/PmiNode{n} guids to PRC. However, there are no nodes for them.
      }
      else if (pdfNodeName.StartsWith("node."))
      {
        // Replaces the "node" prefix with the entity name and keeps the dot. For example,
        // "node.abc" for an entity named "Part" becomes "Part.abc".
        pdfNodeName = $"{entity.Name}{pdfNodeName.Substring(4)}";
      }
      return pdfNodeName;
    } // End of BuildPdfNodeName

    /// <summary>
    /// Returns every guid name that matches the entity's type and lookup rules. Entity types not
    /// handled here, and ids not in the map, give an empty list.
    /// </summary>
    public List<string> LookupEntityGuidName(ICadEntity entity, GuidLookupType lookupType)
    {
      List<string> guidNames = new List<string>();
      if (entity is ICadComponentOccurrence)
      {
        // The id is just the id of occ
        if (guidNameMap.ContainsKey(entity.Id))
        {
          foreach (PrcGuidData item in guidNameMap[entity.Id])
          {
            // get the body instance nodes (232) whose father is this occurrence for hide/show
            if (lookupType == GuidLookupType.ForShowHide)
            {
              // For show/hide, only body-instance records whose father is this occurrence count.
              if (item.entityType == 232)
              {
                if ( entity.Id == item.fatherId )
                {
                  guidNames.Add(BuildPdfNodeName(item.guidName, entity));
                }
              }
            }
            // get the OccGuid so CF strings can reference them (like hide/show)
            else if (lookupType == GuidLookupType.ForOccGuid) 
            {
              // For the occurrence guid, only the record the occurrence owns, with type 310,
              // counts.
              if (item.entityType == 310
                && entity.Id == item.entityId)
              {
                guidNames.Add(BuildPdfNodeName(item.guidName, entity));
              }
            }
          }
        }
      }
      else if (entity is ICadBodyOccurrence occurrence)
      {
        // The id is the body id  with the parent id ==
        ICadBodyOccurrence bodyOcc = occurrence;
        if (guidNameMap.ContainsKey(bodyOcc.Body.Id))
        {
          foreach (PrcGuidData item in guidNameMap[bodyOcc.Body.Id])
          {
            // The key is the body id, so the father check keeps only the instance under this body
            // occurrence's parent.
            if (item.entityType == 232 &&
                bodyOcc.Body.Id == item.entityId && // need to keep this helps remove some problems
                bodyOcc.Parent.Id == item.fatherId)
            {
              guidNames.Add(BuildPdfNodeName(item.guidName, entity));
            }
          }
        }
      }
      else if( entity is ICadGdtOccurrence )
      {
        // Take record of all the GDT occurrences, get GdtAnnotation id from it and
        // Get occurrence-name-node from the prc keyed entry where GdtAnnotation id is key, GdtAnn is value and ICadGdtOc is a father.
        var occ = (ICadGdtOccurrence)entity;
        if (guidNameMap.ContainsKey(occ.Gdt.Id))
        {
          foreach (PrcGuidData item in guidNameMap[occ.Gdt.Id])
          {
            // Records are stored under the GD&T id. Matching the father keeps only the one for
            // this occurrence's parent.
            if (occ.Gdt.Id == item.entityId &&
                occ.Parent.Id == item.fatherId)
            {
              guidNames.Add(BuildPdfNodeName(item.guidName, entity));
            }
          }
        }

      }
      else if (entity is ICadSupplementalGeometryOccurrence )
      {
        var occ = (ICadSupplementalGeometryOccurrence)entity;
        if (guidNameMap.ContainsKey(occ.SupplementalGeometry.Id))
        {
          foreach (PrcGuidData item in guidNameMap[occ.SupplementalGeometry.Id])
          {
            // The same rule as for GD&T: the supplemental geometry id must match and the father
            // must be this occurrence's parent.
            if (occ.SupplementalGeometry.Id == item.entityId &&
                occ.Parent.Id == item.fatherId)
            {
              guidNames.Add(BuildPdfNodeName(item.guidName, entity));
            }
          }
        }
      }
      else if (entity is ICadSupplementalGeometry sup)
      {
        if (guidNameMap.ContainsKey(sup.Id))
        {
          foreach (PrcGuidData item in guidNameMap[sup.Id])
          {
            // For a definition, every record the entity owns is taken, whatever its father.
            if (sup.Id == item.entityId)
            {
              guidNames.Add(BuildPdfNodeName(item.guidName, entity));
            }
          }
        }
      }
      return guidNames;
    } // End of LookupEntityGuidName()
  } // End of PrcGuidNameMap

  /// <summary>
  /// Extra data needed to help create the PRC
  /// </summary>
  [Serializable]
  public class PrcShelveData
  {
    Dictionary<CoreEntityId, int> faceToIndexMap;
    Dictionary<CoreEntityId, Utility.Math.Color4f> faceToColorMap;
    PrcGuidNameMap guidNameMap;

    /// <summary>
    /// Gets / sets the GUID Name Map used to name the PRC scene
    /// </summary>
    public PrcGuidNameMap GuidNameMap { get { return guidNameMap; } set { guidNameMap = value; } }

    /// <summary>
    /// Gets / sets the Face to index map
    /// </summary>
    public Dictionary<CoreEntityId, int> FaceToIndexMap { get { return faceToIndexMap; } set { faceToIndexMap = value; } }

    /// <summary>
    /// Gets / sets the Face to color map
    /// </summary>
    public Dictionary<CoreEntityId, Utility.Math.Color4f> FaceToColorMap { get { return faceToColorMap; } set { faceToColorMap = value; } }
  } // End of PrcShelveData
}
