/*
 * Places a part in an assembly and passes mesh queries on to the referenced part. It also holds
 * per-placement display overrides, which never change the part's geometry. Every mesh call goes
 * through ReferencedPart, so each one returns null or 0 when the underlying component is not a
 * part.
 */
using System;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// An occurrence of a part, with the colour and opacity overrides of that placement.
    /// </summary>
    [Serializable]
    public class CadDocPartOccurrence : CadDocComponentOccurrence, ICadPartOccurrence
    {
        public CadDocPartOccurrence(ICadDocument ownerCadDoc, int id, ICadComponentOccurrence parent, ICadInstance instance, ICadPart part)
            : base(ownerCadDoc, id, parent, instance, part)
        {
        }

        public override EntityType TypeOfEntity => EntityType.PartOccurrence;

        public override IDynamicObjectType ObjectType => StandardDynamicObjectTypes.ComponentOccurrenceType;

        /// <summary>
        /// Uses a safe cast, so this is null when DagComponent is not an ICadPart, and the mesh
        /// accessors below then return null or 0.
        /// </summary>
        public ICadPart ReferencedPart => DagComponent as ICadPart;

        /// <summary>
        /// The part's mesh; overrides only change how it is drawn.
        /// </summary>
        public PartMesh GetMesh() => ReferencedPart?.GetMesh();

        public ICadSharableMeshData GetSharableMesh() => ReferencedPart?.GetSharableMesh();

        /// <summary>
        /// Falls back to 0 when there is no referenced part, so callers can add counts together
        /// without null checks.
        /// </summary>
        public int CountUserDefinedPolygonsForPartInstance() => ReferencedPart?.CountUserDefinedPolygons() ?? 0;

        public Color4f OverrideColor { get; set; }

        public Color4f ViewOverrideColor { get; set; }

        /// <summary>
        /// A view override wins over the occurrence override, and with neither set the result is
        /// null. For example, a null ViewOverrideColor and a red OverrideColor give red.
        /// </summary>
        public Color4f OverrideColorToDisplay => ViewOverrideColor ?? OverrideColor;

        public float? QueryViewOverrideOpacity { get; set; }

        /// <summary>
        /// Display opacity comes only from the view-level value, and there is no occurrence-level
        /// opacity to fall back on.
        /// </summary>
        public float? OverrideOpacityToDisplay => QueryViewOverrideOpacity;

        public bool ViewFlashing { get; set; }

        public int BodyOccurrenceIdToSupportLegacyStylePartOccurrence { get; set; }
    }
}
