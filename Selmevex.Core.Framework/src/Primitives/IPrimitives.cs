/*
 * Declares a store of vertices and normals, with primitive groups that index into them, plus
 * display state such as color, reference plane, fixed-size scaling and show-on-top. Groups come
 * from AddPrimitiveGroup or NewOrReusePrimitiveGroup. Index lists reach a group either through
 * AddVertexIndexList here or through the group's own AddVertexIndexList2. The store can be
 * compressed, bounded, deep-copied, appended with another store, and written to or read from XML.
 */
using System.Collections.Generic;
using System.Xml;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Primitives
{
    public interface IPrimitives
    {
        IEnumerable<IPrimitiveGroup> PrimitiveGroups { get; }
        void AddPrimitiveGroup(IPrimitiveGroup primitiveGroup);
        int PrimitiveGroupCount { get; }
        void Compress();
        void CompressWithPositionNormalIndexPairs();

        IEnumerable<ImmutablePrimitiveCoord> Vertices { get; }
        IEnumerable<ImmutablePrimitiveCoord> Normals { get; }
        ImmutablePrimitiveCoord GetVertex(int index);
        ImmutablePrimitiveCoord GetNormal(int index);

        void ReplaceVertices(List<Coords3f> replacementCoordList);
        void ReplaceNormals(List<Coords3f> replacementCoordList);

        int VertexCount { get; }
        int NormalCount { get; }
        /// <summary>
        /// Each Add overload for vertices has a normal counterpart that takes the same input shape:
        /// separate floats, ImmutablePrimitiveCoord, Coords3f or Vector3d.
        /// </summary>
        int AddVertex(float x, float y, float z);
        int AddNormal(float x, float y, float z);

        int AddVertex(ImmutablePrimitiveCoord coords3F);
        int AddNormal(ImmutablePrimitiveCoord coords3F);

        int AddVertex(Coords3f coords3F);

        int AddNormal(Coords3f coords3F);

        int AddVertex(Vector3d point);

        int AddNormal(Vector3d point);

        IReferencePlane ReferencePlane { get; set; }
        ObjectType ObjectType { get; set; }

        BBox GetBBox();
        void GetCentroidLengthPointOn(out Coords3f centroid, out float length, out Coords3f pointOn);

        bool FixedSize { get; }
        Vector3d FixedSizeOrigin { get; }
        float FixedSizeScaleFactor { get; }
        void MakeFixedSize(Vector3d origin, float scaleFactor);

        void ReadXml(XmlReader inXmlReader);
        void WriteXml(XmlWriter inXmlWriter);
        IPrimitives DeepCopy();
        void AppendPrimitives(IPrimitives primitives1);

        IPrimitiveGroup NewOrReusePrimitiveGroup(PrimitiveType primType, Utility.Math.Color4f color);
        /// <summary>
        /// The longer overload also takes the line font and width, which IPrimitiveGroup exposes as
        /// LineFont and LineWidth.
        /// </summary>
        IPrimitiveGroup NewOrReusePrimitiveGroup(PrimitiveType primType, Utility.Math.Color4f color, LineFont lineFont, float lineWidth);
        bool Compressed { get; set; }
        PrimitiveSignature PrimitiveSignature { get; set; }

        void ChangeColor(Utility.Math.Color4f newColor);

        void RevertColor();

        void AddVertexIndexList(IPrimitiveGroup group, List<int> indexList);

        bool ShowOnTop { get; set;}
        
        //If set to true or false this overrides the option (if any) set in the primitives
        bool? OverrideShowOnTop { get; set;}
        
        //If not null this overrides the option (if any) set in the primitives
        LineFont? OverrideLineFont { get; set;}
    }
}
