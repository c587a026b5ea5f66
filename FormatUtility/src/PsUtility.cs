/*
 * Copies names, placements and geometry between kernel objects and CAD document objects in both
 * directions, and builds the meshes, per-face records and part-level geometric signatures that
 * imported parts carry. On import, TransferPartGeometry names the part, fills mesh controls from
 * the options and tessellates through BuildTessellation. It can also store B-rep data and build
 * one face record per mesh face, then condenses the faces into a single part signature in
 * BuildPartSignature. The export overloads take ExportOptions and write empty names when
 * ConcealNames is set. TidySessionAndQuarantinePart handles a part whose transfer threw, and the
 * session helpers wrap the singleton kernel.
 */
using System;
using System.Globalization;
using System.Linq;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Logging;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Component.Cad.Implementation.FormatUtility
{
    public static class PsUtility
    {
        // -------------------------------------------------------------
        // Transfer attributes Parasolid Kernel pkPart -> CAD part
        // -------------------------------------------------------------
        public static void TransferAssemblyAttributes(
            IKernelAssembly inFromKernelAssembly, ICadAssembly inToCadAssembly)
        {
            // If either argument is null the call does nothing, so the CAD assembly keeps whatever
            // name it had.
            if (inFromKernelAssembly != null && inToCadAssembly != null)
            {
                if (!string.IsNullOrEmpty(inFromKernelAssembly.GetName()))
                {
                    inToCadAssembly.Name = inFromKernelAssembly.GetName();
                    // The published name restarts equal to the imported name; string.Copy hands it
                    // its own string instance with the same text.
                    inToCadAssembly.ResetPublishedName(string.Copy(inToCadAssembly.Name));
                }
                else
                {
                    // A null or empty kernel name becomes the empty string for both names, so
                    // neither is left null after import.
                    inToCadAssembly.Name = "";
                    inToCadAssembly.ResetPublishedName("");
                }
            }
        }

        public static void TransferAssemblyAttributes(
            ICadAssembly inFromCadAssembly, IKernelAssembly inToKernelAssembly, ExportOptions inExportOptions)
        {
            if (inFromCadAssembly != null && inToKernelAssembly != null && inExportOptions != null)
            {
                // The kernel receives the published name, not Name, or an empty string when
                // ConcealNames is set.
                inToKernelAssembly.SetName(
                    inExportOptions.ConcealNames ? "" : inFromCadAssembly.PublishedName);
            }
        }

        public static void TransferInstanceAttributes(
            IKernelInstance inFromKernelInstance, ICadInstance inToCadInstance)
        {
            if (inFromKernelInstance != null && inToCadInstance != null)
            {
                if (!string.IsNullOrEmpty(inFromKernelInstance.GetName()))
                {
                    inToCadInstance.Name = inFromKernelInstance.GetName();
                    inToCadInstance.ResetPublishedName(string.Copy(inToCadInstance.Name));
                }
                else
                {
                    inToCadInstance.Name = "";
                    inToCadInstance.ResetPublishedName("");
                }

                // The placement is copied even when the name was empty, so unnamed instances still
                // keep their position.
                inToCadInstance.SetTransform(inFromKernelInstance.GetPlacement());
            }
        }

        public static void TransferInstanceAttributes(
            ICadInstance inFromCadInstance, IKernelInstance inToKernelInstance, ExportOptions inExportOptions)
        {
            if (inFromCadInstance != null && inToKernelInstance != null && inExportOptions != null)
            {
                inToKernelInstance.SetName(inExportOptions.ConcealNames ? "" : inFromCadInstance.PublishedName);
                inToKernelInstance.SetPlacement(inFromCadInstance.Transform);
            }
        }


        public static void TransferPartGeometry(IKernelPart sourceKernelPart, ICadPart destinationCadPart,
            ImportOptions importOptions)
        {
            // This shorthand stores no B-rep data and keeps face colors in the mesh.
            TransferPartGeometry(sourceKernelPart, destinationCadPart, importOptions, false, false);
        }

        public static void TransferPartGeometry(IKernelPart sourceKernelPart, ICadPart destinationCadPart,
            ImportOptions importOptions, bool saveBrep, bool ignoreMeshFaceColors)
        {
            if (sourceKernelPart != null && destinationCadPart != null)
            {
                if (!string.IsNullOrEmpty(sourceKernelPart.GetName()))
                {
                    destinationCadPart.Name = sourceKernelPart.GetName();
                    destinationCadPart.ResetPublishedName(string.Copy(destinationCadPart.Name));
                }
                else
                {
                    destinationCadPart.Name = "";
                    destinationCadPart.ResetPublishedName("");
                }

                var meshSettings = new MeshControls();

                // With null options the mesh controls keep their MeshControls defaults and the
                // part's default color is left untouched.
                if (importOptions != null)
                {
                    // A default color already on the part wins; the options only fill it when it
                    // is still null.
                    if (destinationCadPart.DefaultColor == null)
                    {
                        destinationCadPart.DefaultColor = GetDefaultPartColor(importOptions);
                    }

                    meshSettings.ChordHeight = importOptions.MeshChordHeightInMm;
                    meshSettings.FacetAngle = importOptions.MeshAngleControl;
                    meshSettings.MaxFacetSize = 0;
                }

                // Set outside the options check, so it applies even when importOptions is null.
                meshSettings.IgnoreFaceColors = ignoreMeshFaceColors;

                PartMesh mesh;

                // Only this branch rebuilds the CAD B-rep faces from the mesh, so without saveBrep
                // the signature below uses the kernel bounding box unless the part's B-rep already
                // holds faces.
                if (saveBrep)
                {
                    int dataLength;
                    var brepData = sourceKernelPart.GetBrepData(out dataLength);

                    destinationCadPart.SetBrepData(brepData, dataLength, "");

                    mesh = BuildTessellation(sourceKernelPart, destinationCadPart, meshSettings);
                    BuildBrepFaces(sourceKernelPart, destinationCadPart, mesh);
                }
                else
                {
                    mesh = BuildTessellation(sourceKernelPart, destinationCadPart, meshSettings);
                }

                // Runs after tessellation because both branches of BuildPartSignature copy the
                // mesh's bounding box into the part.
                BuildPartSignature(mesh, sourceKernelPart, destinationCadPart);
            }
        }


        /// <summary>
        /// Unlike TransferPartGeometry, this leaves the part's name alone, always overwrites the
        /// default color, adds the mesh as a named body and builds the signature from bodies.
        /// </summary>
        public static void TransferPartGeometryToNewBody(
            IKernelPart sourceKernelPart, ICadPart destinationCadPart, string bodyName,
            ImportOptions importOptions)
        {
            if (destinationCadPart != null && sourceKernelPart != null)
            {
                var meshSettings = new MeshControls();

                if (importOptions != null)
                {
                    destinationCadPart.DefaultColor = GetDefaultPartColor(importOptions);
                    meshSettings.ChordHeight = importOptions.MeshChordHeightInMm;
                    meshSettings.FacetAngle = importOptions.MeshAngleControl;
                    meshSettings.MaxFacetSize = 0;
                }

                destinationCadPart.SetMeshControls(meshSettings);
                var jtMesh = new PartMesh();
                uint numFaces = 0;
                bool framed = false;
                sourceKernelPart.Tessellate(meshSettings, ref jtMesh, out numFaces, out framed);
                destinationCadPart.AddNamedBody(jtMesh, bodyName);
                destinationCadPart.BuildPartSignatureFromBodies();
            }
        }


        private static void BuildBrepFaces(IKernelPart sourceKernelPart,
            ICadPart destinationCadPart, PartMesh mesh)
        {
            var brep = destinationCadPart.GetBrep();

            // Existing faces are dropped first so a repeated call does not mix stale face records
            // with new ones; each tri-strip face then yields one record.
            brep.ClearFaces();

            foreach (var face in mesh.TriStripFaceList)
            {
                BuildBrepFace(brep, mesh, face, sourceKernelPart, destinationCadPart);
            }
        }

        private static PartMesh BuildTessellation(IKernelPart sourceKernelPart,
            ICadPart destinationCadPart, MeshControls meshSettings)
        {
            // The mesh is stored under the variant key the part reports at entry.
            var activeVariant = destinationCadPart.ActiveVariantKey;
            destinationCadPart.SetMeshControls(meshSettings);

            var mesh = new PartMesh();
            uint numFaces = 0;
            bool framed = false;
            sourceKernelPart.Tessellate(meshSettings, ref mesh, out numFaces, out framed);

            var key = meshSettings.MakeProcessKey(1e10);
            destinationCadPart.SetMesh(key, mesh, meshSettings, numFaces, framed, activeVariant);
            return mesh;
        }

        /// <summary>
        /// Compares X, then Y, then Z, each with a 1e-6 tolerance, and returns the larger point.
        /// For p1 (1, 0, 0) and p2 (1.0000005, 5, 0) the X values tie within tolerance, Y decides
        /// and p2 is returned; full ties return p2.
        /// </summary>
        private static Vector3d GetMostExtreme(Vector3d p1, Vector3d p2)
        {
            const double eps = 1E-6;
            if (p1.X > p2.X + eps) return p1;
            if (p1.X < p2.X - eps) return p2;
            if (p1.Y > p2.Y + eps) return p1;
            if (p1.Y < p2.Y - eps) return p2;
            return p1.Z > p2.Z + eps ? p1 : p2;
        }

        private static void BuildPartSignature(
            PartMesh mesh, IKernelPart inFromKernelPart, ICadPart inToCadPart)
        {
            var toBrep = inToCadPart.GetBrep();
            if (toBrep != null && toBrep.FaceCount > 0)
            {
                // The first vector sums centroids scaled by face area; the second is a plain,
                // undivided sum of centroids kept as a fallback.
                var weightedAverageFaceCentroid = new Vector3d(0, 0, 0);
                var ave = new Vector3d(0, 0, 0);
                // Seeded with the first face so the fold over all faces always has a starting
                // point.
                var pointOn = inToCadPart.GetBrep().GetFaces().First().GeometricSignature.PointOn;
                double totalArea = 0;
                foreach (var face in inToCadPart.GetBrep().GetFaces())
                {
                    pointOn = GetMostExtreme(face.GeometricSignature.PointOn, pointOn);
                    var sig = face.GeometricSignature;
                    ave.AddInPlace(sig.Centroid);

                    if (sig.Amount > 0)
                    {
                        totalArea += sig.Amount;
                        weightedAverageFaceCentroid.AddInPlace(
                            sig.Centroid.Scale(sig.Amount));
                    }
                }

                // Faces of area 2 at (0, 0, 0) and area 6 at (4, 0, 0) give total 8 and weighted
                // sum (24, 0, 0), hence centroid (3, 0, 0). At total area 1e-8 or less the
                // undivided centroid sum is used instead.
                if (totalArea > 1E-8)
                {
                    weightedAverageFaceCentroid.X /= totalArea;
                    weightedAverageFaceCentroid.Y /= totalArea;
                    weightedAverageFaceCentroid.Z /= totalArea;
                }
                else
                {
                    weightedAverageFaceCentroid = ave;
                }

                var sig2 = new CadGeometricSignature(totalArea, weightedAverageFaceCentroid,
                    pointOn);
                inToCadPart.GeometricSignature = sig2;
                inToCadPart.BBox.Set(mesh.GetBBox());
            }
            else
            {
                // With no B-rep faces the signature comes from the kernel part's bounding box:
                // Size() as the amount, the box center as centroid, and a vector passed to
                // GetPointOn as the point.
                var bbox = inFromKernelPart.GetBoundIngBox();
                var area = bbox.Size();
                var centroid = bbox.Center();
                var pointOn = new Vector3d();
                inFromKernelPart.GetPointOn(pointOn);
                var sig = new CadGeometricSignature(area, centroid, pointOn);
                inToCadPart.GeometricSignature = sig;
                inToCadPart.BBox.Set(mesh.GetBBox());
                inToCadPart.BuildVizSignaturesLeaveFacePids();
            }
        }

        public static void TidySessionAndQuarantinePart(
            ICadPart inCadPart, Exception inException, ICadKernel inKernel)
        {
            // Logs the failure and tidies the kernel session; the part is quarantined only when it
            // has no sharable mesh, so a mesh built before the exception is kept.
            if (inCadPart != null && inException != null && inKernel != null)
            {
                Console.WriteLine(inException.ToString());
                LoggingDocument.Instance.Log(LoggingLevel.Warn, "kernel",
                    string.Format(CultureInfo.InvariantCulture, "Problem importing part {0} {1}", inCadPart.Name,
                        inException));

                inKernel.SessionTidy();

                if (inCadPart.GetSharableMesh() == null) // Don't already have something we can draw
                {
                    inCadPart.QuarantineDudPart();
                }
            }
        }

        private static CadGeometricSignature GetGeometricSignature(
            IKernelPart kernelPart, TriStripFace inMeshFace, PartMesh inMesh)
        {
            double area;
            // Area and centroid come from the face's mesh triangles, not from the exact kernel
            // surface.
            var centroid = inMesh.GetCentroidAndArea(inMeshFace, out area);

            // The kernel face is matched by persistent id; when it yields no extreme point, the
            // mesh's extreme point for that face is used.
            var pointOn = kernelPart.FindFaceByPersistentId(inMeshFace.FacePid).GetExtremePoint();

            if (pointOn == null)
            {
                var triCoords = inMesh.GetExtremePoint(inMeshFace);
                pointOn = new Vector3d(triCoords.x, triCoords.y, triCoords.z);
            }

            return new CadGeometricSignature(area, centroid, pointOn);
        }

        private static void BuildBrepFace(
            ICadSharableBrepData inBrep, PartMesh mesh, TriStripFace face, IKernelPart kernelPart,
            ICadPart destinationCadPart)
        {
            var sig = GetGeometricSignature(kernelPart, face, mesh);

            var hasColor = face.HasColorAttribute;
            // Faces without a color attribute get DefaultColor and hasColor false, so consumers
            // can tell a real color from the placeholder.
            var color = hasColor ? face.Color : Color4f.DefaultColor;

            var faceData = new BrepFaceData(face.FacePid, sig, hasColor, color);

            inBrep.SetFaceData(faceData, destinationCadPart);
        }

        public static void TransferPartAttributes(
            ICadPart inFromCadPart, IKernelPart inToKernelPart, ExportOptions inExportOptions)
        {
            if (inFromCadPart != null && inToKernelPart != null && inExportOptions != null)
            {
                inToKernelPart.SetName(inExportOptions.ConcealNames ? "" : inFromCadPart.PublishedName);
                // ConcealColors overwrites the kernel part's color with one fixed color; otherwise
                // its color is left as it was.
                if (inExportOptions.ConcealColors)
                {
                    inToKernelPart.SetColor(0.6f, 0.6f, 0.7f);
                }
            }
        }

        private static Color4f GetDefaultPartColor(ImportOptions importOptions)
        {
            // Falls back to GunMetalGray when the options give no default color.
            return importOptions.DefaultPartColor ?? Color4f.GunMetalGray;
        }

        //-------------------------------------------------------------
        // Parasolid
        //  - Initialize and Terminate the Parasolid Session
        //-------------------------------------------------------------
        public static IOutputArgs InitializeParasolidSession(out ICadKernel outPsKernel)
        {
            // Returns the singleton kernel, creating it on first use; the result always reports
            // success.
            outPsKernel = Toolkits.Kernel.GetSingletonCadKernelCreateIfNeeded();
            return CoreOutputArgs.Succeed();
        }

        public static void TerminateParasolidSession(ICadKernel inPsKernel)
        {
            // A null kernel is ignored; otherwise KernelShutdown is called with true.
            if (inPsKernel != null)
            {
                inPsKernel.KernelShutdown(true);
            }
        }
    }
}
