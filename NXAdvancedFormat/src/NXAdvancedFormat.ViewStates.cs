/*
 * Turns NX hide/show records into the entity lists of a CAD document's named views, binds custom
 * names to supplemental geometry, builds line-strip primitives for curves and screens curve points
 * against a bounding box. BindViewData walks componentToViewsMap, resolves each view's global name
 * through componentIdToViewNameToGlobalViewNameMap, clears the view and sends each record by
 * entity type to a handler. Each handler rebuilds an occurrence path with GetCorrectCrumbPath and
 * adds fingerprints for what should be shown. The lookups read cadIdToInstancesMap, cadIdToPmiMap
 * and the supplemental geometry cache, so these must already be filled before binding runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Microsoft.Extensions.Logging;


namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
  public partial class NXAdvancedFormat : CadFileFormat, INXAdvancedFormatService
  {
    /// <summary>
    /// Builds an occurrence path that starts at the root assembly and, for each id, adds the
    /// instance id and then its referenced entity id, descending through ReferencedAssembly. For
    /// ids [7, 12] the path is root, instance(7), entity(7), instance(12), entity(12). Callers
    /// reverse parentCrumbPath.Path before passing it, so the last id stored there is resolved
    /// first. Returns null when a step cannot be resolved, and callers then drop the record.
    /// </summary>
    private CadDocBreadCrumbPath GetCorrectCrumbPath(ICadDocument cadDocument, IEnumerable<int> instanceIds)
    {
      CadDocBreadCrumbPath crumbPath = new CadDocBreadCrumbPath();
      ICadProduct cadProduct = cadDocument.GetProduct();

      crumbPath.AddId(cadDocument.GetProduct().RootAssembly.Id);

      ICadAssembly assembly = cadProduct.RootAssembly;
      foreach (int objectId in instanceIds)
      {
        // Find child instance that references cad object with matching cad id
        if (!cadIdToInstancesMap.TryGetValue((uint)objectId, out ICadInstance cadInstance))
        {
          // The fallback applies only when the current level has exactly one instance. After a
          // step whose instance references no assembly, assembly is null, so any later unmapped id
          // aborts the path.
          if (assembly is not null && assembly.Instances.Count() == 1)
          {
            // If we couldn't find the instance found via objectId, but the current assembly has exactly one instance, use that instance.
            cadInstance = assembly.Instances.First();
          }
          else
          {
            // Entity cannot be manipulated as we cannot determine the correct instance. As such, it is safe to abort correct crumbpath creation.
            return null;
          }
        }

        // Add instance and child to crumb path
        crumbPath.AddId(cadInstance.Id);
        // Instance and entity ids alternate after the root, which the body handler relies on when
        // it reads the last id as an entity.
        crumbPath.AddId(cadInstance.ReferencedEntity.Id);

        // Continue building the crumb path
        assembly = cadInstance.ReferencedAssembly;
      }

      // With no ids the path holds only the root assembly id.
      return crumbPath;
    }

    /// <summary>
    /// Adds fingerprints for visible bodies or components under the record's parent occurrence.
    /// When bodies are merged, a body record shows the whole parent occurrence. Otherwise each
    /// visible id is resolved to a child instance and gets its own extended path.
    /// </summary>
    private void HandleComponentOrBodyHideShowStates(NXViewHideShowInfo viewInfo, INamedView view, ICadDocument cadDocument, bool mergeBodies)
    {
      CadDocBreadCrumbPath crumbPath = GetCorrectCrumbPath(cadDocument, viewInfo.parentCrumbPath.Path.Reverse());
      if (crumbPath is null)
      {
        return;
      }

      using (logger.BeginScope("HandleComponentOrBodyHideShowStates for view " + view.Name + " for objectId " + viewInfo.visibleGroupId + " of type: " + viewInfo.visibleEntityType + " and crumbPath " + crumbPath))
      {

        // If we're merging all bodies, we don't care about individual visibility
        if (mergeBodies && (viewInfo.visibleEntityType == NXEntityType.Body || viewInfo.visibleEntityType == NXEntityType.FacetedBody))
        {
          logger.Log(LogLevel.Debug, "calling addEntityToShow " + crumbPath.ToString());
          view.AddEntityToShow(new TemporaryOccurrencesFingerprint(crumbPath));
        }
        else
        {
          Collection<CadDocBreadCrumbPath> nxBodyCrumbPaths = new Collection<CadDocBreadCrumbPath>();
          if (viewInfo.visibleEntityType == NXEntityType.Body || viewInfo.visibleEntityType == NXEntityType.FacetedBody)
          {
            // visibleEntityIds only contains the body/facet object id, but not the owning component.
            // Therefore we must search for children of the body/facet object id that reference occurence ids in visibleEntityIds
            int childObjId = crumbPath.Path[crumbPath.Path.Count - 1];

            // The last id in the path is the entity referenced by the deepest instance. Body
            // instances are looked for among its children, so if it is not an assembly the record
            // adds nothing.
            if (!(cadDocument.GetProduct().EntityById(childObjId) is ICadAssembly crumbPathAssembly))
            {
              return;
            }

            foreach (uint visibleEntityId in viewInfo.visibleEntityIds)
            {
              // Find all child instances that reference cad object with matching cad id
              IEnumerable<ICadInstance> instances = crumbPathAssembly.Instances.Where(i => i.PublishedName.Split('_').Contains(visibleEntityId.ToString()));
              // A child matches when its PublishedName, split on '_', has a piece equal to the
              // decimal id: "Body_42" matches 42 but not 4. Count enumerates the filter once more,
              // and the loops below enumerate it again.
              int instanceCount = instances.Count();

              // OK: no child references matching cad id
              // OK: one instance matches cad id
              if (instanceCount == 1)
              {
                // Exactly one match gives an unambiguous occurrence, so the path is extended with
                // that instance and its entity.
                foreach (ICadInstance instance in instances)
                {
                  CadDocBreadCrumbPath validCrumbPath = new CadDocBreadCrumbPath(crumbPath);
                  validCrumbPath.AddId(instance.Id);
                  validCrumbPath.AddId(instance.ReferencedEntity.Id);

                  nxBodyCrumbPaths.Add(validCrumbPath);
                }
              }
              else if (instanceCount > 0)
              {
                // Several matches for one id cannot be told apart, so none of them is shown; they
                // are only logged.
                logger.Log(LogLevel.Debug, "Skipping multiple instances for the same entityId");
                logger.Log(LogLevel.Debug, "View " + view.PublishedName + " GroupId: " + viewInfo.visibleGroupId + " visibleEntityId: " + visibleEntityId + " instanceCount: " + instanceCount);
                foreach (ICadInstance instance in instances)
                {
                  logger.Log(LogLevel.Debug, "    correctInstance.PublishedName: " + instance.PublishedName);
                }
              }
            }
          }
          else
          {
            // Component records map each visible id straight to an instance; ids missing from the
            // map are skipped silently.
            foreach (uint visibleEntityId in viewInfo.visibleEntityIds)
            {
              if (cadIdToInstancesMap.TryGetValue(visibleEntityId, out ICadInstance instance))
              {
                CadDocBreadCrumbPath validCrumbPath = new CadDocBreadCrumbPath(crumbPath);
                validCrumbPath.AddId(instance.Id);
                validCrumbPath.AddId(instance.ReferencedEntity.Id);
                nxBodyCrumbPaths.Add(validCrumbPath);
              }
            }
          }

          logger.Log(LogLevel.Trace, "this generated " + nxBodyCrumbPaths.Count + " crumbpaths");
          // If no path was built, the view gains nothing from this record.
          if (nxBodyCrumbPaths.Count > 0)
          {
            foreach (CadDocBreadCrumbPath nxBodyCrumbPath in nxBodyCrumbPaths)
            {
              logger.Log(LogLevel.Trace, nxBodyCrumbPath.ToString());
              view.AddEntityToShow(new TemporaryOccurrencesFingerprint(nxBodyCrumbPath));
            }
          }
        }
      }
    }

    /// <summary>
    /// Shows supplemental geometry owned by the component that the record's first parent id
    /// references. Geometry is gathered for every visible id, filtered by owner and re-bound to the
    /// resolved occurrence path.
    /// </summary>
    private void HandleSupplementalGeometryHideShowStates(NXViewHideShowInfo viewInfo, INamedView view, ICadDocument cadDocument)
    {
      CadDocBreadCrumbPath crumbPath = GetCorrectCrumbPath(cadDocument, viewInfo.parentCrumbPath.Path.Reverse());
      if (crumbPath is null)
      {
        return;
      }

      // Path[0] is the id that GetCorrectCrumbPath resolved last, i.e. the deepest instance, so
      // its referenced entity is the owner to compare against.
      int mainCadId = viewInfo.parentCrumbPath.Path[0];

      if (!cadIdToInstancesMap.TryGetValue((uint)mainCadId, out ICadInstance instance))
      {
        return;
      }

      ICadDagComponent comp = instance.ReferencedEntity;

      List<ICadSupplementalGeometry> associatedSupplementalGeometries = new List<ICadSupplementalGeometry>();

      // Visible ids for which GetAssociatedSupplementalGeometry returns null are skipped.
      foreach (IEnumerable<ICadSupplementalGeometry> tempAssocSupplGeoms in viewInfo.visibleEntityIds.Select(entityId => GetAssociatedSupplementalGeometry(entityId)).Where(tempAssocSupplGeoms => tempAssocSupplGeoms != null))
      {
        associatedSupplementalGeometries.AddRange(tempAssocSupplGeoms);
      }

      foreach (ICadSupplementalGeometry suppGeom in associatedSupplementalGeometries)
      {
        if (comp != null && suppGeom.OwnerComponentId == comp.Id)
        {
          // The cast requires the geometry's temporary fingerprint to be a
          // TemporarySupplementalGeometryFingerprint; any other type throws InvalidCastException.
          view.AddEntityToShow(((TemporarySupplementalGeometryFingerprint)suppGeom.TemporaryFingerprint).WithSpecifiedOccurrence(crumbPath));
        }
      }
    }

    /// <summary>
    /// Goes through the same steps as the supplemental geometry handler: resolve the path, take the
    /// owner from the first parent id, gather geometry for all visible ids and show only what that
    /// owner holds.
    /// </summary>
    private void HandleRemoteGeometryHideShowStates(NXViewHideShowInfo viewInfo, INamedView view, ICadDocument cadDocument)
    {
      CadDocBreadCrumbPath crumbPath = GetCorrectCrumbPath(cadDocument, viewInfo.parentCrumbPath.Path.Reverse());
      if (crumbPath is null)
      {
        return;
      }

      int mainCadId = viewInfo.parentCrumbPath.Path[0];

      if (!cadIdToInstancesMap.TryGetValue((uint)mainCadId, out ICadInstance instance))
      {
        return;
      }

      ICadDagComponent comp = instance.ReferencedEntity;

      List<ICadSupplementalGeometry> associatedSupplementalGeometries = new List<ICadSupplementalGeometry>();

      foreach (IEnumerable<ICadSupplementalGeometry> tempAssocSupplGeoms in viewInfo.visibleEntityIds.Select(entityId => GetAssociatedSupplementalGeometry(entityId)).Where(tempAssocSupplGeoms => tempAssocSupplGeoms != null))
      {
        associatedSupplementalGeometries.AddRange(tempAssocSupplGeoms);
      }

      foreach (ICadSupplementalGeometry suppGeom in associatedSupplementalGeometries)
      {
        if (comp != null && suppGeom.OwnerComponentId == comp.Id)
        {
          view.AddEntityToShow(((TemporarySupplementalGeometryFingerprint)suppGeom.TemporaryFingerprint).WithSpecifiedOccurrence(crumbPath));
        }
      }
    }

    /// <summary>
    /// Shows GD&amp;T annotations owned by the component of the record's first parent id. The
    /// annotations are looked up by the record's group id, not by its visible entity ids.
    /// </summary>
    private void HandlePmiHideShowStates(NXViewHideShowInfo viewInfo, INamedView view, ICadDocument cadDocument)
    {
      CadDocBreadCrumbPath crumbPath = GetCorrectCrumbPath(cadDocument, viewInfo.parentCrumbPath.Path.Reverse());
      if (crumbPath is null)
      {
        return;
      }

      int mainCadId = viewInfo.parentCrumbPath.Path[0];

      if (!cadIdToInstancesMap.TryGetValue((uint)mainCadId, out ICadInstance instance))
      {
        return;
      }

      ICadDagComponent comp = instance.ReferencedEntity;
      // The group id is used directly as the key into cadIdToPmiMap.
      foreach (ICadGdtAnnotation gdtAnnotation in cadIdToPmiMap[viewInfo.visibleGroupId])
      {
        // Annotations of other components in the same group are left out, so only those of this
        // occurrence's component are shown.
        if (gdtAnnotation.OwnerComponentId == comp.Id)
        {
          view.AddEntityToShow(((TemporaryGdtFingerprint)gdtAnnotation.TemporaryFingerprint).WithSpecifiedOccurrence(crumbPath));
        }
      }
    }

    /// <summary>
    /// Like the PMI handler, but the annotations come from the first visible entity id that has an
    /// entry in cadIdToPmiMap. Later ids are ignored, even if they would match as well.
    /// </summary>
    private void HandleRemotePmiHideShowStates(NXViewHideShowInfo viewInfo, INamedView view, ICadDocument cadDocument)
    {
      CadDocBreadCrumbPath crumbPath = GetCorrectCrumbPath(cadDocument, viewInfo.parentCrumbPath.Path.Reverse());
      if (crumbPath is null)
      {
        return;
      }

      int mainCadId = viewInfo.parentCrumbPath.Path[0];

      if (!cadIdToInstancesMap.TryGetValue((uint)mainCadId, out ICadInstance instance))
      {
        return;
      }

      ICadDagComponent comp = instance.ReferencedEntity;

      // Go through the visible entity ids and the PMI map until we find a match of a PMI that is owned by the owner component and use that
      ICollection<ICadGdtAnnotation> gdtAnnotations = null;
      foreach (uint visibleEntityId in viewInfo.visibleEntityIds)
      {
        // A failed TryGetValue sets gdtAnnotations back to null, so the check below still sees
        // null when no id matched.
        if (cadIdToPmiMap.TryGetValue(visibleEntityId, out gdtAnnotations))
        {
          break;
        }
      }

      if (gdtAnnotations is null)
      {
        return;
      }

      foreach (ICadGdtAnnotation gdtAnnotation in gdtAnnotations)
      {
        if (gdtAnnotation.OwnerComponentId == comp.Id)
        {
          view.AddEntityToShow(((TemporaryGdtFingerprint)gdtAnnotation.TemporaryFingerprint).WithSpecifiedOccurrence(crumbPath));
        }
      }
    }

    /// <summary>
    /// Rebuilds the shown-entity lists of every named view for each component in
    /// componentToViewsMap. Components without an instance or without a view-name map are skipped.
    /// highestPartId is only passed on to GetAssociatedCadPart.
    /// </summary>
    private void BindViewData(ICadDocument cadDocument, int highestPartId, bool mergeBodies)
    {
      using (logger.BeginScope("BindViewData"))
      {
        foreach (KeyValuePair<uint, OneToManyMapping<string, NXViewHideShowInfo>> componentIdToViewInfosEntry in componentToViewsMap)
        {
          uint componentId = componentIdToViewInfosEntry.Key;

          if (!cadIdToInstancesMap.TryGetValue(componentIdToViewInfosEntry.Key, out ICadInstance instance))
          {
            continue;
          }

          // Views live on the referenced assembly when there is one; otherwise they come from the
          // part found by GetAssociatedCadPart.
          ICadDagComponent cadComp = (ICadDagComponent)instance.ReferencedAssembly ?? GetAssociatedCadPart(cadDocument, highestPartId, componentIdToViewInfosEntry.Key);

          OneToManyMapping<string, NXViewHideShowInfo> viewNamesToViewInfosMap = componentIdToViewInfosEntry.Value;

          if (!componentIdToViewNameToGlobalViewNameMap.TryGetValue(componentId, out Dictionary<string, string> viewNameToGlobalViewNameMapForComponent))
          {
            logger.Log(LogLevel.Warning, "Didn't find componentId " + componentId + " containing views");
            // This should never happen
            continue;
          }

          foreach (INamedView view in cadComp.Views)
          {
            // The list is cleared before the handlers run because they only add entries, so each
            // binding rebuilds it from scratch.
            view.ClearEntitiesToShow();

            // Remove view name prefix and suffix
            string stringStrippedViewName = view.Name.Substring(1, view.Name.Length - 2);

            // The key is the view name without its first and last character, so "XTopX" becomes
            // "Top"; a view name must therefore have at least two characters.
            if (!viewNameToGlobalViewNameMapForComponent.TryGetValue(stringStrippedViewName, out string globalViewName))
            {
              logger.Log(LogLevel.Warning, "Didn't find viewName " + stringStrippedViewName + " in viewNameToGlobalViewNameMapForComponent");

              continue;
            }

            // The global name from the component's own map selects this view's hide/show records
            // in the component's view info map.
            if (!viewNamesToViewInfosMap.TryGetValue(globalViewName, out ICollection<NXViewHideShowInfo> hideShowInfos))
            {
              logger.Log(LogLevel.Warning, "Failed to find globalViewName: " + globalViewName + " in viewInfosMap");

              continue;
            }

            using (logger.BeginScope("Processing view " + stringStrippedViewName))
            {
              foreach (NXViewHideShowInfo viewInfo in hideShowInfos)
              {
                // Entity types not listed here are ignored.
                switch (viewInfo.visibleEntityType)
                {
                  // Some bodies are visible, some are invisible. This is used to hide internal parts of assemblies
                  case NXEntityType.Body:
                  case NXEntityType.FacetedBody:
                  case NXEntityType.Component:
                    // Bodies, faceted bodies and components share one handler; mergeBodies only
                    // changes how body records are treated.
                    HandleComponentOrBodyHideShowStates(viewInfo, view, cadDocument, mergeBodies);
                    break;
                  case NXEntityType.LINE:
                  case NXEntityType.DatumAxis:
                  case NXEntityType.Curve:
                  case NXEntityType.Point:
                  case NXEntityType.DatumPlane:
                    // DatumAxis is bound here, although BindCustomNames does not rename it.
                    HandleSupplementalGeometryHideShowStates(viewInfo, view, cadDocument);
                    break;
                  case NXEntityType.Annotation:
                  case NXEntityType.ToleranceDisplayInstance:
                    HandlePmiHideShowStates(viewInfo, view, cadDocument);
                    break;
                  case NXEntityType.RemoteAnnotation:
                    HandleRemotePmiHideShowStates(viewInfo, view, cadDocument);
                    break;
                  case NXEntityType.RemoteGeometry:
                    HandleRemoteGeometryHideShowStates(viewInfo, view, cadDocument);
                    break;
                  default:
                    break;
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Gives the custom name from cadIdToCustomNameMap to the supplemental geometry created for
    /// each cad id. Only lines, curves, points and datum planes are renamed, and Name and
    /// PublishedName both receive the same text.
    /// </summary>
    private void BindCustomNames()
    {
      if (cadIdToCustomNameMap is null)
      {
        return;
      }

      foreach (KeyValuePair<uint, NXCustomNameInfo> cnMapEntry in cadIdToCustomNameMap)
      {
        uint cadId = cnMapEntry.Key;
        NXCustomNameInfo customNameInfo = cnMapEntry.Value;

        if (customNameInfo.nxEntityType != NXEntityType.LINE && customNameInfo.nxEntityType != NXEntityType.Curve && customNameInfo.nxEntityType != NXEntityType.Point && customNameInfo.nxEntityType != NXEntityType.DatumPlane)
        {
          continue;
        }

        // A cad id without cached geometry is skipped.
        IEnumerable<ICadSupplementalGeometry> associatedSupplementalGeometries = GetAssociatedSupplementalGeometry(cadId);
        if (associatedSupplementalGeometries is not null)
        {
          foreach (ICadSupplementalGeometry supplementalGeometry in associatedSupplementalGeometries)
          {
            // Bind name
            supplementalGeometry.Name = supplementalGeometry.PublishedName = customNameInfo.nxCustomName;
          }
        }
      }
    }

    /// <summary>
    /// Creates a reference point from the first three values of points, with the cad id as its key
    /// and "Point_" plus the id as its default name (42 gives "Point_42"). It is added to the
    /// component and registered under the cad id so that later lookups by that id can find it.
    /// </summary>
    private void CreatePoint(ICadDagComponent cadDagComponent, uint cadId, double[] points)
    {
      ICadSupplementalGeometry supplementalGeometry = cadDagComponent.CreateCadGeometry(cadId.ToString(CultureInfo.InvariantCulture), SupplementalGeometryType.ReferencePoint);
      supplementalGeometry.Name = supplementalGeometry.PublishedName = "Point_" + cadId;
      supplementalGeometry.CreateDatumPoint(new Vector3d(points[0], points[1], points[2]));
      cadDagComponent.AddGeometry(supplementalGeometry);

      AddSupplementalGeometryToCache(cadId, supplementalGeometry);
    }

    private void AddCurveGeometryToPrimitives(Primitives primitives, uint cadId, double[] points, Dictionary<string, string> cfw)
    {
      // Missing or unreadable colour, font or width values fall back to the defaults set in
      // AssignColorFontWidthToPrimitiveGroup.
      AssignColorFontWidthToPrimitiveGroup(cfw, out Color4f color, out LineFont lineFont, out float width);

      PrimitiveGroup primGroup = new PrimitiveGroup(PrimitiveType.LineStrip, color, GroupType.Feature, cadId, width, lineFont);
      primitives.AddPrimitiveGroup(primGroup);

      List<int> vertexIndices = new List<int>();
      primitives.AddVertexIndexList(primGroup, vertexIndices);

      // Each pass reads one x, y, z triple; C# evaluates the arguments left to right, so the order
      // is kept. Six values give two vertices. The length must be a multiple of three, which
      // CurveIsNotCorrupt checks.
      int i = 0;
      while (i < points.Length)
      {
        vertexIndices.Add(primitives.AddVertex((float)points[i++], (float)points[i++], (float)points[i++]));
      }
    }

    /// <summary>
    /// Reads a curve's colour, line font and width from the translator's values: "color" as red,
    /// green and blue from 0 to 1 ("0.2,0.4,1"), "font" as a LineFont name or number, "width" as
    /// a number. What is missing or unreadable stays the default: white, solid, 1.
    /// </summary>
    private static void AssignColorFontWidthToPrimitiveGroup(Dictionary<string, string> cfw, out Color4f color, out LineFont lineFont, out float width)
    {
      color = Color4f.DefaultColor;
      lineFont = LineFont.Solid;
      width = 1.0f;
      if (cfw == null)
      {
        return;
      }

      if (cfw.TryGetValue("color", out string rgbText))
      {
        // Commas and spaces both split the text, and empty pieces are removed, so "0.2, 0.4, 1"
        // also gives three parts. Any other count keeps the default colour.
        string[] rgb = rgbText.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (rgb.Length == 3 && float.TryParse(rgb[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float r) &&
            float.TryParse(rgb[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float g) &&
            float.TryParse(rgb[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float b))
        {
          color = new Color4f(r, g, b);
        }
      }

      // Parsing ignores case, and a numeric string is accepted even when it is not a defined
      // LineFont value.
      if (cfw.TryGetValue("font", out string fontText) && Enum.TryParse(fontText, true, out LineFont font))
      {
        lineFont = font;
      }

      // The width is not range-checked; zero or negative values are kept as parsed.
      if (cfw.TryGetValue("width", out string widthText) && float.TryParse(widthText, NumberStyles.Float, CultureInfo.InvariantCulture, out float lineWidth))
      {
        width = lineWidth;
      }
    }

    /// <summary>
    /// Checks to see if the point is spatially too far away from the rest of the geometry.
    /// Catia can have corrupt data that causes certain curves' points to have an absurd distance,
    /// making the data unusable.
    /// </summary>
    private bool PointIsNotCorrupt(Vector3d point, BBox bbox)
    {
      // The distance from the box centre is divided by half the diagonal. With a diagonal of 2, a
      // point more than 10000 from the centre is rejected. For a zero-size box, a point at the
      // centre gives NaN and passes, and any other point gives infinity and fails.
      double maxChangeInAxis = bbox.DiagonalSize / 2;
      if ((point.DistanceBetween(bbox.Center()) / maxChangeInAxis) > 10000)
      {
        return false;
      }

      return true;
    }

    private bool CurveIsNotCorrupt(double[] points, BBox bbox)
    {
      // A curve needs at least one whole x, y, z triple, and the values must come in whole
      // triples; seven values are rejected.
      if (points.Length < 3 || points.Length % 3 != 0)
      {
        return false;
      }

      // A single far-away point rejects the whole curve.
      for (int i = 0; i < points.Length; i += 3)
      {
        if (!PointIsNotCorrupt(new Vector3d(points[i], points[i + 1], points[i + 2]), bbox))
        {
          return false;
        }
      }
      return true;
    }

  }
}
