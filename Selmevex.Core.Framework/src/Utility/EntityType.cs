using System;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Bit flags, so several kinds can be combined and tested with a mask, for example (type &amp;
    /// EntityType.Component) != 0. The kinds past bit 30 need more than 32 bits.
    /// </summary>
    [Flags]
    public enum EntityType : long
    {
        None = 0,
        Assembly = 1,
        AssemblyOccurrence = 1 << 1,
        Part = 1 << 2,
        PartOccurrence = 1 << 3,
        Instance = 1 << 4,

        /// <summary>
        /// Bits 6 and 7 are not assigned to any kind.
        /// </summary>
        Face = 1 << 5,

        Gdt = 1 << 8,
        SupplementalGeometry = 1 << 9,
        GdtOccurrence = 1 << 10,

        View = 1 << 11,
        ViewOccurrence = 1 << 12,

        SupplementalGeometryOccurrence = 1 << 13,

        VirtualGdtFolder = 1 << 14,
        VirtualSupplementalGeometryFolder = 1 << 15,
        VirtualViewsFolder = 1 << 16,

        Edge = 1 << 17,
        Query = 1 << 18,

        Body = 1 << 19,
        BodyOccurrence = 1 << 20,

        VirtualBodiesFolder = 1 << 21,

        Workspace = 1 << 22,
        Document = 1 << 23,
        DocumentPage = 1 << 24,

        OverlayTextBox = 1 << 25,
        OverlayTextBoxOccurrence = 1 << 26,

        VirtualOverlayTextBoxFolder = 1 << 27,

        DisplayMesh = 1 << 28,
        ImportedView = 1 << 29,
        Sketch = 1 << 30,
        Product = 1L << 31,
        TableReadOut = 1L << 32,
        TableRow = 1L << 33,
        TableCell = 1L << 34,
        ValueInTableUnderEdit = 1L << 35,
        /// <summary>
        /// Including None, which is zero, adds no bits. The value is just the OR of the five folder
        /// flags.
        /// </summary>
        VirtualFolder = None | VirtualGdtFolder | VirtualSupplementalGeometryFolder | VirtualViewsFolder | VirtualBodiesFolder | VirtualOverlayTextBoxFolder,

        /// <summary>
        /// Component is 1 | 4 = 5. A value matches if either bit is set, so compare with a mask,
        /// not with ==.
        /// </summary>
        Component = Part | Assembly,
        ComponentOccurrence = AssemblyOccurrence | PartOccurrence,
        /// <summary>
        /// The occurrences that belong to a component occurrence (ICadChildOccurrence).
        /// </summary>
        ChildOccurrence = GdtOccurrence | SupplementalGeometryOccurrence | BodyOccurrence | ViewOccurrence | OverlayTextBoxOccurrence,
        /// <summary>
        /// The annotations a GD&amp;T or text box occurrence stands for.
        /// </summary>
        Annotation = Gdt | OverlayTextBox,
        Occurrence = ComponentOccurrence | GdtOccurrence | SupplementalGeometryOccurrence | BodyOccurrence | ViewOccurrence | OverlayTextBoxOccurrence,
        /// <summary>
        /// Virtual folders, Edge, Query, Document and DocumentPage are not part of CadEntity.
        /// </summary>
        CadEntity = Occurrence | Component | Instance | Face | Gdt | SupplementalGeometry | Workspace | View | Body | OverlayTextBox
    }
}
