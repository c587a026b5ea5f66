/*
 * Reads a PMI XML document and turns its datum features, graphics and tessellation into CAD
 * supplemental geometry, display primitives and part meshes. Each datum builder creates its
 * geometry through CreateSupplementalGeometry, then records it per feature id with
 * AddSuppGeomToFeatureMap and adds hidden items to SupplementalGeometryIsHidden. Curves and axes
 * are also registered per component and curve id in ComponentId2CurveId2SuppGeomCurveMap. The mesh
 * path runs ReplacePartMeshes into ProcessPartSimpReps or ProcessWireHarness, each built by
 * BuildPartMesh, and rebuilds the occurrence tree once at the end. Coordinate lists are read as
 * runs of attributes that start at "v0" or "tri0".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.XPath;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Extensions;
using Selmevex.Core.Framework.Utility.Math;
namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public partial class ProEngineerAdvancedFileFormat : CadFileFormat
    {
        /// <summary>
        /// Packs every Curve and Axis child of one datum curve feature into a single Primitives set
        /// behind one BrepCurve supplemental geometry. If the feature yields no vertices, it
        /// returns before creating anything.
        /// </summary>
        private void MakeDatumCurveFromCurves(ICadDagComponent component, XPathNavigator dtmCurve, string namePrefixString, int featureId, bool isModelItemHidden, LineFont defaultLineFont, float lineWidth, string curveType, bool explodeLine = false)
        {
            Primitives primitives = new Primitives();
            List<int> curveIds = new List<int>();
            // The color is not reset per node, so a curve without its own color attribute takes
            // the color of the last colored Curve or Axis before it, not the datum default.
            Color4f color = GetDatumCurveColor();
            foreach (XPathNavigator curveNode in dtmCurve.Select("Curve"))
            {
                Color4f curveColor = GetXmlColorAttribute(curveNode, "color");
                if (curveColor != null)
                {
                    color = curveColor;
                }
                string lineStyle = ReadString(curveNode, "lineStyle");
                LineFont lineFont = defaultLineFont;
                if (!string.IsNullOrEmpty(lineStyle))
                {
                    lineFont = LineStyleToLineFont(lineStyle);
                }
                // Curves with equal color, font and width may share a LineStrip group. Each curve
                // still gets its own index list, so each curve stays a separate strip.
                PrimitiveGroup pg = primitives.NewOrReusePrimitiveGroup(PrimitiveType.LineStrip, color, lineFont, lineWidth);
                List<int> vertexIndices = new List<int>();
                primitives.AddVertexIndexList(pg, vertexIndices);
                int curveId = ReadInt(curveNode, "id");
                curveIds.Add(curveId);
                // MoveToChild moves curveNode itself, so the MoveToParent below is needed to leave
                // the loop variable back on the Curve node.
                if (curveNode.MoveToChild("Points", ""))
                {
                    // The clone walks attributes without moving curveNode. Every attribute from
                    // "v0" to the last attribute on Points is read as one point, so attributes
                    // before "v0" are skipped.
                    XPathNavigator pointNavigator = curveNode.Clone();
                    if (pointNavigator.MoveToAttribute("v0", ""))
                    {
                        do
                        {
                            string thePointString = pointNavigator.Value;
                            Coords3f vertex = new Coords3f(new Vector3d(thePointString));
                            vertexIndices.Add(primitives.AddVertex(vertex));
                        }
                        while (pointNavigator.MoveToNextAttribute());
                    }
                    curveNode.MoveToParent();
                }
            }
            foreach (XPathNavigator axisNode in dtmCurve.Select("Axis"))
            {
                int axisId = ReadInt(axisNode, "id");
                Color4f axisColor = GetXmlColorAttribute(axisNode, "color");
                if (axisColor != null)
                {
                    color = axisColor;
                }
                string axisLineStyle = ReadString(axisNode, "lineStyle");
                // Axes default to a dashed font when they have no lineStyle, while curves default
                // to the caller's defaultLineFont.
                LineFont axisLineFont = LineFont.Dashed;
                if (!string.IsNullOrEmpty(axisLineStyle))
                {
                    axisLineFont = LineStyleToLineFont(axisLineStyle);
                }
                PrimitiveGroup axisGroup = primitives.NewOrReusePrimitiveGroup(PrimitiveType.LineStrip, color, axisLineFont, lineWidth);
                List<int> axisVertexIndices = new List<int>();
                primitives.AddVertexIndexList(axisGroup, axisVertexIndices);
                curveIds.Add(axisId);
                if (GetXmlColorAttribute(axisNode, "color") == null)
                {
                    GetDefaultDatumAxisColor();
                }
                // An axis is always two points, point1 then point2, so its strip is a single
                // segment.
                string point1 = ReadString(axisNode, "point1");
                Coords3f start = new Coords3f(new Vector3d(point1));
                axisVertexIndices.Add(primitives.AddVertex(start));
                string point2 = ReadString(axisNode, "point2");
                Coords3f end = new Coords3f(new Vector3d(point2));
                axisVertexIndices.Add(primitives.AddVertex(end));
            }
            if (primitives.VertexCount == 0)
            {
                return;
            }
            string name = ReadString(dtmCurve, "name");
            int curveGroupId = ReadInt(dtmCurve, "id");
            // The fallback name joins the prefix and the feature id, for example prefix "DTM" and
            // id 7 give "DTM7".
            if (name == "")
            {
                name = namePrefixString + curveGroupId;
            }
            ICadSupplementalGeometry cadSupplementalGeometry = CreateSupplementalGeometry(component, SupplementalGeometryType.BrepCurve, curveGroupId, name);
            cadSupplementalGeometry.CreateReferenceGeometry();
            ((ICadDisplayableChild)cadSupplementalGeometry).VisualRepresentation = primitives;
            // Curve and axis ids are registered against the shared geometry. When an id is already
            // mapped for this component, the first registration is kept and later ones are
            // ignored.
            foreach (int id in curveIds)
            {
                if (!ComponentId2CurveId2SuppGeomCurveMap.ContainsKey(component.Id))
                {
                    ComponentId2CurveId2SuppGeomCurveMap.Add(component.Id, new Dictionary<int, ICadSupplementalGeometry>());
                }
                if (!ComponentId2CurveId2SuppGeomCurveMap[component.Id].ContainsKey(id))
                {
                    ComponentId2CurveId2SuppGeomCurveMap[component.Id].Add(id, cadSupplementalGeometry);
                }
            }
            AddSuppGeomToFeatureMap(featureId, cadSupplementalGeometry);
            if (isModelItemHidden)
            {
                SupplementalGeometryIsHidden.Add(cadSupplementalGeometry);
            }
            // Only the exact curveType "EmbeddedShrinkwrap" marks the feature as embedded in the
            // envelope.
            if (curveType == "EmbeddedShrinkwrap")
            {
                CurvesEmbeddedInEnvelope.Add(featureId);
            }
            // Explode lines are recorded only for top-level components, paired with the explode
            // state found for this feature id.
            if (explodeLine && IsTopLevel(component))
            {
                string explodeStateNameFromFeatureId = GetExplodeStateNameFromFeatureId(featureId);
                ExplodeLines.Add(new ExplodeLineInfo(cadSupplementalGeometry, explodeStateNameFromFeatureId));
            }
        }

        /// <summary>
        /// Builds display primitives from a Graphics node in three passes: filled outlines, then
        /// single line segments, then triangles. The triangle pass uses the vertex count left by
        /// the first two passes.
        /// </summary>
        private Primitives MakePrimitivesFromGraphics(XPathNavigator graphics)
        {
            Primitives primitives = new Primitives();
            foreach (XPathNavigator outlineNode in graphics.Select("Graphics/Outline"))
            {
                // Every Points list of one Outline is kept as raw coordinates as well, so that
                // AddFillForOutlines can fill the whole outline, holes and islands included, in
                // one call.
                List<List<double[]>> lineStripList = new List<List<double[]>>();
                Color4f outlineColor = GetXmlColorAttribute(outlineNode, "color");
                foreach (XPathNavigator pointsNode in outlineNode.Select("Points"))
                {
                    List<double[]> lineStrip = new List<double[]>();
                    lineStripList.Add(lineStrip);
                    // Each outline strip gets a new group rather than a reused one, with a fixed
                    // width of 0.25 and a solid font.
                    PrimitiveGroup primitiveGroup = new PrimitiveGroup(PrimitiveType.LineStrip, outlineColor, GroupType.Unknown, 0u, 0.25f, LineFont.Solid);
                    primitives.AddPrimitiveGroup(primitiveGroup);
                    List<int> vertexIndices = new List<int>();
                    primitives.AddVertexIndexList(primitiveGroup, vertexIndices);
                    XPathNavigator pointNavigator = pointsNode.Clone();
                    if (pointNavigator.MoveToAttribute("v0", ""))
                    {
                        Vector3d vector3d = new Vector3d();
                        do
                        {
                            string value = pointNavigator.Value;
                            vector3d.FromString(value);
                            lineStrip.Add(new double[3] { vector3d.X, vector3d.Y, vector3d.Z });
                        }
                        while (pointNavigator.MoveToNextAttribute());
                    }
                    foreach (double[] point in lineStrip)
                    {
                        vertexIndices.Add(primitives.AddVertex((float)point[0], (float)point[1], (float)point[2]));
                    }
                }
                AddFillForOutlines(primitives, lineStripList, outlineColor);
            }
            // Line nodes are two-point segments. Groups are reused per color, so several segments
            // of one color end up as separate index lists in one group.
            foreach (XPathNavigator lineNode in graphics.Select("Graphics/Line"))
            {
                Color4f lineColor = GetXmlColorAttribute(lineNode, "color");
                PrimitiveGroup lineGroup = primitives.NewOrReusePrimitiveGroup(PrimitiveType.LineStrip, lineColor, LineFont.Solid, 0.25f);
                List<int> lineIndices = new List<int>();
                primitives.AddVertexIndexList(lineGroup, lineIndices);
                string thePointString = ReadString(lineNode, "p1");
                Coords3f start = new Coords3f(new Vector3d(thePointString));
                lineIndices.Add(primitives.AddVertex(start));
                string thePointString2 = ReadString(lineNode, "p2");
                Coords3f end = new Coords3f(new Vector3d(thePointString2));
                lineIndices.Add(primitives.AddVertex(end));
            }
            // Triangle indices are counted from this running total rather than taken from
            // AddVertex. They stay valid only while each AddVertex appends one vertex at the end,
            // for example with 10 vertices present the first triangle gets 10, 11 and 12.
            int vertexIndex = primitives.VertexCount;
            foreach (XPathNavigator triangleNode in graphics.Select("Graphics/Triangle"))
            {
                Color4f triangleColor = GetXmlColorAttribute(triangleNode, "color");
                // A new TriangleList group is made for every Triangle node, with no reuse by
                // color.
                PrimitiveGroup triangleGroup = new PrimitiveGroup(PrimitiveType.TriangleList, triangleColor);
                primitives.AddPrimitiveGroup(triangleGroup);
                List<int> triangleIndices = new List<int>();
                primitives.AddVertexIndexList(triangleGroup, triangleIndices);
                triangleIndices.Add(vertexIndex++);
                string thePointString3 = ReadString(triangleNode, "p1");
                primitives.AddVertex(new Coords3f(new Vector3d(thePointString3)));
                triangleIndices.Add(vertexIndex++);
                string thePointString4 = ReadString(triangleNode, "p2");
                primitives.AddVertex(new Coords3f(new Vector3d(thePointString4)));
                triangleIndices.Add(vertexIndex++);
                string thePointString5 = ReadString(triangleNode, "p3");
                primitives.AddVertex(new Coords3f(new Vector3d(thePointString5)));
            }
            return primitives;
        }

        /// <summary>
        /// Adds a filled TriangleList for the outline strips using the vertices from
        /// TextRenderer.FillMesh. A null result adds no fill and leaves primitives unchanged.
        /// </summary>
        private void AddFillForOutlines(Primitives primitives, List<List<double[]>> lineStripList, Color4f color)
        {
            List<double[]> fillVertices = TextRenderer.FillMesh(lineStripList);
            // Fill indices start at the current vertex count and go up by one per added vertex,
            // the same counting rule used for Graphics triangles.
            int vertexIndex = primitives.VertexCount;
            if (fillVertices != null)
            {
                PrimitiveGroup primitiveGroup = primitives.NewOrReusePrimitiveGroup(PrimitiveType.TriangleList, color);
                List<int> vertexIndices = new List<int>();
                primitives.AddVertexIndexList(primitiveGroup, vertexIndices);
                foreach (double[] vertex in fillVertices)
                {
                    vertexIndices.Add(vertexIndex++);
                    primitives.AddVertex((float)vertex[0], (float)vertex[1], (float)vertex[2]);
                }
            }
        }

        /// <summary>
        /// Maps a Creo line style name to a LineFont. Centerline maps to Dashed and dash maps to
        /// PLF_SHORT_DASHED. Any other string, empty included, falls through to DottedDashed.
        /// </summary>
        private LineFont LineStyleToLineFont(string lineStyle)
        {
            if (lineStyle == "PRO_LINESTYLE_SOLID")
            {
                return LineFont.Solid;
            }
            if (lineStyle == "PRO_LINESTYLE_PHANTOM")
            {
                return LineFont.Phantom;
            }
            if (lineStyle == "PRO_LINESTYLE_CENTERLINE")
            {
                return LineFont.Dashed;
            }
            if (lineStyle == "PRO_LINESTYLE_DASH")
            {
                return LineFont.PLF_SHORT_DASHED;
            }
            if (lineStyle == "PRO_LINESTYLE_DOT")
            {
                return LineFont.Dotted;
            }
            return LineFont.DottedDashed;
        }
        /// <summary>
        /// Creates one ReferencePoint supplemental geometry per Point child. All points of the
        /// feature are recorded under the same featureId.
        /// </summary>
        private void MakeDatumPointFromPoint(ICadDagComponent component, XPathNavigator dtmPoint, int featureId, bool isModelItemHidden)
        {
            foreach (XPathNavigator pointNode in dtmPoint.Select("Point"))
            {
                // The "name" attribute is used as the full name as it stands, without the id
                // fallback that datum curves use.
                string namePrefixString = ReadString(pointNode, "name");
                int id = ReadInt(pointNode, "id");
                ICadSupplementalGeometry cadSupplementalGeometry = CreateSupplementalGeometry(component, SupplementalGeometryType.ReferencePoint, id, namePrefixString);
                string value = ReadString(pointNode, "point");
                Vector3d point = new Vector3d(value);
                cadSupplementalGeometry.CreateDatumPoint(point);
                AddSuppGeomToFeatureMap(featureId, cadSupplementalGeometry);
                if (isModelItemHidden)
                {
                    SupplementalGeometryIsHidden.Add(cadSupplementalGeometry);
                }
            }
        }

        /// <summary>
        /// Creates a supplemental geometry on the component, sets its name and published name, and
        /// adds it to the component. The persistent id ties the component id to the item id.
        /// </summary>
        private ICadSupplementalGeometry CreateSupplementalGeometry(ICadDagComponent component, SupplementalGeometryType sgType, int id, string name)
        {
            string persistentId = MakePersistentId(GetJtkPmiCadTypeValue(sgType), component.Id, id, -1);
            // Formats with the invariant culture so the numbers in the persistent id do not change
            // with the machine's locale. The result has the form "=[<pid>(pid);<type>(type)]=".
            string cadPersistentIdString = string.Format(CultureInfo.InvariantCulture, "=[{0}(pid);{1}(type)]=", new object[2] { persistentId, GetJtkPmiTypeValue(sgType) });
            ICadSupplementalGeometry cadSupplementalGeometry = component.CreateCadGeometry(cadPersistentIdString, sgType);
            ((ICadEntity)cadSupplementalGeometry).Name = name;
            ((ICadDisplayableChild)cadSupplementalGeometry).PublishedName = name;
            component.AddGeometry(cadSupplementalGeometry);
            return cadSupplementalGeometry;
        }

        /// <summary>
        /// Creates no geometry. For each Quilt child it looks up geometry that already exists by
        /// owner, id, name and type, and attaches every match to this feature and, if needed, to
        /// the hidden set.
        /// </summary>
        private void MapCosmeticThreadQuiltFeatures(XPathNavigator qf, int featureId, bool isModelItemHidden)
        {
            foreach (XPathNavigator quiltNode in qf.Select("Quilt"))
            {
                string ownerName = ReadString(quiltNode, "ownerName");
                string ownerType = ReadString(quiltNode, "ownerType");
                string name = ReadString(quiltNode, "name");
                int id = ReadInt(quiltNode, "id");
                string typeString = ReadString(quiltNode, "type");
                SupplementalGeometryType suppGeomTypeFromTypeString = GetSuppGeomTypeFromTypeString(typeString);
                foreach (ICadSupplementalGeometry suppGeom in FindSupplementalGeometries(ownerName, ownerType, id, name, suppGeomTypeFromTypeString))
                {
                    AddSuppGeomToFeatureMap(featureId, suppGeom);
                    if (isModelItemHidden)
                    {
                        SupplementalGeometryIsHidden.Add(suppGeom);
                    }
                }
            }
        }

        /// <summary>
        /// Creates one ReferenceAxis per Axis child with a dashed, 0.2-wide line from point1 to
        /// point2. It falls back to the default datum axis color when no color attribute is
        /// present.
        /// </summary>
        private void MakeDatumAxisFromAxis(ICadDagComponent component, XPathNavigator axisFeature, int featureId, bool isModelItemHidden)
        {
            foreach (XPathNavigator axisNode in axisFeature.Select("Axis"))
            {
                string namePrefixString = ReadString(axisNode, "name");
                int id = ReadInt(axisNode, "id");
                ICadSupplementalGeometry cadSupplementalGeometry = CreateSupplementalGeometry(component, SupplementalGeometryType.ReferenceAxis, id, namePrefixString);
                string value = ReadString(axisNode, "point1");
                Vector3d start = new Vector3d(value);
                string value2 = ReadString(axisNode, "point2");
                Vector3d end = new Vector3d(value2);
                Color4f xmlColorAttribute = GetXmlColorAttribute(axisNode, "color");
                if (xmlColorAttribute == null)
                {
                    xmlColorAttribute = GetDefaultDatumAxisColor();
                }
                cadSupplementalGeometry.CreateDatumAxis(start, end, xmlColorAttribute, LineFont.Dashed, 0.2f, false);
                AddSuppGeomToFeatureMap(featureId, cadSupplementalGeometry);
                if (isModelItemHidden)
                {
                    SupplementalGeometryIsHidden.Add(cadSupplementalGeometry);
                }
                // Axes are registered in the same per-component curve map as datum curves, so
                // lookups by curve id also find them. When an id is already mapped, the first
                // entry is kept.
                if (!ComponentId2CurveId2SuppGeomCurveMap.ContainsKey(component.Id))
                {
                    ComponentId2CurveId2SuppGeomCurveMap.Add(component.Id, new Dictionary<int, ICadSupplementalGeometry>());
                }
                if (!ComponentId2CurveId2SuppGeomCurveMap[component.Id].ContainsKey(id))
                {
                    ComponentId2CurveId2SuppGeomCurveMap[component.Id].Add(id, cadSupplementalGeometry);
                }
            }
        }
        /// <summary>
        /// Each datum builder calls this once for every item it creates, so one feature id is
        /// passed many times, once per point, axis, plane or quilt.
        /// </summary>
        private void AddSuppGeomToFeatureMap(int ptcFeatureId, ICadSupplementalGeometry suppGeom)
        {
            PtcFeatureId2SuppGeomMap.Add(ptcFeatureId, suppGeom);
        }
        /// <summary>
        /// Creates one rectangular ReferencePlane per Surface child from its origin, in-plane axes
        /// e1 and e2, and the parameter range uvmin to uvmax.
        /// </summary>
        private void MakeDatumPlaneFromSurface(ICadDagComponent component, XPathNavigator planeFeature, int featureId, bool isModelItemHidden)
        {
            foreach (XPathNavigator surfaceNode in planeFeature.Select("Surface"))
            {
                string namePrefixString = ReadString(surfaceNode, "name");
                int id = ReadInt(surfaceNode, "id");
                Vector3d origin = new Vector3d(ReadString(surfaceNode, "origin"));
                Vector3d e1 = new Vector3d(ReadString(surfaceNode, "e1"));
                Vector3d e2 = new Vector3d(ReadString(surfaceNode, "e2"));
                Vector3d e3 = new Vector3d(ReadString(surfaceNode, "e3"));
                new Plane3d(origin, e3);
                Vector3d uvMin = new Vector3d(ReadString(surfaceNode, "uvmin"));
                Vector3d uvMax = new Vector3d(ReadString(surfaceNode, "uvmax"));
                // The corners are origin + e1*u + e2*v, taken in order around the rectangle, and
                // only X and Y of the uv vectors are used. For example, origin 0, e1 along x, e2
                // along y, uvmin (-1,-2) and uvmax (3,4) give (-1,-2), (3,-2), (3,4) and (-1,4).
                Vector3d[] points = new Vector3d[4]
                {
                    origin.Add(e1.Scale(uvMin.X)).Add(e2.Scale(uvMin.Y)),
                    origin.Add(e1.Scale(uvMax.X)).Add(e2.Scale(uvMin.Y)),
                    origin.Add(e1.Scale(uvMax.X)).Add(e2.Scale(uvMax.Y)),
                    origin.Add(e1.Scale(uvMin.X)).Add(e2.Scale(uvMax.Y))
                };
                ICadSupplementalGeometry cadSupplementalGeometry = CreateSupplementalGeometry(component, SupplementalGeometryType.ReferencePlane, id, namePrefixString);
                cadSupplementalGeometry.CreateDatumPlane(points);
                AddSuppGeomToFeatureMap(featureId, cadSupplementalGeometry);
                if (isModelItemHidden)
                {
                    SupplementalGeometryIsHidden.Add(cadSupplementalGeometry);
                }
            }
        }

        /// <summary>
        /// Caches the bounding box per component id on first request, so later changes to the
        /// component are not reflected. This cache is kept apart from the one in
        /// GetComponentGeomPlusGdtBBox, which passes false instead of true.
        /// </summary>
        private BBox GetComponentGeometryBBox(ICadDagComponent component)
        {
            return ComponentId2GeometryBboxDictionary.GetOrAdd(component.Id, delegate
            {
                return component.CalculateBoundingBox(true);
            });
        }

        private BBox GetComponentGeomPlusGdtBBox(ICadDagComponent component)
        {
            return ComponentId2GeomPlusGdtBboxDictionary.GetOrAdd(component.Id, delegate
            {
                return component.CalculateBoundingBox(false);
            });
        }

        /// <summary>
        /// For each Component node, applies color, simplified-rep bodies and wire harness meshes to
        /// the matching parts or assemblies, then rebuilds the occurrence tree once all instances
        /// have been added.
        /// </summary>
        private void ReplacePartMeshes(XPathDocument xPathDocument)
        {
            XPathNavigator xPathNavigator = xPathDocument.CreateNavigator();
            HashSet<ICadDagComponent> processedComponents = new HashSet<ICadDagComponent>();
            foreach (XPathNavigator componentNode in xPathNavigator.Select("/PMI/Component"))
            {
                int theId = ReadInt(componentNode, "id");
                string componentName = ReadString(componentNode, "ownerName");
                string type = ReadString(componentNode, "type");
                foreach (ICadDagComponent foundComponent in FindNamedPartForMeshReplace(componentName, type, theId))
                {
                    // A component matched by more than one node is processed only for the first
                    // node that finds it.
                    if (processedComponents.Contains(foundComponent))
                    {
                        continue;
                    }
                    processedComponents.Add(foundComponent);
                    if (type == "PART")
                    {
                        ICadPart cadPart = (ICadPart)foundComponent;
                        Color4f xmlColor = GetXmlColor(componentNode, "ComponentColor");
                        if (xmlColor != null)
                        {
                            cadPart.DefaultColor = xmlColor;
                        }
                        // Each MoveToChild is paired with a MoveToParent. The Harness lookup below
                        // must start from the Component node, or it would search inside SimpReps.
                        if (componentNode.MoveToChild("SimpReps", ""))
                        {
                            ProcessPartSimpReps(componentNode, cadPart);
                            componentNode.MoveToParent();
                        }
                    }
                    if (componentNode.MoveToChild("Harness", ""))
                    {
                        // Any type other than "PART" is cast to an assembly. The assembly receives
                        // a new part and instance named after the component, and the harness mesh
                        // goes into that new part.
                        if (type == "PART")
                        {
                            ProcessWireHarness(componentNode, (ICadPart)foundComponent);
                        }
                        else
                        {
                            ICadAssembly cadAssembly = (ICadAssembly)foundComponent;
                            ICadPart harnessPart = cadDocument.GetProduct().CreateCadPart();
                            ((ICadEntity)harnessPart).Name = componentName;
                            ((ICadDagBase)harnessPart).ResetPublishedName(string.Copy(componentName));
                            ((ICadEntity)harnessPart).ActionId = 0;
                            harnessPart.QuarantineDudPart();
                            ICadInstance cadInstance = cadDocument.GetProduct().CreateCadInstance();
                            cadInstance.ReferencedEntity = (ICadDagComponent)harnessPart;
                            ((ICadEntity)cadInstance).Name = componentName;
                            ((ICadDagBase)cadInstance).ResetPublishedName(string.Copy(componentName));
                            ((ICadEntity)cadInstance).ActionId = 0;
                            cadAssembly.AddInstance(cadInstance);
                            // The new part is recorded as a created PART under the component's id
                            // and name so later lookups by name can find it.
                            AllCreatedComponents.Add(new CreatedComponent(componentName, "PART", theId, harnessPart));
                            ProcessWireHarness(componentNode, harnessPart);
                        }
                        componentNode.MoveToParent();
                    }
                }
            }
            cadDocument.GetProduct().RebuildOccurrenceTree();
        }
        /// <summary>
        /// With a single SimpRep, its mesh replaces the part mesh as is. With several, each body is
        /// added by name, with its face pids shifted so they follow the previous body's pids.
        /// </summary>
        private void ProcessPartSimpReps(XPathNavigator component, ICadPart part)
        {
            XPathNodeIterator simpRepIterator = component.Select("SimpRep");
            // The count includes SimpRep nodes without a PartMesh. Two SimpReps with only one mesh
            // still take the multi-body path.
            int count = simpRepIterator.Count;
            // The offsets are reset to [0] for each part, so the first body keeps its own pids.
            PartBodyFacePidOffsets.Clear();
            PartBodyFacePidOffsets.Add(0);
            foreach (XPathNavigator simpRep in simpRepIterator)
            {
                string bodyName = ReadString(simpRep, "name");
                PartMesh partMesh = null;
                if (simpRep.MoveToChild("PartMesh", ""))
                {
                    partMesh = BuildPartMesh(simpRep).WeldVertices(1E-06);
                    simpRep.MoveToParent();
                }
                if (partMesh == null)
                {
                    continue;
                }
                if (count == 1)
                {
                    part.ReplacePartMesh(partMesh);
                    continue;
                }
                if (partMesh.FaceCount > 0)
                {
                    int highestFacePid = GetHighestFacePid(partMesh);
                    int facePidOffset = PartBodyFacePidOffsets[PartBodyFacePidOffsets.Count - 1];
                    if (facePidOffset != 0)
                    {
                        RenumberFacePids(partMesh, facePidOffset);
                    }
                    // The next offset uses the highest pid from before renumbering. For example, a
                    // first body with max pid 5 gives offset 6. A second body with max pid 3 is
                    // shifted by 6, so the next offset is 3+1+6 = 10.
                    int nextFacePidOffset = highestFacePid + 1 + facePidOffset;
                    PartBodyFacePidOffsets.Add(nextFacePidOffset);
                    part.AddNamedBodyWithoutFacePidOffsets(partMesh, bodyName);
                }
            }
        }

        private void RenumberFacePids(PartMesh mesh, int facePidOffset)
        {
            foreach (TriStripFace face in mesh.TriStripFaceList)
            {
                face.FacePid += facePidOffset;
            }
        }

        /// <summary>
        /// Max throws on an empty face list. The only caller calls this only after FaceCount &gt;
        /// 0.
        /// </summary>
        private int GetHighestFacePid(PartMesh mesh)
        {
            return mesh.TriStripFaceList.Max((TriStripFace face) => face.FacePid);
        }

        /// <summary>
        /// Works on a copy of the part's current mesh and appends the harness tessellation to it.
        /// Each Cable child adds a mesh, and with no Cable children the Harness node itself is read
        /// as one mesh. The welded result then replaces the part mesh.
        /// </summary>
        private void ProcessWireHarness(XPathNavigator harness, ICadPart part)
        {
            PartMesh partMesh = part.GetMesh().Copy();
            XPathNodeIterator cableIterator = harness.Select("Cable");
            if (cableIterator.Count > 0)
            {
                foreach (XPathNavigator cable in cableIterator)
                {
                    PartMesh data = BuildPartMesh(cable);
                    partMesh.Append(data);
                }
            }
            else
            {
                PartMesh data2 = BuildPartMesh(harness);
                partMesh.Append(data2);
            }
            PartMesh replace_mesh = partMesh.WeldVertices(1E-06);
            part.ReplacePartMesh(replace_mesh);
        }

        /// <summary>
        /// Builds a triangle-strip mesh with one face per SurfaceMesh child. The face pid is the
        /// surfaceId, the strips come from the "tri0" attributes onward, and the positions and
        /// normals from the Points and Normals children.
        /// </summary>
        private PartMesh BuildPartMesh(XPathNavigator mesh)
        {
            PartMesh partMesh = new PartMesh();
            partMesh.PartMeshType = PartMeshType.TRISTRIP_MESH;
            foreach (XPathNavigator surfaceMesh in mesh.Select("SurfaceMesh"))
            {
                // Each face's points are appended after those of earlier faces, so this count is
                // the face's base index. If earlier faces added 120 positions, this face's first
                // point is position 120, and the count is passed along with every strip string.
                int count = partMesh.PositionList.Count;
                int surfaceId = ReadInt(surfaceMesh, "surfaceId");
                Color4f xmlColorAttribute = GetXmlColorAttribute(surfaceMesh, "color");
                TriStripFace triStripFace = xmlColorAttribute != null ? new TriStripFace(xmlColorAttribute) : new TriStripFace();
                triStripFace.FacePid = surfaceId;
                // The flag records whether the face had its own color attribute, which an
                // uncolored TriStripFace could not show.
                triStripFace.HasColorAttribute = xmlColorAttribute != null;
                XPathNavigator stripNavigator = surfaceMesh.Clone();
                if (stripNavigator.MoveToAttribute("tri0", ""))
                {
                    do
                    {
                        string stringToConvert = stripNavigator.Value;
                        TriStrip triStrip = new TriStrip
                        {
                            vertexList = GetIntsFromString(stringToConvert, count)
                        };
                        triStripFace.StripData.Add(triStrip);
                    }
                    while (stripNavigator.MoveToNextAttribute());
                }
                partMesh.AddFace(triStripFace);
                if (surfaceMesh.MoveToChild("Points", ""))
                {
                    XPathNavigator pointNavigator = surfaceMesh.Clone();
                    if (pointNavigator.MoveToAttribute("v0", ""))
                    {
                        int positionIndex = count;
                        do
                        {
                            string thePointString = pointNavigator.Value;
                            partMesh.PositionList.Add(new Coords3f(new Vector3d(thePointString)));
                            partMesh.Vertex2PositionMap.Add(positionIndex++);
                        }
                        while (pointNavigator.MoveToNextAttribute());
                    }
                    surfaceMesh.MoveToParent();
                }
                // A face with no Normals element ends here. MoveToChild failed, so the navigator
                // is still on the SurfaceMesh node.
                if (!surfaceMesh.MoveToChild("Normals", ""))
                {
                    continue;
                }
                XPathNavigator normalNavigator = surfaceMesh.Clone();
                if (normalNavigator.MoveToAttribute("v0", ""))
                {
                    // Normal indices start from the same base as positions, so the normal list
                    // must stay in step with the position list for the maps to line up.
                    int normalIndex = count;
                    do
                    {
                        string theNormalString = normalNavigator.Value;
                        partMesh.NormalList.Add(new Coords3f(new Vector3d(theNormalString)));
                        partMesh.Vertex2NormalMap.Add(normalIndex++);
                    }
                    while (normalNavigator.MoveToNextAttribute());
                }
                surfaceMesh.MoveToParent();
            }
            return partMesh;
        }
        /// <summary>
        /// Stores the translated text of one attribute under the same key and also returns it. A
        /// missing attribute is read by XPathNavigator.GetAttribute as an empty string, not null.
        /// </summary>
        private string TransferImportedAttrib(string key, XPathNavigator node, ICadEntity toDimension)
        {
            string value = node.GetAttribute(key, "");
            string text = TranslateCreoNoteTextToUnicode(value);
            toDimension.AddImportedAttributeValue(key, text);
            return text;
        }

        /// <summary>
        /// When QIP is enabled, the attribute is stored translated under its plain key. Otherwise
        /// the raw value is stored under a key prefixed with the gtol index, for example index 2
        /// and key "value" give "gt2_value".
        /// </summary>
        private void TransferImportedGtolAttrib(int gTolIndex, string key, XPathNavigator gtol, ICadEntity toDimension)
        {
            if (CoreToolkitFactory.Instance.IsQipEnabled)
            {
                TransferImportedAttrib(key, gtol, toDimension);
                return;
            }
            string key2 = "gt" + gTolIndex + "_" + key;
            toDimension.AddImportedAttributeValue(key2, gtol.GetAttribute(key, ""));
        }

        /// <summary>
        /// Finds SymbolInstance nodes at any depth under the components. BuildGdtAnnotation can
        /// return several annotations for one node, and each receives associations, variable texts
        /// and element parameters from that same node.
        /// </summary>
        private void ProcessSymbolInstances(XPathDocument xPathDocument)
        {
            XPathNavigator xPathNavigator = xPathDocument.CreateNavigator();
            foreach (XPathNavigator symbolInstance in xPathNavigator.Select("/PMI/Component//SymbolInstances/SymbolInstance"))
            {
                string name = ReadString(symbolInstance, "name");
                int id = ReadInt(symbolInstance, "id");
                string aeName = ReadString(symbolInstance, "aeName");
                ProGdtType procGdtType = GetProGdtTypeFromString(ReadString(symbolInstance, "type"));
                ProPlaneType procPlaneType = GetProPlaneTypeFromString(ReadString(symbolInstance, "planeType"));
                IEnumerable<ICadGdtAnnotation> annotations = BuildGdtAnnotation(symbolInstance);
                foreach (ICadGdtAnnotation annotation in annotations)
                {
                    ExtractGdtAssociations(symbolInstance, annotation);
                    ExtractVariableTexts(symbolInstance, annotation);
                    ExtractAnnotationElemParameters(symbolInstance, annotation);
                }
            }
        }

        /// <summary>
        /// A substring test, so any plane type containing "FLATTOSCREEN" is flat-to-screen and
        /// every other value is treated as a 3D plane.
        /// </summary>
        private ProPlaneType GetProPlaneTypeFromString(string planeTypeString)
        {
            if (planeTypeString.Contains("FLATTOSCREEN"))
            {
                return ProPlaneType.ProPlaneFlatToScreen;
            }
            return ProPlaneType.ProPlane3D;
        }
    }
}
