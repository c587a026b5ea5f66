/*
 * Reads geometric tolerances and dimensions from a PMI XPath document into GDT annotations. It
 * copies their XML attributes onto each annotation as imported attributes and links each
 * annotation to the geometry it refers to. Associations are resolved through shared lookup tables:
 * a per-component map of curve ids to supplemental geometry, a quilt map keyed by face pid, and
 * the part's own faces and bodies. A non-empty component path multiplies each hit into one entity
 * id per matching occurrence. Helper switches map the type enums to numeric PMI codes. Persistent
 * ids are built as, and decoded from, four comma-separated integers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.XPath;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.TranslationLogging;
using Selmevex.Core.Component.Cad.Implementation;
using Microsoft.Extensions.Logging;
using Selmevex.Core.Component.Cad.Implementation.FormatUtility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{

    public partial class ProEngineerAdvancedFileFormat : CadFileFormat
    {
        /// <summary>
        /// Looks up the curve's supplemental geometry in the two-level map, keyed first by the
        /// component's id and then by the curve id. If either key is missing, the result is an
        /// empty list.
        /// </summary>
        private System.Collections.Generic.IEnumerable<CoreEntityId> FindAssociatedCurves(string compPath, ICadDagComponent component, int id)
        {
            List<CoreEntityId> retList = new List<CoreEntityId>();
            if (ComponentId2CurveId2SuppGeomCurveMap.ContainsKey(component.Id) && ComponentId2CurveId2SuppGeomCurveMap[component.Id].ContainsKey(id))
            {
                ICadSupplementalGeometry suppGeomCurve = ComponentId2CurveId2SuppGeomCurveMap[component.Id][id];
                // An empty path means the geometry itself is referenced. Otherwise one id is
                // produced for every occurrence the path resolves to. If the path matches no
                // occurrence, the list stays empty.
                if (string.IsNullOrEmpty(compPath))
                {
                    retList.Add(CoreEntityIdFactory.CreateCoreEntityId(suppGeomCurve));
                }
                else
                {
                    foreach (ICadComponentOccurrence compOcc in this.FindOccurrenceByPath(compPath))
                    {
                        retList.Add(CoreEntityIdFactory.CreateCoreEntityId(suppGeomCurve, compOcc));
                    }
                }
            }
            return retList;
        }

        /// <summary>
        /// Returns one entity id per occurrence found for the path. A null or empty path yields an
        /// empty list, not the component definition.
        /// </summary>
        private List<CoreEntityId> FindAssociatedComponents(string compPath)
        {
            List<CoreEntityId> retList = new List<CoreEntityId>();
            if (!String.IsNullOrEmpty(compPath))
            {
                foreach (ICadComponentOccurrence compOcc in FindOccurrenceByPath(compPath))
                {
                    retList.Add(CoreEntityIdFactory.CreateCoreEntityId(compOcc));
                }
            }
            return retList;
        }

        /// <summary>
        /// Combines two sources for the same surface id. One is a quilt in the face-pid map, used
        /// only when it belongs to this component. The other is any part faces carrying that pid.
        /// Either, both or neither may contribute.
        /// </summary>
        private List<CoreEntityId> FindAssociatedSurfaces(string compPath, ICadDagComponent component, int surfId)
        {
            List<CoreEntityId> retList = new List<CoreEntityId>();
            // The owner check stops a quilt registered under the same face pid in another
            // component from being linked here.
            if (QuiltFacePid2SuppGeomMap.TryGetValue(surfId, out ICadSupplementalGeometry suppGeomQuilt) && suppGeomQuilt.OwnerComponentId == component.Id)
            {
                if (String.IsNullOrEmpty(compPath))
                {
                    retList.Add(CoreEntityIdFactory.CreateCoreEntityId(suppGeomQuilt));
                }
                else
                {
                    foreach (ICadComponentOccurrence compOcc in FindOccurrenceByPath(compPath))
                    {
                        retList.Add(CoreEntityIdFactory.CreateCoreEntityId(suppGeomQuilt, compOcc));
                    }
                }
            }

            // Faces are searched only when the component is a part; other component kinds get at
            // most the quilt result.
            if (component is ICadPart part)
            {
                retList.AddRange(FindAssociatedFaces(compPath, part, surfId));
            }

            return retList;
        }

        /// <summary>
        /// Collects the part's top-level faces whose FacePid equals surfId. When the part has
        /// bodies, it also collects body faces whose pid equals surfId plus each entry of
        /// PartBodyFacePidOffsets. For example, with offsets {0, 500} and surfId 7, body faces with
        /// pid 7 or 507 match. The loop tries every offset against every body.
        /// </summary>
        private List<CoreEntityId> FindAssociatedFaces(string compPath, ICadPart part, int surfId)
        {
            List<CoreEntityId> retList = new List<CoreEntityId>();
            List<ICadFace> associatedFaces = part.GetFaces().Where(face => face.FacePid == surfId).ToList();
            if (part.BodiesCount > 0)
            {
                foreach (int bodyFacePidOffset in PartBodyFacePidOffsets)
                {
                    foreach(ICadBody body in part.Bodies)
                    {
                        associatedFaces.AddRange(body.GetFaces().Where(face => face.FacePid == (bodyFacePidOffset+surfId)).ToList());
                    }
                }
            }

            // Each matched face is expanded into its occurrences separately, so one face under a
            // path with two occurrences contributes two ids.
            foreach (ICadFace aFace in associatedFaces)
            {
                retList.AddRange(GetFaceOccurrences(compPath, aFace));
            }
            return retList;
        }

        /// <summary>
        /// Builds ids for a face either as the bare face (empty path) or paired with each part
        /// occurrence on the path.
        /// </summary>
        private List<CoreEntityId> GetFaceOccurrences(string compPath, ICadFace face)
        {
            List<CoreEntityId> retList = new List<CoreEntityId>();
            if (String.IsNullOrEmpty(compPath))
            {
                retList.Add(CoreEntityIdFactory.CreateCoreEntityId(face));
            }
            else
            {
                foreach (ICadComponentOccurrence compOcc in FindOccurrenceByPath(compPath))
                {
                    // A face can only be paired with a part occurrence. Any other occurrence kind
                    // on the path is logged as a warning and contributes nothing.
                    if (compOcc is ICadPartOccurrence partOcc)
                    {
                        retList.Add(CoreEntityIdFactory.CreateCoreEntityId(face, partOcc));
                    }
                    else
                    {
                        logger.LogWarning("Unexpected compPath on " + compOcc.Name + ": " + compPath);
                    }
                }
            }
            return retList;
        }

        /// <summary>
        /// Pulls the owner name, type and id from the annotation node. These identify which
        /// components the parameters belong to for the scope check.
        /// </summary>
        private void ExtractAnnotationElemParameters(XPathNavigator annot, ICadGdtAnnotation annotation)
        {
            string textHeight = ReadString(annot, "textHeight");
            string ownerName = ReadString(annot, "ownerName");
            string ownerType = ReadString(annot, "ownerType");
            int id = ReadInt(annot, "ownerId");
            // The text height is set only when it parses in the invariant culture. Otherwise the
            // annotation keeps its existing value.
            if (textHeight != "" && double.TryParse(textHeight, NumberStyles.Float, CultureInfo.InvariantCulture, out double textHeightValue))
            {
                annotation.TextHeightInMeters = textHeightValue;
            }
            // Parameters are read from two places relative to the node, nested under
            // AnnotationElem and directly under Parameters. Both sets are added, so a parameter
            // present in both places is added twice.
            AddParametersToAnnotation(ownerName, ownerType, id, annotation, annot,  "AnnotationElem/Parameters/Parameter");
            AddParametersToAnnotation(ownerName, ownerType, id, annotation, annot, "Parameters/Parameter");
        }

        /// <summary>
        /// For each parameter node under the path, resolves its name and value. The value is then
        /// added once for every owner component that passes the attribute-import scope setting.
        /// </summary>
        private void AddParametersToAnnotation(string ownerName, string ownerType, int ownerId, ICadGdtAnnotation annotation, XPathNavigator node, string path)
        {
            foreach (XPathNavigator param in node.Select(path))
            {
                string name = GetParamNameAndValue(param, ownerName, ownerType, ownerId, out object value);
                // Parameters whose value resolves to null are dropped entirely.
                if (value != null)
                {
                    foreach (var owner in FindAllComponentsByOwnerNameAndTypeAndId(ownerName, ownerType, ownerId))
                    {
                        // Scope All accepts every owner and TopLevel accepts only top-level
                        // owners. Any other scope adds nothing. If several owners pass, the same
                        // name and value are added once per owner.
                        if (importPreferences.AttributeImportScope == EScope.All
                            || (importPreferences.AttributeImportScope == EScope.TopLevel && IsTopLevel(owner))
                            )
                        {
                            annotation.AddImportedAttributeValue(name, value);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Every association returned for the node is attached; an empty sequence leaves the
        /// annotation without associations from this step.
        /// </summary>
        private void ExtractGdtAssociations(XPathNavigator annot, ICadGdtAnnotation annotation)
        {
            foreach (CoreEntityId association in GetAssociations(annot))
            {
                annotation.AddGdtAssociation(association);
            }
        }

        /// <summary>
        /// Reads r, g and b children of the named element into a colour. A missing element returns
        /// null, and alpha is never read here.
        /// </summary>
        private Color4f GetXmlColor(XPathNavigator node, string elementName)
        {
            XPathNavigator colorNode = node.SelectSingleNode(elementName);
            if (colorNode == null)
            {
                return null;
            }

            float r = ReadSingle(colorNode, "r");
            float g = ReadSingle(colorNode, "g");
            float b = ReadSingle(colorNode, "b");
            return new Color4f(r, g, b);
        }

        //Triangle wrangling code
        private List<int> GetIntsFromString(string inString, int vertCount)
        {
            // Each space-separated index is shifted by vertCount so that triangle indices address
            // a combined vertex list. A doubled or trailing space gives an empty token, which
            // Convert.ToInt32 rejects with a FormatException.
            List<int> retInts = new List<int>();
            string[] splitStrings = inString.Split(' ');
            foreach (var ss in splitStrings)
            {
                retInts.Add(Convert.ToInt32(ss, CultureInfo.InvariantCulture) + vertCount);
            }

            // The count is checked only after every token has been converted, so "1 2" or "1 2 3
            // 4" fails here.
            if (retInts.Count != 3)
            {
                throw new FormatException("Bad triangle string");
            }

            // The second and third indices are swapped, reversing winding order. For example, "0 1
            // 2" with vertCount 10 becomes 10, 12, 11.
            return new List<int>
            {
                retInts[0],
                retInts[2],
                retInts[1]
            };
        }

        /// <summary>
        /// Expects exactly three invariant-culture numbers separated by single spaces. For example,
        /// "0.5 1 0" gives a colour with components 0.5, 1 and 0.
        /// </summary>
        private static Color4f ColorFromString(string inString)
        {
            string[] colorStrings = inString.Split(' ');
            if (colorStrings.Length != 3)
            {
                throw new FormatException("Bad color string");
            }
            return new Color4f(Convert.ToDouble(colorStrings[0], CultureInfo.InvariantCulture), Convert.ToDouble(colorStrings[1], CultureInfo.InvariantCulture), Convert.ToDouble(colorStrings[2], CultureInfo.InvariantCulture));
        }

        private static Color4f GetXmlColorAttribute(XPathNavigator node, string colorName)
        {
            // The navigator is cloned so that moving to the attribute does not leave the caller's
            // navigator positioned on it. A missing attribute returns null.
            XPathNavigator clone = node.Clone();
            if (clone.MoveToAttribute(colorName, ""))
            {
                return ColorFromString(clone.Value);
            }
            return null;
        }

        /// <summary>
        /// Visits every Gtol element under any Gtols element below /PMI/Component. Each gtol may
        /// produce several annotations, and each is filled in the same way.
        /// </summary>
        private void ProcessGtols(XPathDocument xPathDocument)
        {
            var nav = xPathDocument.CreateNavigator();

            int countIndex = 0;
            foreach (XPathNavigator gtol in nav.Select("/PMI/Component//Gtols/Gtol"))
            {
                countIndex++;
                string featureName = ReadString(gtol, "name");
                int cadId = ReadInt(gtol, "id");
                string gtolType = ReadString(gtol, "gtolType");
                string annotationElementName = ReadString(gtol, "aeName");

                foreach (ICadGdtAnnotation annotation in BuildGdtAnnotation(gtol))
                {
                    // The per-annotation gtol index replaces the running count. It determines the
                    // "gt{n}_" attribute prefix used by the transfer and value-string helpers.
                    countIndex = FindGtolIndex(annotation, cadId);

                    TransferImportedGtolAttrib(countIndex, "gtolType", gtol, annotation);
                    // Detailed datum references and tolerance flags are read only when
                    // creoInstallVersionCode is below 41. For newer codes, only the value strings,
                    // symbol flags, boundary data, associations, parameters and envelopes below
                    // are read.
                    if (creoInstallVersionCode < 41)
                    {
                        ReadGtolDatumRefs(countIndex, gtol, annotation);

                        string isCompositeString = ReadString(gtol, "isComposite");
                        TransferImportedGtolAttrib(countIndex, "isComposite", gtol, annotation);
                        // isComposite is stored twice: through the indexed transfer above and as a
                        // plain attribute with its raw string. The composite value is read only
                        // when that string is exactly "true".
                        annotation.AddImportedAttributeValue("isComposite", isCompositeString);
                        if (isCompositeString == "true")
                        {
                            TransferImportedGtolAttrib(countIndex, "compositeToleranceValue", gtol, annotation);
                        }
                        TransferImportedGtolAttrib(countIndex, "isOverallTolerance", gtol, annotation);
                        TransferImportedGtolAttrib(countIndex, "overallToleranceValue", gtol, annotation);

                        string isPerUnitTolerance = ReadString(gtol, "isPerUnitTolerance");
                        TransferImportedGtolAttrib(countIndex, "isPerUnitTolerance", gtol, annotation);
                        if (isPerUnitTolerance == "true")
                        {
                            TransferImportedGtolAttrib(countIndex, "valuePerUnit", gtol, annotation);
                        }

                        TransferImportedGtolAttrib(countIndex, "unitAreaOrLength", gtol, annotation);
                        TransferImportedGtolAttrib(countIndex, "materialCondition", gtol, annotation);
                        TransferImportedGtolAttrib(countIndex, "showStatisticalToleraceSymbol", gtol, annotation);
                        TransferImportedGtolAttrib(countIndex, "showDiameterSymbol", gtol, annotation);
                        TransferImportedGtolAttrib(countIndex, "showFreeStateSymbol", gtol, annotation);
                        TransferImportedGtolAttrib(countIndex, "showTangentPlaneSymbol", gtol, annotation);
                        // Projected-zone attributes are read only for angular, perpendicular,
                        // parallel and position tolerances. The height is read only when the
                        // attribute is non-empty.
                        if (gtolType == "GTOLTYPE_ANGULAR" || gtolType == "GTOLTYPE_PERPENDICULAR" || gtolType == "GTOLTYPE_PARALLEL" || gtolType == "GTOLTYPE_POSITION")
                        {
                            TransferImportedGtolAttrib(countIndex, "projectedZone", gtol, annotation);
                            if (!string.IsNullOrEmpty(ReadString(gtol, "projectedZoneHeight")))
                            {
                                TransferImportedGtolAttrib(countIndex, "projectedZoneHeight", gtol, annotation);
                            }
                        }

                        if (gtolType == "GTOLTYPE_LINE" || gtolType == "GTOLTYPE_SURFACE")
                        {
                            foreach (XPathNavigator profileBoundary in gtol.Select("ProfileBoundary"))
                            {
                                TransferImportedGtolAttrib(countIndex, "profileIndex", profileBoundary, annotation);
                                if (!string.IsNullOrEmpty(ReadString(gtol, "outside")))
                                {
                                    TransferImportedGtolAttrib(countIndex, "outside", gtol, annotation);
                                }
                            }
                        }
                    }

                    // Runs for every version and reads the numbered value strings and datum names.
                    ReadGtolValueStringsAndDatumRefs(countIndex, gtol, annotation);
                    if (!string.IsNullOrEmpty(ReadString(gtol, "showAllAroundSymbol")))
                    {
                        TransferImportedGtolAttrib(countIndex, "showAllAroundSymbol", gtol, annotation);
                    }

                    if (!string.IsNullOrEmpty(ReadString(gtol, "showAllOverSymbol")))
                    {
                        TransferImportedGtolAttrib(countIndex, "showAllOverSymbol", gtol, annotation);
                    }

                    // unilateralSet is considered only when boundary is present, and outside only
                    // when unilateralSet is also present.
                    if (!string.IsNullOrEmpty(ReadString(gtol, "boundary")))
                    {
                        TransferImportedGtolAttrib(countIndex, "boundary", gtol, annotation);
                        if (!string.IsNullOrEmpty(ReadString(gtol, "unilateralSet")))
                        {
                            TransferImportedGtolAttrib(countIndex, "unilateralSet", gtol, annotation);
                            if (!string.IsNullOrEmpty(ReadString(gtol, "outside")))
                            {
                                TransferImportedGtolAttrib(countIndex, "outside", gtol, annotation);
                            }
                        }
                    }

                    // Associations, parameters and envelopes come last, after all attribute values
                    // have been written.
                    ExtractGdtAssociations(gtol, annotation);
                    ExtractAnnotationElemParameters(gtol, annotation);
                    ExtractQipEnvelopesAsAttributes(gtol, annotation);
                }
            }
        }

        /// <summary>
        /// Maps supplemental geometry kinds to fixed PMI type codes. Every kind not listed,
        /// including any added later, falls to the default code.
        /// </summary>
        private int GetJtkPmiTypeValue(SupplementalGeometryType pmiType)
        {
            switch (pmiType)
            {
                case SupplementalGeometryType.DATUM_TARGET:
                    return 260;
                case SupplementalGeometryType.WELD_SYMBOL:
                    return 273;
                case SupplementalGeometryType.SPOT_WELD_SYMBOL:
                    return 274;
                case SupplementalGeometryType.SURFACE_FINISH:
                    return 272;
                default:
                    return 264;
            }
        }

        /// <summary>
        /// The CAD-type counterpart of the mapping above. Its default returns the same value as the
        /// type mapping's default.
        /// </summary>
        private int GetJtkPmiCadTypeValue(SupplementalGeometryType pmiType)
        {
            switch (pmiType)
            {
                case SupplementalGeometryType.DATUM_TARGET:
                    return 19;
                case SupplementalGeometryType.WELD_SYMBOL:
                    return 26;
                case SupplementalGeometryType.SPOT_WELD_SYMBOL:
                    return 28;
                case SupplementalGeometryType.SURFACE_FINISH:
                    return 29;
                default:
                    return 264;
            }
        }

        /// <summary>
        /// Unlisted GDT types pass through as their raw enum integer, so the result is only
        /// meaningful for the listed cases.
        /// </summary>
        private int GetJtkPmiCadTypeValue(ProGdtType progGtType)
        {
            switch (progGtType)
            {
                case ProGdtType.ProDimension:
                    return (14 + 6); // 20 : AttrGtolType.csDimension
                case ProGdtType.ProRefDimension:
                    return (14 + 7); // 21 : AttrGtolType.csReferenceDimension
                case ProGdtType.ProSurfaceFinish:
                    return (14 + 1 + 26); // 41 : AttrGtolType.csSurfaceFinishSymbol
                case ProGdtType.ProFeatureControlFrame:
                    return (14 + 22); // 36 : AttrGtolType.csFeatCntrlFrame
                case ProGdtType.ProDatumFeatureSymbol:
                    return (14 + 23); // 37 : AttrGtolType.csDatumFeatSymbol
                case ProGdtType.ProDatumTarget:
                    return (14 + 21); // 35 : AttrGtolType.csDatumTargetSymbol
                case ProGdtType.ProSpotWeld:
                    return (14 + 1 + 27); // 42 : AttrGtolType.csResistanceSpotWeldSymbol
                case ProGdtType.ProLineWeld:
                    return (14 + 24); // 38 : AttrGtolType.csWeldSymbol
                case ProGdtType.ProTable:
                    return 86; // 86 : AttrGtolType.csTableData
                case ProGdtType.ProNote:
                    return (14 + 1 + 25); // 40 : AttrGtolType.csAnnotationRepItem
                case ProGdtType.ProSymbolInstance:
                    return (14 + 21); // 35 : AttrGtolType.csDatumTargetSymbol
                default:
                    return (int)progGtType;
            }
        }

        /// <summary>
        /// Reference and ordinary dimensions both collapse to Dimension. Anything unlisted becomes
        /// Unknown.
        /// </summary>
        private GdtType GetGdtType(ProGdtType progGtType)
        {
            switch (progGtType)
            {
                case ProGdtType.ProDimension:
                    return GdtType.Dimension;
                case ProGdtType.ProRefDimension:
                    return GdtType.Dimension;
                case ProGdtType.ProSurfaceFinish:
                    return GdtType.SurfaceFinish;
                case ProGdtType.ProFeatureControlFrame:
                    return GdtType.FeatureControlFrame;
                case ProGdtType.ProDatumFeatureSymbol:
                    return GdtType.DatumFeatureSymbol;
                case ProGdtType.ProDatumTarget:
                    return GdtType.DatumTarget;
                case ProGdtType.ProSpotWeld:
                    return GdtType.SpotWeld;
                case ProGdtType.ProLineWeld:
                    return GdtType.LineWeld;
                case ProGdtType.ProTable:
                    return GdtType.Table;
                case ProGdtType.ProNote:
                    return GdtType.Note;
                case ProGdtType.ProSymbolInstance:
                    return GdtType.SymbolInstance;
                default:
                    return GdtType.Unknown;
            }
        }

        /// <summary>
        /// As with the CAD-type mapping, an unlisted type returns its own enum integer.
        /// </summary>
        private int GetJtkPmiTypeValue(ProGdtType gdtType)
        {
            switch (gdtType)
            {
                case ProGdtType.ProDimension:
                    //JTK_PMI_Dimension_NS::JTK_PMI_General_Tol_Dimension_NS::Dimension = 130,
                    return 130;
                case ProGdtType.ProRefDimension:
                    //JTK_PMI_Dimension_NS::JTK_PMI_General_Tol_Dimension_NS::ReferenceDimension = 131,
                    return 131;
                case ProGdtType.ProSurfaceFinish:
                    //JTK_PMI_Geometric_Tol_NS::JTK_PMI_Fabrication_Geom_Tol_NS::SurfaceFinish = 65,
                    return 65;
                case ProGdtType.ProFeatureControlFrame:
                    //JTK_PMI_Dimension_NS::JTK_PMI_General_Tol_Dimension_NS::FCF = 129,
                    return 129;
                case ProGdtType.ProDatumFeatureSymbol:
                    //JTK_PMI_Geometric_Tol_NS::JTK_PMI_Group_Geom_Tol_NS::DatumFeature = 68,
                    return 68;
                case ProGdtType.ProDatumTarget:
                    //JTK_PMI_RetiredAndShared_NS::DatumTargetSymbol = 136,
                    return 136;
                case ProGdtType.ProSpotWeld:
                    //JTK_PMI_Fabrication_NS::JTK_PMI_WeldSymbol_NS::ResistanceSpotWeldSymbol = 24,
                    return 24;
                case ProGdtType.ProLineWeld:
                    //JTK_PMI_Fabrication_NS::JTK_PMI_WeldSymbol_NS::WeldSymbol = 20,
                    return 20;
                case ProGdtType.ProTable:
                    //JTK_PMI_RetiredAndShared_NS::TableData = 86,
                    return 86;
                case ProGdtType.ProNote:
                    //JTK_PMI_RetiredAndShared_NS::AnnotationRepItem = 256, // Never to be used
                    return 256;
                case ProGdtType.ProSymbolInstance:
                    return 132;
                default:
                    return (int)gdtType;
            }
        }

        /// <summary>
        /// Returns the one-based position of gtolId in the list kept per annotation in
        /// Annotation2Gtols, appending it if new. For example, ids 7 then 9 on one annotation give
        /// 1 and 2, and a later 7 gives 1 again. The table persists across calls, so the same
        /// annotation keeps stable indices.
        /// </summary>
        private int FindGtolIndex(ICadGdtAnnotation annotation, int gtolId)
        {
            if (!Annotation2Gtols.ContainsKey(annotation))
            {
                Annotation2Gtols[annotation] = new List<int> { gtolId };
                return 1;
            }
            else if (!Annotation2Gtols[annotation].Contains(gtolId))
            {
                Annotation2Gtols[annotation].Add(gtolId);
                return (Annotation2Gtols[annotation].Count);
            }
            else
            {
                return (Annotation2Gtols[annotation].IndexOf(gtolId) + 1);
            }
        }

        private void ReadGtolValueStringsAndDatumRefs(int gTolIndex, XPathNavigator gtol, ICadGdtAnnotation dimension)
        {
            bool dontFindMoreValues;
            string id;
            // With Qip enabled there is no prefix; otherwise names carry "gt{index}_" so that
            // several gtols on one annotation do not overwrite each other.
            string prefix = CoreToolkitFactory.Instance.IsQipEnabled ? "" : "gt" + gTolIndex + "_";

            // At most ten slots are read. Reading stops at the first slot where all four
            // attributes are missing or empty.
            for (int i = 0; i < 10; i++)
            {
                dontFindMoreValues = true;

                // Source attributes are suffixed 0, 1, 2…, while target names use no suffix, then
                // 2, 3…. For example, with index 2, valueString0 becomes gt2_ValueString and
                // valueString1 becomes gt2_ValueString2.
                id = i == 0 ? "" : (i + 1).ToString(); // Yes, we index by one. Because that's how existing attribute names work.

                string valueString = gtol.GetAttribute("valueString" + i, "");
                if (!String.IsNullOrEmpty(valueString))
                {
                    dimension.AddImportedAttributeValue(prefix + "ValueString" + id, valueString);
                    dontFindMoreValues = false;
                }

                string primaryDatum = gtol.GetAttribute("primaryDatum" + i, "");
                if (!String.IsNullOrEmpty(primaryDatum))
                {
                    dimension.AddImportedAttributeValue(prefix + "PrimaryDatum" + id, primaryDatum);
                    dontFindMoreValues = false;
                }

                string secondaryDatum = gtol.GetAttribute("secondaryDatum" + i, "");
                if (!String.IsNullOrEmpty(secondaryDatum))
                {
                    dimension.AddImportedAttributeValue(prefix + "SecondaryDatum" + id, secondaryDatum);
                    dontFindMoreValues = false;
                }

                string tertiaryDatum = gtol.GetAttribute("tertiaryDatum" + i, "");
                if (!String.IsNullOrEmpty(tertiaryDatum))
                {
                    dimension.AddImportedAttributeValue(prefix + "TertiaryDatum" + id, tertiaryDatum);
                    dontFindMoreValues = false;
                }

                // A gap ends the scan, so a slot 3 present after an empty slot 2 is never read.
                if (dontFindMoreValues)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Writes basic and compound datum names with their material conditions. Each name it finds
        /// also adds associations to the datum's supplemental geometry.
        /// </summary>
        private void ReadGtolDatumReference(int gtolIndex, XPathNavigator datum, string datumNumeral, ICadGdtAnnotation dimension)
        {
            // The datum level is part of the name. For example, "primary" gives
            // gt1_primaryBasicDatumName, or primaryBasicDatumName when Qip is enabled.
            string prefix = CoreToolkitFactory.Instance.IsQipEnabled ? datumNumeral : "gt" + gtolIndex + "_" + datumNumeral;

            // Basic datum ref.
            string basicDatumName = ReadString(datum, "basicDatumName");
            if (!String.IsNullOrEmpty(basicDatumName))
            {
                dimension.AddImportedAttributeValue(prefix + "BasicDatumName", basicDatumName);
                // The material condition is written whenever the name is present, even if its own
                // attribute is empty.
                dimension.AddImportedAttributeValue(prefix + "BasicMaterialCondition", ReadString(datum, "basicMaterialCondition"));
                AddDatumAssociation(datum, "basicDatumId", "basicDatumOwnerName", "basicDatumOwnerType", dimension);
            }

            // Compound datum ref.
            string compoundDatumName = ReadString(datum, "compoundDatumName");
            if (!String.IsNullOrEmpty(compoundDatumName))
            {
                dimension.AddImportedAttributeValue(prefix + "CompoundDatumName", compoundDatumName);
                dimension.AddImportedAttributeValue(prefix + "CompoundMaterialCondition", ReadString(datum, "compoundMaterialCondition"));
                AddDatumAssociation(datum, "compoundDatumId", "compoundDatumOwnerName", "compoundDatumOwnerType", dimension);
            }
        }

        /// <summary>
        /// Reads the id and owner name and type from the given attribute names. Every supplemental
        /// geometry matched loosely on those three values becomes an association, and none is added
        /// if nothing matches.
        /// </summary>
        private void AddDatumAssociation(XPathNavigator datum, string datumIdString, string ownerNameString, string ownerTypeString, ICadGdtAnnotation dimension)
        {
            int datumId = ReadInt(datum, datumIdString);
            string datumOwnerName = ReadString(datum, ownerNameString);
            string datumOwnerType = ReadString(datum, ownerTypeString);

            foreach (ICadSupplementalGeometry datumSuppGeom in FindSupplementalGeometriesLoose(datumOwnerName, datumOwnerType, datumId))
            {
                dimension.AddGdtAssociation(CoreEntityIdFactory.CreateCoreEntityId(datumSuppGeom));
            }
        }

        /// <summary>
        /// Each Primary, Secondary and Tertiary child element is processed in that order. Repeated
        /// children at one level all write to the same attribute names.
        /// </summary>
        private void ReadGtolDatumRefs(int gTolIndex, XPathNavigator gtol, ICadGdtAnnotation dimension)
        {
            foreach (string datumLevel in new[] { "Primary", "Secondary", "Tertiary" })
            {
                foreach (XPathNavigator datum in gtol.Select(datumLevel))
                {
                    ReadGtolDatumReference(gTolIndex, datum, datumLevel.ToLower(), dimension);
                }
            }
        }

        /// <summary>
        /// Maps the dimension type string exactly; any other string, including null or empty,
        /// yields Unknown.
        /// </summary>
        private Selmevex.Core.Framework.Documents.DimensionType GetDimensionType(string dimType)
        {
            switch (dimType)
            {
                case "DIMTYPE_ANGLE":
                    return Selmevex.Core.Framework.Documents.DimensionType.Angular;
                case "DIMTYPE_LINEAR":
                    return Selmevex.Core.Framework.Documents.DimensionType.Linear;
                case "DIMTYPE_RADIUS":
                    return Selmevex.Core.Framework.Documents.DimensionType.Radial;
                case "DIMTYPE_DIAMETER":
                    return Selmevex.Core.Framework.Documents.DimensionType.Diameter;
                default:
                    return Selmevex.Core.Framework.Documents.DimensionType.Unknown;
            }
        }

        /// <summary>
        /// Counts newline characters, not lines. "12.5" gives 0 and "12.5\n±0.1" gives 1.
        /// </summary>
        private int GetDimensionNumberOfLines(string dimensionText)
        {
            return dimensionText.Split('\n').Length - 1;
        }

        /// <summary>
        /// Visits every Dimension under any Dimensions element below /PMI/Component and fills each
        /// annotation built from it.
        /// </summary>
        private void ProcessDimensions(XPathDocument xPathDocument)
        {
            var nav = xPathDocument.CreateNavigator();
            foreach (XPathNavigator dimension in nav.Select("/PMI/Component//Dimensions/Dimension"))
            {
                foreach (ICadGdtAnnotation annotation in BuildGdtAnnotation(dimension))
                {
                    string dimType = TransferImportedAttrib("dimensionType", dimension, annotation);
                    annotation.DimensionType = GetDimensionType(dimType);
                    TransferImportedAttrib("numberOfSignificantDigits", dimension, annotation);

                    string nominalValue = TransferImportedAttrib("nominalValue", dimension, annotation);
                    // The nominal value and both tolerances are always stored as imported
                    // attributes. The typed properties are set only when the string parses as an
                    // invariant-culture decimal, so text such as "BASIC" leaves the property
                    // unchanged.
                    if (decimal.TryParse(nominalValue, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out decimal _))
                    {
                        annotation.NominalValue = nominalValue;
                    }

                    TransferImportedAttrib("displayedValue", dimension, annotation);
                    TransferImportedAttrib("toleranceType", dimension, annotation);

                    string upperTolerance = TransferImportedAttrib("upperTolerance", dimension, annotation);
                    if (decimal.TryParse(upperTolerance, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out decimal _))
                    {
                        annotation.UpperTolerance = upperTolerance;
                    }

                    string lowerTolerance = TransferImportedAttrib("lowerTolerance", dimension, annotation);
                    if (decimal.TryParse(lowerTolerance, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out decimal _))
                    {
                        annotation.LowerTolerance = lowerTolerance;
                    }

                    TransferImportedAttrib("isDriving", dimension, annotation);
                    TransferImportedAttrib("isBaseline", dimension, annotation);
                    TransferImportedAttrib("isOrdinate", dimension, annotation);
                    TransferImportedAttrib("isInspection", dimension, annotation);
                    TransferImportedAttrib("isFractional", dimension, annotation);
                    TransferImportedAttrib("isReldriven", dimension, annotation);

                    string dimensionText = TransferImportedAttrib("dimensionText", dimension, annotation);
                    // The line count is derived from the same dimensionText string that was just
                    // transferred.
                    annotation.NumberOfLines = GetDimensionNumberOfLines(dimensionText);
                    ExtractGdtAssociations(dimension, annotation);
                    ExtractAnnotationElemParameters(dimension, annotation);
                    ExtractQipDimensionInfo(dimension, annotation);
                }
            }
        }



        /// <summary>
        /// Turns a space-separated coordinate string into a point. A null input returns null.
        /// </summary>
        private Vector3d QipPoint(string point)
        {
            if (point != null)
            {
                string[] coords = point.Split(' ');
                // Coordinates are parsed in the invariant culture. Anything other than exactly three
                // numbers yields null, leaving that location unset.
                if (coords.Length == 3 && double.TryParse(coords[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x) && double.TryParse(coords[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y) && double.TryParse(coords[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double z))
                {
                    return new Vector3d(x, y, z);
                }

            }
            return null;
        }

        /// <summary>
        /// Annotation elems can have location info associated with them. This function extracts
        /// that coordinate data.
        /// </summary>
        /// <param name="dimensionNode">XPath navigation object that points at an annotation element node.</param>
        /// <param name="dimension">Dimension to receive the position data.</param>
        private void ExtractQipDimensionInfo(XPathNavigator dimensionNode, ICadGdtAnnotation dimension)
        {
            // Every location is assigned unconditionally, so a missing or malformed attribute
            // clears any earlier value to null.
            dimension.QipTextLocation = QipPoint(ReadString(dimensionNode, "textLocation"));
            dimension.QipArrow1Location = QipPoint(ReadString(dimensionNode, "arrow1Location"));
            dimension.QipArrow2Location = QipPoint(ReadString(dimensionNode, "arrow2Location"));
            dimension.QipWitness1Location = QipPoint(ReadString(dimensionNode, "witness1Location"));
            dimension.QipWitness2Location = QipPoint(ReadString(dimensionNode, "witness2Location"));
            dimension.QipZExtLineEnd1 = QipPoint(ReadString(dimensionNode, "zExtLineEnd1"));
            dimension.QipZExtLineEnd2 = QipPoint(ReadString(dimensionNode, "zExtLineEnd2"));

            Vector3d val = QipPoint(ReadString(dimensionNode, "dimensionNormal"));
            dimension.QipDimensionNormal = val == null ? null : val;
        }

        /// <summary>
        /// Builds "featureId,pmiCadType,cadId,gdtFeatId", with the feature id looked up from the
        /// component. For example, feature 40, type 36, cad id 12 and feature id 5 give
        /// "40,36,12,5".
        /// </summary>
        private string MakePersistentId(int pmiCadType, int componentId, int cadId, int gdtFeatId)
        {
            int featureId = GetPtcFeatureIdFromComponentId(componentId);
            string persistantId = $"{featureId},{pmiCadType},{cadId},{gdtFeatId}";
            // The string is parsed back, and an exception is thrown if the cad id cannot be
            // recovered from it.
            if (cadId != FormatHelpers.GetCadIdFromPersistentId(persistantId))
            {
                throw new Exception("MakePersistentId");
            }
            return persistantId;
        }

        /// <summary>
        /// All outputs start at -1 and stay -1 whenever false is returned. That happens for a null
        /// string, one without "=[", or fewer than four comma-separated parts.
        /// </summary>
        private bool DecomposePersistentId(string cadIdString, out int pmiCadType, out int componentFeatId, out int cadId, out int gdtFeatId)
        {
            pmiCadType = componentFeatId = cadId = gdtFeatId = -1;
            if (cadIdString == null)
            {
                return false;
            }

            // Only the text after the first "=[" is used.
            string[] prefixUnstripped = cadIdString.Split(new[] { "=[" }, 2, StringSplitOptions.None); // This string shows up when we ask Creo for the persistent id.
            if (prefixUnstripped.Length == 2)
            {
                // Text from the first "(" on is dropped before splitting into at most four parts.
                // For example, "id=[40,36,12,5(x)" yields component feature 40, type 36, cad id 12
                // and gdt feature 5.
                string[] stripped = prefixUnstripped[1].Split('(')[0].Split(new[] { "," }, 4, StringSplitOptions.None);
                if (stripped.Length != 4)
                {
                    return false;
                }
                // The order matches MakePersistentId: component feature id, PMI CAD type, cad id,
                // then gdt feature id.
                componentFeatId = Convert.ToInt32(stripped[0]);
                pmiCadType = Convert.ToInt32(stripped[1]);
                cadId = Convert.ToInt32(stripped[2]);
                gdtFeatId = Convert.ToInt32(stripped[3]);
                return true;
            }
            return false;
        }
    }
}
