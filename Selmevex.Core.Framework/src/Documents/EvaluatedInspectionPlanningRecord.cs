/*
 * Wraps one evaluated inspection characteristic as a read-only dynamic object. The constructor
 * captures the owning product, the ids, the associations, balloon and camera settings, a warning,
 * a bitmap and a view id. GetAttributeValue then maps each id from
 * InspectionCharacteristicAttributeIds to one of three sources: a stored field, a member of
 * Details, or a lookup through the owning product. SupportedAttributes lists those same sixteen
 * ids, and HasAttribute and AttributesNotDeleted go through that list, while the setter, delete
 * and undelete members leave the record unchanged. Small holders for animation events, occurrence
 * placements and displayed images sit beside it, with helpers that turn GDT names or numbers into
 * GdtType and dimension types into labels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Every attribute read is computed at call time from the members below, so a new Number,
    /// Details or bitmap shows up on the next GetAttributeValue call with no cache to refresh.
    /// </summary>
    public class EvaluatedInspectionPlanningRecord : IDynamicObject
    {
        /// <summary>
        /// Used to resolve the view from viewId and to count children, so it must be non-null
        /// before ViewName or NumberOfChildren is read.
        /// </summary>
        private readonly ICadProduct ownerProduct;
        /// <summary>
        /// Holds the caller's array as passed, not a copy; Associations, DetailedAssociations and
        /// AssociationsCount all read from it.
        /// </summary>
        private readonly EvaluatedInspectionPlanningAssociation[] associations;
        /// <summary>
        /// Only the id of the view is held; AssociatedView turns it into a view object on each
        /// read, and ViewId.InvalidId stands for no view.
        /// </summary>
        private ViewId viewId;

        public EvaluatedInspectionPlanningRecord(ICadProduct ownerProduct, Guid id, Guid parentId, EvaluatedInspectionPlanningAssociation[] associations, IBalloon balloonSettings, string warning, 
            ICameraSettings cameraSettings, Bitmap originalBitmap, ViewId viewId)
        {
            // balloonSettings is the only argument checked; the others, ownerProduct and
            // associations included, are stored as given.
            if (balloonSettings == null)
            {
                throw new ArgumentNullException("balloonSettings", "balloonSettings cannot be null");
            }

            this.ownerProduct = ownerProduct;
            this.Id = id;
            this.ParentId = parentId;
            this.associations = associations;
            this.Warning = warning;
            this.CameraSettings = cameraSettings;
            this.OriginalBitmap = originalBitmap;
            this.viewId = viewId;
            this.BalloonSettings = balloonSettings;
        }

        public Guid Id { get; }

        public IEnumerable<IFingerprintable> Associations
        {
            // Projects each association to its AssociatedEntity lazily, so the sequence reflects
            // the array's contents at the time it is enumerated.
            get { return associations.Select(a => a.AssociatedEntity); }
        }

        public IEnumerable<EvaluatedInspectionPlanningAssociation> DetailedAssociations
        {
            get { return associations; }
        }

        public int AssociationsCount
        {
            get { return associations.Length; }
        }

        public string Number { get; set; }
     
        public InspectionPlanningDetails Details { get; set; }
        /// <summary>
        /// Neither counter is read or changed inside this class; callers own their values.
        /// </summary>
        public int LightweightUpdateCounter { get; set; }
        public int HeavyweightUpdateCounter { get; set; }

        public IBalloon BalloonSettings { get; set; }
        public string Warning { get; }
        /// <summary>
        /// The private setter means that after construction only KillOriginalBitmap can change it.
        /// </summary>
        public Bitmap OriginalBitmap { get; private set; }

        public ICameraSettings CameraSettings { get; }
        public Guid ParentId { get; }

        #region IDynamicObject - Methods

        /// <inheritdoc cref="IDynamicObject.UniqueId"/>
        public DynamicObjectId UniqueId { get { return new DynamicObjectId(this.ObjectType.Id, Id); } }

        /// <inheritdoc cref="IDynamicObject.ObjectType"/>
        public IDynamicObjectType ObjectType
        {
            // Every record reports this same shared type, so UniqueId differs between records only
            // by Id.
            get { return StandardDynamicObjectTypes.InspectionCharacteristicType; }
        }

        /// <summary>
        /// Tests attributeId against each known id in turn and returns the match boxed as object.
        /// Every id in SupportedAttributes has a branch, and any other id throws
        /// NotImplementedException. The Details branches read Details with no null check, so
        /// Details must be assigned before any of them is requested.
        /// </summary>
        public object GetAttributeValue(DynamicAttributeId attributeId)
        {
            if (attributeId == InspectionCharacteristicAttributeIds.Number)
            {
                return Number;
            }
            else if (attributeId == InspectionCharacteristicAttributeIds.Type)
            {
                return Details.Type;
            }
            else if (attributeId == InspectionCharacteristicAttributeIds.InspectionClass)
            {
                return Details.InspectionClass;
            }
            else if (attributeId == InspectionCharacteristicAttributeIds.NominalValue)
            {
                return Details.NominalValue;
            }
            else if (attributeId == InspectionCharacteristicAttributeIds.UpperSpecificationLimit)
            {
                return Details.UpperSpecificationLimit;
            }
            else if (attributeId == InspectionCharacteristicAttributeIds.LowerSpecificationLimit)
            {
                return Details.LowerSpecificationLimit;
            }
            else if (attributeId == InspectionCharacteristicAttributeIds.UpperAllowance)
            {
                return Details.UpperAllowance;
            }
            else if (attributeId == InspectionCharacteristicAttributeIds.LowerAllowance)
            {
                return Details.LowerAllowance;
            }
            else if (attributeId == InspectionCharacteristicAttributeIds.UnitDescription)
            {
                return Details.UnitDescription;
            }
            else if (attributeId == InspectionCharacteristicAttributeIds.IsKeyCharacteristic)
            {
                return Details.IsKeyCharacteristic;
            }
            else if (attributeId == InspectionCharacteristicAttributeIds.SpecialNote)
            {
                return Details.SpecialNote;
            }
            else if (attributeId == InspectionCharacteristicAttributeIds.RequirementText)
            {
                return Details.RequirementText;
            }
            else if (attributeId == InspectionCharacteristicAttributeIds.Warning)
            {
                return Warning;
            }
            else if (attributeId == InspectionCharacteristicAttributeIds.Image)
            {
                return OriginalBitmap;
            }
            else if (attributeId == InspectionCharacteristicAttributeIds.ViewName)
            {
                // Read once into a local so the deleted check and the name read use the same
                // object.
                var view = AssociatedView;

                // A null view and a view flagged as deleted both yield null instead of a name.
                if (view == null || view.IsDeleted)
                {
                    return null;
                }

                return view.PublishedName;
            }
            else if (attributeId == InspectionCharacteristicAttributeIds.NumberOfChildren)
            {
                // Not stored on the record; the owner's inspection planning is asked for it by
                // this record's Id on every read.
                return ownerProduct.InspectionPlanning.GetNumberOfChildrenOfCharacteristic(Id);
            }
            else
            {
                throw new NotImplementedException("Attribute id " + attributeId + " is not implemented.");
            }
        }


        public INamedView AssociatedView 
        {
            get
            {
                // Resolves through the owner on each get rather than caching the view object;
                // InvalidId skips the lookup and gives null.
                return viewId == ViewId.InvalidId ? null : ownerProduct.GetViewById(viewId);
            }
            set
            {
                // Setting null stores InvalidId, so the next get returns null without calling the
                // owner.
                viewId = value != null ? value.ViewId : ViewId.InvalidId;
            }
        }

        /// <inheritdoc cref="IDynamicObject.GetAttributeValueAsText"/>
        public string GetAttributeValueAsText(DynamicAttributeId attributeId)
        {
            // Null stays null and anything else uses its ToString, so doubles follow the current
            // culture and a Bitmap yields its type name.
            var value = GetAttributeValue(attributeId);
            
            return value != null ? value.ToString() : null;
        }

        /// <summary>
        /// Setting and reverting do nothing: every value comes from the members read in
        /// GetAttributeValue, so there is nothing to write back.
        /// </summary>
        public void SetAttributeValue(DynamicAttributeId attributeId, object value, int setterActionId) { }
        public void RevertAttributeValue(DynamicAttributeId attributeId) { }
        #endregion

        public bool HasAttribute(DynamicAttributeId attributeId)
        {
            // Matches by id against the full SupportedAttributes list, since no attribute is ever
            // marked deleted; an id outside that list returns false.
            return AttributesNotDeleted.Any(a => a.Id == attributeId);
        }

        public DynamicValidationResult ValidateValue(DynamicAttributeId attributeId, object value)
        {
            // Returns a result carrying this message for every id and value, in line with the
            // setters doing nothing.
            return new DynamicValidationResult("Setting attribute values of inspection characteristics is not implemented.");
        }

        public object GetOriginalAttributeValue(DynamicAttributeId attributeId)
        {
            // No separate original values are kept, so the original value is the current one.
            return GetAttributeValue(attributeId);
        }

        public bool HasValueBeenSetByAction(DynamicAttributeId attributeId, HashSet<int> actionIds)
        {
            // No value is ever set through this object, so both set-tracking checks answer false.
            return false;
        }

        public string GetOriginalAttributeValueAsText(DynamicAttributeId attributeId)
        {
            return GetAttributeValueAsText(attributeId);
        }
        
        public bool HasValueBeenSet(DynamicAttributeId attributeId)
        {
            return false;
        }

        /// <summary>
        /// Preserving, setting originals and deleting leave the record unchanged, which keeps
        /// AttributesNotDeleted equal to SupportedAttributes.
        /// </summary>
        public void PreserveAttributeValues(DynamicAttributeId[] idsToPreserve)
        {
            
        }

        public void SetOriginalValue(DynamicAttributeId attributeId, object value)
        {
            
        }

        public void DeleteAttribute(DynamicAttributeId attributeId)
        {
            
        }

        public void DeleteAllAttributes()
        {
            
        }

        public void UndeleteAttribute(DynamicAttributeId attributeId)
        {
            
        }

        public bool UndeleteAllAttributes()
        {
            // With no deletions tracked, undeleting reports false and no attribute counts as
            // deleted.
            return false;
        }

        public bool IsAttributeDeleted(DynamicAttributeId attributeId)
        {
            return false;
        }

        public IEnumerable<DynamicAttributeId> DeletedAttributeIds
        {
            // A fresh empty array, matching IsAttributeDeleted returning false for every id.
            get { return new DynamicAttributeId[0]; }
        }

        public IEnumerable<IDynamicAttributeType> AttributesNotDeleted
        {
            get { return SupportedAttributes; }
        }

        public HashSet<DynamicObjectId> GetObjectCollectionIds(DynamicObjectTypeId objectTypeId)
        {
            // The record holds no object collections, so every type id gets a new empty set the
            // caller may change without touching the record.
            return new HashSet<DynamicObjectId>();
        }

        /// <summary>
        /// Builds a new array on each access, so callers never share or alter one list. It names
        /// the same sixteen ids GetAttributeValue handles, each with a label and a declared value
        /// type. A new attribute needs both an entry here and a branch in GetAttributeValue,
        /// otherwise HasAttribute reports an id whose read throws.
        /// </summary>
        public static IEnumerable<IDynamicAttributeType> SupportedAttributes
        {
            get
            {
                return new IDynamicAttributeType[]
                {
                    new DynamicAttributeType(null, InspectionCharacteristicAttributeIds.Number, "CN", typeof(string), AttributeOfflineRequirement.Unwanted, 0L, null, null, null, false, true),
                    new DynamicAttributeType(null, InspectionCharacteristicAttributeIds.Type, "Type", typeof(string), AttributeOfflineRequirement.Unwanted, 0L, null, null, null, false, true),
                    new DynamicAttributeType(null, InspectionCharacteristicAttributeIds.InspectionClass, "Class", typeof(string), AttributeOfflineRequirement.Unwanted, 0L, null, null, null, false, true),
                    new DynamicAttributeType(null, InspectionCharacteristicAttributeIds.NominalValue, "Nominal Value", typeof(double), AttributeOfflineRequirement.Unwanted, 0L, null, null, null, false, true),
                    new DynamicAttributeType(null, InspectionCharacteristicAttributeIds.UpperSpecificationLimit, "Upper Limit", typeof(double), AttributeOfflineRequirement.Unwanted, 0L, null, null, null, false, true),
                    new DynamicAttributeType(null, InspectionCharacteristicAttributeIds.LowerSpecificationLimit, "Lower Limit", typeof(double), AttributeOfflineRequirement.Unwanted, 0L, null, null, null, false, true),
                    new DynamicAttributeType(null, InspectionCharacteristicAttributeIds.UpperAllowance, "Upper Allowance", typeof(double), AttributeOfflineRequirement.Unwanted, 0L, null, null, null, false, true),
                    new DynamicAttributeType(null, InspectionCharacteristicAttributeIds.LowerAllowance, "Lower Allowance", typeof(double), AttributeOfflineRequirement.Unwanted, 0L, null, null, null, false, true),
                    new DynamicAttributeType(null, InspectionCharacteristicAttributeIds.UnitDescription, "Units", typeof(string), AttributeOfflineRequirement.Unwanted, 0L, null, null, null, false, true),
                    new DynamicAttributeType(null, InspectionCharacteristicAttributeIds.IsKeyCharacteristic, "Key", typeof(bool), AttributeOfflineRequirement.Unwanted, 0L, null, null, null, false, true),
                    new DynamicAttributeType(null, InspectionCharacteristicAttributeIds.SpecialNote, "Special Note", typeof(string), AttributeOfflineRequirement.Unwanted, 0L, null, null, null, false, true),
                    new DynamicAttributeType(null, InspectionCharacteristicAttributeIds.RequirementText, "Requirement Text", typeof(string), AttributeOfflineRequirement.Unwanted, 0L, null, null, null, false, true),
                    new DynamicAttributeType(null, InspectionCharacteristicAttributeIds.Warning, "Warning", typeof(string), AttributeOfflineRequirement.Unwanted, 0L, null, null, null, false, true),
                    new DynamicAttributeType(null, InspectionCharacteristicAttributeIds.Image, "Image", typeof(Bitmap), AttributeOfflineRequirement.Unwanted, 0L, null, null, null, false, true),
                    new DynamicAttributeType(null, InspectionCharacteristicAttributeIds.ViewName, "View Name", typeof(string), AttributeOfflineRequirement.Unwanted, 0L, null, null, null, false, true),
                    new DynamicAttributeType(null, InspectionCharacteristicAttributeIds.NumberOfChildren, "Number of Children", typeof(int), AttributeOfflineRequirement.Unwanted, 0L, null, null, null, false, true),
                };
            }
        }

        /// <summary>
        /// Settable from outside; nothing in this class reads it.
        /// </summary>
        public ICadGdtOccurrence BalloonOccurrence { get; set; }

        public void KillOriginalBitmap()
        {
            // Disposes the bitmap and clears the reference, so a second call does nothing and the
            // Image attribute returns null afterwards.
            if (OriginalBitmap != null)
            {
                OriginalBitmap.Dispose();
                OriginalBitmap = null;
            }
        }
    }

    /// <summary>
    /// Carries the name of a changed property and the frame it changed on, both fixed at
    /// construction.
    /// </summary>
    public class AnimationSequenceChangedEventArgs : EventArgs
    {
        public AnimationSequenceChangedEventArgs(string changedPropertyName, IAnimationFrame changedFrame)
        {
            this.ChangedPropertyName = changedPropertyName;
            this.ChangedFrame = changedFrame;
        }

        public IAnimationFrame ChangedFrame { get; }

        public string ChangedPropertyName { get; }
    }

    public class OccurrenceFullMatrixDetails
    {
        public OccurrenceFullMatrixDetails(ICadComponentOccurrence occurrence, PlacementInfo placementFrom, PlacementInfo placementTo)
        {
            this.Occurrence  = occurrence;
            this.PlacementFrom = placementFrom;
            this.PlacementTo = placementTo;
        }

        /// <summary>
        /// Copies both placements through their own DeepCopy but keeps the same Occurrence object,
        /// so editing a copy's placements leaves the source's placements as they were.
        /// </summary>
        public OccurrenceFullMatrixDetails DeepCopy()
        {
            return new OccurrenceFullMatrixDetails(this.Occurrence, this.PlacementFrom.DeepCopy(),
                this.PlacementTo.DeepCopy());
        }

        public PlacementInfo PlacementTo { get; set; }

        public PlacementInfo PlacementFrom { get; set; }

        public ICadComponentOccurrence Occurrence { get; set; }
    }

    public class DisplayedDocumentImageInfo
    {
        public DisplayedDocumentImageInfo(System.Windows.Media.ImageSource imageSource, bool isTruncated)
        {
            this.ImageSource = imageSource;
            this.IsTruncated = isTruncated;
        }

        public System.Windows.Media.ImageSource ImageSource { get; }

        public bool IsTruncated { get; }
    }

    public static class GdtTypeHelpers
    {
        /// <summary>
        /// Parses the enum name ignoring case, so "featurecontrolframe" gives
        /// GdtType.FeatureControlFrame, and an unknown name throws from Enum.Parse. The obsolete
        /// member is mapped to FeatureControlFrame, so neither helper returns it.
        /// </summary>
        public static GdtType ConvertFromName(string name)
        {
            var type = (GdtType)Enum.Parse(typeof(GdtType), name, true);
            return type == GdtType.OBSOLETE_DO_NOT_USE_GeometricTolerance ?
                GdtType.FeatureControlFrame :
                type;
        }

        public static GdtType ConvertFromNumber(string number)
        {
            // Parses with the invariant culture so the result does not depend on the user's
            // locale. The cast accepts any int, so a number with no matching GdtType member comes
            // back as that raw value. The same obsolete mapping as ConvertFromName applies.
            var type = (GdtType)int.Parse(number, CultureInfo.InvariantCulture);
            return type == GdtType.OBSOLETE_DO_NOT_USE_GeometricTolerance ?
                GdtType.FeatureControlFrame :
                type;
        }
    }

    public static class DimensionTypeHelpers
    {
        public static string GetTextForDimensionType(DimensionType type)
        {
            // Only the five compound names get a spaced label, for example HorizontalLinear
            // becomes "Horizontal Linear". Every other value, listed or not, returns its enum
            // name, so Radial gives "Radial".
            switch (type)
            {
                case DimensionType.ArcLength:
                    return "Arc Length";
                case DimensionType.HorizontalOrdinate:
                    return "Horizontal Ordinate";
                case DimensionType.VerticalOrdinate:
                    return "Vertical Ordinate";
                case DimensionType.HorizontalLinear:
                    return "Horizontal Linear";
                case DimensionType.VerticalLinear:
                    return "Vertical Linear";
                case DimensionType.Radial:
                case DimensionType.Diameter:
                case DimensionType.Linear:
                case DimensionType.Angular:
                case DimensionType.Chamfer:
                case DimensionType.Unknown:
                default:
                    return type.ToString();
            }
        }

    }

}
