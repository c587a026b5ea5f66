/*
 * Holds a fixed set of DynamicAttributeId values, each built once from a Guid literal and a name
 * string when the class is first touched. The fields are readonly, so the references cannot be
 * replaced at run time. Because every value is made in the static initializer, one malformed Guid
 * literal would throw a FormatException on first access to any field here, surfacing as a
 * TypeInitializationException rather than failing for that one field. The Guid strings mix upper-
 * and lower-case hex, which parses to the same value either way, so re-typing one in another case
 * changes nothing.
 */
using System;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// The class cannot be instantiated; its fields are shared by all callers and are initialized
    /// together, in declaration order.
    /// </summary>
    public static class StandardAttributeIds
    {
        /// <summary>
        /// Guid strings here all use the 8-4-4-4-12 hex form without braces; new Guid also accepts
        /// braces, but keeping one form makes a Guid easy to search for. Field and name string
        /// match here, as for most ids; the few that differ are noted at their fields.
        /// </summary>
        public static readonly DynamicAttributeId PublishedName =
            new DynamicAttributeId(new Guid("B90E70A5-BC1C-451a-9DA5-EB707E768352"),
                                 "PublishedName");

        public static readonly DynamicAttributeId OccurrenceName =
            new DynamicAttributeId(new Guid("D0EF5B6A-C244-437b-A046-3B070E7C7098"),
                                 "OccurrenceName");

        public static readonly DynamicAttributeId ViewName =
            new DynamicAttributeId(new Guid("FA07C617-072F-4648-9097-591056470FA9"),
                                 "ViewName");

        /// <summary>
        /// These four count ids sit with ViewName; their name strings repeat the field names
        /// exactly, so a search for either finds both.
        /// </summary>
        public static readonly DynamicAttributeId ViewPartBodyCount =
            new DynamicAttributeId(new Guid("56261AE8-F582-4F67-8BE2-CC28C6F9EDE1"),
                                 "ViewPartBodyCount");

        public static readonly DynamicAttributeId ViewAnnotationCount =
            new DynamicAttributeId(new Guid("A0FAE098-E84A-4BC2-BD8A-2F7976413D49"),
                                 "ViewAnnotationCount");

        public static readonly DynamicAttributeId ViewSupplementalCount =
            new DynamicAttributeId(new Guid("61124B89-4C55-4A4C-8D86-52EF8B32D501"),
                                 "ViewSupplementalCount");

        public static readonly DynamicAttributeId ViewClippingPlaneCount =
            new DynamicAttributeId(new Guid("14659D10-C00F-4E7A-AEDF-EDA43254687D"),
                                 "ViewClippingPlaneCount");

        public static readonly DynamicAttributeId SupplementalName =
            new DynamicAttributeId(new Guid("0A2B44A0-F97F-4046-B329-70F81833EA01"),
                                 "SupplementalName");

        public static readonly DynamicAttributeId SupplementalType =
            new DynamicAttributeId(new Guid("C2BE820A-E7F4-4a0f-9CFD-451F0FC67562"),
                                 "SupplementalType");

        public static readonly DynamicAttributeId GdtType =
            new DynamicAttributeId(new Guid("22170464-EFE7-4a73-8186-AFB2ADDFE607"),
                                 "GdtType");

        /// <summary>
        /// TestAttributeIds also declares a Color with the same name string but a different Guid;
        /// the two are separate values, so choose the class deliberately when referring to Color.
        /// </summary>
        public static readonly DynamicAttributeId Color =
            new DynamicAttributeId(new Guid("2D4EED95-E208-4040-A12B-287E2E53BE5A"),
                                 "Color");

        public static readonly DynamicAttributeId Layer =
          new DynamicAttributeId(new Guid("9676355B-C3BC-41bc-B4BC-F3B15CA348BB"),
                                "Layer");

        public static readonly DynamicAttributeId UseCount =
          new DynamicAttributeId(new Guid("074B7B8E-AE27-4228-B537-5850CEB8DCA4"),
                                "UseCount");

#pragma warning disable 612 // This attribute is being used internally.
        /// <summary>
        /// The field is SourceImport but its name string is SourceFileName, so a search for one
        /// spelling will not find the other.
        /// </summary>
        public static readonly DynamicAttributeId SourceImport =
          new DynamicAttributeId(new Guid("757675E8-D09F-47f7-A537-E22A2D705B3F"),
                                "SourceFileName");
#pragma warning restore 612

        /// <summary>
        /// CurrentDateTime and LocalTime are separate ids with separate Guids; nothing in this
        /// class ties them together.
        /// </summary>
        public static readonly DynamicAttributeId CurrentDateTime =
            new DynamicAttributeId(new Guid("B7BEDA57-6873-4ec5-AE0C-AFEEDAC2D35A"),
                                 "CurrentDateTime");

        public static readonly DynamicAttributeId LocalTime =
            new DynamicAttributeId(new Guid("6D73996F-D2FF-427D-8446-B46C0892B7F1"),
                                 "LocalTime");

        public static readonly DynamicAttributeId SelmevexCoreVersion =
            new DynamicAttributeId(new Guid("4646A2C2-729F-4FE5-A301-28B926B98CD2"),
                                 "SelmevexCoreVersion");

        public static readonly DynamicAttributeId ProjectDescription =
            new DynamicAttributeId(new Guid("3BB6C108-1FC4-43c1-BCF8-0A7926FFF754"),
                                 "ProjectDescription");

#pragma warning disable 612 // This attribute is being used internally.
        /// <summary>
        /// The attribute only raises a compiler warning where the field is referenced; the field is
        /// still created with the rest and keeps its Guid and name string.
        /// </summary>
        [Obsolete("This attribute is no longer referenced by Selmevex Software.")]
        public static readonly DynamicAttributeId OccurrenceDepth =
            new DynamicAttributeId(new Guid("171E84FC-951E-4e9f-9873-7E702BDC22CF"),
                                 "OccurrenceDepth");
#pragma warning restore 612

        public static readonly DynamicAttributeId IsNew =
            new DynamicAttributeId(new Guid("46748288-41E3-450f-B220-3886B9FB3DD6"),
                                 "IsNew");

        public static readonly DynamicAttributeId SourceCadId =
            new DynamicAttributeId(new Guid("5FA1CFDC-F50B-441f-A8DD-1BA4E6C47EF3"),
                                 "SourceCadId");

        public static readonly DynamicAttributeId TypeOfEntity =
          new DynamicAttributeId(new Guid("4963F247-254D-4727-A1B4-9C00F10952DE"),
                                "TypeOfEntity");

        public static readonly DynamicAttributeId NumberOfChildren =
          new DynamicAttributeId(new Guid("8E8674BE-8F04-433D-B007-9ED58D31FAD6"),
                                "NumberOfChildren");

        public static readonly DynamicAttributeId GeometrySize =
          new DynamicAttributeId(new Guid("3A9C9B43-CAFD-493E-9ACB-EE1C349CE0C9"),
                                "GeometrySize");

        public static readonly DynamicAttributeId ProcessPlan =
          new DynamicAttributeId(new Guid("1DC914B1-7738-4e67-BB0B-A37FB1AC9327"),
                                "ProcessPlan");

        public static readonly DynamicAttributeId IsDeleted =
          new DynamicAttributeId(new Guid("630F1846-DDBF-4437-99F9-2783BA16567E"),
                                "IsDeleted");

        public static readonly DynamicAttributeId PolygonCount =
          new DynamicAttributeId(new Guid("2C5226C1-CD95-4698-B540-E437619D2823"),
                                "PolygonCount");

        public static readonly DynamicAttributeId IsShownInAnImportedView =
          new DynamicAttributeId(new Guid("BFA62211-9C6C-4F6E-9AD1-44A5BF24D9E0"),
                                "IsShownInAnImportedView");

        public static readonly DynamicAttributeId VisibleInImportedViews =
          new DynamicAttributeId(new Guid("1EAF4D09-18E5-43B0-85B0-2C86A6F6648F"),
                                "VisibleInImportedViews");

        /// <summary>
        /// The name string drops the Gdt prefix, as do the two allowance ids below, while GdtType
        /// keeps it in its name string; match on the name strings, not the field names.
        /// </summary>
        public static readonly DynamicAttributeId GdtNominalValue =
          new DynamicAttributeId(new Guid("37369A17-7B3B-4464-908B-39A3632BE8F3"),
                                "NominalValue");
        public static readonly DynamicAttributeId GdtUpperAllowance =
         new DynamicAttributeId(new Guid("BADD6B7E-113A-486B-BE2A-D1B1D25ADBDF"),
                               "UpperAllowance");

        public static readonly DynamicAttributeId GdtLowerAllowance =
          new DynamicAttributeId(new Guid("66E05DD3-1669-4BC0-BC89-BB400A7B57AE"),
                                "LowerAllowance");

        /// <summary>
        /// The document ids carry the Document prefix in both field and name string;
        /// DocumentPageDocumentName is a separate id from DocumentName, with its own Guid.
        /// </summary>
        public static readonly DynamicAttributeId DocumentName =
          new DynamicAttributeId(new Guid("D71DEB8E-A211-4C85-A57E-ACAC46402A3D"),
                                "DocumentName");

        public static readonly DynamicAttributeId DocumentPageNumber =
          new DynamicAttributeId(new Guid("8A3FB634-6E4F-4DF5-ADEF-4C80D5092A49"),
                                "DocumentPageNumber");

        public static readonly DynamicAttributeId DocumentPageImage =
          new DynamicAttributeId(new Guid("7D8EF186-A08C-46CC-80F4-7BA7908BB9CE"),
                                "DocumentPageImage");

        public static readonly DynamicAttributeId DocumentPageDocumentName =
          new DynamicAttributeId(new Guid("11CA81D5-C579-4254-971E-66EF1FE6A9B6"),
                                "DocumentPageDocumentName");

        public static readonly DynamicAttributeId DocumentPageCount =
          new DynamicAttributeId(new Guid("896795EC-2AAA-4808-871A-FBE1573C92BA"),
                                "DocumentPageCount");

        public static readonly DynamicAttributeId ShowOnTop =
          new DynamicAttributeId(new Guid("BC78B26E-6448-408D-8818-82776E471122"),
                                "ShowOnTop");

        public static readonly DynamicAttributeId LineFont =
          new DynamicAttributeId(new Guid("DCC6A849-8FAD-4F0E-919A-251441B021BE"),
                                "LineFont");

        public static readonly DynamicAttributeId AnnotationText =
          new DynamicAttributeId(new Guid("C4A83A73-DAC8-4D91-BC78-65B2D4A7BBE7"),
                                "AnnotationText");

        /// <summary>
        /// The name string is simply Id; as a field of a static class it is reached as
        /// StandardAttributeIds.Id.
        /// </summary>
        public static readonly DynamicAttributeId Id =
            new DynamicAttributeId(new Guid("0181ACEC-1395-4D55-A87D-DB8F192AE033"),
                                    "Id");
    }
}
