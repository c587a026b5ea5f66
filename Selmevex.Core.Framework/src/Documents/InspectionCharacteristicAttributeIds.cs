/*
 * Defines the fixed attribute ids for inspection characteristics, each a DynamicAttributeId built
 * from a constant Guid and a name. EvaluatedInspectionPlanningRecord compares incoming ids against
 * these fields in GetAttributeValue and lists them in SupportedAttributes. A field added here
 * therefore also needs an entry and a branch there.
 */
using System;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Static readonly fields are created once when the class initializes, so every caller shares
    /// the same instances.
    /// </summary>
    public static class InspectionCharacteristicAttributeIds
    {
        /// <summary>
        /// Backed by the record's own Number property rather than by a member of Details.
        /// </summary>
        public static readonly DynamicAttributeId Number = new DynamicAttributeId(
            new Guid("D18D3E4D-3337-4293-994F-1A39300A0674"), "Number");

        public static readonly DynamicAttributeId Type = new DynamicAttributeId(
            new Guid("E5BE8011-4380-4FCA-97B0-0967522E2AB1"), "Type");

        public static readonly DynamicAttributeId InspectionClass = new DynamicAttributeId(
            new Guid("EC224C83-D13A-49AE-8EBE-DE16BC51399C"), "InspectionClass");

        public static readonly DynamicAttributeId NominalValue = new DynamicAttributeId(
            new Guid("9BB47B8B-3F1A-4C00-AAEB-93685A9FCECB"), "NominalValue");

        public static readonly DynamicAttributeId UpperSpecificationLimit = new DynamicAttributeId(
            new Guid("A9F8689A-E7BA-43BE-B651-EA66939F48BD"), "UpperSpecificationLimit");

        public static readonly DynamicAttributeId LowerSpecificationLimit = new DynamicAttributeId(
            new Guid("8F5BD8A2-E1C8-4A60-B158-36AA787E4904"), "LowerSpecificationLimit");

        public static readonly DynamicAttributeId UpperAllowance = new DynamicAttributeId(
            new Guid("D3CB7263-842B-43D5-A368-DC5E1EE26054"), "UpperAllowance");

        public static readonly DynamicAttributeId LowerAllowance = new DynamicAttributeId(
            new Guid("B06A7D78-C3CD-4FB4-B03F-AC9410E82EEF"), "LowerAllowance");

        public static readonly DynamicAttributeId UnitDescription = new DynamicAttributeId(
            new Guid("DCECC217-D27C-4F27-8699-7085BBFB548D"), "UnitDescription");

        public static readonly DynamicAttributeId IsKeyCharacteristic = new DynamicAttributeId(
            new Guid("9EDF772C-71E7-400B-8D13-BE5D33364376"), "IsKeyCharacteristic");

        public static readonly DynamicAttributeId SpecialNote = new DynamicAttributeId(
            new Guid("BF5368E2-D701-42B0-9131-949D3979333C"), "SpecialNote");

        public static readonly DynamicAttributeId RequirementText = new DynamicAttributeId(
            new Guid("7F12C05C-2C5D-454A-A626-ABEDC91AE99A"), "RequirementText");

        /// <summary>
        /// Warning and Image come from values the record received in its constructor, not from
        /// Details.
        /// </summary>
        public static readonly DynamicAttributeId Warning = new DynamicAttributeId(
            new Guid("D2738743-95E4-43BB-9D23-87F2635F1FD6"), "Warning");

        public static readonly DynamicAttributeId Image = new DynamicAttributeId(
            new Guid("3859187A-71D4-4191-819E-0AA746605302"), "Image");

        /// <summary>
        /// ViewName and NumberOfChildren are not stored on the record; it derives them through its
        /// owning product on each read.
        /// </summary>
        public static readonly DynamicAttributeId ViewName = new DynamicAttributeId(
            new Guid("FBEFC446-7CCF-4879-A239-3E0108A5F7EA"), "ViewName");

        public static readonly DynamicAttributeId NumberOfChildren = new DynamicAttributeId(
            new Guid("0F93CD2C-780B-4F16-9120-EC4045ACD008"), "NumberOfChildren");
    }
}
