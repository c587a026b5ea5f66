/*
 * Builds CAD document content from an intermediate XML file, and optionally a STEP file, written
 * by an external toolkit translator. ReadProEngineerGeneratedFiles parses the XML twice. The first
 * pass creates component definitions and walks the nested ProductComponent elements into instances
 * under the root assembly. The second pass augments the document with annotations, geometry, views
 * and parameters in a fixed order, fixes annotation renderings per view, rebuilds the occurrence
 * tree and records a default annotation text height. Every component and instance created here is
 * tagged with importActionId, and the lookup tables filled during one step are read by later
 * steps, so the step order matters.
 */
namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.XPath;
    using System.Xml;
    using Selmevex.Core.Component.Render.TextRendererManaged;
    using Selmevex.Core.Framework.Documents;
    using Selmevex.Core.Framework.Documents.Script.Commands;
    using Selmevex.Core.Framework.DynamicObjectModel;
    using Selmevex.Core.Framework.Formats;
    using Selmevex.Core.Framework.Primitives;
    using Selmevex.Core.Framework.TranslationLogging;
    using Selmevex.Core.Framework.Utility.Math;
    using Selmevex.Core.Framework.Utility;
    using Selmevex.Core.Framework;
    using Microsoft.Extensions.Logging;
    using Microsoft.Win32;

    public partial class ProEngineerAdvancedFileFormat : CadFileFormat
    {
        /// <summary>
        /// Names of the environment variable and the file that the credential handling refers to;
        /// they are only declared here.
        /// </summary>
        private const string SELMEVEX_WC_CREDENTIAL_INPUT_FILE_ENV_NAME = "SELMEVEX_WC_CREDENTIALS_INPUT_FILE";
        private const string SELMEVEX_WC_FILE_NAME = "SELMEVEX_WC.TXT";
        private const string SELMEVEX_CORE_WC_CONNECTOR_ENV_NAME = "SELMEVEX_CORE_WC_CONNECTOR";
        /// <summary>
        /// Two candidate translator executables; IsReadyForUse checks for the name that
        /// GetProToolkitTranslatorName returns.
        /// </summary>
        private const string Creo11TranslatorName = "CoreProToolkit11Translator.exe";
        private const string Creo8TranslatorName = "CoreProToolkit8Translator.exe";

        private ProEngineerAdvancedFileFormatImportPreferences importPreferences;
        /// <summary>
        /// Stamped as ActionId on every component and instance created here, so later steps such as
        /// FullyResolveAllParameters touch only entities from this import and leave earlier content
        /// in the document alone.
        /// </summary>
        private int importActionId;
        private ICadDocument cadDocument;
        private string tempDirectoryPath;
        private Version creoInstalledVersion;
        private ICadDocument featurePathCadDoc;
        private IDisposableLogger logger;
        private int creoInstallVersionCode;
        /// <summary>
        /// Static, so the setting is shared by every instance of the format; when set,
        /// DeleteTempFolder keeps the temporary directory.
        /// </summary>
        private static bool preserveTempFiles;

        public Version CreoInstalledVersion
        {
            get
            {
                // The lookup is cached after the first call; a null result is not cached, so the
                // next call queries again.
                if (creoInstalledVersion == null)
                {
                    creoInstalledVersion = GetInstalledVersionOfCreo();
                }
                return creoInstalledVersion;
            }
        }

        /// <summary>
        /// Evaluated once per instance at construction; IsReadyForUse looks for the translator
        /// executable in this folder.
        /// </summary>
        private readonly string ToolkitExeLocation = CoreFileUtility.GetFormatPath();
        private readonly Dictionary<ICadGdtAnnotation, List<int>> Annotation2Gtols = new Dictionary<ICadGdtAnnotation, List<int>>();
        private readonly Dictionary<int, BBox> ComponentId2GeometryBboxDictionary = new Dictionary<int, BBox>();
        private readonly ListMapping<int, int> Table2NoteIds = new ListMapping<int, int>();
        private readonly Dictionary<int, BBox> ComponentId2GeomPlusGdtBboxDictionary = new Dictionary<int, BBox>();
        private readonly Dictionary<string, string> ExplodeNameDictionary = new Dictionary<string, string>();
        private readonly List<ExplodeLineInfo> ExplodeLines = new List<ExplodeLineInfo>();
        private readonly List<ICadSupplementalGeometry> CandidateCosmeticTextLines = new List<ICadSupplementalGeometry>();
        private readonly ListMapping<string, PtcComponentInfo> OwnerNameToComponentsMap = new ListMapping<string, PtcComponentInfo>();
        private readonly List<CreatedComponent> AllCreatedComponents = new List<CreatedComponent>();
        /// <summary>
        /// Lists the views that show each annotation; AdjustRenditionOfAnnotationInSpecificView
        /// uses the count to decide between changing an annotation in place and splitting it into a
        /// per-view copy.
        /// </summary>
        private readonly ListMapping<ICadGdtAnnotation, INamedView> Annotation2ViewsMap = new ListMapping<ICadGdtAnnotation, INamedView>();
        private readonly ListMapping<string, ICadInstance> PtcFeatureIdPath2ToInstancesMap = new ListMapping<string, ICadInstance>();
        private readonly HashSet<ICadInstance> BulkItems = new HashSet<ICadInstance>();
        private readonly Dictionary<int, Dictionary<int, ICadSupplementalGeometry>> ComponentId2CurveId2SuppGeomCurveMap = new Dictionary<int, Dictionary<int, ICadSupplementalGeometry>>();
        private readonly ListMapping<int, ICadSupplementalGeometry> PtcFeatureId2SuppGeomMap = new ListMapping<int, ICadSupplementalGeometry>();
        private readonly Dictionary<int, Dictionary<int, ICadSupplementalGeometry>> ComponentId2QuiltId2SuppGeomMap = new Dictionary<int, Dictionary<int, ICadSupplementalGeometry>>();
        private readonly Dictionary<int, ICadSupplementalGeometry> QuiltFacePid2SuppGeomMap = new Dictionary<int, ICadSupplementalGeometry>();
        private readonly HashSet<ICadSupplementalGeometry> SupplementalGeometryIsHidden = new HashSet<ICadSupplementalGeometry>();
        private readonly List<BlankLayer> BlankNamedLayers = new List<BlankLayer>();
        private readonly Dictionary<INamedView, Dictionary<int, bool>> AnnotationElemIsSuppressedInView = new Dictionary<INamedView, Dictionary<int, bool>>();
        private readonly Dictionary<INamedView, Dictionary<ICadSupplementalGeometry, bool>> SupplementalGeometryIsSuppressedInView = new Dictionary<INamedView, Dictionary<ICadSupplementalGeometry, bool>>();
        /// <summary>
        /// Maps each created instance to the id of the XML Feature element that placed it, or -1
        /// for top-level product components.
        /// </summary>
        private readonly Dictionary<ICadInstance, int> Instance2FeatureIdMap = new Dictionary<ICadInstance, int>();
        private readonly List<int> PartBodyFacePidOffsets = new List<int>();
        private readonly List<int> CurvesEmbeddedInEnvelope = new List<int>();
        private readonly TextRendererManaged TextRenderer = new TextRendererManaged();
        private List<PrimitiveType> TriPrimitiveTypes = new List<PrimitiveType>()
        {
            PrimitiveType.TriangleList,
            PrimitiveType.TriangleStrip,
            PrimitiveType.TriangleFan,
            PrimitiveType.Triangles,
            PrimitiveType.TriangleStrip,
            PrimitiveType.TriangleFan
        };

        public ProEngineerAdvancedFileFormat()
        {
            // Settings are read again for every new instance, so changes to the configuration file
            // apply to the next instance created.
            ReadSettingsFromConfigurationFile();
        }

        public override FormatId Id
        {
            get
            {
                return FormatIds.ProEngineerAdvancedFileFormat;
            }
        }

        /// <summary>
        /// GetAttribute returns an empty string for a missing attribute, and Convert.ToSingle then
        /// throws FormatException, so callers must only read attributes that are always written.
        /// </summary>
        private static float ReadSingle(XPathNavigator node, string name)
        {
            return Convert.ToSingle(node.GetAttribute(name, string.Empty), CultureInfo.InvariantCulture);
        }

        private static int ReadInt(XPathNavigator node, string name)
        {
            // Same as ReadSingle: a missing or non-numeric attribute throws FormatException
            // instead of returning a default.
            return Convert.ToInt32(node.GetAttribute(name, string.Empty), CultureInfo.InvariantCulture);
        }

        private static string ReadString(XPathNavigator node, string name)
        {
            return node.GetAttribute(name, string.Empty);
        }

        /// <summary>
        /// Evaluated per instance when it is constructed and always ends with a directory
        /// separator.
        /// </summary>
        private readonly string TempFolderPath = Path.Combine(ApplicationInfo.GetSelmevexCoreTempDirectoryPath(), "ProETemp") + Path.DirectorySeparatorChar;

        public override bool IsReadyForUse()
        {
            // Only checks that the translator executable file is present; it does not start it or
            // check its version.
            return (File.Exists(Path.Combine(ToolkitExeLocation, GetProToolkitTranslatorName())));
        }

        private static bool CreateTempFolder(string folderPath)
        {
            Directory.CreateDirectory(folderPath);
            return true;
        }

        private void DeleteTempFolder()
        {
            // The temporary folder is kept when the static flag is set or when SELMEVEX_KEEP_TEMPS
            // is exactly "on".
            if (preserveTempFiles || ("on" == Environment.GetEnvironmentVariable("SELMEVEX_KEEP_TEMPS")))
            {
                return;
            }
            try
            {
                // A missing directory is not an error; any exception from the recursive delete,
                // such as a file still in use, is caught and only logged as a warning.
                if (Directory.Exists(tempDirectoryPath))
                {
                    Directory.Delete(tempDirectoryPath, true);
                }
            }
            catch
            {
                logger.LogWarning( "Could not delete temporary directory {}", tempDirectoryPath);
            }
        }

        private IOutputArgs ReadProEngineerGeneratedFiles(string xmlFileName, string stepFileName, ProgressTracker progressTracker)
        {
            logger.LogDebug( "ReadProEngineerGeneratedFiles");

            // Be sure that the file exists actually. 
            // Warm start script file does not produce these for Pro/E, so give a graceful error message.
            if (!File.Exists(xmlFileName))
            {
                // Returns a failure without touching the document, so nothing is built when the
                // translator produced no XML.
                return new CoreOutputArgs() { Success = false, ErrorMessage = "Missing intermediate XML file, \"" + xmlFileName + "\"" };
            }
            // Captured before the build pass, so the id count and the root assembly state reflect
            // the document as it was before this import.
            int highestAlloc = cadDocument.HighestAllocatedId;
            bool rootAssemblyIsNull = cadDocument.GetProduct().RootAssembly == null;
            logger.LogDebug( "Build the xmlTextReader DOM");
            IOutputArgs output;
            using (var xmlTextReader = new XmlTextReader(xmlFileName))
            {
                var xPathDocument = new XPathDocument(xmlTextReader);
                logger.LogInformation( "Build CAD document from intermediate XML data");
                output = BuildCadDocumentFromXmlFile(xPathDocument);
                if (File.Exists(stepFileName)) 
                {
                    ICadDocument cStepDoc = new CadDocument();
                    // Example: 10 ids before the build and 50 after, with an existing root
                    // assembly, gives 10 + 50 - 1 = 59 as the starting id for the STEP document;
                    // without a root assembly it gives 60.
                    highestAlloc += cadDocument.HighestAllocatedId + (rootAssemblyIsNull ? 0 : -1);
                    cStepDoc.SetHighestAllocatedId(highestAlloc);
                    logger.LogDebug( "ReadProEngineerGeneratedStepFile");
                    // The STEP file is optional; when it is absent, only the XML content is
                    // imported.
                    ReadProEngineerGeneratedStepFile(stepFileName, ref cStepDoc, progressTracker);
                }
            }
            logger.LogDebug( "Rebuild the xmlTextReader DOM");
            // The XML is parsed a second time because the augment steps look up components and
            // instances that the first pass created.
            using (var xmlTextReader = new XmlTextReader(xmlFileName))
            {
#pragma warning disable IDE0059 // Suppress unnecessary assignment warning
                logger.LogDebug( "AugmentDocumentWithProEngineerGeneratedXmlFile");
                var xPathDocument = new XPathDocument(xmlTextReader);

                // This overwrites the result of the build pass, so only the augment result decides
                // whether the method returns early.
                output = AugmentDocumentWithProEngineerGeneratedXmlFile(xPathDocument);
#pragma warning restore IDE0059 // Suppress unnecessary assignment warning
                if (!output.Success)
                {
                    return output;
                }
                // Runs inside the using block because it reads the combined-state elements from
                // the same parsed XML.
                CorrectTheRenderingOfAnnotationsInSpecificViews(xPathDocument); // this must happen after sup geom and annotations are built
            }
            logger.LogDebug( "RebuildOccurrenceTree");
            // Rebuilt after the augment steps so that the occurrences reflect the instances and
            // attributes added by them.
            cadDocument.GetProduct().RebuildOccurrenceTree();
            // Runs last so that it sees every annotation created by the augment steps.
            ImportActionIdTextHeight();
            return output;
        }

        private void ImportActionIdTextHeight()
        {
            var allAnnotations = cadDocument.GetProduct().GdtAnnotations.ToArray();
            // Heights are grouped by exact double equality, so heights that differ in the last
            // bits are counted separately.
            var textHeightCounter = new Dictionary<double, int>();
            //Lets count how many times does each text height appears in the doc
            foreach (var annot in allAnnotations)
            {
                if (textHeightCounter.ContainsKey(annot.TextHeightInMeters))
                {
                    textHeightCounter[annot.TextHeightInMeters]++;
                }
                else
                {
                    textHeightCounter.Add(annot.TextHeightInMeters, 1);
                }
            }

            //The value in the document, which is the lowest text height.
            var higherTextHeight = double.MaxValue;
            var foundPrio = false;
            var counter = 0;

            // Each pass keeps a candidate only if its height is both strictly more frequent and
            // strictly smaller than the current choice, so the result depends on iteration order.
            // Example: 0.003 seen twice, then 0.002 seen once, gives 0.003; in the reverse order
            // it gives 0.002. This pass accepts only datum targets with visible geometry and a
            // height above 1e-6.
            foreach (var annot in allAnnotations)
            {
                if (annot.GdtType == GdtType.DatumTarget && annot.TextHeightInMeters > 0.000001 &&
                    textHeightCounter[annot.TextHeightInMeters] > counter &&
                    annot.VisualRepresentation.VertexCount > 0 && annot.TextHeightInMeters < higherTextHeight)
                {
                    higherTextHeight = annot.TextHeightInMeters;
                    counter = textHeightCounter[annot.TextHeightInMeters];
                    foundPrio = true;
                }

            }

            counter = 0;
            if (!foundPrio)
            {
                // Second pass: the same filters for any annotation type. It is reached only when
                // nothing was chosen, so the upper bound is still double.MaxValue.
                foreach (var annot in allAnnotations)
                {
                    if (annot.TextHeightInMeters > 0.000001 &&
                        textHeightCounter[annot.TextHeightInMeters] > counter &&
                        annot.VisualRepresentation.VertexCount > 0 && annot.TextHeightInMeters < higherTextHeight)
                    {
                        higherTextHeight = annot.TextHeightInMeters;
                        counter = textHeightCounter[annot.TextHeightInMeters];
                        foundPrio = true;
                    }

                }
            }

            counter = 0;
            if (!foundPrio)
            {
                // Third pass: drops the minimum height, so zero heights with geometry qualify.
                foreach (var annot in allAnnotations)
                {
                    if (
                        textHeightCounter[annot.TextHeightInMeters] > counter &&
                        annot.VisualRepresentation.VertexCount > 0 && annot.TextHeightInMeters < higherTextHeight)
                    {
                        higherTextHeight = annot.TextHeightInMeters;
                        counter = textHeightCounter[annot.TextHeightInMeters];
                        foundPrio = true;
                    }

                }
            }

            counter = 0;
            if (!foundPrio)
            {
                // Fourth pass: drops the geometry requirement but keeps the minimum height.
                foreach (var annot in allAnnotations)
                {
                    if (textHeightCounter[annot.TextHeightInMeters] > counter &&
                        annot.TextHeightInMeters > 0.000001 && annot.TextHeightInMeters < higherTextHeight)
                    {
                        higherTextHeight = annot.TextHeightInMeters;
                        counter = textHeightCounter[annot.TextHeightInMeters];
                        foundPrio = true;
                    }
                }
            }

            counter = 0;
            if (!foundPrio)
            {
                // Last pass: any annotation qualifies. It fails only when there are no
                // annotations, in which case the height falls back to zero below.
                foreach (var annot in allAnnotations)
                {
                    if (textHeightCounter[annot.TextHeightInMeters] > counter &&
                        annot.TextHeightInMeters < higherTextHeight)
                    {
                        higherTextHeight = annot.TextHeightInMeters;
                        counter = textHeightCounter[annot.TextHeightInMeters];
                        foundPrio = true;
                    }
                }
            }

            if (!foundPrio)
            {
                higherTextHeight = 0;
            }

            // Recorded against this import's action id and narrowed to float.
            cadDocument.GetProduct().AddGdtTextHeightInMeters(importActionId, (float)higherTextHeight);
        }

        private void CorrectTheRenderingOfAnnotationsInSpecificViews(XPathDocument xPathDocument)
        {
            var nav = xPathDocument.CreateNavigator();
            var combinedStateNavigators = nav.Select("/PMI/Component/CombinedStates/CombinedState");
            foreach (XPathNavigator csn in combinedStateNavigators)
            {
                var combstateName = ReadString(csn, "name");
                var explodeViewOwnerName = ReadString(csn, "ownerName");
                var explodeOwnerType = ReadString(csn, "ownerType");
                var explodeOwnerId = ReadInt(csn, "ownerId");
                // The view is resolved for every combined state, but only exploded or
                // simplified-representation states have their annotations adjusted.
                var explodeView = GetNamedView(explodeViewOwnerName, explodeOwnerType, explodeOwnerId, combstateName);
                var isExploded = (ReadString(csn, "isExplode") == "true");
                var isSimpRep = (ReadString(csn, "isSimpRep") == "true");
                if (isExploded || isSimpRep)
                {
                    CorrectAnnotationsAsRenderedInSpecificView(csn, explodeView);
                }
            }
        }

        private void AdjustRenditionOfAnnotationInSpecificView(
            INamedView explodeView, Primitives primitives, ICadGdtAnnotation annot)
        {
            // The attribute is only tested for presence; any non-null value counts as flattened to
            // screen.
            var flatTo = annot.GetImportedAttributeValue(
                new DynamicAttributeId(DynamicAttributeId.ImportedAttributeIdBase, "displayFlatToScreen", true));
            if (flatTo != null)
            {
                return; // stop, the annotation has been flattened. Displayed flat to the screen.
            }
            ICollection<INamedView> viewsThatShowAnnot;
            if (!Annotation2ViewsMap.TryGetValue(annot, out viewsThatShowAnnot))
            {
                return; // we can't have either THE view, or THE CORRECT one of several... stop.                
            }
            // Skipped when the view-specific graphics match the global ones, so nothing changes
            // and no duplicate is created.
            if (!AreAnnotationsRenderedDifferently(annot.VisualRepresentation, primitives))
            {
                return; // it's not worth the trouble, we're building them in the global geometry the same
            }
            if (viewsThatShowAnnot.Count == 1)
            {
                // An annotation shown in only one view can take that view's rendering directly,
                // because no other view is affected.
                annot.VisualRepresentation = primitives;
                return;
            } 
            if (viewsThatShowAnnot.Count > 1)
            {
                // With several views, this view drops the original, and a duplicate carrying the
                // view-specific graphics is shown in this view only; the other views keep the
                // original rendering.
                Annotation2ViewsMap.Remove(annot, explodeView);
                explodeView.RemoveEntityToShow(annot.TemporaryFingerprint);
                var newAnnotation = DuplicateAnnotation(primitives, annot, explodeView.Name);
                explodeView.AddEntityToShow(newAnnotation.TemporaryFingerprint);
                return;
            }
            // Reached only when the map holds an entry with an empty view list, which the shown
            // code treats as an error.
            throw new Exception("viewsThatShowAnnot is zero--that can't be");
        }

        private void CorrectAnnotationsAsRenderedInSpecificView(XPathNavigator csn, INamedView view)
        {
            var annotationsNav = csn.Select("CombstateAnnotations/Annotation");
            foreach (XPathNavigator annot in annotationsNav)
            {
                var id = ReadInt(annot, "id");
                var ownerName = ReadString(annot, "ownerName");
                var ownerType = ReadString(annot, "ownerType");
                var ownerId = ReadInt(annot, "ownerId");
                var name = ReadString(annot, "name");
                var type = ReadString(annot, "type");
                var statusFlag = ReadString(annot, "statusFlag");
                var isInactive = ReadString(annot, "isInactive");
                var isShown = ReadString(annot, "isShown");

                // Only annotations with status flag "0", not flagged inactive and explicitly shown
                // in this state are corrected; all other elements of the state are ignored.
                if (statusFlag == "0" && isInactive != "1" && isShown == "1")
                {
                    var foundAnnotations = FindGdtAnnotation(
                        ownerName, ownerType, ownerId, id, name, GetProGdtTypeFromString(type));
                    foreach (var anno in foundAnnotations)
                    {
                        // The graphics are built once per matched annotation, and an element with
                        // no vertices leaves the annotation unchanged.
                        var primitives = MakePrimitivesFromGraphics(annot);
                        if (primitives.VertexCount > 0)
                        {
                            AdjustRenditionOfAnnotationInSpecificView(view, primitives, anno);
                        }
                    }
                }
            }
        }

        private IOutputArgs BuildCadDocumentFromXmlFile(XPathDocument xPathDocument)
        {
            // Definitions must exist before the traversal, because each product component is
            // resolved to a definition by owner name, type and id.
            CreateAllComponentDefinitions(xPathDocument);
            TraverseXmlFeatureTree(xPathDocument);
            cadDocument.GetProduct().RebuildOccurrenceTree();
            // Always reports success; failures inside the two steps surface as exceptions.
            return new CoreOutputArgs() { Success = true };
        }

        private void CreateAllComponentDefinitions(XPathDocument xPathDocument)
        {
            // Reuses an existing root assembly so that an import into a non-empty document adds
            // under the same root.
            if (cadDocument.GetProduct().RootAssembly == null)
            {
                cadDocument.GetProduct().CreateRootAssembly();
            }
            System.Collections.IEnumerable en = xPathDocument.CreateNavigator().Select("/PMI/Component");
            foreach (XPathNavigator node in en)
            {
                var ownerName = ReadString(node, "ownerName");
                var type = ReadString(node, "type");
                var id = ReadInt(node, "id");
                // Component types other than ASSEMBLY or PART are skipped, so product components
                // that refer to them later resolve to no definition.
                if (type == "ASSEMBLY")
                {
                    var component = cadDocument.GetProduct().CreateCadAssembly();
                    component.Name = ownerName;
                    component.ResetPublishedName(String.Copy(ownerName));
                    component.ActionId = importActionId;
                    // Recorded with owner name, type and id, the same triple that
                    // TraverseProductComponent uses to find the definition.
                    AllCreatedComponents.Add(new CreatedComponent(ownerName, type, id, component));
                }
                else if (type == "PART")
                {
                    var component = cadDocument.GetProduct().CreateCadPart();
                    component.Name = ownerName;
                    component.ResetPublishedName(String.Copy(ownerName));
                    component.ActionId = importActionId;
                    component.QuarantineDudPart();
                    AllCreatedComponents.Add(new CreatedComponent(ownerName, type, id, component));
                }
            }
        }

        private void TraverseXmlFeatureTree(XPathDocument xPathDocument)
        {
            var navigator = xPathDocument.CreateNavigator();
            System.Collections.IEnumerable en = navigator.Select("/PMI/Product/ProductComponent");
            foreach (XPathNavigator node in en)
            {
                var featurePath = "";
                var instanceFeatureId = -1;
                // Each top-level product component starts with an empty feature path and feature
                // id -1 and is placed directly under the root assembly.
                TraverseProductComponent(node, featurePath, instanceFeatureId, cadDocument.GetProduct().RootAssembly);
            }
        }

        private void TraverseProductComponent(XPathNavigator pc, string featurePath, int instanceFeatureId, ICadAssembly parentAssembly)
        {
            var ownerName = ReadString(pc, "ownerName");
            var type = ReadString(pc, "type");
            var id = ReadInt(pc, "id");
            var isPlaced = (ReadString(pc, "isPlaced") == "true");
            // The transform is normalized, so any scale in the stored matrix is removed before it
            // is set on the instance.
            var transform = GetMatrixFromProETransform(ReadString(pc, "matrix"));

            var componentDef = FindComponentByOwnerNameAndTypeAndId(ownerName, type, id);  // name of the Masterpart.prt, eg  comp1000001.prt
            if (componentDef == null)
            {
                return;     // we didn't see this component above the root Product (where the Application was set) so it must be part of a family table instance
            }

            var instance = cadDocument.GetProduct().CreateCadInstance();
            instance.ReferencedEntity = componentDef;
            instance.Name = ownerName;
            instance.ResetPublishedName(String.Copy(ownerName));
            instance.SetTransform(transform);
            instance.ActionId = importActionId;
            // An unplaced component is still created and added; it is only marked with an imported
            // attribute.
            if (!isPlaced)
            {
                instance.AddImportedAttributeValue("isComponentUnplaced", true);
            }
            parentAssembly.AddInstance(instance);
            Instance2FeatureIdMap.Add(instance, instanceFeatureId);
            featurePathCadDoc = cadDocument;

            var asm = componentDef as ICadAssembly;
            // Children are added only while the assembly definition is still empty, so an assembly
            // placed several times gets its children only on the first visit; later instances
            // share that definition.
            if ((asm != null) && (asm.InstanceCount == 0))  // zero when the PTK instance turned into an assy not a model
            {
                System.Collections.IEnumerable en = pc.Select("Feature");
                foreach (XPathNavigator node in en)
                {
                    var childInstanceFeatureId = ReadInt(node, "id");
                    System.Collections.IEnumerable porCent = node.Select("ProductComponent");
                    foreach (XPathNavigator subAsm in porCent)
                    {
                        // The path accumulates feature ids, each followed by a space; for example,
                        // feature 12 inside feature 5 gives "5 12 ".
                        var childFeaturePath = featurePath + childInstanceFeatureId.ToString() + " ";
                        TraverseProductComponent(subAsm, childFeaturePath, childInstanceFeatureId, asm);
                    }
                }
            }
        }

        private static Matrix4x4 GetMatrixFromProETransform(string transform)
        {
            // An empty matrix string is treated as the identity placement.
            if (transform == "")
            {
                transform = "I";    // must be at origin + identity matrix due to temprated exclusions in Pro/E
            }
            var matrix = new Matrix4x4();
            matrix.FromString(transform);
            NormalizeProEMatrix(ref matrix);
            return matrix;
        }

        private static Matrix4x4 GetUnNormalizedMatrix(string transform)
        {
            // Unlike GetMatrixFromProETransform, any scale in the matrix is kept.
            if (transform == "")
            {
                transform = "I";    // must be at origin + identity matrix due to temprated exclusions in Pro/E
            }
            var matrix = new Matrix4x4();
            matrix.FromString(transform);
            return matrix;
        }

        private static void NormalizeProEMatrix(ref Matrix4x4 matrix)
        {
            var xAxis = matrix.GetXRotation();
            var yAxis = matrix.GetYRotation();
            var translate = matrix.GetTranslate();
            // The x-axis length is taken as the uniform scale; a unit length or a near-zero length
            // (at most 1e-6) leaves the matrix as it is.
            var scale = xAxis.Length();
            if ((scale != 1.0) && (scale > 1e-6))
            {
                // Example: an x-axis of (2,0,0) gives scale 2, so both axes are divided by 2 and
                // the original translation is put back on a fresh matrix.
                matrix = new Matrix4x4();
                matrix.SetRotations(xAxis.ScaleInPlace(1 / scale), yAxis.ScaleInPlace(1 / scale));
                matrix.SetTranslate(translate);
            }
        }

        /// <summary>
        /// Adds vital information to the document that cannot get there 
        /// otherwise. Because in this early stage, the importer is relying
        /// on the document to be filled in with the core information.
        /// </summary>
        private IOutputArgs AugmentDocumentWithProEngineerGeneratedXmlFile(XPathDocument xPathDocument)
        {
            ReadInstallationSetup(xPathDocument);
            ProcessFeatureDag(xPathDocument);   // doing this beforehand will let us find all the features in the feature dag (e.g. surface finishes, which cannot) otherwise be found
            ReplacePartMeshes(xPathDocument);
            PreProcessSetDatumTags(xPathDocument);  // this has to happen first, because the DynamicAttr for the datum is used by e.g. dims (later) to decide if they should be built

            ProcessQuilts(xPathDocument);   // must come in order with the other supp geom and de-facto is function geom
            ProcessSupplementalGeometry(xPathDocument);
            ProcessSymbolInstances(xPathDocument);
            ProcessSurfaceFinishes(xPathDocument);      // must be processed before notes because comments are basically notes and there are finish strings in PTC comments.
            ProcessNotes(xPathDocument);                // The notes must be processed before the setdatumtags because a note can turn into a datum tag.

            ProcessSetDatumTags(xPathDocument);
            ProcessDimensions(xPathDocument);   // must be done after set datum tags, because a dim might be a datum tag (for datum tag group (CSYS-based)
            ProcessGtols(xPathDocument);        // reads gtols, no reason not to do it
            ProcessTables(xPathDocument);

            ProcessLayers(xPathDocument);
            ProcessViews(xPathDocument);

            ProcessParameters(xPathDocument);
            FullyResolveAllParameters();    // after we have processed all the parameters, retrieve them and give the values to the importer (because the importer may not have been able to retrieve the value at the time it prepared the attribute)
            ProcessAssemblyOccurrences(xPathDocument);  // this must happen after the parameters have been processed, because this determines the display names

            // Stored on the preferences; an empty string when the product element has no
            // familyInstanceName attribute.
            this.importPreferences.FamilyInstanceName = ReadFamilyInstanceName(xPathDocument);

            // Replaces any previously held options, so only the family instance name from this
            // import is copied back.
            OptionsToCopyBackToCommandArgs = new CommandOptions();
            OptionsToCopyBackToCommandArgs.Set("Selmevex.Core.CadAdapter.ProEngineerAdvanced.FamilyInstanceName", this.importPreferences.FamilyInstanceName);

            return new CoreOutputArgs() { Success = true };
        }

        private object GetNamedAttribute(string key, ICadEntity entity)
        {
            return entity.GetImportedAttributeValue(
                new DynamicAttributeId(DynamicAttributeId.ImportedAttributeIdBase, key, true));

        }

        private void FullyResolveAllParametersInDagEntity(ICadDagBase dagEntity)
        {
            // The ids are copied to a list first because matching attributes are overwritten on
            // the same entity inside the loop.
            foreach (var attdId in dagEntity.GetImportedAttributeIds().ToList())
            {
                var attd = dagEntity.GetImportedAttributeValue(attdId) as string;
                // String values starting with '&' are treated as references to another named
                // attribute of the same entity.
                if ((attd != null) && attd.StartsWith("&"))
                {
                    // Every leading '&' is removed; for example, "&&MASS" looks up "MASS".
                    var key = attd.TrimStart('&');
                    var val = GetNamedAttribute(key, dagEntity);    // in unusual cases, the api returns me that these values are not found...
                    if (val != null)
                    {
                        // An unresolved reference keeps its '&' value. Resolution is a single
                        // pass, so a resolved value that itself starts with '&' is not followed
                        // further.
                        dagEntity.AddImportedAttributeValue(attdId.Name, val.ToString());
                    }
                }
            }
        }

        private void FullyResolveAllParameters()
        {
            foreach (var component in cadDocument.GetProduct().Components)   // e.g. just one or more nested "root" asmbly(s)
            {
                // Filtering by action id limits resolution to entities created by this import.
                if (component.ActionId == importActionId)
                {
                    FullyResolveAllParametersInDagEntity(component);
                }
            }
            foreach (var instance in cadDocument.GetProduct().Instances)    // all the ancillary family instances
            {
                if (instance.ActionId == importActionId)
                {
                    FullyResolveAllParametersInDagEntity(instance);
                }
            }
        }

        private string ReadFamilyInstanceName(XPathDocument xPathDocument)
        {
            var attrib = xPathDocument.CreateNavigator().SelectSingleNode("/PMI/Product/@familyInstanceName");
            // A missing attribute yields an empty string rather than null.
            if (attrib==null) { return ""; }
            return attrib.Value;
        }

        private bool IsTopLevel(ICadDagComponent component)
        {
            // True when any occurrence is at depth 0 or 1; a component with no occurrences is not
            // top level.
            return component.Occurrences.Any(occ => occ.GetDepth() <= 1);
        }

    }
}
