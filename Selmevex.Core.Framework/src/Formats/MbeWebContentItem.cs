using System.Collections.Generic;

namespace Selmevex.Core.Framework.Formats
{
  /// <summary>
  /// A representation of the data that needs to be filled in to present an MBE-Web content item
  /// </summary>
  /// 
  public class MbeWebContentItem
  {
    /// <summary>
    /// Id Of the overall item which can be rendered. This can contain multiple components (glb files, manifest file, panda files).
    /// </summary>
    public string Id { get; }

    /// <summary>
    /// Nonce for this item. This is a unique identifier
    /// </summary>
    public string Nonce { get; }

    /// <summary>
    /// The action type for this item (Initial Cad or Export)
    /// </summary>
    public string Action { get; }

    /// <summary>
    /// Document Id's being references by this item. As an example this could be a single cad file or an mbe.zip that
    /// contains multiple gltf, manifest and panda files.
    /// </summary>
    public List<string> ComponentIds { get; }

    public string SingleComponentExportId { get; set; }

    public bool SaaSExport { get; set; }

    /// <summary>
    /// Create a new MBE-Web content item describing the data needed to render a viewer
    /// </summary>
    /// <param name="id">The id of the MBE-Web content item</param>
    /// <param name="nonce">The nonce used for website rendering</param>
    /// <param name="action">The action for this item (what export or preview)</param>
    public MbeWebContentItem(string id, string nonce, string action)
    {
      // ComponentIds starts empty. No component is set for single-component export, and SaaS
      // export starts off.
      Id = id;
      Nonce = nonce;
      Action = action;
      ComponentIds = new List<string>();
      SingleComponentExportId = null;
      SaaSExport = false;
    } // End of MbeWebContentItem

    /// <summary>
    /// Add an MBE-Web component (model, png, jpeg, document, etc...) to the list of things that can be viewed.
    /// </summary>
    /// <param name="componentId">Id of the component that can be rendered</param>
    public void AddComponentId(string componentId)
    {
      ComponentIds.Add(componentId);
    } // End of AddComponentId

    /// <summary>
    /// Concatinate the Id's of our referenced components into a comma separated list.
    /// </summary>
    /// <returns>Comma separated list of components</returns>
    public string GetComponentIdsAsCommaSeparatedString()
    {
      // Joins the ids with commas by appending one after each id, then cutting off the trailing
      // comma. For example, "a" and "b" give "a,b".
      string concatList = "";
      foreach (string componentId in ComponentIds)
      {
        concatList += componentId + ",";
      }
      // With no components the result is "". A single empty id gives "," and the comma is left in
      // place, because the length is not greater than 1.
      if (concatList.Length > 1)
      {
        concatList = concatList.Substring(0, concatList.Length - 1);
      }
      return concatList;
    } // End of GetComponentIdsAsCommaSeparatedString

  } // End of MbeWebContentItem
}
