/*
 * Reads the /PMI/Component elements of an XPath document and, for each imported component matched
 * by owner name, type and id, attaches imported attributes, quilt surface meshes and datum or
 * cosmetic supplemental geometry. ProcessParameters, ProcessQuilts and ProcessSupplementalGeometry
 * each walk the same component list on their own, and each is gated by an import scope: None skips
 * the pass, All takes every match, and TopLevel takes only components for which IsTopLevel holds.
 * Results are recorded in shared members: the quilt maps keyed by component id and face pid, the
 * feature map filled through AddSuppGeomToFeatureMap, and the SupplementalGeometryIsHidden list.
 * Cosmetic sections use text bounding boxes to drop overlapping line artifacts and to pull
 * matching lines from CandidateCosmeticTextLines into their own primitives.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.XPath;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.TranslationLogging;
using System.Threading;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public partial class ProEngineerAdvancedFileFormat : CadFileFormat
    {
        /// <summary>
        /// Copies unit names and Parameter elements onto every matching component as imported
        /// attribute values, and stamps the length unit on each component's GDT annotations.
        /// </summary>
        private void ProcessParameters(XPathDocument xPathDocument)
        {
            // With scope None, neither the attributes nor the GDT length units are touched.
            if (importPreferences.AttributeImportScope == EScope.None)
            {
                return;
            }

            foreach (XPathNavigator xPathNavigator in xPathDocument.CreateNavigator().Select("/PMI/Component"))
            {
                string ownerName = ReadString(xPathNavigator, "ownerName");
                string ownerType = ReadString(xPathNavigator, "ownerType");
                int ownerId = ReadInt(xPathNavigator, "ownerId");

                // One owner triple can match several components, and each one gets its own copy of
                // the values.
                foreach (var ownerComponent in FindAllComponentsByOwnerNameAndTypeAndId(ownerName, ownerType, ownerId))
                {
                    // The unit name is read again for each matched component. An unrecognised name
                    // maps to ELengthUnit.None.
                    var lengthUnitName = ReadString(xPathNavigator, "lengthUnitName");
                    var lengthUnit = GetCanonicalLengthUnit(lengthUnitName);
                    // The GDT units are set before the scope test, so under TopLevel a
                    // non-top-level component still gets its annotation units even though it
                    // receives no attributes.
                    foreach (var gdt in ownerComponent.GdtAnnotations)
                    {
                        gdt.LengthUnit = lengthUnit;
                    }

                    if ( importPreferences.AttributeImportScope == EScope.All || ( importPreferences.AttributeImportScope == EScope.TopLevel && IsTopLevel(ownerComponent)) )
                    {
                        // The mass unit string is stored as written in the XML, with no mapping.
                        // The raw length unit name is stored beside it, not the enum.
                        var massLine = ReadString(xPathNavigator, "massUnitName");
                        ownerComponent.AddImportedAttributeValue("massUnit", massLine);
                        ownerComponent.AddImportedAttributeValue("lengthUnit", lengthUnitName);
                    }

                }

                // Parameters are parsed once per Parameter element, before the component lookup,
                // so a parameter that parses but matches no component is simply dropped.
                foreach (XPathNavigator parameter in xPathNavigator.Select("Parameters/Parameter"))
                {
                    object parameterValue;
                    string parameterName = GetParamNameAndValue(parameter, ownerName, ownerType, ownerId, out parameterValue);

                    // A null value comes only from an unresolved PARAM_NOTE_ID, and such a
                    // parameter is not added to any component.
                    if (parameterValue != null)
                    {
                        foreach (var ownerComponent in FindAllComponentsByOwnerNameAndTypeAndId(ownerName, ownerType, ownerId))
                        {
                            // This is the same scope rule used for massUnit and lengthUnit above.
                            if (importPreferences.AttributeImportScope == EScope.All || ( importPreferences.AttributeImportScope == EScope.TopLevel && IsTopLevel(ownerComponent)) )
                            {
                                ownerComponent.AddImportedAttributeValue(parameterName, parameterValue);
                            }

                        }
                    }
                }
            }
        }
        /// <summary>
        /// Maps a unit abbreviation to ELengthUnit by exact, case-sensitive match. For example,
        /// "mm" gives Millimeter, while "MM", an empty string or null falls to the default and
        /// gives None.
        /// </summary>
        private ELengthUnit GetCanonicalLengthUnit(string lengthUnitName)
        {
            switch (lengthUnitName)
            {

                case ("cm"):
                    return ELengthUnit.Centimeter;

                case ("mm"):
                    return ELengthUnit.Millimeter;

                case ("ft"):
                    return ELengthUnit.Foot;

                case ("in"):
                    return ELengthUnit.Inch;

                case ("km"):
                    return ELengthUnit.Kilometer;

                case ("micron"):
                    return ELengthUnit.Micrometer;

                case ("mil"):
                    return ELengthUnit.MilliInch;

                case ("m"):
                    return ELengthUnit.Meter;

                case ("nm"):
                    return ELengthUnit.Nanometer;

                case ("mile"):
                    return ELengthUnit.Mile;

                default:
                    return ELengthUnit.None;
            }
        }
        /// <summary>
        /// Returns paramName and, through parameterValue, a value typed by paramType. Each typed
        /// branch is tried in order, and if its parse fails the value drops through to the raw
        /// string.
        /// </summary>
        private string GetParamNameAndValue(XPathNavigator parameter, string ownerName, string ownerType, int ownerId, out object parameterValue)
        {
            string parameterName = ReadString(parameter, "paramName");
            string paramValueStr = ReadString(parameter, "paramValue");
            string typeStr = ReadString(parameter, "paramType");

            // intValue is reused by the PARAM_NOTE_ID branch below.
            int intValue;
            // Example: type PARAM_INTEGER with value "12" gives the boxed int 12. With value
            // "abc", every later type check fails and the final else returns the string "abc".
            if (typeStr == "PARAM_INTEGER" && int.TryParse(paramValueStr, out intValue))
            { 
                parameterValue = intValue; 
            }
            else 
            {
                double dblValue;
                // Invariant culture makes "1.5" parse as 1.5 whatever the machine locale. "1,5"
                // fails here and is kept as the string "1,5".
                if (typeStr == "PARAM_DOUBLE" && double.TryParse(paramValueStr, NumberStyles.Float, CultureInfo.InvariantCulture, out dblValue))
                { 
                    parameterValue = dblValue; 
                }
                else
                {
                    bool boolValue;
                    // bool.TryParse accepts "true" and "false" in any letter case. Other text such
                    // as "yes" is kept as a string.
                    if (typeStr == "PARAM_BOOLEAN" && bool.TryParse(paramValueStr, out boolValue))
                    { 
                        parameterValue = boolValue; 
                    } 
                    else 
                    {
                        if (typeStr == "PARAM_STRING")
                        {
                            parameterValue = paramValueStr;
                        }
                        else
                        {
                            // A note id is resolved to the note's text. Only this branch can leave
                            // the value null, and in that case a warning is logged.
                            if (typeStr == "PARAM_NOTE_ID" && int.TryParse(paramValueStr, out intValue))
                            {
                                int noteId = intValue;
                                // The lookup passes an empty string and ProNote as filters. The
                                // text is used only when exactly one annotation is found, so both
                                // zero matches and several matches count as not found.
                                var gdts = FindGdtAnnotation(ownerName, ownerType, ownerId, noteId, "", ProGdtType.ProNote);
                                if (gdts.Count == 1)
                                {
                                    // The note text is read from the imported attribute "noteText"
                                    // on the found annotation.
                                    object noteTextObj = gdts[0].GetImportedAttributeValue(new DynamicAttributeId(DynamicAttributeId.ImportedAttributeIdBase, "noteText", true));
                                    if (noteTextObj != null)
                                    {
                                        parameterValue = noteTextObj;
                                    }
                                    else
                                    {
                                        parameterValue = null;
                                        logger.LogWarning("WARNING: cannot find attribute value for {} on {} with noteId {}", parameterName, ownerName, noteId);
                                    }
                                }
                                else
                                {
                                    parameterValue = null;
                                    logger.LogWarning("WARNING: Parameter {pname} on {owner}: Cannot find PARAM_NOTE_ID {id}", parameterName, ownerName, noteId);
                                }
                            }
                            else
                            {
                                // Unknown types, and PARAM_NOTE_ID values that are not integers,
                                // keep the raw string.
                                parameterValue = paramValueStr;
                            }
                        }
                    }
                }
            }

            return parameterName;
        }

        /// <summary>
        /// Turns each Quilt element into a welded triangle mesh held by a Surface supplemental
        /// geometry, and records it by component id with quilt id and by face pid.
        /// </summary>
        private void ProcessQuilts(XPathDocument xPathDocument)
        {
            if (importPreferences.SupplementalGeometryImportScope == EScope.None)
            {
                return;
            }

            foreach (XPathNavigator component in xPathDocument.CreateNavigator().Select("/PMI/Component"))
            {
                string ownerName = ReadString(component, "ownerName");
                string ownerType = ReadString(component, "ownerType");
                int ownerId = ReadInt(component, "ownerId");

                foreach (var ownerComponent in FindAllComponentsByOwnerNameAndTypeAndId(ownerName, ownerType, ownerId))
                {
                    if (importPreferences.SupplementalGeometryImportScope == EScope.All || (importPreferences.SupplementalGeometryImportScope == EScope.TopLevel && IsTopLevel(ownerComponent)))
                    {
                        foreach (XPathNavigator quilt in component.Select("Quilts/Quilt"))
                        {
                            // Quilts whose mesh has no faces produce no supplemental geometry and
                            // no map entries.
                            PartMesh mesh = BuildPartMesh(quilt);
                            if (mesh.FaceCount > 0)
                            {
                                // The tolerance is 1e-6. Vertices closer than this are merged,
                                // which the face-pid map below relies on.
                                var weldedMesh = mesh.WeldVertices(1e-6);
                                int id = ReadInt(quilt, "id");
                                string name = ReadString(quilt, "name");

                                // An unnamed quilt with id 7 becomes "Quilt-7".
                                if (name == "")
                                {
                                    name = "Quilt-" + id.ToString();
                                }
                                var quiltParent = CreateSupplementalGeometry(ownerComponent, Selmevex.Core.Framework.Documents.SupplementalGeometryType.Surface, id, name);
                                var primitives = weldedMesh.ToPrimitives();
                                quiltParent.VisualRepresentation = primitives;

                                // The first quilt seen for a given component and quilt id is kept.
                                // A later quilt with the same id still gets its own supplemental
                                // geometry but does not replace the entry.
                                if (!ComponentId2QuiltId2SuppGeomMap.ContainsKey(ownerComponent.Id))
                                {
                                    ComponentId2QuiltId2SuppGeomMap.Add(ownerComponent.Id, new Dictionary<int, ICadSupplementalGeometry>());
                                }
                                if (!ComponentId2QuiltId2SuppGeomMap[ownerComponent.Id].ContainsKey(id))
                                {
                                    ComponentId2QuiltId2SuppGeomMap[ownerComponent.Id].Add(id, quiltParent);
                                }

                                // for triangle smoothing in the mesh: map pid -> parent quilt.
                                // requires welding vertices prior.
                                foreach (var face in weldedMesh.TriStripFaceList)
                                {
                                    // Indexing overwrites, so if two quilts share a face pid the
                                    // last one processed owns it.
                                    QuiltFacePid2SuppGeomMap[face.FacePid] = quiltParent;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Scans featureinfo.txt in the temp directory for the explode-state name that belongs to a
        /// feature id, and returns an empty string when none is found.
        /// </summary>
        string GetExplodeStateNameFromFeatureId(int featureId)
        {
            // Both prefixes start with a space, and StartsWith compares ordinally here, so lines
            // are matched only with that exact leading space and letter case.
            string pattern1 = " INTERNAL FEATURE ID";
            string pattern2 = " BELONGS TO EXPLODE STATE";

            bool found = false;
            int featureIdFromFile = 0;
            string retVal = "";

            // File.OpenText throws if the file is missing. The using block disposes the reader
            // either way.
            using (StreamReader sr = File.OpenText(Path.Combine(tempDirectoryPath, "featureinfo.txt")))
            {
                string line;
                while (!found && (line = sr.ReadLine()) != null)
                {
                    // The most recent ID line is remembered. For example, " INTERNAL FEATURE ID
                    // 42" yields 42, because int.Parse accepts the leading space left by
                    // Substring. A non-numeric remainder makes int.Parse throw.
                    if (line.StartsWith(pattern1))
                        featureIdFromFile = int.Parse(line.Substring(pattern1.Length));
                    // The match is made only when an explode-state line comes after the ID line
                    // for featureId. The loop stops at the first such line, and the trimmed
                    // remainder is the name.
                    if (line.StartsWith(pattern2) && featureIdFromFile == featureId)
                    {
                        retVal = line.Substring(pattern2.Length).Trim();
                        found = true;
                    }
                }
                sr.Close();
            }
            return retVal;
        }
        /// <summary>
        /// Reads the id attribute, and sets hidden only when isModelitemHidden is exactly the
        /// lowercase string "true".
        /// </summary>
        private void GetIdAndHidden(XPathNavigator iter, out int id, out bool hidden)
        {
            id = ReadInt(iter, "id");
            hidden = ReadString(iter, "isModelitemHidden") == "true";
        }
        /// <summary>
        /// Builds datum coordinate systems, planes, axes, curves, explode lines, points and
        /// cosmetics for each matching component, and routes thread quilt features to
        /// MapCosmeticThreadQuiltFeatures.
        /// </summary>
        private void ProcessSupplementalGeometry(XPathDocument xPathDocument)
        {
            if (importPreferences.SupplementalGeometryImportScope == EScope.None)
            {
                return;
            }

            foreach (XPathNavigator component in xPathDocument.CreateNavigator().Select("/PMI/Component"))
            {
                string ownerName = ReadString(component, "ownerName");
                string ownerType = ReadString(component, "ownerType");
                int ownerId = ReadInt(component, "ownerId");

                foreach (var ownerComponent in FindAllComponentsByOwnerNameAndTypeAndId(ownerName, ownerType, ownerId))
                {
                    if (importPreferences.SupplementalGeometryImportScope == EScope.All || (importPreferences.SupplementalGeometryImportScope == EScope.TopLevel && IsTopLevel(ownerComponent)))
                    {
                        // csys
                        foreach (XPathNavigator csys in component.Select("SupplementalGeometry/DatumCsys"))
                        {
                            string csysName = ReadString(csys, "name");
                            int csysId; bool csysHidden;
                            GetIdAndHidden(csys, out csysId, out csysHidden);
                            // The id and hidden flag are read even for skipped entries. Only
                            // "no_name" is filtered, so an empty name still produces a coordinate
                            // system.
                            if (csysName != "no_name") // null names. Non-datum.
                            {
                                MakeDatumCsysFromCsys(ownerComponent, csys, csysId, csysHidden);
                            }
                        }

                        // planes - anonymous
                        foreach (XPathNavigator plane in component.Select("SupplementalGeometry/DatumPlane"))
                        {
                            int id; bool hidden;
                            GetIdAndHidden(plane, out id, out hidden);
                            // Anonymous DatumPlane entries named "no_name" are skipped.
                            // PlaneFeature entries below are always built.
                            if (ReadString(plane, "name") != "no_name")
                            {
                                MakeDatumPlaneFromSurface(ownerComponent, plane, id, hidden);
                            }
                        }

                        // planes - named (feature)
                        foreach (XPathNavigator plane in component.Select("SupplementalGeometry/PlaneFeature"))
                        {
                            int id; bool hidden;
                            GetIdAndHidden(plane, out id, out hidden);
                            MakeDatumPlaneFromSurface(ownerComponent, plane, id, hidden);
                        }

                        // axis - anonymous
                        foreach (XPathNavigator axis in component.Select("SupplementalGeometry/DatumAxis"))
                        {
                            int id; bool hidden;
                            GetIdAndHidden(axis, out id, out hidden);
                            MakeDatumAxisFromAxis(ownerComponent, axis, id, hidden);
                        }

                        // axis - named (feature)
                        foreach (XPathNavigator axis in component.Select("SupplementalGeometry/AxisFeature"))
                        {
                            int id; bool hidden;
                            GetIdAndHidden(axis, out id, out hidden);
                            MakeDatumAxisFromAxis(ownerComponent, axis, id, hidden);
                        }

                        // curve
                        foreach (XPathNavigator curve in component.Select("SupplementalGeometry/DatumCurve"))
                        {
                            int id; bool hidden;
                            GetIdAndHidden(curve, out id, out hidden);
                            string curveType = ReadString(curve, "curveType");
                            // The arguments are the "Curve-" name prefix, a solid 0.25 line and
                            // the curveType read from the element. The false flag is the opposite
                            // of the one passed for explode lines.
                            MakeDatumCurveFromCurves(ownerComponent, curve, "Curve-", id, hidden, LineFont.Solid, 0.25f, curveType, false);
                        }

                        // explodeline
                        foreach (XPathNavigator curve in component.Select("SupplementalGeometry/ExplodeLine"))
                        {
                            int id; bool hidden;
                            GetIdAndHidden(curve, out id, out hidden);
                            // The hidden flag read just above is ignored. Explode lines are always
                            // passed as hidden, with type "EXPLODE", a dashed 0.20 line and the
                            // "ExplodeLine-" prefix.
                            MakeDatumCurveFromCurves(ownerComponent, curve, "ExplodeLine-", id, true, LineFont.Dashed, 0.20f, "EXPLODE", true);
                        }

                        // datum points point
                        foreach (XPathNavigator point in component.Select("SupplementalGeometry/DatumPoint"))
                        {
                            int id; bool hidden;
                            GetIdAndHidden(point, out id, out hidden);
                            MakeDatumPointFromPoint(ownerComponent, point, id, hidden);
                        }

                        // drawing section
                        foreach (XPathNavigator cosmetic in component.Select("SupplementalGeometry/Cosmetic"))
                        {
                            int id; bool hidden;
                            GetIdAndHidden(cosmetic, out id, out hidden);
                            // The cosmetic's id attribute serves as the feature id for the feature
                            // map.
                            MakeCosmeticFromSection(ownerComponent, cosmetic, id, hidden);
                        }

                        // feature quilt
                        foreach (XPathNavigator quilt in component.Select("SupplementalGeometry/QuiltFeature"))
                        {
                            string featureType = ReadString(quilt, "featureType");
                            string featureSubType = ReadString(quilt, "featureSubType");

                            // Only COSMETIC features of subtype Thread are handled. Every other
                            // type or subtype is passed over without effect.
                            switch (featureType)
                            {
                                case "COSMETIC":
                                    {
                                        switch (featureSubType)
                                        {
                                            case "Thread":
                                                {
                                                    int id;
                                                    bool isModelItemHidden;
                                                    GetIdAndHidden(quilt, out id, out isModelItemHidden);
                                                    MapCosmeticThreadQuiltFeatures(quilt, id, isModelItemHidden);
                                                    break;
                                                }
                                        }
                                        break;
                                    }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends one line strip per Geomitem Edge to primitives, in the projected-edge color. The
        /// points are passed through a newly constructed matrix.
        /// </summary>
        private void MakeCosmeticFromEdgePoints(XPathNavigator cosmetic, ref Primitives primitives)
        {
            Matrix4x4 identity = new Matrix4x4();

            foreach (XPathNavigator edge in cosmetic.Select("Geomitems/Geomitem/Edge"))
            {
                var colorForThisType = GetCosmeticProjectedEdgeColor();
                List<Coords3f> coords = ReadPoints(edge, identity);

                // Groups are found or reused by type and color, so edges that share a color may
                // end up in the same group.
                PrimitiveGroup primitiveGroup = primitives.NewOrReusePrimitiveGroup(PrimitiveType.LineStrip, colorForThisType);
                List<int> vertexIndexList = new List<int>();
                // The index list is registered before it is filled. Each vertex added afterwards
                // gets its index from AddVertex.
                primitives.AddVertexIndexList(primitiveGroup, vertexIndexList);

                foreach (Coords3f coord in coords)
                {
                    vertexIndexList.Add(primitives.AddVertex(coord));
                }
            }
        }

        /// <summary>
        /// Collects a cosmetic's projected edges, section curves and enclosed candidate text lines
        /// into one primitives set. When that set has any vertices, it becomes a reference-geometry
        /// supplemental item on the component.
        /// </summary>
        private void MakeCosmeticFromSection(ICadDagComponent component, XPathNavigator cosmetic, int featureId, bool isModelItemHidden)
        {
            Primitives primitives = new Primitives();
            // The box list is declared outside the section loop, so boxes from earlier sections
            // also filter curves in later sections.
            List<BBox> textBBoxes = new List<BBox>();

            MakeCosmeticFromEdgePoints(cosmetic, ref primitives);

            // sections: polylines with points in nonuniform sections.
            // <Curve entityType="2D_LINE"><Points v0="..., v1="...", etc., ...></Curve>
            foreach (XPathNavigator section in cosmetic.Select("Section"))
            {
                // The section's matrix string maps its 2D points and text corners into model
                // space.
                Matrix4x4 transform = GetMatrixFromProETransform(ReadString(section, "matrix"));

                // Get the bbox of text to filter "artifact text" below. If we either encounter
                // a 2D_CENTER_LINE in the section (e.g., for the 6 in  "MAP_KEY_6"), or
                // we encounter a 2D_LINE whose points are "enclosed" in this bounding box, skip it.
                // See below for more details.
                foreach (XPathNavigator text in section.Select("Text"))
                {
                    // The two corners may be given in any order. Each is transformed before being
                    // added, so the box is built in model space like the curve points.
                    Vector3d corner1 = new Vector3d(ReadString(text, "corner1"));
                    Vector3d corner2 = new Vector3d(ReadString(text, "corner2"));

                    BBox bbox = new BBox();
                    bbox.Add(transform.TransformPosition(corner1));
                    bbox.Add(transform.TransformPosition(corner2));

                    // Append (copy) any appropriate projected edges to the supplemental geometry,
                    // but only if they lie inside the bounding box.
                    AppendCandidateTextLinesThatLieInsideBox(component, primitives, bbox);

                    textBBoxes.Add(bbox);
                }

                // Texts are handled before curves, so a curve is tested against every text box of
                // its own section and of all earlier sections.
                foreach (XPathNavigator curve in section.Select("Curve"))
                {
                    var colorForThisType = GetDatumCurveColor();

                    List<Coords3f> coords = ReadPoints(curve, transform);
                    string entityType = ReadString(curve, "entityType");

                    bool skipLine = false;

                    // Some lines in geomitems/section are artifacts intended to overlap the text.
                    // A 2D_LINE that lies entirely inside one of the text bounding boxes is skipped.
                    foreach (var box in textBBoxes)
                    {
                        // Only 2D_LINE curves are dropped by box enclosure. Other entity types
                        // pass this test even when they lie inside a box.
                        if (entityType == "2D_LINE" && BboxEnclosesCoords(box, coords) == true)
                        {
                            skipLine = true;
                        }
                    }

                    // center line is the 6 in MAP-KEY_6. We intended it to be self contained (it was created with circles),
                    // but Creo renders it in section.

                    {
                        // Every 2D_CENTER_LINE is dropped, whatever its position.
                        if (entityType == "2D_CENTER_LINE")
                        {
                            skipLine = true;
                        }
                    }


                    if (skipLine == false)
                    {
                        PrimitiveGroup primitiveGroup = primitives.NewOrReusePrimitiveGroup(PrimitiveType.LineStrip, colorForThisType);
                        List<int> vertexIndexList = new List<int>();
                        primitives.AddVertexIndexList(primitiveGroup, vertexIndexList);

                        foreach (Coords3f coord in coords)
                        {
                            vertexIndexList.Add(primitives.AddVertex(coord));
                        }
                    }
                }
            }

            // This is for drawings, generally - if it has no sections or edge points, there won't be anything to show.
            if (primitives.VertexCount != 0)
            {
                // The name and id are read again from the cosmetic element. The id is the same
                // attribute the caller passed as featureId. An empty name with id 12 becomes
                // "Cosmetic-12".
                string name = ReadString(cosmetic, "name");
                int id = ReadInt(cosmetic, "id");

                if (name == "")
                {
                    name = "Cosmetic-" + id.ToString();
                }
                // This uses the ReferenceAxis type. AppendCandidateTextLinesThatLieInsideBox tests
                // the same type when it looks for candidate lines.
                var suppGeom = CreateSupplementalGeometry(component, SupplementalGeometryType.ReferenceAxis, id, name);
                suppGeom.CreateReferenceGeometry();

                suppGeom.VisualRepresentation = primitives;

                AddSuppGeomToFeatureMap(featureId, suppGeom);

                // Add only if hidden
                if (isModelItemHidden)
                    SupplementalGeometryIsHidden.Add(suppGeom);
            }
        }

        /// <summary>
        /// Builds a box around all the points and reports whether the given box fully contains it,
        /// as decided by BBox.Encloses.
        /// </summary>
        bool BboxEnclosesCoords(BBox box, IEnumerable<Coords3f> coords)
        {
            BBox bbox2 = new BBox();
            foreach (Coords3f coord in coords)
            {
                bbox2.Add(new Vector3d(coord.x, coord.y, coord.z));
            }
            // Enclose means that it contains the entire bbox.
            return box.Encloses(bbox2);
        }

        // Reads the v0, v1, v2, ... attributes of the Points child as positions,
        // transformed by the given matrix.
        private List<Coords3f> ReadPoints(XPathNavigator curve, Matrix4x4 matrix)
        {
            List<Coords3f> points = new List<Coords3f>();
            // On success the passed navigator moves into Points. The MoveToParent call below moves
            // it back, so callers can keep reading attributes from the curve afterwards.
            if (curve.MoveToChild("Points", ""))  // will move into the Points element
            {
                // A clone walks the attributes, so the position of curve is not disturbed.
                XPathNavigator v = curve.Clone();
                // Reading begins only if a v0 attribute exists. Otherwise the list comes back
                // empty.
                if (v.MoveToAttribute("v0", ""))
                {
                    do
                    {
                        // note that the ordering we get from Attributes() is v0, v1, v2, etc.
                        Vector3d position = new Vector3d(v.Value);
                        if (matrix != null)
                        {
                            position = matrix.TransformPosition(position);
                        }
                        Coords3f coord = new Coords3f(position);
                        points.Add(coord);

                    } while (v.MoveToNextAttribute()); // reads through v0, v1, v2, ... etc.
                }
                curve.MoveToParent(); // back out of Points attributes
            }

            return points;
        }

        // Candidate text lines are joined into groups by their shared end points.
        // If any line of a group belongs to the component and lies inside the text bbox,
        // all lines of that group are moved into the given primitives with the cosmetic text color.
        protected void AppendCandidateTextLinesThatLieInsideBox(ICadDagComponent component, Primitives primitives, BBox textBBox)
        {
            var candidateLineGroups = CandidateCosmeticTextLines.Where(line => line.VisualRepresentation != null).Select(line =>
            {
                var candidateLineGroup = new CandidateLineGroup
                {
                    lines = new List<ICadSupplementalGeometry>() { line.DeepCopy(line.OwnerComponent, true) },
                    end1 = line.VisualRepresentation.Vertices.First(),
                    end2 = line.VisualRepresentation.Vertices.Last()
                };
                return candidateLineGroup;
            });

            // Each endpoint maps to the group currently ending there. A group is stored under both
            // of its ends, so the consumed flag below stops it from being output twice.
            var lineGroups = new Dictionary<ImmutablePrimitiveCoord, CandidateLineGroup>();
            var newlineGroups = new List<CandidateLineGroup>();
            foreach (var candidateLineGroup in candidateLineGroups)
            {
                CandidateLineGroup lineGroup;
                // When this group's end1 meets an existing group, the two are joined. The new end1
                // becomes the far end of the other group. For example, A spans p to q and B spans
                // q to r. B's end1 q meets A, so B's end1 becomes p and B now holds both lines and
                // spans p to r.
                if (lineGroups.TryGetValue(candidateLineGroup.end1, out lineGroup) && lineGroup != candidateLineGroup)
                {
                    if (candidateLineGroup.end1.Equals(lineGroup.end1))
                    {
                        candidateLineGroup.end1 = lineGroup.end2;
                    }
                    else
                    {
                        candidateLineGroup.end1 = lineGroup.end1;
                    }
                    candidateLineGroup.lines.AddRange(lineGroup.lines);
                }
                lineGroups[candidateLineGroup.end1] = candidateLineGroup;

                // The same join is then made at end2, so one new line can bridge two existing
                // chains.
                if (lineGroups.TryGetValue(candidateLineGroup.end2, out lineGroup) && lineGroup != candidateLineGroup)
                {
                    if (candidateLineGroup.end2.Equals(lineGroup.end2))
                    {
                        candidateLineGroup.end2 = lineGroup.end1;
                    }
                    else
                    {
                        candidateLineGroup.end2 = lineGroup.end2;
                    }
                    candidateLineGroup.lines.AddRange(lineGroup.lines);
                }
                lineGroups[candidateLineGroup.end2] = candidateLineGroup;

                // A group whose two ends meet is a closed loop. It is output at once and marked
                // consumed.
                if (candidateLineGroup.end1.Equals(candidateLineGroup.end2))
                {
                    candidateLineGroup.consumed = true;
                    newlineGroups.Add(candidateLineGroup);
                }
            }

            // Open chains are taken once each from the dictionary. The consumed flag skips the
            // second key of a group that has already been added.
            foreach (var keyvalue in lineGroups)
            {
                if (!keyvalue.Value.consumed)
                {
                    newlineGroups.Add(keyvalue.Value);
                    keyvalue.Value.consumed = true;
                }
            }

            Color4f hiddenTextColor = GetCosmeticTextColor();

            // A whole group is moved when any one of its reference-axis lines belongs to the
            // component and fits in the text box within a tolerance of 0.0001. The other lines in
            // the group follow it, even if they lie outside the box.
            foreach (var candidateLineGroup in newlineGroups)
            {
                var isTextWithinBBoxOfComponent = false;
                foreach (var line in candidateLineGroup.lines)
                {
                    // The owner is matched by name through ComponentNameMatchesMangledStepName,
                    // not by reference.
                    if (line.VisualRepresentation != null && line.SupplementalGeometryType == SupplementalGeometryType.ReferenceAxis && ComponentNameMatchesMangledStepName(component, line.OwnerComponent.Name))
                    {
                        if (textBBox.Encloses(line.VisualRepresentation.GetBBox(), 0.0001))
                        {
                            isTextWithinBBoxOfComponent = true;
                            break;
                        }
                    }
                }

                if (isTextWithinBBoxOfComponent)
                {
                    foreach (var line in candidateLineGroup.lines)
                    {
                        if (line.VisualRepresentation != null)
                        {
                            var visualRepresentation = line.VisualRepresentation;
                            // This should reset the bbox held on supp geom
                            var vertexIndexList = new List<int>();
                            // The copy's representation is cleared before its vertices are added
                            // here. Each line keeps its own strip, drawn in the cosmetic text
                            // color.
                            line.VisualRepresentation = null;
                            foreach (var point in visualRepresentation.Vertices)
                            {
                                vertexIndexList.Add(primitives.AddVertex(point.X, point.Y, point.Z));
                            }
                            PrimitiveGroup primitiveGroup = primitives.NewOrReusePrimitiveGroup(PrimitiveType.LineStrip, hiddenTextColor);
                            primitives.AddVertexIndexList(primitiveGroup, vertexIndexList);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// These color helpers are kept apart per geometry type. Three of them return the same
        /// color, so each can be changed without affecting the others.
        /// </summary>
        Color4f GetDefaultDatumAxisColor()
        {
            return new Color4f(0.6f, 0.4f, 0.2f);
        }

        Color4f GetDatumCurveColor()
        {
            return new Color4f(0.0, 0.6, 0.8);
        }

        Color4f GetCosmeticTextColor()
        {
            return new Color4f(0.0, 0.6, 0.8);
        }

        Color4f GetCosmeticProjectedEdgeColor()
        {
            return new Color4f(0.0, 0.6, 0.8);
        }
        /// <summary>
        /// Builds a coordinate-system supplemental geometry from the nested Csys element's origin
        /// and x and y axes. Nothing is built when there is no Csys child.
        /// </summary>
        private void MakeDatumCsysFromCsys(ICadDagComponent component, XPathNavigator csys, int featureId, bool isModelItemHidden)
        {
            if (csys.MoveToChild("Csys", ""))
            {
                // The name and id come from the inner Csys element, while featureId, used for the
                // feature map, comes from the outer DatumCsys element.
                string name = ReadString(csys, "name");
                int id = ReadInt(csys, "id");
                Vector3d origin = new Vector3d(ReadString(csys, "origin"));
                Vector3d xAxis = new Vector3d(ReadString(csys, "x"));
                Vector3d yAxis = new Vector3d(ReadString(csys, "y"));

                var supp = CreateSupplementalGeometry(component, Selmevex.Core.Framework.Documents.SupplementalGeometryType.CoordSystem, id, name);

                Matrix4x4 matrix = new Matrix4x4();
                // Rotations are set before the translation, from the x and y axes read above, so
                // the origin becomes the translation part of the matrix.
                matrix.SetRotations(xAxis, yAxis);
                matrix.SetTranslate(origin);

                supp.CreateDatumCoordinateSystem(matrix, true);

                AddSuppGeomToFeatureMap(featureId, supp);

                // Add only if hidden
                if (isModelItemHidden)
                    SupplementalGeometryIsHidden.Add(supp);

                // This returns the navigator to the DatumCsys element it was on when the method
                // was called.
                csys.MoveToParent();
            }
        }
    }
}
