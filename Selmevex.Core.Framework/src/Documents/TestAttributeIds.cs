/*
 * Holds a second set of DynamicAttributeId values, built the same way as StandardAttributeIds:
 * each from a Guid literal and a name string, once, when the class is first used. Its name strings
 * are less uniform, with lower-case entries, a name containing spaces, and one name shared with a
 * standard id. A malformed Guid literal here would fail initialization of the whole class on first
 * access, not just one field.
 */
using System;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// The class cannot be instantiated; its fields are shared by all callers.
    /// </summary>
    public static class TestAttributeIds
    {
        /// <summary>
        /// Constant and Random use lower-case name strings, unlike the rest of this class, so a
        /// case-sensitive match on name must use constant and random.
        /// </summary>
        public static readonly DynamicAttributeId Constant =
            new DynamicAttributeId(new Guid("7813373F-E815-48a2-BDFC-53F811D09F41"),
                                 "constant");

        public static readonly DynamicAttributeId Random =
            new DynamicAttributeId(new Guid("C9CADB56-D4C7-428e-8134-0FDE07C6D91B"),
                                 "random");

        public static readonly DynamicAttributeId Table =
            new DynamicAttributeId(new Guid("4A99F234-E138-4c4c-A695-F781046E9B13"),
                                 "Table");

        public static readonly DynamicAttributeId Date =
          new DynamicAttributeId(new Guid("C8CD13CC-BA20-4521-93EC-69038DC5530C"),
                               "Date");

        /// <summary>
        /// DateWithCustomEditor is a separate id from Date, with its own Guid.
        /// </summary>
        public static readonly DynamicAttributeId DateWithCustomEditor =
            new DynamicAttributeId(new Guid("D3E15D21-4DAF-42a2-A94B-97A120D703FA"),
            "DateWithCustomEditor");

        public static readonly DynamicAttributeId CustomTypeWithCustomEditor =
            new DynamicAttributeId(new Guid("9C1325B8-C153-42a5-99F4-03351D9F791E"),
            "CustomTypeWithCustomEditor");

        public static readonly DynamicAttributeId StringTypeThatOnlyAllowsVowels =
            new DynamicAttributeId(new Guid("C7D57E0C-0F6F-48a5-AC03-94A8C71A33F8"),
            "StringTypeThatOnlyAllowsVowels");

        /// <summary>
        /// EditableDoubleType, EditableDecimalType and EditableByteType each have their own Guid;
        /// their names differ only in the type word.
        /// </summary>
        public static readonly DynamicAttributeId EditableDoubleType =
            new DynamicAttributeId(new Guid("091E71ED-A29B-477f-B26E-83B81935A2F1"), 
                "EditableDoubleType");

        public static readonly DynamicAttributeId EditableDecimalType =
            new DynamicAttributeId(new Guid("73F069E7-E812-462e-BF19-1432D927ABB8"),
                "EditableDecimalType");

        public static readonly DynamicAttributeId EditableByteType =
          new DynamicAttributeId(new Guid("0F48D947-73DD-478f-95E2-35F0358E54C0"),
              "EditableByteType");

        /// <summary>
        /// From here through ViewDerivedNameType each id's name string equals its field name, all
        /// ending in Type.
        /// </summary>
        public static readonly DynamicAttributeId OccurrenceFingerprintType =
          new DynamicAttributeId(new Guid("17540691-6C5F-4692-8257-A3C0401B7D82"),
                               "OccurrenceFingerprintType");

        public static readonly DynamicAttributeId OccurrenceDescriptionType =
          new DynamicAttributeId(new Guid("EF0C382C-B6A9-493e-887D-15D6A811E4FE"),
                               "OccurrenceDescriptionType");

        public static readonly DynamicAttributeId OccurrenceDerivedNameType =
          new DynamicAttributeId(new Guid("D2174E54-66AC-4288-BCDA-103CA2E9DDD6"),
                               "OccurrenceDerivedNameType");

        public static readonly DynamicAttributeId InstanceDerivedNameType =
          new DynamicAttributeId(new Guid("950A1EE1-5AEF-4B05-AC61-9852C95A5DA1"),
                               "InstanceDerivedNameType");

        public static readonly DynamicAttributeId ComponentDerivedNameType =
          new DynamicAttributeId(new Guid("FC5695D9-CB1D-4646-A454-B0AD66865368"),
                               "ComponentDerivedNameType");

        public static readonly DynamicAttributeId GdtDerivedNameType =
        new DynamicAttributeId(new Guid("829A1F5A-D9ED-4125-A80D-640D820E92BF"),
                             "GdtDerivedNameType");

        public static readonly DynamicAttributeId SupDerivedNameType =
          new DynamicAttributeId(new Guid("0FC16503-30B0-4A54-8F20-89A6A94661F1"),
                               "SupDerivedNameType");

        public static readonly DynamicAttributeId ViewDerivedNameType =
          new DynamicAttributeId(new Guid("74A03BF0-B217-41BA-9753-A3AF442B49A4"),
                               "ViewDerivedNameType");

        /// <summary>
        /// Same name string as StandardAttributeIds.Color but a different Guid, so the two are
        /// distinct ids even though their names match.
        /// </summary>
        public static readonly DynamicAttributeId Color =
          new DynamicAttributeId(new Guid("544E9707-8675-41ff-8F2A-34A0AA04F29D"),
                               "Color");

        public static readonly DynamicAttributeId LooseEnum =
            new DynamicAttributeId(new Guid("A5793BF4-F4F7-4e06-AECE-EA90D9E360C8"),
                "LooseEnum");

        public static readonly DynamicAttributeId StrictEnum =
            new DynamicAttributeId(new Guid("A0289A7F-177D-4780-8146-DCAE573A199D"),
                "StrictEnum");

        public static readonly DynamicAttributeId GdtId =
          new DynamicAttributeId(new Guid("AC92598B-12CE-4b8d-82F6-5106B7FC5A05"),
                          "GdtId");

        /// <summary>
        /// ComponentOccurrenceTypeType repeats Type in both field and name string; it is a single
        /// id, not a pair.
        /// </summary>
        public static readonly DynamicAttributeId ComponentOccurrenceTypeType =
            new DynamicAttributeId(new Guid("FA241B0E-4980-4797-92CD-C22EA5CB63F0"),
            "ComponentOccurrenceTypeType");

        public static readonly DynamicAttributeId ComponentOccurrenceEditableAtt =
                new DynamicAttributeId(new Guid("684AAD4B-612C-4F92-9713-DD8316461767"),
                 "ComponentOccurrenceEditableAtt");

        /// <summary>
        /// The name string Document Ga Ga contains spaces while the field name has none, so a
        /// search for DocumentGaGa will not find the name.
        /// </summary>
        public static readonly DynamicAttributeId DocumentGaGa =
            new DynamicAttributeId(new Guid("2A8CED2E-0491-423C-ACC3-C1CAAF368722"),
                "Document Ga Ga");
    }
}
