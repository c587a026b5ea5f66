/*
 * Turns numeric PMI and entity enum values into fixed display names, reads named imported
 * attributes from a CAD entity as a bool or an int with a default when absent, and defines a small
 * mutable font description. Each ToString method is a stand-alone switch on the enum's underlying
 * integer. Five of them return "UNKNOWN" for unmatched values, while the unit, tolerance modifier,
 * datum target and entity type converters each use their own fallback. Two switches subtract one
 * before matching, so their case labels sit one below the enum values they name. The two attribute
 * readers share one lookup path and differ only in the unboxed type and default.
 */
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Matches the underlying values 0 through 26, so value 17 yields "DimGDT"; any other value,
    /// negative or above 26, falls out of the switch to "UNKNOWN".
    /// </summary>
    internal static string DimensionSubTypeToString(SPAIopPMIDimensionSubType iDimSubType)
    {
        switch (iDimSubType)
        {
            case (SPAIopPMIDimensionSubType)0:
                return "Distance";
            case (SPAIopPMIDimensionSubType)1:
                return "DistanceOffset";
            case (SPAIopPMIDimensionSubType)2:
                return "Length";
            case (SPAIopPMIDimensionSubType)3:
                return "Length_OR_Distance";
            case (SPAIopPMIDimensionSubType)4:
                return "LengthCurvilinear";
            case (SPAIopPMIDimensionSubType)5:
                return "Angle";
            case (SPAIopPMIDimensionSubType)6:
                return "Radius";
            case (SPAIopPMIDimensionSubType)7:
                return "RadiusTangent";
            case (SPAIopPMIDimensionSubType)8:
                return "RadiusCylinder";
            case (SPAIopPMIDimensionSubType)9:
                return "RadiusEdge";
            case (SPAIopPMIDimensionSubType)10:
                return "Diameter";
            case (SPAIopPMIDimensionSubType)11:
                return "DiameterTangent";
            case (SPAIopPMIDimensionSubType)12:
                return "DiameterCylinder";
            case (SPAIopPMIDimensionSubType)13:
                return "DiameterEdge";
            case (SPAIopPMIDimensionSubType)14:
                return "DiameterCone";
            case (SPAIopPMIDimensionSubType)15:
                return "Chamfer";
            case (SPAIopPMIDimensionSubType)16:
                return "Slope";
            case (SPAIopPMIDimensionSubType)17:
                return "DimGDT";
            case (SPAIopPMIDimensionSubType)18:
                return "DimDatumFeature";
            case (SPAIopPMIDimensionSubType)19:
                return "DimDatumTarget";
            case (SPAIopPMIDimensionSubType)20:
                return "DimBalloon";
            case (SPAIopPMIDimensionSubType)21:
                return "No_Dim";
            case (SPAIopPMIDimensionSubType)22:
                return "AngleArc";
            case (SPAIopPMIDimensionSubType)23:
                return "LengthCircular";
            case (SPAIopPMIDimensionSubType)24:
                return "Fillet";
            case (SPAIopPMIDimensionSubType)25:
                return "CoordDimension_2D";
            case (SPAIopPMIDimensionSubType)26:
                return "CoordDimension_3D";
        }
        return "UNKNOWN";
    }

    /// <summary>
    /// Converts a unit enum by value; value 1 yields "MM" and value 14 yields "GRADE".
    /// </summary>
    internal static string UnitToString(SPAIopPMIUnit iUnit)
    {
        // Shifting by one makes enum value 1 hit case 0. For example, enum value 10 becomes 9 and
        // returns "DEGREE". Enum value 0, negatives and anything above 14 reach the default and
        // return "None", so a missing unit and an out-of-range one look the same to callers.
        switch ((int)iUnit - 1)
        {
            case 0:
                return "MM";
            case 1:
                return "INCH";
            case 2:
                return "METER";
            case 3:
                return "CM";
            case 4:
                return "KM";
            case 5:
                return "FOOT";
            case 6:
                return "F_I_F64";
            case 7:
                return "F_I_F16";
            case 8:
                return "F_I_DEC";
            case 9:
                return "DEGREE";
            case 10:
                return "MINUTE";
            case 11:
                return "SECOND";
            case 12:
                return "RADIAN";
            case 13:
                return "GRADE";
            default:
                return "None";
        }
    }

    /// <summary>
    /// Value 0 returns "None" and is a real case, while values outside 0 through 4 return
    /// "UNKNOWN", so callers can tell the two apart.
    /// </summary>
    internal static string ToleranceValueTypeToString(SPAIopPMIToleranceValueType iToleranceValueType)
    {
        switch (iToleranceValueType)
        {
            case (SPAIopPMIToleranceValueType)0:
                return "None";
            case (SPAIopPMIToleranceValueType)1:
                return "Diameter";
            case (SPAIopPMIToleranceValueType)2:
                return "Radius";
            case (SPAIopPMIToleranceValueType)3:
                return "Spherical";
            case (SPAIopPMIToleranceValueType)4:
                return "Square";
        }
        return "UNKNOWN";
    }

    /// <summary>
    /// Names geometric tolerance kinds for enum values 1 through 17.
    /// </summary>
    internal static string ToleranceTypeToString(SPAIopPMIToleranceType iToleranceType)
    {
        // The subtraction aligns enum value 1 with case 0. For example, value 10 becomes 9 and
        // returns "Location_TruePosition", and 17 becomes 16 and returns "RunOut_Total". Value 0,
        // or anything above 17, yields "UNKNOWN".
        switch ((int)iToleranceType - 1)
        {
            case 0:
                return "Form_Straightness";
            case 1:
                return "Form_Flatness";
            case 2:
                return "Form_Circularity";
            case 3:
                return "Form_Cylindricity";
            case 4:
                return "Form_ProfileAnyLine";
            case 5:
                return "Form_ProfileAnySurface";
            case 6:
                return "Orientation_Parallelism";
            case 7:
                return "Orientation_Perpendicularity";
            case 8:
                return "Orientation_Angularity";
            case 9:
                return "Location_TruePosition";
            case 10:
                return "Location_Concentricity";
            case 11:
                return "Location_Coaxiality";
            case 12:
                return "Location_Symmetry";
            case 13:
                return "Location_PositionOfAnyLine";
            case 14:
                return "Location_PositionOfASurface";
            case 15:
                return "RunOut_Circular";
            case 16:
                return "RunOut_Total";
        }
        return "UNKNOWN";
    }

    /// <summary>
    /// Covers values 0 through 3, where 0 maps to "UnSupported"; every other value gives "UNKNOWN".
    /// </summary>
    internal static string RoughnessApplicabilityTypeToString(SPAIopPMIRoughnessApplicabilityType iApplicabilityType)
    {
        switch (iApplicabilityType)
        {
            case (SPAIopPMIRoughnessApplicabilityType)0:
                return "UnSupported";
            case (SPAIopPMIRoughnessApplicabilityType)1:
                return "SpecifiedSurfaceOnly";
            case (SPAIopPMIRoughnessApplicabilityType)2:
                return "AllPartSurfaces";
            case (SPAIopPMIRoughnessApplicabilityType)3:
                return "BasicSurface";
        }
        return "UNKNOWN";
    }

    /// <summary>
    /// Same 0 through 3 layout as the applicability converter, with 0 meaning "UnSupported" and
    /// other values "UNKNOWN".
    /// </summary>
    internal static string RoughnessObtentionTypeToString(SPAIopPMIRoughnessObtentionType iObtentionType)
    {
        switch (iObtentionType)
        {
            case (SPAIopPMIRoughnessObtentionType)0:
                return "UnSupported";
            case (SPAIopPMIRoughnessObtentionType)1:
                return "NotDefined";
            case (SPAIopPMIRoughnessObtentionType)2:
                return "MachiningMandatory";
            case (SPAIopPMIRoughnessObtentionType)3:
                return "MachiningForbidden";
        }
        return "UNKNOWN";
    }

    /// <summary>
    /// Maps underlying values 0 through 40 to modifier names.
    /// </summary>
    internal static string ToleranceModifierToString(SPAIopPMIToleranceModifier iZoneModifier)
    {
        switch (iZoneModifier)
        {
            case (SPAIopPMIToleranceModifier)0:
                return "NoModifier";
            case (SPAIopPMIToleranceModifier)1:
                return "MaterialCondition_Unsupported";
            case (SPAIopPMIToleranceModifier)2:
                return "MaterialCondition_NoModifier";
            case (SPAIopPMIToleranceModifier)3:
                return "MaterialCondition_Maximum";
            case (SPAIopPMIToleranceModifier)4:
                return "MaterialCondition_Least";
            case (SPAIopPMIToleranceModifier)5:
                return "MaterialCondition_RegardlessOfFeatureSize";
            case (SPAIopPMIToleranceModifier)6:
                return "TangentPlane_Unsupported";
            case (SPAIopPMIToleranceModifier)7:
                return "TangentPlane_NotTangent";
            case (SPAIopPMIToleranceModifier)8:
                return "TangentPlane_Tangent";
            case (SPAIopPMIToleranceModifier)9:
                return "FreeState_Unsupported";
            case (SPAIopPMIToleranceModifier)10:
                return "FreeState_Free";
            case (SPAIopPMIToleranceModifier)11:
                return "FreeState_NotFree";
            case (SPAIopPMIToleranceModifier)12:
                return "Statistical_Symbol";
            case (SPAIopPMIToleranceModifier)13:
                return "CommonZone";
            case (SPAIopPMIToleranceModifier)14:
                return "UnequallyDisposedZone";
            case (SPAIopPMIToleranceModifier)15:
                return "ProjectedState_Projected";
            case (SPAIopPMIToleranceModifier)16:
                return "ProjectedState_NotProjected";
            case (SPAIopPMIToleranceModifier)17:
                return "CircleU";
            case (SPAIopPMIToleranceModifier)18:
                return "Maximum";
            case (SPAIopPMIToleranceModifier)19:
                return "MinimaxFeature";
            case (SPAIopPMIToleranceModifier)20:
                return "DerivedFeature";
            case (SPAIopPMIToleranceModifier)21:
                return "DynamicProfile";
            case (SPAIopPMIToleranceModifier)22:
                return "LeastSquareFeature";
            case (SPAIopPMIToleranceModifier)23:
                return "MaximumInscribedFeature";
            case (SPAIopPMIToleranceModifier)24:
                return "MinimumCircumscribedFeature";
            case (SPAIopPMIToleranceModifier)25:
                return "SeparateZone";
            case (SPAIopPMIToleranceModifier)26:
                return "OffsetZone";
            case (SPAIopPMIToleranceModifier)27:
                return "VariableAngle";
            case (SPAIopPMIToleranceModifier)28:
                return "OrientationConstraint";
            case (SPAIopPMIToleranceModifier)29:
                return "MinimaxAssociation";
            case (SPAIopPMIToleranceModifier)30:
                return "MinimaxAssociationWithExternalConstraint";
            case (SPAIopPMIToleranceModifier)31:
                return "MinimaxAssociationWithInternalConstraint";
            case (SPAIopPMIToleranceModifier)32:
                return "LeastSquareAssociation";
            case (SPAIopPMIToleranceModifier)33:
                return "LeastSquareAssociationWithExternalConstraint";
            case (SPAIopPMIToleranceModifier)34:
                return "LeastSquareAssociationWithInternalConstraint";
            case (SPAIopPMIToleranceModifier)35:
                return "MinimumCircumscribedAssociation";
            case (SPAIopPMIToleranceModifier)36:
                return "MaximumInscribedAssociation";
            case (SPAIopPMIToleranceModifier)37:
                return "TotalRangeOfDeviations";
            case (SPAIopPMIToleranceModifier)38:
                return "PeakHeight";
            case (SPAIopPMIToleranceModifier)39:
                return "ValleyDepth";
            case (SPAIopPMIToleranceModifier)40:
                return "StandardDeviation";
            // The fallback reuses the name for value 0, so an out-of-range modifier such as 41
            // reads as "NoModifier" and cannot be told apart from a real value 0.
            default:
                return "NoModifier";
        }
    }

    /// <summary>
    /// Cases start at 1, so value 0 has no name of its own and, like any value above 7, returns
    /// "Unknown". This fallback is mixed case, unlike the "UNKNOWN" used by several other
    /// converters.
    /// </summary>
    internal static string DatumTargetTypeToString(SPAIopPMIDatumTargetType type)
    {
        switch (type)
        {
            case (SPAIopPMIDatumTargetType)1:
                return "Point";
            case (SPAIopPMIDatumTargetType)2:
                return "Line";
            case (SPAIopPMIDatumTargetType)3:
                return "AreaCircular";
            case (SPAIopPMIDatumTargetType)4:
                return "AreaRectangular";
            case (SPAIopPMIDatumTargetType)5:
                return "AreaFace";
            case (SPAIopPMIDatumTargetType)6:
                return "Feature";
            case (SPAIopPMIDatumTargetType)7:
                return "UserDefined";
        }
        return "Unknown";
    }

    /// <summary>
    /// Values 1 through 7 return the enum's name prefixed with "SPAIopEntityType_", and anything
    /// else returns the prefixed "Unknown" name, so every result carries the same prefix.
    /// </summary>
    internal static string EntityTypeToString(SPAIopEntityType type)
    {
        switch (type)
        {
            case (SPAIopEntityType)1:
                return "SPAIopEntityType_Original";
            case (SPAIopEntityType)2:
                return "SPAIopEntityType_Instance";
            case (SPAIopEntityType)3:
                return "SPAIopEntityType_ACIS";
            case (SPAIopEntityType)4:
                return "SPAIopEntityType_CGM";
            case (SPAIopEntityType)5:
                return "SPAIopEntityType_Parasolid";
            case (SPAIopEntityType)6:
                return "SPAIopEntityType_Visu";
            case (SPAIopEntityType)7:
                return "SPAIopEntityType_MfgFeature";
        }
        return "SPAIopEntityType_Unknown";
    }

    /// <summary>
    /// The return is marshalled as a one-byte value when the method is called across a native
    /// boundary. A missing attribute reads as false, so absence and a stored false give the same
    /// result.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ReadImportedBoolAttribute(string name, ICadEntity entity)
    {
        // The id is built from the imported-attribute base, the caller's name and true, and the
        // same construction appears in the int reader, so both resolve names the same way.
        object obj = entity.GetImportedAttributeValue(new DynamicAttributeId(DynamicAttributeId.ImportedAttributeIdBase, name, true));
        if (obj != null)
        {
            // Unboxing demands a boxed bool; a stored value of any other type throws
            // InvalidCastException instead of converting.
            return (bool)obj;
        }
        return false;
    }

    /// <summary>
    /// A missing attribute reads as 0, indistinguishable from a stored 0.
    /// </summary>
    internal static int ReadImportedIntAttribute(string name, ICadEntity entity)
    {
        object obj = entity.GetImportedAttributeValue(new DynamicAttributeId(DynamicAttributeId.ImportedAttributeIdBase, name, true));
        if (obj != null)
        {
            // The unbox only succeeds for a boxed int; a boxed long, short or double throws
            // InvalidCastException rather than being widened or narrowed.
            return (int)obj;
        }
        return 0;
    }
}

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// Holds font settings in public mutable fields, so any holder of an instance can change them
    /// after construction.
    /// </summary>
    public class VisualFont
    {
        /// <summary>
        /// Initial value kept by the parameterless constructor and replaced by both other
        /// constructors.
        /// </summary>
        public double fontHeight = 0.005;

        /// <summary>
        /// Starts empty rather than null, so an instance built with the parameterless constructor
        /// never has a null name unless a caller assigns one.
        /// </summary>
        public string fontName = string.Empty;

        /// <summary>
        /// Both scaling factors default to 1 when no values are supplied.
        /// </summary>
        public float spacingFactor = 1f;

        public float widthScalingFactor = 1f;

        /// <summary>
        /// Assigns all four fields from the arguments, so none of the field initial values survive
        /// this constructor; no range checks are made, so zero or negative sizes pass through
        /// unchanged.
        /// </summary>
        public VisualFont(double fntHeight, string fntName, float spacFactor, float widScalingFactor)
        {
            fontHeight = fntHeight;
            this.fontName = fntName;
            spacingFactor = spacFactor;
            widthScalingFactor = widScalingFactor;
        }

        /// <summary>
        /// Copies each field from the given instance, so later edits to either object do not affect
        /// the other. The name string is shared, which is harmless because strings are immutable. A
        /// null argument throws NullReferenceException on the first field read.
        /// </summary>
        public VisualFont(VisualFont existing)
        {
            fontHeight = existing.fontHeight;
            fontName = existing.fontName;
            spacingFactor = existing.spacingFactor;
            widthScalingFactor = existing.widthScalingFactor;
        }

        /// <summary>
        /// Leaves every field at its declared initial value: height 0.005, empty name and both
        /// factors at 1.
        /// </summary>
        public VisualFont()
        {
        }
    }
}
