using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Microsoft.Win32.SafeHandles;
using System.Linq;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Datum geometry, meaning planes, axes, points, coordinate systems and curve data, attached to
    /// a component and read back by index below DatumCount.
    /// </summary>
    public interface ICadSupplementalGeometry : ICadDisplayableChild
    {
        /// <summary>
        /// points4 holds the four corners of the plane; GetDatumPlane returns it in the same form.
        /// </summary>
        void CreateDatumPlane(Vector3d[] points4);
        /// <summary>
        /// Uses default display settings; the overload below sets color, line font, width and fixed
        /// size explicitly.
        /// </summary>
        void CreateDatumAxis(Vector3d p1, Vector3d p2);
        /// <summary>
        /// fixedsize keeps the axis drawn at a constant size.
        /// </summary>
        void CreateDatumAxis(Vector3d p1, Vector3d p2, Color4f axisColor, LineFont lineFont, float lineWidth, bool fixedsize);
        /// <summary>
        /// Adds one datum point, read back with GetDatumPoint.
        /// </summary>
        void CreateDatumPoint(Vector3d p1);

        /// <summary>
        /// Use a matrix to represent a datum CoordinateSystem.  This works for both rightHanded and leftHanded
        /// system defintions.  Matrix4x4 is a column-major representation of a 3x4 matrix.
        /// </summary>
        void CreateDatumCoordinateSystem(Matrix4x4 transform, bool rightHand);
        /// <summary>
        /// Creates the geometry as reference geometry, which SupplementalGeometryType then reports.
        /// </summary>
        void CreateReferenceGeometry();

        /// <summary>
        /// Helper property so callers don't always have to query the generic dynamic object attribute.
        /// </summary>
        int DatumCount { get; }


        /// <summary>
        /// Load the geometry into quads, which is the only way FT1 can visualize a PMI balloon proxy.
        /// </summary>
        void GetDatumPlane(int index, out Vector3d[] points4);


        /// <summary>
        /// Load the geometry into end points.
        /// </summary>
        void GetDatumAxis(int index, out Vector3d p1, out Vector3d p2);


        /// <summary>
        /// Load the geometry into a 3D point.
        /// </summary>
        void GetDatumPoint(int index, out Vector3d p1);


        /// <summary>
        /// Read a right or left handed coordinate system as a 4 x 4 matrix.  Matrix4x4 is a column-major representation of a 3x4 matrix.
        /// </summary>
        void GetDatumCoordinateSystem(int index, out Matrix4x4 coordinateSystem);


        /// <summary>
        /// Get/Set the associated section cap part occurrence Id.
        /// </summary>
        int SectionCapPartOccurrenceId { get; set; }

        /// <summary>
        /// Stores the raw curve bytes together with polyline data for display; GetBrepCurveData
        /// returns only the bytes.
        /// </summary>
        void CreateBrepCurveData(byte[] brepData, Primitives.Primitives polylineData);
        /// <summary>
        /// DO NOT USE! Only StepToLdifWriter uses this API. EPIC BATTLE for improved HLR and performance ongoing.
        /// </summary>
        /// <remarks>
        /// These two methods for the SG are here for basic access. Other code accesses the
        /// dynamic attributes more directly via the named Ids
        /// * GeneratedCurveOccurrenceAttributeId
        /// * GeneratedCurveAttributeId
        /// * GeneratedPointAttributeId
        /// </remarks>
        byte[] GetBrepCurveData();

        /// <summary>
        /// Convenience helper. If Reference Geometry, returns one of the enum, and false otherwise.
        /// </summary>
        SupplementalGeometryType SupplementalGeometryType { get; }


        /// <summary>
        /// Get/Set the sourceCadId for this entity.  For use in the API.
        /// </summary>
        string SourceCadId{ get; }


        /// <summary>
        /// This method is used by the occurrence to identify parts in an assembly.
        /// </summary>
        int OwnerComponentId { get; }


        /// <summary>
        /// Accesses a snapshot of the xxx fingerprints (occurrence path)
        /// </summary>
        /// <remarks>
        /// TEST ONLY unless you really need it. Does not grant IsTemporary protection (TMI)
        /// </remarks>
        ICoreFingerprint TemporaryFingerprint { get; }

        /// <summary>
        /// Used by Section Cap algorithm.
        /// </summary>
        bool IsGeneratedCap { get; }

        /// <summary>
        /// Determines if the coordinate system is right or left handed. Useful when setting your client coordinate
        /// system from a Matrix4x4 attribute in ICadSupplementalGeometry interface.
        /// </summary>
        bool IsLeftHandDatumCoordinateSystem { get; set; }

        /// <summary>
        /// Make an instance of ICadSupplementalGeometry
        /// </summary>
        ICadSupplementalGeometry DeepCopy(ICadDagComponent newOwner, bool keepOriginalId );
    }

    /// <summary>
    /// Occurrence of a supplemental geometry item within the tree.
    /// </summary>
    public interface ICadSupplementalGeometryOccurrence : ICadDisplayableChildOccurrence
    {
        /// <summary>
        /// The geometry definition this occurrence places.
        /// </summary>
        ICadSupplementalGeometry SupplementalGeometry { get; }
    }
}
