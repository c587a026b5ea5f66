using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Selmevex.Core.Component.Cad.Implementation.Formats;
using Selmevex.Core.Component.Cad.Implementation.FormatUtility;
using Selmevex.Core.Component.Cad.Implementation.Toolkits;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Microsoft.Extensions.Logging;

internal partial class JtGlobalFunctions
{
    /// <summary>
    /// Mesh load: the part's shape, its faces of triangles scaled to metres, becomes the part's
    /// mesh, the faces keeping their ids; annotations associated with those faces are joined to
    /// them. Face colours give way to the part's own when the options ask for it.
    /// </summary>
    internal static unsafe IOutputArgs LoadPartMesh(JtkPart* jtPart, double currentTransformScaleFactor, JtImportOptions importOptions, ICadDocument cadDoc, ref ICadPart newPart, int actionId)
    {
        LogShapeType(LogLevel.Debug);
        if (jtPart->FaceCount() == 0)
        {
            return CoreOutputArgs.Fail("The part has no shape.");
        }

        var mesh = new PartMesh();
        float scale = (float)currentTransformScaleFactor;
        for (int i = 0; i < jtPart->VertexCount(); i++)
        {
            float[] vertex = jtPart->Vertex(i);
            mesh.PositionList.Add(new Coords3f(vertex[0] * scale, vertex[1] * scale, vertex[2] * scale));
            mesh.NormalList.Add(new Coords3f(vertex[3], vertex[4], vertex[5]));
            mesh.Vertex2PositionMap.Add(i);
            mesh.Vertex2NormalMap.Add(i);
        }

        bool partColorWins = importOptions.UsePartColorFromProductStructure && ((JtkHierarchy*)jtPart)->Color() != null;
        for (int f = 0; f < jtPart->FaceCount(); f++)
        {
            var face = new TriStripFace { FacePid = jtPart->FaceId(f) };
            if (!partColorWins && jtPart->FaceColor(f) != null)
            {
                face.HasColorAttribute = true;
                face.Color = JtOpen.ToColor(jtPart->FaceColor(f));
            }

            foreach (int[] triangle in jtPart->Triangles(f))
            {
                face.StripData.Add(new TriStrip(new List<int>(triangle)));
            }

            mesh.AddFace(face);
        }

        if (importOptions.RepairMeshData)
        {
            mesh = mesh.WeldVertices(1e-6);
        }

        var meshControls = new MeshControls { MeshGeneration = EMeshGeneration.Undefined };
        newPart.SetMesh(meshControls.MakeProcessKey(1e10), mesh, meshControls, 0, true, 0);
        newPart.BBox.Set(mesh.GetBBox());
        newPart.BuildVizSignatures();

        string partId = JtOpen.GetJtkId((JtkHierarchy*)jtPart);
        Dictionary<string, List<GdtAssociationId>> byPart;
        List<GdtAssociationId> associations;
        if (JtPmi.ownerIdToGdtCADIdToAssociationList.TryGetValue(JtOpen.GetRootIdFromEntityIdString(partId), out byPart) && byPart.TryGetValue(partId, out associations))
        {
            var faceIds = new Dictionary<int, CoreEntityId>();
            JtPmi.jtEntityId2CoreEntityId[partId] = faceIds;
            foreach (TriStripFace face in mesh.TriStripFaceList)
            {
                UpdateGdtAssociations(face.FacePid, newPart.Id, EntityType.Face, associations, faceIds, face.FacePid);
            }
        }

        return CoreOutputArgs.Succeed();
    }

    /// <summary>
    /// B-rep load: the part's b-rep through the process's geometry kernel, tessellated by it,
    /// its faces and edges mapped to the JT ids annotations are associated with. Fails when the
    /// part has no b-rep or the kernel can't load it.
    /// </summary>
    internal static unsafe IOutputArgs LoadPartBrep(JtkPart* jtPart, JtImportOptions importOptions, ref ICadKernel kernel, ICadDocument cadDoc, ref ICadPart newPart, int actionId)
    {
        LogBrepType(LogLevel.Debug);
        byte[] brep = jtPart->Brep();
        if (brep == null)
        {
            return CoreOutputArgs.Fail("The part has no b-rep.");
        }

        kernel = kernel ?? Kernel.GetSingletonCadKernelCreateIfNeeded();
        string name = newPart.Name;
        IKernelPart kernelPart = null;
        try
        {
            kernelPart = kernel.GetFactory().CreateKernelPart(kernel, brep, brep.Length, EParasolidFormatType.Text);
            if (kernelPart == null)
            {
                return CoreOutputArgs.Fail("The b-rep holds no part.");
            }

            PsUtility.TransferPartGeometry(kernelPart, newPart, importOptions, true, false);
            MapFaceAndEdgeIds(jtPart, kernelPart, newPart);
            SetupFaceAssociations(jtPart, kernelPart, newPart);
        }
        catch (Exception e)
        {
            JtOpen.logger.LogException(e);
            return CoreOutputArgs.Fail("The geometry kernel could not load the b-rep: " + e.Message);
        }
        finally
        {
            if (kernelPart != null)
            {
                kernel.DeleteEntity(kernelPart.BrepId);
            }

            newPart.Name = name;
            newPart.ResetPublishedName(name);
        }

        return CoreOutputArgs.Succeed();
    }

    /// <summary>
    /// EBOM load: a part of the product structure that keeps its shape in a file of its own gets
    /// it from there, then loads as the options say. Fails for a part without such a file.
    /// </summary>
    internal static unsafe IOutputArgs LoadPartUsingEbom(JtkPart* jtPart, double currentTransformScaleFactor, JtImportOptions importOptions, ref ICadKernel kernel, ICadDocument cadDoc, ref ICadPart newPart, int actionId)
    {
        if (jtPart->ExternalFile() == null)
        {
            return CoreOutputArgs.Fail("The part keeps its shape in the product's file.");
        }

        try
        {
            jtPart->LoadExternal();
        }
        catch (Exception e) when (e is IOException || e is FormatException || e is UnauthorizedAccessException)
        {
            return CoreOutputArgs.Fail("Could not read the part's file '" + jtPart->ExternalFile() + "': " + e.Message);
        }

        return LoadPartGeometry(jtPart, currentTransformScaleFactor, importOptions, ref kernel, cadDoc, ref newPart, actionId);
    }

    /// <summary>
    /// The name and camera of the view, in the units of the model view's owner.
    /// </summary>
    internal static unsafe void SetViewNameAndCamera(INamedView view, JtkPMIModelView* modelView)
    {
        var entity = (JtkPMIEntity*)modelView;
        double scale = 1.0 / JtOpen.MetresPer(entity->Owner()->Units());
        entity->SetName(view.PublishedName ?? view.Name);
        modelView->SetCamera(view.Projection == EViewProjectionMode.Parallel, new[]
        {
            view.Position.X * scale, view.Position.Y * scale, view.Position.Z * scale,
            view.UpVector.X, view.UpVector.Y, view.UpVector.Z,
            view.ViewDirection.X, view.ViewDirection.Y, view.ViewDirection.Z,
            view.TargetDistance * scale, view.WindowSize * scale, view.FieldOfView
        });
    }

    /// <summary>
    /// The clipping planes of the view, in the units of the owner.
    /// </summary>
    internal static unsafe void AddViewClippingPlanes(JtkUnitHierarchy* jtOwner, INamedView view, JtkPMIModelView* modelView)
    {
        double scale = 1.0 / JtOpen.MetresPer(jtOwner->Units());
        foreach (Plane3d plane in view.ClippingPlanes)
        {
            modelView->AddClippingPlane(new[]
            {
                plane.PointOnPlane.X * scale, plane.PointOnPlane.Y * scale, plane.PointOnPlane.Z * scale,
                plane.NormalVector.X, plane.NormalVector.Y, plane.NormalVector.Z
            });
        }
    }

    /// <summary>
    /// What the evaluated view shows below the owner: the topmost fully visible occurrences, by
    /// the instance nodes of their path, and the visible annotations, by their PMI entity; and
    /// where it places instances.
    /// </summary>
    internal static unsafe void AddViewShownAndPlacements(JtkUnitHierarchy* jtOwner, IEvaluatedNamedView evaluatedView, JtkPMIModelView* modelView, GdtInfo jtGdtInfo, std.Block16Bytes10* instanceMap)
    {
        foreach (var visible in evaluatedView.GetOptimizedVisibleOccurrences().Where(entry => entry.Value))
        {
            if (visible.Key is ICadComponentOccurrence occurrence)
            {
                IList<int> crumb = occurrence.BreadCrumb;
                int start = 0;
                while (start < crumb.Count && jtGdtInfo.GetJtNode(crumb[start]) != (JtkHierarchy*)jtOwner)
                {
                    start += 2;
                }

                var instanceNodeIds = new List<string>();
                for (int index = start + 1; index < crumb.Count; index += 2)
                {
                    JtkHierarchy* instanceNode = instanceMap->Get(crumb[index]);
                    instanceNodeIds.Add(instanceNode == null ? null : instanceNode->Id().ToString(CultureInfo.InvariantCulture));
                }

                if (start < crumb.Count && !instanceNodeIds.Contains(null))
                {
                    modelView->AddShown(0, string.Join(" ", instanceNodeIds));
                }
            }
            else if (visible.Key is ICadGdtOccurrence gdtOccurrence && jtGdtInfo.GetGdtId(gdtOccurrence.Gdt.Id) != -1)
            {
                modelView->AddShown(jtGdtInfo.GetGdtType(gdtOccurrence.Gdt.Id), jtGdtInfo.GetGdtId(gdtOccurrence.Gdt.Id).ToString(CultureInfo.InvariantCulture));
            }
        }

        double scale = 1.0 / JtOpen.MetresPer(jtOwner->Units());
        foreach (var placement in evaluatedView.GetPlacement())
        {
            var placed = placement.Key as ICadComponentOccurrence;
            JtkHierarchy* instanceNode = placed?.Instance == null ? null : instanceMap->Get(placed.Instance.Id);
            if (instanceNode != null && placement.Value.Placement != null)
            {
                double[] values = placement.Value.Placement.ToDoubles();
                values[12] *= scale;
                values[13] *= scale;
                values[14] *= scale;
                modelView->AddPlacement(instanceNode, values);
            }
        }
    }
}
