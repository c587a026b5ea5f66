using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Logging;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Component.Cad.Implementation.FormatUtility
{
    /// <summary>
    /// Imports one kernel file into the owner document's product, mirroring kernel assemblies,
    /// instances and parts as CAD objects. The three parallel lists map kernel id, CAD object and
    /// kernel object by shared index, and are cleared at the start of each import.
    /// </summary>
    public class PsImport
    {
        private readonly ICadKernel kernel;
        private readonly IKernelFactory kernelFactory;
        private readonly ICadDocument ownerCadDoc;
        /// <summary>
        /// These three lists always grow together in MapPk2AgAdd, so one index refers to the same
        /// entry in each. Lookups are linear IndexOf scans, and on a duplicate id the first entry
        /// wins.
        /// </summary>
        private readonly ArrayList mapAgObj = new ArrayList();
        private readonly ArrayList mapPkId = new ArrayList();
        private readonly ArrayList mapPkObj = new ArrayList();

        public PsImport(ICadDocument inOwnerDoc, ICadKernel inKernel)
        {
            ownerCadDoc = inOwnerDoc;
            kernel = inKernel;
            // The factory is null when no kernel is given, and every later call through kernel or
            // kernelFactory assumes it is not.
            kernelFactory = inKernel?.GetFactory();
        }

        private ICadProduct GetProduct()
        {
            return ownerCadDoc.GetProduct();
        }

        public IOutputArgs ImportInteropFile(string inCadFilePath, EInteropFormats inTranslator,
            ImportOptions inImportOptions)
        {
            return ImportBrepFromFile(inCadFilePath, inTranslator, inImportOptions);
        }

        private IOutputArgs ImportBrepFromFile(string cadFile, EInteropFormats inTranslator,
            ImportOptions inImportOptions)
        {
            // Clears the mappings so ids from an earlier file cannot resolve to objects in this
            // one.
            MapPk2AgClear();
            Console.WriteLine("  ... reading file: {0}", cadFile);
            // Wireframes are dropped on load only when no supplemental geometry is wanted;
            // otherwise wire parts must survive loading so they can be promoted below.
            inImportOptions.IgnoreWireframes = inImportOptions.ImportSupplementalGeometryScope == EScope.None
                ? true
                : false;
            IKernelAssembly inRootPkAssembly = null;
            try
            {
                var args = kernel.LoadFile(cadFile, inTranslator, inImportOptions, out inRootPkAssembly);
                if (args.Success == false)
                {
                    return args;
                }
            }
            catch (Exception ex)
            {
                LoggingDocument.Instance.Log(LoggingLevel.Warn, "error",
                    "Exception during Kernel.LoadFile(): " + ex);
                // Load exceptions become a failed result instead of propagating, so the caller
                // sees the same shape of outcome as when args.Success is false.
                return CoreOutputArgs.Fail(ex.Message);
            }

            ICadAssembly cadDocRootAssembly = null;
            if (ownerCadDoc != null && ownerCadDoc.GetProduct().RootAssembly != null)
            {
                cadDocRootAssembly = ownerCadDoc.GetProduct().RootAssembly;
            }

            // PopulateDag always returns null, so this assignment never fires. When no root
            // existed, PopulateDag has already created it on the product.
            var createdRootAssembly = PopulateDag(inRootPkAssembly, ref cadDocRootAssembly, inImportOptions);

            if (cadDocRootAssembly == null && createdRootAssembly != null)
            {
                GetProduct().RootAssembly = createdRootAssembly;
            }

            // Runs after the tree is wired, because promotion walks the CAD instances and looks up
            // kernel parts through the map.
            PromoteWireCurvePartsToSupplementalGeometry(GetProduct().RootAssembly, inImportOptions);

            //-- Parasolid Kernel doesn't let AG interrogate parts within the top
            //-- level assembly until it decouples this Kernel level assembly from the parts.
            if (inRootPkAssembly != null)
            {
                kernel.DeleteRootAssembly(inRootPkAssembly);
            }

            return CoreOutputArgs.Succeed();
        }

        private void PromoteWireCurvePartsToSupplementalGeometry(ICadAssembly assembly,
            ImportOptions importOptions)
        {
            // With scope None, wires were already ignored on load, so there is nothing to promote.
            if (importOptions.ImportSupplementalGeometryScope != EScope.None)
                // Wires won't get purged during import, but we may want to move it to the supplemental geometry list
            {
                PromoteWireCurvePartsToSupplementalGeometryRecurse(assembly, importOptions, 0);
            }
        }

        /// <summary>
        /// Walks the instance tree depth first, with level counting the depth below the root (the
        /// root is level 0). A wire part is always taken out of the tree. It is only re-added as
        /// supplemental geometry for scope All, or for TopLevel when level is below 2 (the root and
        /// its direct child assemblies).
        /// </summary>
        private void PromoteWireCurvePartsToSupplementalGeometryRecurse(ICadAssembly assembly,
            ImportOptions importOptions, int level)
        {
            {
                // Copies the list because instances are removed from the assembly while iterating
                // it.
                var instanceList = new List<ICadInstance>(assembly.Instances);
                foreach (var instance in instanceList)
                {
                    // Only face-less parts are candidates, and MapLookupKernelPart throws if the
                    // part was never mapped.
                    if (instance.ReferencedPart != null && instance.ReferencedPart.CurrentFaceCount == 0)
                    {
                        {
                            var cadPart = instance.ReferencedPart;
                            var kernelPart = MapLookupKernelPart(cadPart);
                            if (kernelPart.IsWire())
                            {
                                // Transfer to supplemental geometry list.   The wire no longer needs the enclosing part.
                                assembly.RemoveInstance(instance);
                                GetProduct().RemoveInstance(instance);
                                GetProduct().RemovePart(instance.ReferencedPart);
                                // NOTE: We don't bother changing the lookup map for Kernel to CAD parts, so the part will still be around if someone plays with the swivel.  But it won't show up anywhere.
                                if (importOptions.ImportSupplementalGeometryScope == EScope.All ||
                                    (importOptions.ImportSupplementalGeometryScope == EScope.TopLevel && level < 2))
                                {
                                    // Bakes the instance placement into the kernel part, since the
                                    // geometry no longer has an instance to carry it; it is taken
                                    // out again below, as other instances share the part.
                                    kernelPart.ApplyTransform(instance.Transform);
                                    var supplementalGeometry = assembly.CreateCadGeometry(null);
                                    supplementalGeometry.PublishedName =
                                        supplementalGeometry.Name = cadPart.Name;
                                    int dataLength;
                                    var brepData = kernelPart.GetBrepData(out dataLength);
                                    var primitives = kernelPart.TessellateAsPolyline();
                                    supplementalGeometry.CreateBrepCurveData(brepData, primitives);
                                    kernelPart.ApplyTransform(instance.Transform.Inverse());
                                    assembly.AddGeometry(supplementalGeometry);
                                }
                            }

                            // A part instance has no referenced assembly, so recursion is skipped
                            // whether or not the part was a wire.
                            continue;
                        }
                    }

                    if (instance.ReferencedAssembly != null)
                    {
                        PromoteWireCurvePartsToSupplementalGeometryRecurse(instance.ReferencedAssembly, importOptions,
                            level + 1);
                    }
                }
            }
        }


        //
        // "Fills in" the document's [CAD] Product by populating it with data from the PackagedKernel.
        // If the product has no root assembly yet, one is created and the kernel's top level
        // instances are wired into it; otherwise they are added to the existing root assembly.
        //
        private ICadAssembly PopulateDag(IKernelAssembly inRootPkAssembly,
            ref ICadAssembly inoutCadDocRootAssembly, ImportOptions inImportOptions)
        {
            // Maps each assembly id to its kernel instance list, gathered before entities are
            // deleted.
            var pkInstancesById = new Hashtable();

            //-- Create new container ICadAssemblies for all the assemblies in PkKernel
            if (inoutCadDocRootAssembly == null)
            {
                // Only a fresh root is mapped to the kernel root id. With an existing root, the
                // kernel root id stays unmapped and its instances are added directly further down.
                GetProduct().CreateRootAssembly();
                MapPk2AgAdd(inRootPkAssembly.AssemblyId, GetProduct().RootAssembly, inRootPkAssembly);
            }

            if (pkInstancesById.ContainsKey(inRootPkAssembly.AssemblyId) == false)
            {
                pkInstancesById.Add(inRootPkAssembly.AssemblyId, inRootPkAssembly.GetInstances());
            }

            // These ids come from the kernel root, so the kernel root must not be null here.
            var assemblyIds = inRootPkAssembly.GetAllAssemblyIds();
            foreach (int kernelId in assemblyIds)
            {
                var kernelAssembly = kernelFactory.CreateKernelAssembly(kernel, new KernelId(kernelId));

                var cadAssembly = GetProduct().CreateCadAssembly();

                PsUtility.TransferAssemblyAttributes(kernelAssembly, cadAssembly);
                MapPk2AgAdd(kernelAssembly.AssemblyId, cadAssembly, kernelAssembly);

                // Save off the Child Ids so we can deal with this just once
                if (pkInstancesById.ContainsKey(kernelId) == false)
                {
                    pkInstancesById.Add(kernelId, kernelAssembly.GetInstances());
                }
            }

            //-- Create new marginal ICadParts for all the terminal parts in PkKernel
            var partIds = inRootPkAssembly.GetAllPartIds();

            //-- Create new ICadInstances for all Instances of all Assemblies in PkKernel
            var assemblyInstanceIds = inRootPkAssembly.GetAllAssemblyInstanceIds();
            // Records which entity each instance references, read before DeleteEntity below
            // invalidates the instance.
            var pkInstancedEntitiesByInstanceId = new Hashtable();
            foreach (int instanceId in assemblyInstanceIds)
            {
                var kernelInstance = kernelFactory.CreateKernelInstance(kernel, new KernelId(instanceId));

                var cadInstance = GetProduct().CreateCadInstance();

                PsUtility.TransferInstanceAttributes(kernelInstance, cadInstance);
                MapPk2AgAdd(kernelInstance.InstanceId, cadInstance, kernelInstance);

                // Save off the Child Ids so we can deal with this just once
                if (pkInstancedEntitiesByInstanceId.ContainsKey(instanceId) == false)
                {
                    pkInstancedEntitiesByInstanceId.Add(instanceId, kernelInstance.GetInstancedEntityId());
                }

                //NOTE: Set this to zero so that the object is marked as deleted so the kernel code does not hand back the same reference for two objects.
                kernel.DeleteEntity(instanceId);
            }

            //NOTE: Set this to zero so that the object is marked as deleted so the kernel code does not hand back the same reference for two objects.
            foreach (int id in assemblyIds)
            {
                kernel.DeleteEntity(id);
            }

            //--  Create New Parts Before Assemblies - Results of PSDK need DAG order Parts Then Assemblies.
            foreach (int partId in partIds)
            {
                var kernelPart = kernelFactory.CreateKernelPart(kernel, new KernelId(partId));

                var cadPart = GetProduct().CreateCadPart();
                try
                {
                    PsUtility.TransferPartGeometry(kernelPart, cadPart, inImportOptions);
                }
                catch (Exception ex)
                {
                    // A failed part stays in the product and the map in quarantined form, so
                    // instances that reference it still resolve.
                    PsUtility.TidySessionAndQuarantinePart(cadPart, ex, kernel);
                }

                MapPk2AgAdd(kernelPart.BrepId, cadPart, kernelPart);

                //Set to zero so that the object is marked as deleted so the kernel code does not hand back the same reference for two objects.
                if (kernelPart.IsWire() == false)
                {
                    kernel.DeleteEntity(partId);
                }
            }

            // Null when the root id was never entered, which cannot happen because it is always
            // added above.
            var pkAssemblyInstanceIds =
                (List<IKernelInstance>)pkInstancesById[inRootPkAssembly.AssemblyId];
            if (inoutCadDocRootAssembly == null)
            {
                if (pkAssemblyInstanceIds != null)
                {
                    WireUpAssembly(inRootPkAssembly.AssemblyId, pkAssemblyInstanceIds);
                }
            }
            else
            {
                if (pkAssemblyInstanceIds != null)
                {
                    foreach (var kernelInstance in pkAssemblyInstanceIds)
                    {
                        // Adds the top-level instances to the existing root without
                        // SaveOriginalInstances, unlike WireUpAssembly.
                        inoutCadDocRootAssembly.AddInstance(
                            MapAgLookup(kernelInstance.InstanceId) as ICadInstance);
                    }
                }
            }

            foreach (int asmId in assemblyIds)
            {
                var pkInstanceIds = (List<IKernelInstance>)pkInstancesById[asmId];
                if (pkInstanceIds != null)
                {
                    WireUpAssembly(asmId, pkInstanceIds);
                }
            }


            // Define the CAD Instances as object instnaces of the CAD Assemblies 
            //  ... but instead of adding the CAD Assemblies as children of the CAD instances.
            foreach (int asmInstId in assemblyInstanceIds)
            {
                // The unboxing cast throws if an instance id has no recorded entity; every id is
                // recorded in the loop above.
                var referencedEntityId = (int)pkInstancedEntitiesByInstanceId[asmInstId];
                WireUpInstance(asmInstId, referencedEntityId);
            }


            pkInstancedEntitiesByInstanceId.Clear();
            pkInstancesById.Clear();


            // The caller relies on the root having been created in place rather than returned.
            return null;
        }

        private void MapPk2AgAdd(
            int inPkId, ICadDagBase inAgObject, object inKernelObject)
        {
            mapPkId.Add(inPkId);
            mapAgObj.Add(inAgObject);
            mapPkObj.Add(inKernelObject);
        }

        /// <summary>
        /// Throws instead of returning null, so any unmapped id aborts the whole import.
        /// </summary>
        private ICadDagBase MapAgLookup(int inPkId)
        {
            var index = mapPkId.IndexOf(inPkId);
            if (index == -1)
            {
                throw new Exception("MapPk2Ag lookup failure");
            }

            return mapAgObj[index] as ICadDagBase;
        }

        /// <summary>
        /// Reverse lookup by CAD object reference, matched through Equals.
        /// </summary>
        private IKernelPart MapLookupKernelPart(ICadPart cadPart)
        {
            var index = mapAgObj.IndexOf(cadPart);
            if (index == -1)
            {
                throw new Exception("MapLookupKernelPart lookup failure");
            }

            return mapPkObj[index] as IKernelPart;
        }

        private void MapPk2AgClear()
        {
            mapAgObj.Clear();
            mapPkId.Clear();
            mapPkObj.Clear();
        }

        private void WireUpAssembly(
            int inAssemblyId, IEnumerable<IKernelInstance> inComponents)
        {
            var cadAssembly = MapAgLookup(inAssemblyId) as ICadAssembly;

            foreach (var kernelInstance in inComponents)
            {
                cadAssembly.AddInstance(
                    MapAgLookup(kernelInstance.InstanceId) as ICadInstance);
            }

            // Snapshots the instance list once all children have been added.
            cadAssembly.SaveOriginalInstances();
        }

        private void WireUpInstance(int inInstanceId, int inInstancedEntityId)
        {
            var cadInstance = MapAgLookup(inInstanceId) as ICadInstance;
            // The as cast leaves the reference unset if the entity is not a DAG component, but
            // MapAgLookup still throws for an unknown id.
            var cadDagComponent = MapAgLookup(inInstancedEntityId) as ICadDagComponent;
            if (cadDagComponent != null)
            {
                cadInstance.ReferencedEntity = cadDagComponent;
            }
        }
    }
}
