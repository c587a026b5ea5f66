/*
 * Reads a DWG drawing through the AutoCAD database API and turns the mesh-like entities in its
 * model space into parts and instances in a CAD document. ReadDwgDocument opens the file and hands
 * the database to ImportFromDatabase, which walks model space and sends each entity to
 * ProcessObject. ProcessObject dispatches by entity type and recurses into block references with a
 * combined transform, while the importer's fields carry the current unit, inherited layer and
 * inherited colour down that recursion. Each entity's geometry is converted to metres,
 * transformed, and collected per layer in partMeshes, keyed by part id. Only after the whole
 * traversal does ResolveAllPartMeshes attach each collected mesh to its part, and every failure is
 * counted and merged into a single status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.TranslationLogging;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System.Reflection;
using Microsoft.Extensions.Logging;
using Exception = System.Exception;
using Surface = Autodesk.AutoCAD.DatabaseServices.Surface;
using Vector3d = Selmevex.Core.Framework.Utility.Math.Vector3d;
using Point3d = Autodesk.AutoCAD.Geometry.Point3d;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// Autodesk Dwg Import helper-class
    /// </summary>
    [Obfuscation(Exclude = true)]
    class DwgImport
    {
        /// <summary>
        /// Unit of the coordinates being read right now. SetLengthUnits sets it for the header, for
        /// model space and for each block, and a block reference restores the outer value when it
        /// finishes. Every position and block translation is scaled from this unit to metres.
        /// </summary>
        private ELengthUnit dwgLengthUnits;
        /// <summary>
        /// Layer of the innermost enclosing block reference, or null at model-space level. Entities
        /// on layer "0" use it as their part name and instance name.
        /// </summary>
        private string currentBlockReferenceLayer;
        /// <summary>
        /// Parts created during this import. FindExistingPartWithSameLayerName searches only this
        /// list, which is how each layer ends up with exactly one part.
        /// </summary>
        private readonly List<ICadPart> newParts = new List<ICadPart>();
        /// <summary>
        /// Mesh gathered so far for each part id. Whether a key is present tells the Process
        /// methods if a part is new and still needs an instance. The meshes are only handed to
        /// their parts in ResolveAllPartMeshes.
        /// </summary>
        private readonly Dictionary<int, PartMesh> partMeshes = new Dictionary<int, PartMesh>();
        /// <summary>
        /// Colour of the innermost enclosing block reference, or null at top level. GetObjectColor
        /// returns it for entities on layer "0".
        /// </summary>
        private Color4f? currentBlockReferenceColor;
        private ICadDocument cadDoc;
        /// <summary>
        /// Stamped on every part and instance created here. The same id selects the import report
        /// in ReadDwgDocument.
        /// </summary>
        private int importActionId;
        /// <summary>
        /// Static, so the counter is shared by every importer object and keeps rising across
        /// imports. ResolveAllPartMeshes hands out one value per resolved part.
        /// </summary>
        private static uint s_IdGenerator = 70707;
        /// <summary>
        /// Counts every record visited, nested block contents included. For example, one block
        /// reference holding two faces adds up to 3.
        /// </summary>
        private int globalRecordCount;
        private int globalFailCount;
        /// <summary>
        /// Only valid inside the using block of ReadDwgDocument. All Process and Build methods log
        /// through it, so they must run within that call.
        /// </summary>
        private IDisposableLogger logger;

        /// <summary>
        /// Entry point. It stores the document and action id, builds a logger that writes debug
        /// output to the console and information-level messages to the document's import report,
        /// then resets the per-import state. It reads the file into a fresh database and returns
        /// the result of ImportFromDatabase. The database is disposed in the finally block whether
        /// the import succeeds or throws. Exceptions from reading the file are not caught here.
        /// </summary>
        public IOutputArgs ReadDwgDocument(
           string inFileName,
           ICadDocument inCadDoc,
           DwgImportOptions importOptions,
           int inActionId)
        {
            cadDoc = inCadDoc;
            importActionId = inActionId;
            using (logger = new TranslationLoggerBuilder()
                .Console(LogLevel.Debug)
                .Report(LogLevel.Information, inCadDoc.GetOrCreateImportExportReport(inActionId))
                .Build())
            {
                // Clearing these lets one importer be reused. Without it, layer names from an
                // earlier file would match old parts, and new meshes would be appended to their
                // stale meshes.
                partMeshes.Clear();
                newParts.Clear();

                RuntimeSystem.Initialize(new DwgHost(), 1033);
                // An empty database with no default drawing; ReadDwgFile fills it.
                Database database = new Database(false, true);

                try
                {
                    database.ReadDwgFile(inFileName, FileOpenMode.OpenForReadAndAllShare, false, null);
                    // CloseInput(true) loads the whole file before closing it. Setting the working
                    // database means calls that take database defaults, such as
                    // SetDatabaseDefaults in ProcessSolidEntityAsMeshData, draw them from this
                    // drawing.
                    database.CloseInput(true);
                    HostApplicationServices.WorkingDatabase = database;

                    return ImportFromDatabase(database, importOptions);
                }
                finally
                {
                    database.Dispose();
                }
            }
        }

        /// <summary>
        /// Walks model space inside one transaction that stays open for the whole traversal, nested
        /// blocks included. Failed records are counted and their messages merged, and the totals
        /// decide the outcome. With 10 records and 3 failures, meshes are resolved and " 7 items
        /// were imported." is appended to the merged errors. When every record fails, Success
        /// becomes false. A block reference with one failing child adds 2 records and 2 failures,
        /// because the child and the reference's composite status each count once.
        /// </summary>
        private IOutputArgs ImportFromDatabase(Database database, DwgImportOptions importOptions)
        {
            // Starts out successful. Merging per-item errors does not clear Success; only the
            // empty-file and all-failed branches below set it to false.
            IOutputArgs status = CoreOutputArgs.Succeed();
            // The header unit is applied first, so Undefined units met later can fall back to it.
            SetLengthUnits(database.Insunits);

            TransactionManager tm = database.TransactionManager;
            Transaction myT = tm.StartTransaction();
            using (myT)
            {
                // BuildNewPartInstance adds every instance to the root assembly, so it has to
                // exist before the traversal starts.
                if (cadDoc.GetProduct().RootAssembly == null)
                {
                    cadDoc.GetProduct().CreateRootAssembly();
                }

                BlockTable bt = (BlockTable)tm.GetObject(database.BlockTableId, OpenMode.ForRead, false);
                BlockTableRecord btr = (BlockTableRecord)tm.GetObject(
                   bt[BlockTableRecord.ModelSpace],
                   OpenMode.ForRead, false);

                BlockTableRecordEnumerator enumerator = btr.GetEnumerator();
                globalRecordCount = 0;
                globalFailCount = 0;

                while (enumerator.MoveNext())
                {
                    globalRecordCount++;
                    // The model-space unit overrides the header unit; a block reference gives back
                    // the unit it found when it finishes.
                    SetLengthUnits(btr.Units);
                    DBObject dbObject = enumerator.Current.GetObject(OpenMode.ForRead, false);

                    IOutputArgs objectStatus = ProcessObject(
                        database,
                        tm,
                        dbObject,
                        myT,
                        new Matrix4x4());
                    if (!objectStatus.Success)
                    {
                        globalFailCount++;
                        MergeErrorMessages(ref status, objectStatus);
                    }
                }

                // There are three outcomes: nothing was read, at least one record succeeded, or
                // every record failed.
                if (globalRecordCount == 0)
                {
                    status.Success = false;
                    status.ErrorMessage = "Database was empty, nothing to import";
                }
                else if (globalRecordCount > globalFailCount)
                {
                    //
                    // Resolve all meshes into parts
                    //
                    ResolveAllPartMeshes(cadDoc, importOptions);

                    cadDoc.GetProduct().RebuildOccurrenceTree();

                    // Appended after any merged error lines, each of which ends in a newline.
                    status.ErrorMessage += (globalRecordCount - globalFailCount) + " items were imported.";
                    if (globalFailCount > 0)
                    {
                        logger.Log(LogLevel.Error, status.ErrorMessage);
                    }
                }
                else
                {
                    status.Success = false;
                    // With one record this reads "All items in this file failed to import."; with
                    // five records it reads "All 5 items in this file failed to import."
                    status.ErrorMessage += "All " + (globalRecordCount > 1 ? globalRecordCount + " " : "") + "items in this file failed to import.";
                }
            }

            return status;
        }

        /// <summary>
        /// An entity on layer "0" inside a block reference takes the reference's colour. Otherwise
        /// the colour comes from the entity's layer, looked up by name. The entity's own colour is
        /// not read here; explicit per-entity colours are applied per strip in AddStripToMesh.
        /// </summary>
        private Color4f GetObjectColor(Database database, TransactionManager transactionManager, Entity entity)
        {
            if (entity.Layer == "0" &&
                currentBlockReferenceColor != null)
            {
                return currentBlockReferenceColor;
            }
            else
            {
                return AutoCadColors.GetColor(GetLayer(database, transactionManager, entity.Layer).Color);
            }
        }

        /// <summary>
        /// Dispatches one database object by type, and the first matching type test wins. Handled
        /// types return success even when their own handler caught and logged an error. BRep
        /// solids, bodies and regions fail with a fixed message, and any other type fails with a
        /// message naming its runtime type. Exceptions thrown by the face, polyface and SubD
        /// handlers are not caught, so they leave the whole import.
        /// </summary>
        private IOutputArgs ProcessObject(Database database,
            TransactionManager transactionManager,
            DBObject dbObject,
            Transaction transaction,
            Matrix4x4 matrix)
        {
            if (dbObject is PolyFaceMesh polyFaceMesh)
            {
                Color4f partColor = GetObjectColor(database, transactionManager, polyFaceMesh);
                ProcessPolyFaceMesh(polyFaceMesh, transaction, partColor, matrix);
            }
            else if (dbObject is Face face)
            {
                Color4f partColor = GetObjectColor(database, transactionManager, face);
                ProcessFace(face, partColor, matrix);
            }
            else if (dbObject is PolygonMesh polygonMesh)
            {
                Color4f partColor = GetObjectColor(database, transactionManager, polygonMesh);
                ProcessPolygonMesh(polygonMesh, transaction, partColor, matrix);
            }
            else if (dbObject is Surface surface)
            {
                Color4f partColor = GetObjectColor(database, transactionManager, surface);
                ProcessSurface(surface, partColor, matrix);
            }
            else if (dbObject is Circle circle)
            {
                Color4f partColor = GetObjectColor(database, transactionManager, circle);
                ProcessCircle(circle, partColor, matrix);
            }
            else if (dbObject is Arc arc)
            {
                Color4f partColor = GetObjectColor(database, transactionManager, arc);
                ProcessArc(arc, partColor, matrix);
            }
            else if (dbObject is Solid3d)
            {
                // Rejected outright, so these records count toward globalFailCount.
                return CoreOutputArgs.Fail("ACW|ACS currently does not handle BRep-solids");
            }
            else if (dbObject is Body)
            {
                return CoreOutputArgs.Fail("ACW|ACS currently does not handle BRep-bodies");
            }
            else if (dbObject is Region)
            {
                return CoreOutputArgs.Fail("ACW|ACS currently does not handle Regions");
            }
            else if (dbObject is SubDMesh subDMesh)
            {
                Color4f partColor = GetObjectColor(database, transactionManager, subDMesh);
                ProcessSubDMesh(subDMesh, partColor, matrix);
            }
            else if (dbObject is BlockReference blockReference)
            {
                // A reference on layer "0" inside another takes the outer reference's colour and
                // layer, as entities on layer "0" do.
                Color4f color = GetObjectColor(database, transactionManager, blockReference);
                // A nested block reference overwrites the outer reference's colour, layer and unit,
                // and gives them back when it finishes, for the siblings that follow it.
                Color4f? outerBlockReferenceColor = currentBlockReferenceColor;
                string outerBlockReferenceLayer = currentBlockReferenceLayer;
                ELengthUnit outerLengthUnits = dwgLengthUnits;
                currentBlockReferenceColor = color;
                // Example: an outer reference on "Walls" holding an inner reference on "0" leaves
                // the layer as "Walls", so entities on "0" inside the inner block go to the
                // "Walls" part.
                currentBlockReferenceLayer = blockReference.Layer == "0" && outerBlockReferenceLayer != null ? outerBlockReferenceLayer : blockReference.Layer;

                BlockTableRecord blockTableRecord = (BlockTableRecord)blockReference.BlockTableRecord.GetObject(OpenMode.ForRead);
                BlockTableRecordEnumerator enumerator = blockTableRecord.GetEnumerator();
                // The block transform is applied first and the parent matrix second, so nested
                // references stack their transforms outward. Its translation is in the parent's
                // unit, so it is taken before the block's own unit is set.
                Matrix4x4 blockMatrix = GetTransform(blockReference.BlockTransform).Multiply(matrix);
                SetLengthUnits(blockTableRecord.Units);

                // The composite fails as soon as one child fails, and it carries the merged
                // messages of all failing children. The caller then counts the reference itself as
                // one more failure.
                IOutputArgs composite = CoreOutputArgs.Succeed();

                while (enumerator.MoveNext())
                {
                    globalRecordCount++;
                    DBObject innerObject = enumerator.Current.GetObject(OpenMode.ForRead, false);

                    IOutputArgs objectStatus = ProcessObject(
                        database,
                        transactionManager,
                        innerObject,
                        transaction,
                        blockMatrix);
                    if (!objectStatus.Success)
                    {
                        globalFailCount++;
                        composite.Success = false;
                        MergeErrorMessages(ref composite, objectStatus);
                    }
                }

                // Restored in reverse of the save above, so the siblings that follow see the outer
                // context again.
                currentBlockReferenceColor = outerBlockReferenceColor;
                currentBlockReferenceLayer = outerBlockReferenceLayer;
                dwgLengthUnits = outerLengthUnits;
                return composite;
            }
            else
            {
                return CoreOutputArgs.Fail("ACW|ACS does not handle " + dbObject.GetRXClass().GetRuntimeType() + " objects");
            }

            // Reached only by the handled types above; every other branch has already returned.
            return CoreOutputArgs.Succeed();
        }

        /// <summary>
        /// Splits the item's message into lines and appends each line that the status text does not
        /// already contain, ending it with a newline. Example: merging "A\nB" into an empty status
        /// gives "A\nB\n", and merging the same item again adds nothing. An empty line is always
        /// contained and is therefore skipped. A line that is a substring of earlier text is also
        /// dropped.
        /// </summary>
        private void MergeErrorMessages(ref IOutputArgs status, IOutputArgs itemStatus)
        {
            var messages = itemStatus.ErrorMessage.Split('\n');
            foreach (var message in messages)
            {
                if (!status.ErrorMessage.Contains(message))
                {
                    status.ErrorMessage += message + "\n";
                }
            }
        }

        /// <summary>
        /// Meshes any entity the faceter accepts. The facet data is copied into a temporary
        /// SubDMesh at smoothing level 1, then converted in the same way as a SubD entity. Every
        /// exception is logged and swallowed, so the caller still reports success for the entity.
        /// </summary>
        private void ProcessSolidEntityAsMeshData(Entity solidEntity, Color4f partColor, Matrix4x4 matrix)
        {
            try
            {
                MeshFaceterData mfd = new MeshFaceterData
                {
                    FaceterMeshType = 2,
                    FaceterDevNormal = 8.0
                };

                MeshDataCollection mdc = SubDMesh.GetObjectMesh(solidEntity, mfd);
                SubDMesh localMesh = new();
                // Uses the working database set in ReadDwgDocument.
                localMesh.SetDatabaseDefaults();
                // Copying the colour lets AddStripToMesh see the source entity's colour method
                // instead of the default.
                localMesh.Color = solidEntity.Color;
                localMesh.SetSubDMesh(mdc.VertexArray, mdc.FaceArray, 1);

                ICadPart part = FindOrMakePart(solidEntity.Layer, partColor);
                // The presence check has to come before AddMeshToPart, because after adding, the
                // key is always present and no instance would be created.
                bool appendToExistingPart = partMeshes.ContainsKey(part.Id);
                PartMesh newMesh = BuildMeshFromSubDMesh(localMesh, matrix);

                AddMeshToPart(part, newMesh, appendToExistingPart);
                if (!appendToExistingPart)
                {
                    BuildNewPartInstance(solidEntity.Layer, cadDoc, part);
                }
                localMesh.Dispose();
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.Error, solidEntity?.ToString() + " ProcessSolidEntityAsMeshData exception " + ex?.ToString());
            }
        }

        /// <summary>
        /// This follows the same pattern as the face, polygon and polyface handlers. It finds or
        /// creates the layer's part, adds the mesh to whatever was already gathered for that part,
        /// and creates an instance only for the part's first mesh. The result is one instance per
        /// layer part.
        /// </summary>
        private void ProcessSubDMesh(SubDMesh subDmesh, Color4f color, Matrix4x4 matrix)
        {
            ICadPart part = FindOrMakePart(subDmesh.Layer, color);
            bool appendToExistingPart = partMeshes.ContainsKey(part.Id);

            PartMesh newMesh = BuildMeshFromSubDMesh(subDmesh, matrix);
            AddMeshToPart(part, newMesh, appendToExistingPart);
            if (!appendToExistingPart)
            {
                BuildNewPartInstance(subDmesh.Layer, cadDoc, part);
            }
        }

        /// <summary>
        /// Positions are shared, one per SubD vertex, and both index maps are the identity.
        /// FaceArray holds a vertex count followed by that many indices. For example, [3,0,1,2,
        /// 4,2,3,4,5] is a triangle followed by a quad. For the quad, map4 puts 2,3,5,4 into the
        /// strip. Faces with other vertex counts are skipped.
        /// </summary>
        private PartMesh BuildMeshFromSubDMesh(SubDMesh subDmesh, Matrix4x4 matrix)
        {
            PartMesh newMesh = new PartMesh();

            int vertexCount = 0;
            foreach (Point3d vertex in subDmesh.Vertices)
            {
                Coords3f myVertex = NewCoord3fPosition(matrix, vertex);
                newMesh.PositionList.Add(myVertex);
                newMesh.Vertex2PositionMap.Add(vertexCount);
                newMesh.Vertex2NormalMap.Add(vertexCount);
                newMesh.NormalList.Add(new Coords3f(1, 0, 0)); // we cannot wait, will recompute normals once the mesh is complete
                vertexCount++;
            }

            int[] faces = subDmesh.FaceArray.ToArray();
            // i first steps past the count, then steps past the indices, so parsing stays aligned
            // even for skipped faces.
            for (int i = 0; i < faces.Length; /* incremented at end of loop */)
            {
                int numVerts = faces[i++];
                if (numVerts == 3 || numVerts == 4)
                {
                    // assumes a convex face
                    // Tristrip data is not really accurate, vertexList not used hereafter
                    TriStrip strip = new TriStrip();

                    // Reorders a quad loop a,b,c,d into strip order a,b,d,c, so the strip's
                    // triangles (a,b,d) and (b,d,c) cover the quad.
                    int[] map4 = { 0, 1, 3, 2 }; // planar quad
                    int[] map3 = { 0, 1, 2 };    // triangle
                    int[] map = numVerts == 4 ? map4 : map3;
                    for (int vert = 0; vert < numVerts; vert++)
                    {
                        strip.vertexList.Add(faces[i + map[vert]]);
                    }
                    // compute and set normal
                    Coords3f normal = GetPlaneNormal(
                        newMesh.PositionList[faces[i + map[0]]],
                        newMesh.PositionList[faces[i + map[1]]],
                        newMesh.PositionList[faces[i + map[2]]]);
                    // Each vertex of the face gets the face's flat normal. A vertex shared by
                    // several faces keeps the normal of the last face processed.
                    for (int vert = 0; vert < numVerts; vert++)
                    {
                        newMesh.NormalList[faces[i + vert]] = normal;
                    }
                    AddStripToMesh(subDmesh, strip, newMesh);
                }
                else
                {
                    logger.Log(LogLevel.Warning, i + " Unexpected numVerts " + numVerts);
                }
                i += numVerts;
            }

            return newMesh;
        }

        /// <summary>
        /// Copies the block transform's axes into the upper 3×3 part as rows and its origin into
        /// the fourth row, converting the origin to metres with the current unit. The axes carry no
        /// unit and are not scaled. Example: an origin of (100,0,0) in millimetres gives M41 = 0.1.
        /// </summary>
        private Matrix4x4 GetTransform(Matrix3d matrix3d)
        {
            Matrix4x4 transform = new Matrix4x4
            {
                M11 = matrix3d.CoordinateSystem3d.Xaxis.X,
                M12 = matrix3d.CoordinateSystem3d.Xaxis.Y,
                M13 = matrix3d.CoordinateSystem3d.Xaxis.Z,

                M21 = matrix3d.CoordinateSystem3d.Yaxis.X,
                M22 = matrix3d.CoordinateSystem3d.Yaxis.Y,
                M23 = matrix3d.CoordinateSystem3d.Yaxis.Z,

                M31 = matrix3d.CoordinateSystem3d.Zaxis.X,
                M32 = matrix3d.CoordinateSystem3d.Zaxis.Y,
                M33 = matrix3d.CoordinateSystem3d.Zaxis.Z
            };

            double metric = MeasuresAndUnits.ConversionFactor(dwgLengthUnits, ELengthUnit.Meter);
            transform.M41 = matrix3d.CoordinateSystem3d.Origin.X * metric;
            transform.M42 = matrix3d.CoordinateSystem3d.Origin.Y * metric;
            transform.M43 = matrix3d.CoordinateSystem3d.Origin.Z * metric;
            return transform;
        }

        /// <summary>
        /// Maps a drawing unit onto the importer's unit. Undefined keeps the current unit and falls
        /// back to inches only while no unit is set, so a block with Undefined units inside a file
        /// in feet stays in feet. Any other unit not listed is treated as metres.
        /// </summary>
        private void SetLengthUnits(UnitsValue unitsValue)
        {
            switch (unitsValue)
            {
                case UnitsValue.Undefined:
                    if (dwgLengthUnits == ELengthUnit.None)
                    {
                        dwgLengthUnits = ELengthUnit.Inch;
                    }
                    break;
                case UnitsValue.Inches:
                    dwgLengthUnits = ELengthUnit.Inch;
                    break;
                case UnitsValue.Feet:
                    dwgLengthUnits = ELengthUnit.Foot;
                    break;
                case UnitsValue.Miles:
                    dwgLengthUnits = ELengthUnit.Mile;
                    break;
                case UnitsValue.Millimeters:
                    dwgLengthUnits = ELengthUnit.Millimeter;
                    break;
                case UnitsValue.Meters:
                    dwgLengthUnits = ELengthUnit.Meter;
                    break;
                case UnitsValue.MicroInches:
                    dwgLengthUnits = ELengthUnit.MicroInch;
                    break;
                default:
                    dwgLengthUnits = ELengthUnit.Meter;
                    break;
            }
        }

        /// <summary>
        /// Same find-part, add-mesh, create-first-instance pattern as ProcessSubDMesh.
        /// </summary>
        private void ProcessFace(Face face, Color4f color, Matrix4x4 transform)
        {
            ICadPart part = FindOrMakePart(face.Layer, color);
            bool appendToExistingPart = partMeshes.ContainsKey(part.Id);

            PartMesh newMesh = BuildMeshFromFace(face, transform);
            AddMeshToPart(part, newMesh, appendToExistingPart);
            if (!appendToExistingPart)
            {
                BuildNewPartInstance(face.Layer, cadDoc, part);
            }
        }

        /// <summary>
        /// The part is found or made before the try block. If building the mesh throws, the part
        /// can exist without an entry in partMeshes, and ResolveAllPartMeshes then skips it. The
        /// exception is logged, and the entity still reports success.
        /// </summary>
        private void ProcessPolygonMesh(PolygonMesh polygonMesh, Transaction transaction, Color4f partColor, Matrix4x4 transform)
        {
            ICadPart part = FindOrMakePart(polygonMesh.Layer, partColor);
            bool appendToExistingPart = partMeshes.ContainsKey(part.Id);

            try
            {
                PartMesh newMesh = BuildMeshFromPolyMesh(polygonMesh, transaction, transform);
                AddMeshToPart(part, newMesh, appendToExistingPart);
                if (!appendToExistingPart)
                {
                    BuildNewPartInstance(polygonMesh.Layer, cadDoc, part);
                }
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.Error, ex.ToString());
            }
        }

        private void ProcessCircle(Circle circle, Color4f partColor, Matrix4x4 transform)
        {
            // Only circles with a thickness, that is extruded circles, produce geometry. Flat
            // circles are logged at debug level and still count as imported.
            if (Math.Abs(circle.Thickness) > 1.0e-6)
            {
                try
                {
                    AddBrepFromThickenedEntity(circle, partColor, transform);
                }
                catch (Exception ex)
                {
                    logger.Log(LogLevel.Error, "ProcessCircle " + ex.ToString());
                }
            }
            else
            {
                logger.Log(LogLevel.Debug, "Skipped non-thickened circle " + circle);
            }
        }

        private void ProcessArc(Arc arc, Color4f partColor, Matrix4x4 transform)
        {
            // Uses the same thickness rule as ProcessCircle.
            if (Math.Abs(arc.Thickness) > 1.0e-6)
            {
                try
                {
                    AddBrepFromThickenedEntity(arc, partColor, transform);
                }
                catch (Exception ex)
                {
                    logger.Log(LogLevel.Error, "ProcessArc " + ex.ToString());
                }
            }
            else
            {
                logger.Log(LogLevel.Debug, "Skipped non-thickened arc " + arc);
            }
        }

        private void AddBrepFromThickenedEntity(Entity thickenedEntity, Color4f partColor, Matrix4x4 transform)
        {
            Surface boundaryRep = Surface.CreateFrom(thickenedEntity);
            logger.Log(LogLevel.Debug, "Thickened entity " + thickenedEntity.Layer + " type " + thickenedEntity);
            // The entity itself is faceted, and that call swallows its own exceptions. An
            // exception from creating the surface reaches the caller's catch instead.
            ProcessSolidEntityAsMeshData(thickenedEntity, partColor, transform);
        }

        private void ProcessSurface(Surface surface, Color4f partColor, Matrix4x4 transform)
        {
            // Surfaces go through the same facet-and-convert path as thickened curves.
            ProcessSolidEntityAsMeshData(surface, partColor, transform);
        }

        /// <summary>
        /// Builds one quad per grid cell, each with four unshared vertices and a flat normal. A
        /// simple mesh uses its MSize×NSize grid. A smoothed mesh uses its surface densities, and
        /// sizeBias skips the first MSize×NSize entries of the vertex list, so the grid is read
        /// from the vertices after them. Example: a simple 3×4 mesh gives 2×3 = 6 quads, and cell
        /// (1,2) has basicIndex 6 and uses vertices 6, 7, 11 and 10.
        /// </summary>
        private PartMesh BuildMeshFromPolyMesh(PolygonMesh polygonMesh, Transaction transaction, Matrix4x4 transform)
        {
            PartMesh newMesh = new PartMesh();
            int MSize;
            int NSize;
            int sizeBias;

            if (polygonMesh.PolyMeshType == PolyMeshType.SimpleMesh)
            {
                MSize = polygonMesh.MSize;
                NSize = polygonMesh.NSize;
                sizeBias = 0;
            }
            else
            {
                MSize = polygonMesh.MSurfaceDensity;
                NSize = polygonMesh.NSurfaceDensity;
                sizeBias = polygonMesh.MSize * polygonMesh.NSize;
            }

            List<Coords3f> vertList = new List<Coords3f>();

            foreach (ObjectId id in polygonMesh)
            {
                // Enumerating the PolygonMesh returns its
                // PolygonMeshVertices, including the faces
                if (transaction.GetObject(id, OpenMode.ForRead) is Entity entity && entity is PolygonMeshVertex vertex)
                {
                    Coords3f coord3f = NewCoord3fPosition(transform, (float)vertex.Position.X, (float)vertex.Position.Y, (float)vertex.Position.Z);
                    vertList.Add(coord3f);
                    continue;
                }
                else
                {
                    // Any child that is not a vertex aborts the mesh; ProcessPolygonMesh catches
                    // and logs the exception.
                    throw new Exception("Not PolygonMeshVertex");
                }
            }

            int positionIndex = 0;
            int normalIndex = 0;
            int vertListIndex = 0;
            for (int i = 0; i < MSize - 1; i++)
            {
                for (int j = 0; j < NSize - 1; j++)
                {
                    TriStrip strip = new TriStrip();
                    int basicIndex = i * NSize + j + sizeBias;

                    // Anticlockwise order of points
                    Coords3f[] points = new Coords3f[4]
                    {
                        vertList[basicIndex],
                        vertList[basicIndex + 1],
                        vertList[basicIndex + NSize + 1],
                        vertList[basicIndex + NSize]
                    };

                    // Computed from three corners in loop order, so a non-planar quad gets the
                    // normal of its first triangle.
                    Coords3f normal = GetPlaneNormal(points[0], points[1], points[2]);

                    // transform to clockwise order of indices
                    int[] POINT_TRANSFORM = { 0, 1, 3, 2 };
                    // Indices run sequentially over fresh positions, so vertices are never shared
                    // between quads. Reordering with POINT_TRANSFORM puts the corners in strip
                    // order.
                    for (int m = 0; m < 4; m++) // for each point in a face
                    {
                        strip.vertexList.Add(vertListIndex++);
                        newMesh.PositionList.Add(points[POINT_TRANSFORM[m]]);
                        newMesh.Vertex2PositionMap.Add(positionIndex++);
                        newMesh.NormalList.Add(normal);
                        newMesh.Vertex2NormalMap.Add(normalIndex++);
                    }
                    AddStripToMesh(polygonMesh, strip, newMesh);
                }
            }
            return newMesh;
        }

        /// <summary>
        /// Groups strips by colour. A strip from a ByLayer entity goes into a face that has no
        /// colour attribute. A strip with an explicit colour goes into a face whose colour is
        /// equal. When no face matches, a new face is created for it. For polyface meshes the
        /// entity passed in is the face record, so colours are applied per face.
        /// </summary>
        private static void AddStripToMesh(Entity acEntity, TriStrip triStrip, PartMesh newMesh)
        {
            //
            // Process the Faces color attributes
            //
            bool hasColorAttribute = false;
            Color4f stripColor = Color4f.DefaultColor;
            if (acEntity.Color.ColorMethod != ColorMethod.ByLayer)
            {
                // AutoCAD :  if the entity  color method is not ByLayer then the color is ByBlock or ByEntity, we will use explicit color
                hasColorAttribute = true;
                stripColor = AutoCadColors.GetColor(acEntity.Color);
            }

            bool faceOrStripFound = false;
            // visit all TriStripFaces and add the strip data to the correspondent TriStripFace
            foreach (TriStripFace face in newMesh.TriStripFaceList)
            {
                // The strip is added to every face that matches, not only the first one.
                if (!face.HasColorAttribute && !hasColorAttribute)
                {
                    face.StripData.Add(triStrip);
                    faceOrStripFound = true;
                }
                else if (face.HasColorAttribute && hasColorAttribute && face.Color.Equals(stripColor))
                {
                    face.StripData.Add(triStrip);
                    faceOrStripFound = true;
                }
            }

            // Did not find any strip with the same attribute, so we need to add a new TriStripFace into the model
            if (!faceOrStripFound)
            {
                TriStripFace triFace = new TriStripFace
                {
                    HasColorAttribute = hasColorAttribute,
                    Color = stripColor
                };
                triFace.StripData.Add(triStrip);
                newMesh.AddFace(triFace);
            }
        }

        /// <summary>
        /// A 3D face always stores four corners, and it is treated as a triangle when the third and
        /// fourth coincide. IsSamePoint compares these corners in drawing units, before any
        /// scaling. Positions here are unshared, one per corner, and all corners get the same flat
        /// normal.
        /// </summary>
        private PartMesh BuildMeshFromFace(Face face, Matrix4x4 transform)
        {
            PartMesh newMesh = new PartMesh();

            // ACIS meshes might be 3 or 4 vertex polygons.
            bool threePoints = IsSamePoint(face.GetVertexAt(2), face.GetVertexAt(3));

            int numVerts = threePoints ? 3 : 4;

            int vertexCount = 0;
            for (short i = 0; i < numVerts; i++)
            {
                Coords3f myVertex = NewCoord3fPosition(transform, (float)face.GetVertexAt(i).X, (float)face.GetVertexAt(i).Y, (float)face.GetVertexAt(i).Z);
                newMesh.PositionList.Add(myVertex);
                newMesh.Vertex2PositionMap.Add(vertexCount);
                newMesh.Vertex2NormalMap.Add(vertexCount);
                // Placeholder only; it is overwritten with the face normal below.
                newMesh.NormalList.Add(new Coords3f());
                vertexCount++;
            }

            // Strips are not really accurate, vertexList not used hereafter
            TriStrip strip = new TriStrip();

            int[] map4 = { 0, 1, 3, 2 };
            int[] map3 = { 0, 1, 2 };
            // process the TriStrip vertex data
            int[] map = numVerts == 4 ? map4 : map3;

            for (int vert = 0; vert < numVerts; vert++)
            {
                strip.vertexList.Add(map[vert]);
            }

            // compute and set normal
            Coords3f normal = GetPlaneNormal(
                newMesh.PositionList[map[0]],
                newMesh.PositionList[map[1]],
                newMesh.PositionList[map[2]]);
            for (int vert = 0; vert < numVerts; vert++)
            {
                newMesh.NormalList[vert] = normal;
            }

            AddStripToMesh(face, strip, newMesh);
            return newMesh;
        }

        /// <summary>
        /// Scales the point to metres first and then applies the transform, which matches
        /// GetTransform storing its translation in metres. Example: (10,0,0) in inches becomes
        /// (0.254,0,0) before the transform. Coordinates are narrowed to float before scaling.
        /// </summary>
        private Coords3f NewCoord3fPosition(Matrix4x4 transform, float xx, float yy, float zz)
        {
            float lengthConversionFactor = (float)MeasuresAndUnits.ConversionFactor(dwgLengthUnits, ELengthUnit.Meter);
            Vector3d v = transform.TransformPosition(new Vector3d(lengthConversionFactor * xx, lengthConversionFactor * yy, lengthConversionFactor * zz));
            return new Coords3f((float)v.X, (float)v.Y, (float)v.Z);
        }

        private Coords3f NewCoord3fPosition(Matrix4x4 transform, Point3d acPt)
        {
            return NewCoord3fPosition(transform, (float)acPt.X, (float)acPt.Y, (float)acPt.Z);
        }

        /// <summary>
        /// Squared distance below 1e-10, which means the points lie within 1e-5 drawing units of
        /// each other.
        /// </summary>
        private static bool IsSamePoint(Point3d p1, Point3d p2)
        {
            return (p2.X - p1.X) * (p2.X - p1.X) +
                (p2.Y - p1.Y) * (p2.Y - p1.Y) +
                (p2.Z - p1.Z) * (p2.Z - p1.Z) < 1.0E-10;
        }

        /// <summary>
        /// Looks the layer up by name through the transaction manager on every call; nothing is
        /// cached.
        /// </summary>
        private static LayerTableRecord GetLayer(Database database, TransactionManager transactionManager, string layerName)
        {
            LayerTable layerTable = (LayerTable)transactionManager.GetObject(database.LayerTableId, OpenMode.ForRead, false, false);
            return (LayerTableRecord)layerTable[layerName].GetObject(OpenMode.ForRead);
        }

        /// <summary>
        /// Same find-part, add-mesh, create-first-instance pattern as ProcessSubDMesh.
        /// </summary>
        private void ProcessPolyFaceMesh(PolyFaceMesh polyFaceMesh, Transaction transaction, Color4f color, Matrix4x4 transform)
        {
            ICadPart part = FindOrMakePart(polyFaceMesh.Layer, color);
            bool appendToExistingPart = partMeshes.ContainsKey(part.Id);

            PartMesh newMesh = BuildMeshFromPolyFaceMesh(polyFaceMesh, transaction, transform);
            AddMeshToPart(part, newMesh, appendToExistingPart);
            if (!appendToExistingPart)
            {
                BuildNewPartInstance(polyFaceMesh.Layer, cadDoc, part);
            }
        }

        /// <summary>
        /// Applies the same layer-"0" rule as FindOrMakePart, so the instance name matches the part
        /// name. The geometry already carries every block transform, so the instance gets a freshly
        /// constructed matrix.
        /// </summary>
        private void BuildNewPartInstance(string instanceName, ICadDocument cadDoc, ICadPart newPart)
        {
            if (instanceName == "0" && currentBlockReferenceLayer != null)
            {
                instanceName = currentBlockReferenceLayer;
            }

            // By default create instance.
            ICadInstance newInstance = cadDoc.GetProduct().CreateCadInstance();
            newInstance.SetTransform(new Matrix4x4());
            newInstance.Name = newInstance.PublishedName = instanceName;
            // now reference the part from this instance
            newInstance.ReferencedEntity = newPart;
            newInstance.ActionId = importActionId;

            cadDoc.GetProduct().RootAssembly.AddInstance(newInstance);
        }

        // Convert the part-meshes into parts: this happenns after all the geom is traversed
        private void ResolveAllPartMeshes(ICadDocument cadDoc, DwgImportOptions importOptions)
        {
            // Iterates every part in the product, but only parts with gathered meshes are touched,
            // so parts the document already had are left alone. With RepairMeshData set, vertices
            // are welded with a 1e-6 tolerance, and since positions are in metres that is one
            // micrometre. Each part gets the next static id, a bounding box taken from the mesh,
            // and rebuilt signatures.
            foreach (ICadPart part in cadDoc.GetProduct().Parts)
            {
                if (partMeshes.ContainsKey(part.Id))
                {
                    PartMesh partMesh = importOptions.RepairMeshData ? partMeshes[part.Id].WeldVertices(1.0e-6) : partMeshes[part.Id];
                    MeshControls meshControls = new MeshControls
                    {
                        MeshGeneration = EMeshGeneration.Undefined
                    };
                    part.SetMesh(meshControls.MakeProcessKey(1.0e10),
                            partMesh, meshControls, s_IdGenerator++, true, 0);
                    part.BBox.Set(partMesh.GetBBox());
                    part.BuildVizSignatures();
                }
            }
        }

        /// <summary>
        /// The caller decides whether to append, based on whether partMeshes already holds the
        /// part, so Add never sees a duplicate key.
        /// </summary>
        private void AddMeshToPart(ICadPart part, PartMesh mesh, bool appendToExistingPart)
        {
            if (appendToExistingPart)
            {
                partMeshes[part.Id].AppendStrips(mesh);
            }
            else
            {
                partMeshes.Add(part.Id, mesh);
            }
        }

        /// <summary>
        /// Parts are keyed by layer name only, and the colour is used only when a part is created.
        /// Example: a red entity and then a blue one on "Pipes" give a single part whose default
        /// colour is red.
        /// </summary>
        private ICadPart FindOrMakePart(string layerName, Color4f color)
        {
            if (layerName == "0" &&
                currentBlockReferenceLayer != null)
            {
                layerName = currentBlockReferenceLayer;
            }
            return FindExistingPartWithSameLayerName(layerName) ?? MakePart(layerName, cadDoc, color);
        }

        private ICadPart FindExistingPartWithSameLayerName(string layerName)
        {
            // Searches only the parts created during this import, not the ones the document
            // already had.
            ICadPart? part = newParts.FirstOrDefault(part => part.Name == layerName);
            return part;
        }

        private ICadPart MakePart(string layerName, ICadDocument cadDoc, Color4f partColor)
        {
            ICadPart part = cadDoc.GetProduct().CreateCadPart();
            newParts.Add(part);

            part.Name = part.PublishedName = layerName;

            part.DefaultColor = partColor;
            part.Layer = layerName;
            part.ActionId = importActionId;

            return part;
        }

        /// <summary>
        /// Enumeration yields the vertices before the face records that refer to them, and this
        /// order is required because faces index into vertList. Face-record indices are 1-based,
        /// and a negative value marks an invisible edge, hence Abs and -1. Example: (1,2,-3,0) is a
        /// triangle built from vertList[0], vertList[1] and vertList[2]. (1,2,3,4) is a quad placed
        /// in strip order 1,2,4,3. Positions are unshared, and each face gets a flat normal.
        /// </summary>
        private PartMesh BuildMeshFromPolyFaceMesh(PolyFaceMesh polyFaceMesh, Transaction transaction, Matrix4x4 transform)
        {
            PartMesh newMesh = new PartMesh();

            int positionIndex = 0;
            int normalIndex = 0;
            int meshIndex = 0;
            List<Coords3f> vertList = new List<Coords3f>();

            foreach (ObjectId id in polyFaceMesh) // id = ObjectId of an object in this collection
            {
                // Enumerating the PolyFaceMesh returns its
                // PolyFaceMeshVertices and FaceRecords
                Entity? ent = transaction.GetObject(id, OpenMode.ForRead) as Entity;
                if (ent is PolyFaceMeshVertex vertex)
                {
                    Coords3f myVertex = NewCoord3fPosition(transform, (float)vertex.Position.X, (float)vertex.Position.Y, (float)vertex.Position.Z);
                    vertList.Add(myVertex);
                    continue;
                }
                else if (ent is FaceRecord faceRecord)
                {
                    List<short> vertexIndex = new List<short>(4);
                    // There are 4 fixed points in a face record.
                    for (short i = 0; i < 4; i++)
                    {
                        vertexIndex.Add(Math.Abs(faceRecord.GetVertexAt(i)));
                    }

                    int[] map4 = { 0, 1, 3, 2 };
                    int[] map3 = { 0, 1, 2 };
                    // A zero fourth index marks a triangle.
                    int[] map = vertexIndex[3] == 0 ? map3 : map4;
                    int numVerts = map.Length;
                    Coords3f normal = numVerts == 3 ? GetPlaneNormal(vertList[vertexIndex[map[0]] - 1],
                            vertList[vertexIndex[map[1]] - 1], vertList[vertexIndex[map[2]] - 1]) :
                            GetQuadNormal(vertList[vertexIndex[map[0]] - 1],
                            vertList[vertexIndex[map[1]] - 1], vertList[vertexIndex[map[2]] - 1], vertList[vertexIndex[map[3]] - 1]);

                    TriStrip strip = new TriStrip();
                    for (int vert = 0; vert < numVerts; vert++)
                    {
                        strip.vertexList.Add(meshIndex++);
                        newMesh.PositionList.Add(vertList[vertexIndex[map[vert]] - 1]);
                        newMesh.Vertex2PositionMap.Add(positionIndex++);
                        newMesh.NormalList.Add(normal);
                        newMesh.Vertex2NormalMap.Add(normalIndex++);
                    }
                    AddStripToMesh(faceRecord, strip, newMesh);
                }
            }
            return newMesh;
        }

        /// <summary>
        /// If the first triangle is degenerate, for example when p1 equals p2, the normal is taken
        /// from the opposite triangle p4,p3,p2 instead.
        /// </summary>
        private static Coords3f GetQuadNormal(Coords3f p1, Coords3f p2, Coords3f p3, Coords3f p4)
        {
            Coords3f normal = GetPlaneNormal(p1, p2, p3);
            if (Vector3f.Length(normal) < 1.0E-10)
            {
                normal = GetPlaneNormal(p4, p3, p2);
            };
            return normal;
        }

        /// <summary>
        /// Cross product of the two edges from p1, scaled to unit length. Example: (0,0,0),
        /// (1,0,0), (0,1,0) gives (0,0,1), so counter-clockwise points give a normal toward the
        /// viewer. When the length is below 1e-10, the near-zero vector is returned unscaled.
        /// </summary>
        private static Coords3f GetPlaneNormal(Coords3f p1, Coords3f p2, Coords3f p3)
        {
            Coords3f v1 = Vector3f.Minus(p2, p1);
            Coords3f v2 = Vector3f.Minus(p3, p1);
            Coords3f normal = Vector3f.Cross(v1, v2);
            float length = Vector3f.Length(normal);
            if (length < 1.0E-10)
            {
                return normal;
            }
            else
            {
                normal = Vector3f.Scale(normal, 1.0f / length);
                return normal;
            }
        }
    }
}
