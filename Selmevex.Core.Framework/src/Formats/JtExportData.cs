using System;
using System.Collections.Generic;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Formats
{
  /// <summary>
  /// Class that holds extra export data
  /// </summary>
  [Serializable]
  public class JtExportData
  {
    /// <summary>
    /// Used as a set of instance ids: only whether a key is present is read, and the bool value
    /// always holds true.
    /// </summary>
    readonly Dictionary<int, bool> useInstanceId = new();
    ListMap<int, int> partIdToFaceIdList;
    
    /// <summary>
    /// Gets / sets the Part Id to Face Id mapping list
    /// </summary>
    public ListMap<int, int> PartIdToFaceIdList
    {
      get { return partIdToFaceIdList; }
      set { partIdToFaceIdList = value; }
    } // End of PartIdToFaceIdList

    /// <summary>
    /// Adds an instance id to the list
    /// </summary>
    /// <param name="id">The instance id</param>
    public void AddInstanceId(int id)
    {
      // Dictionary.Add throws ArgumentException if the id is already present, so adding the same
      // id twice fails.
      useInstanceId.Add(id, true);
    } // End of AddInstanceId()

    /// <summary>
    /// Checks if an instance id is contained in the dictionary
    /// </summary>
    /// <param name="instanceId">The instance id</param>
    /// <returns>True if the instance id is found</returns>
    public bool UseInstanceIdContainsKey(int instanceId)
    {
      return useInstanceId.ContainsKey(instanceId);
    } // End of UseInstanceIdContainsKey
  } // End of JtExportData
}
