using System;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Formats
{
  /// <summary>
  /// Export options for JT files
  /// </summary>
  [Serializable]
  public class JtExportOptions : ExportOptions
  {
    private EJtExportType exportType;
    private bool exportMeshFacePids;

    /// <summary>
    /// Sets or gets the type of LOD that will be exported.
    ///  JT_HIGH_RSTL: high LOD 
    ///  JT_MEDIUM_RSTL: medium LOD
    ///  JT_LOW_RSTL: low LOD
    /// </summary>
    public EJtExportType ExportType { get { return exportType; } set { exportType = value; } } // End of ExportType

    /// <summary>
    /// When this flag is enabled the face id (fid)  of the JT mesh set will be set form the 
    /// underlying DDS face ids 
    /// </summary>
    public bool ExportMeshFacePids { get { return exportMeshFacePids; } set { exportMeshFacePids = value; } } // End of ExportMeshFacePids

    /// <summary>
    /// Copies the base options first, then the LOD type and the face pid flag.
    /// </summary>
    public void Set(JtExportOptions inOther)
    {
      base.Set(inOther);
      exportType = inOther.exportType;
      exportMeshFacePids = inOther.exportMeshFacePids;
    } // End of Set()
  } // End of JtExportOptions
}
