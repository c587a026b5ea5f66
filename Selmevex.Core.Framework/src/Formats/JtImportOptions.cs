using System;
using System.Collections.Generic;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Primitives;

namespace Selmevex.Core.Framework.Formats
{
  /// <summary>
  /// Import options for JT files
  /// </summary>
  [Serializable]
  public class JtImportOptions : ImportOptions
  {
    private ELoadGeometryType loadGeometryType;
    /// <summary>
    /// EBOM loading is on by default, while every other flag starts false.
    /// </summary>
    private bool loadUsingEbom = true;
    private bool ignoreParentScaleFactor;
    private bool isPidReliable;
    private bool nxAdvancedMergeBodies;
    private EClientFormatType clientFormatType = EClientFormatType.None;
    private bool nxAdvancedExpandInstancesAsCopies;
    private List<string> suppressedAttributeNamesList;

    private bool usePartColorFromProductStructure;

    /// <summary>
    /// Flags specifying the types of geometry to load
    /// </summary>
    public ELoadGeometryType LoadGeometryType {
      get { return loadGeometryType; }
      set { loadGeometryType = value; }
    } // End of LoadGeometryType

    /// <summary>
    /// Enable or disable the use of EBOM structure
    /// </summary>
    public bool LoadUsingEbom {
      get { return loadUsingEbom; }
      set { loadUsingEbom = value; }
    } // End of LoadUsingEbom

    /// <summary>
    /// Should we ignore the scale factor of the parent component
    /// </summary>
    public bool IgnoreParentScaleFactor { get{ return ignoreParentScaleFactor; } 
                                          set{ ignoreParentScaleFactor = value; } } // End of IgnoreParentScaleFactor

    /// <summary>
    /// Is the Part Id reliable
    /// </summary>
    public bool IsPidReliable { get { return isPidReliable; } set { isPidReliable = value; } } // End of IsPidReliable

    /// <summary>
    /// Sets whether to merge bodies into a single body in NX Advanced Reader.
    /// </summary>
    /// <remarks>
    /// This option disables checking for overlap and intersections, and merges all standalone bodies into a single 
    /// body irrespective of how they are stored in NX.
    /// </remarks>
    public bool NXAdvancedMergeBodies { get { return nxAdvancedMergeBodies; }
                                        set { nxAdvancedMergeBodies = value; } }

    /// <summary>
    /// Gets / sets whether or not to expand the instances as well as import the corresponding visuals.
    /// </summary>
    public bool NxAdvancedExpandInstancesAsCopies
    {
      get { return nxAdvancedExpandInstancesAsCopies; }
      set { nxAdvancedExpandInstancesAsCopies = value; }
    } // End of NxAdvancedExpandInstancesAsCopies

    public EClientFormatType ClientFormatType { get { return clientFormatType; }
                                                set { clientFormatType = value; }  } // End of ClientFormatType

    /// <summary>
    /// Gets or sets whether the scene should override part color with color from the product structure
    /// </summary>
    public bool UsePartColorFromProductStructure { get { return usePartColorFromProductStructure; }
                                                   set { usePartColorFromProductStructure = value; } } // End of UsePartColorFromProductStructure

    /// <summary>
    /// Copies the base options and the JT flags by field. SuppressedAttributeNamesList is not
    /// copied, so the target keeps its own list.
    /// </summary>
    public void Set(JtImportOptions inOther)
    {
      base.Set(inOther);
      loadGeometryType = inOther.loadGeometryType;
      loadUsingEbom = inOther.loadUsingEbom;
      ignoreParentScaleFactor = inOther.ignoreParentScaleFactor;
      isPidReliable = inOther.isPidReliable;
      nxAdvancedMergeBodies = inOther.nxAdvancedMergeBodies;
      nxAdvancedExpandInstancesAsCopies = inOther.nxAdvancedExpandInstancesAsCopies;
      clientFormatType = inOther.clientFormatType;
      UsePartColorFromProductStructure = inOther.usePartColorFromProductStructure;
    } // End of Set()

    /// <summary>
    /// List of Attribute Names that we don't want to load.
    /// </summary>
    public List<string> SuppressedAttributeNamesList
    {
      // The setter stores a new copy of the list, so later changes to the caller's list do not
      // reach this one. Passing null throws, because List<string> cannot be built from null. The
      // getter returns the stored list itself, which stays null until the setter is called.
      get { return suppressedAttributeNamesList; } set { suppressedAttributeNamesList = new List<string>(value); }
    } // End of SuppressedAttributeNamesList
  } // End of JtImportOptions
}
