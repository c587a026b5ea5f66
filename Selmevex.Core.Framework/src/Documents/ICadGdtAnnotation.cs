/*
 * Describes a GDT annotation owned by a component: its type, source CAD id, associations to core
 * entities, orientation, text height, nominal value with upper and lower tolerances, and groups of
 * Qip geometry. The region names tie these groups to dimensions, envelopes and surface finishes.
 * Two DeepCopy overloads make copies either for a new owner component or under a new source id.
 */
using System;
using System.Collections.Generic;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
  public interface ICadGdtAnnotation : ICadDisplayableChild
  {
    GdtType GdtType { get; set; }
    string SourceCadId { get; }
    int OwnerComponentId { get; }

    /// <summary>
    /// Associations are CoreEntityId values; Add, Remove and Clear edit the collection that
    /// GdtAssociations and GdtAssociationCount report.
    /// </summary>
    void AddGdtAssociation(CoreEntityId coreId);
    void RemoveGdtAssociation(CoreEntityId coreId);
    void ClearGdtAssociations();

    int GdtAssociationCount { get; }
    IEnumerable<CoreEntityId> GdtAssociations { get; }
    ICoreFingerprint TemporaryFingerprint { get; }

    bool IsAnnotation3D { get; }

    bool IsClippable { get; }
    IGdtOrientation Orientation { get; set; }
    bool IsBalloon { get; }

    /// <summary>
    /// The unit is fixed in the name as meters, independent of the ELengthUnit held in LengthUnit.
    /// </summary>
    double TextHeightInMeters { get; set; }

    /// <summary>
    /// Nominal value and both tolerances are held as strings, not numbers.
    /// </summary>
    string NominalValue { get; set; }

    string UpperTolerance { get; set; }

    string LowerTolerance { get; set; }

    int NumberOfLines { get; set; }



    #region Conditional Dimension Related


    Vector3d QipTextLocation { get; set; }

    Vector3d QipArrow1Location { get; set; }

    Vector3d QipArrow2Location { get; set; }


    Vector3d QipWitness1Location { get; set; }

    Vector3d QipWitness2Location { get; set; }


    Vector3d QipZExtLineEnd1 { get; set; }

    Vector3d QipZExtLineEnd2 { get; set; }


    Vector3d QipDimensionNormal { get; set; }
    #endregion Conditional Dimension Related

    #region Conditional Envelope Related

    /// <summary>
    /// One Vector3d array per list entry; names are kept in the separate QipEnvelopeName string
    /// list.
    /// </summary>
    List<Vector3d[]> QipEnvelope { get; set; }


    List<string> QipEnvelopeName { get; set; }
    #endregion Conditional Envelope Related

    #region Conditional Surface Finish Related
    Vector3d QipSurfaceFinishLocation { get; set; }
    List<Vector3d> QipSurfaceFinishLeaders { get; set; }
    #endregion Conditional Surface Finish Related
    DimensionType DimensionType { get; set; }

    #region      Conditional Stack Dimension
    ELengthUnit LengthUnit { get; set; }
    #endregion Conditional Stack Dimension

    #region Conditional Diameter
    Guid GroupID { get; set; }
    #endregion Conditional Diameter

    ICadGdtAnnotation DeepCopy(ICadDagComponent newOwner);

    /// <summary>
    /// Copies this object to a new instance.
    /// </summary>
    ICadGdtAnnotation DeepCopy(string gdtSourceId);

  }
}
