#region Using directives

using Selmevex.Core.Component.Cad.Implementation.FormatUtility;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.TranslationLogging;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.XPath;

#endregion Using directives

namespace Selmevex.Core.Component.Cad.Implementation.Formats {
  public partial class ProEngineerAdvancedFileFormat : CadFileFormat
  {

    /// <summary>
    /// Collects the supplemental geometry of a component and, recursively, of each child instance.
    /// A child's whole subtree is skipped as soon as any of its occurrences is in the hidden set,
    /// even if its other occurrences are visible.
    /// </summary>
    private IEnumerable<ICadSupplementalGeometry> AllSupplementalGeometryInComponentAndItsChildComponents(ICadDagComponent component, HashSet<ICadComponentOccurrence> occurrencesToHide)
    {
      var ret = new List<ICadSupplementalGeometry>();
      ret.AddRange(component.SupplementalGeometry);

      var asm = component as ICadAssembly;
      if (asm != null)
      {
        foreach (var inst in asm.Instances)
        {
          //Check to see if the component contains any hidden parts (and if it is in the subtree of a hidden occurrence)
          var containsHiddenParts = false;
          foreach (var oc in inst.InstanceOccurrences)
          {
            if (occurrencesToHide.Contains(oc))
            {
              containsHiddenParts = true;
            }
          }
          if (!containsHiddenParts)
          {
            var rec = AllSupplementalGeometryInComponentAndItsChildComponents(inst.ReferencedEntity, occurrencesToHide);
            ret.AddRange(rec);
          }
        }
      }
      return ret;

    }

    HashSet<ICadComponentOccurrence> AddComponentOccurrencesToView(XPathNavigator csn, string ownerName, string ownerType, int ownerId,
      INamedView view)
    {
      var hiddenComponentOccurrences = new HashSet<ICadComponentOccurrence>();

      var topLevelInstance = cadDocument.GetProduct().RootAssembly.Instances.FirstOrDefault(i => i.ActionId == importActionId && i.ReferencedAssembly != null);
      // Only the first occurrence of the first top-level instance from this import is used; if the
      // import added no assembly instance there is nothing to filter and an empty hidden set comes
      // back.
      var occurrence = topLevelInstance?.InstanceOccurrences.First();
      if (occurrence == null)
        return hiddenComponentOccurrences;

      // Load the hidden component occurrence set from the Layer state element
      if (csn.MoveToChild("LayerState", ""))
      {
        foreach (XPathNavigator hiddenComponent in csn.Select("HiddenComponents/HiddenComponent"))
        {
          var type = ReadString(hiddenComponent, "type");
          var path = ReadString(hiddenComponent, "compPath");
          var componentid = ReadInt(hiddenComponent, "id");
          // When the layer state gives no component path, the numeric id followed by a space
          // stands in as a one-level path for the lookup.
          if (string.IsNullOrEmpty(path)) path = componentid + " ";
          foreach (var hiddenOccurrence in FindOccurrenceByPath(path))
          {
            hiddenComponentOccurrences.Add(hiddenOccurrence);
            // Hiding an occurrence hides its whole subtree, so every descendant goes into the set
            // as well and later checks need no walk up the tree.
            foreach (var childOccurrence in hiddenOccurrence.GetSubtreeComponentOccurrences())
              hiddenComponentOccurrences.Add(childOccurrence);
          }
        }
        csn.MoveToParent();
      }

      // (THIS MUST COME AFTER WE LOAD THE HIDDEN OCCURRENCES!!!) 
      // Load the Default Action and the set of Owners from the SimpRep element
      // We then make a dictionary of all the instance occurrences and use this for doing visibility lookups
      var componentOccurrences = new Dictionary<ICadComponentOccurrence, ProSimpRepActionType>();
      // With no AssemblySimpRep element, every occurrence counts as included by default, so only
      // the layer state can hide anything.
      var defaultAction = ProSimpRepActionType.PRO_SIMPREP_INCLUDE;
      if (csn.MoveToChild("AssemblySimpRep", ""))
      {
        // The simp rep's own default action replaces the include default for every occurrence the
        // dictionary does not list.
        defaultAction = GetProSimprepActionType(ReadString(csn, "defaultAction"));

        PopulateAssemblySimpRepDictionary(csn, "", componentOccurrences);

        csn.MoveToParent();
      }
      else if (hiddenComponentOccurrences.Count == 0)
      {
        //Something weird happened, so just show all occurrences
        return hiddenComponentOccurrences;
      }

      // Ensure that the top-level temporary occurrence path is not visible
      // Because it's a temporary occurrence path it doesn't matter that it doesn't exist anymore
      // We can't remove the occurrence from the view's hidden set of occurrences because it
      // is no longer in the set of known occurrences. So, use the view's  RemoveEntityToShow method.
      view.RemoveEntityToShow(new TemporaryOccurrencesFingerprint(occurrence.BreadCrumbPath));

      //Hide all occurrences if creo, by default, hid them, ...
      foreach (var occ in cadDocument.GetProduct().AllOccurrencesExceptRoot.OfType<ICadComponentOccurrence>())
      {
        // The temporary top-level occurrence is skipped here because it was already taken out of
        // the view just above.
        if (occ == occurrence) continue;
        // An occurrence is shown only when the simp rep includes it and the layer state does not
        // hide it; failing either test puts it in the hidden set, so the returned set covers both
        // sources.
        if (IsOccurrenceVisibleInSimpReps(occ, componentOccurrences, defaultAction) && !hiddenComponentOccurrences.Contains(occ))
        {
          // Only occurrences that reference a part get a fingerprint of their own; assembly
          // occurrences show through their child parts.
          if (occ.Instance.ReferencedPart != null)
          {
            AddEntityToView(view, new TemporaryOccurrencesFingerprint(occ.BreadCrumbPath));
          }
        }
        else
        {
          hiddenComponentOccurrences.Add(occ);
        }
      }

      return hiddenComponentOccurrences;
    }

    /// <summary>
    /// Marks the supplemental geometry listed in a layer state as shown in the view. The hidden set
    /// must be complete first, because every added fingerprint leaves out hidden occurrences.
    /// </summary>
    private void AddVisibleSupplementalGeometryFromLayerState(XPathNavigator csn, string ownerName, string ownerType, int ownerId,
    INamedView view, HashSet<ICadComponentOccurrence> hiddenComponentOccurrences)
    {
      foreach (XPathNavigator vi in csn.Select("VisibleItems/VisibleItem"))
      {
        var name = ReadString(vi, "name");
        var type = ReadString(vi, "type");
        var id = ReadInt(vi, "id");
        var featureType = ReadString(vi, "featureType");
        // The Creo translator stores all Quilt surface entities as supp geom in the root PartDefinition
        // We want to ignore this, especially since we don't assign the correct names to them.
        if (type == "CURVE") continue;

        if (type == "FEATURE")
        {
          if (featureType == "OFFSET LINE") continue; // Creo names offset lines as FEATURE, but doesn't give them unique Ids. Their not really features though, they are curves, so skip this.

          // A feature id that is not in the map is silently dropped; it maps to every piece of
          // geometry that the feature produced.
          if(PtcFeatureId2SuppGeomMap.ContainsKey(id))
          {
            // in theory the supp geometry has all been created now
            // and we can set its displayed property
            // the dictionary lookup gives us all known supplemental geometry, including quilts
            // from which this feature was derived

            foreach(var supp in PtcFeatureId2SuppGeomMap[id])
            {
              if (supp.SupplementalGeometryType == SupplementalGeometryType.Surface)
              {
                continue;  // skip quilts for the moment. performance problems.
              }
              AddSupplementalGeometryToView(supp, view, hiddenComponentOccurrences);
            }
          }
          // Feature entries are fully handled above and must not fall through to the lookup by id.
          continue;
        }

        ViewShowSuppGeomById(ownerName, ownerType, view, GetSuppGeomTypeFromTypeString(type), id, name, hiddenComponentOccurrences);
      }

      if (csn.MoveToChild("VisibleEntities", ""))
      {
        AddVisibleEntitiesToView(csn, view, hiddenComponentOccurrences);
        csn.MoveToParent();
      }
    }

    //==========================================================================
    private void ViewShowGdt(string ownerName, string ownerType, INamedView view, string typeStr, int id, string name, int featureId,
      HashSet<ICadComponentOccurrence> hiddenComponentOccurrences)
    //==========================================================================
    {
      // Shows each matching annotation once per view; the view list kept per annotation only grows
      // when the annotation is newly added to this view.
      foreach (var gdt in FindGdtAnnotationIgnoreOwnerId(ownerName, ownerType, id, name, featureId, GetProGdtTypeFromString(typeStr)))
      {
        //add the extruded annotation
        if (!view.EntitiesToShow.Contains(gdt.TemporaryFingerprint))
        {
          view.AddEntityToShow(gdt.TemporaryFingerprint);
          if (!Annotation2ViewsMap.ContainsKey(gdt))
            Annotation2ViewsMap.Add(gdt, new List<INamedView>());
          Annotation2ViewsMap[gdt].Add(view);
        }

        //for each "Flat-To-View", add the flat
        if (gdt.GdtType == GdtType.PRO_GTOL_FLAT)
        {
          // Flat-to-view tolerances also show their linked notes. This indexes Table2NoteIds
          // directly, so every flat annotation id is expected to have an entry.
          foreach (var noteid in Table2NoteIds[gdt.Id])
          {
            var flat = cadDocument.GetProduct().GdtAnnotationById(gdt.OwnerComponent.Id, noteid);

            // Unlike the annotation itself, the note is added without checking the view first, so
            // a note shared by two tables is recorded against the same view twice.
            view.AddEntityToShow(flat.TemporaryFingerprint);
            if (!Annotation2ViewsMap.ContainsKey(flat))
              Annotation2ViewsMap.Add(flat, new List<INamedView>());
            Annotation2ViewsMap[flat].Add(view);
          }
        }
        else if (gdt.GdtType == GdtType.SurfaceFinish)
        {
          // A surface finish brings into the view the supplemental surfaces it is associated with;
          // associations that do not resolve to supplemental geometry are ignored.
          foreach (var assoc in gdt.GdtAssociations)
          {
            if (assoc.EntityType == EntityType.SupplementalGeometry)
            {
              var surface = cadDocument.GetProduct().FindEntityByCoreEntityId(assoc) as ICadSupplementalGeometry;
              if (surface != null)
              {
                AddSupplementalGeometryToView(surface, view, hiddenComponentOccurrences);
              }
            }
          }
        }
      }

    }

    /// <summary>
    /// Second pass over a component's annotations: surface finishes already shown in the view bring
    /// in their associated surfaces, so this has to run after the annotations are added to the
    /// view.
    /// </summary>
    void ViewShowSuppGeomThatIsAssociatedToVisibleGdt(ICadDagComponent component, INamedView view, HashSet<ICadComponentOccurrence> hiddenComponentOccurrences)
    {
      foreach (var gdt in component.GdtAnnotations)
      {
        //for each visible surface finish, add the sgs that it is associated with
        if (gdt.GdtType == GdtType.SurfaceFinish)
        {
          if (view.EntitiesToShow.Contains(gdt.TemporaryFingerprint))
          {
            foreach (var assoc in gdt.GdtAssociations)
            {
              if (assoc.EntityType == EntityType.SupplementalGeometry)
              {
                var ent = cadDocument.GetProduct().FindEntityByCoreEntityId(assoc);
                if (ent != null)
                {
                  var surface = ent as ICadSupplementalGeometry;
                  if (surface != null)
                  {
                    AddSupplementalGeometryToView(surface, view, hiddenComponentOccurrences);
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Adds one fingerprint per visible occurrence of the owning component. If every occurrence is
    /// hidden, nothing is added and the geometry stays invisible.
    /// </summary>
    private void AddSupplementalGeometryToView(ICadSupplementalGeometry supplementalGeometry, INamedView view,
      HashSet<ICadComponentOccurrence> hiddenComponentOccurrences)
    {
      // we need to add a supp geom fingerprint for each occurrence that this component appears in

      // In theory there will be at least one occurrence that is not hidden, but we'll take that risk

      var occs = supplementalGeometry.OwnerComponent.Occurrences.Except(hiddenComponentOccurrences);

      // in a case where a top - level assembly is broken into components by Creo ( because of multiple
      // transformations), the assembly itself does not have a breadcrumb path.But it does have 
      // multiple Occurrences ( because of instancing).We need to stick the 
      // Supp geometry into all those Occurrences.

      foreach (var occurrence in occs)
      {
        var fingerprint = new TemporarySupplementalGeometryFingerprint(
          supplementalGeometry.SourceCadId,
          supplementalGeometry.SupplementalGeometryType,
          supplementalGeometry.Name,
          supplementalGeometry.GeometricSignature,
          supplementalGeometry.OwnerComponentId);

        // The same base fingerprint is tied to each occurrence's breadcrumb path, which keeps the
        // copies in one view apart.
        view.AddEntityToShow(fingerprint.WithSpecifiedOccurrence(occurrence.BreadCrumbPath));

      }
    }
    //========================================================================== 
    private void AddEntityToView(INamedView view, ICoreFingerprint entityFingerprint)
    //==========================================================================
    {
      if (!view.EntitiesToShow.Contains(entityFingerprint))
      {
        view.AddEntityToShow(entityFingerprint);
      }
    }
    //========================================================================== 
    private void ViewShowSuppGeomById(string ownerName, string ownerType, INamedView view, SupplementalGeometryType sgType, int id, string sgName,
      HashSet<ICadComponentOccurrence> hiddenComponentOccurrences)
    //==========================================================================
    {
      // Ignore Geometry Groups in Creo, we don't display an icon for them.
      if (sgType == SupplementalGeometryType.Unknown) return;

      foreach (var sg in FindSupplementalGeometries(ownerName, ownerType, id, sgName, sgType))
      {
        //build the fingerprint
        AddSupplementalGeometryToView(sg, view, hiddenComponentOccurrences);
      }
    }

    //========================================================================== 
    private void ViewShowSuppGeomByFeature(string ownerName, string ownerType, int ownerId, INamedView view, string type, int id, string sgName,
      HashSet<ICadComponentOccurrence> hiddenComponentOccurrences)
    //==========================================================================
    {
      //We don't know how to find the feature here FYI
      foreach (var comp in FindAllComponentsByOwnerNameAndTypeAndId(ownerName, ownerType, ownerId))
      {
        //build the fingerprint
        foreach (var sg in FindSupplementalGeometryOnComponent(comp, sgName, id, type))
        {
          AddSupplementalGeometryToView(sg, view, hiddenComponentOccurrences);
        }
      }
    }

    //========================================================================== 
    private SupplementalGeometryType GetSuppGeomTypeFromTypeString(string typeStr)
    //==========================================================================
    {
      if (typeStr == "SURFACE") return SupplementalGeometryType.Surface;
      if (typeStr == "CSYS") return SupplementalGeometryType.CoordSystem;
      if (typeStr == "COORDINATE SYSTEM") return SupplementalGeometryType.CoordSystem;
      if (typeStr == "POINT") return SupplementalGeometryType.ReferencePoint;
      if (typeStr == "CURVE") return SupplementalGeometryType.ReferenceGeometry;
      if (typeStr == "AXIS") return SupplementalGeometryType.ReferenceAxis;
      if (typeStr == "QUILT") return SupplementalGeometryType.Surface;

      // Anything not listed maps to GeometryGroup, and that type is never shown.
      return SupplementalGeometryType.Unknown;
    }

    //========================================================================== 
    private Plane3d GetClippingPlane(XPathNavigator csn)
    //==========================================================================
    {
      var origin = new Vector3d(ReadString(csn, "origin"));
      var normal = new Vector3d(ReadString(csn, "normal"));
      return new Plane3d(origin, normal);
    }

    //========================================================================== 
    private void AddXSecToView(XPathNavigator csn, string ownerName, string ownerType, int ownerId, string viewName)
    //==========================================================================
    {
      // clipping planes are no longer grouped into cross section structures
      var clippingPlane = GetClippingPlane(csn);
      // The plane is added to every named view that matches the owner and view name; with no match
      // the plane is discarded.
      var views = FindNamedViews(ownerName, ownerType, ownerId, viewName);
      foreach (var view in views)
      {
        view.AddClippingPlane(clippingPlane);
      }
    }

    //========================================================================== 
    private void ExtractVariableTexts(XPathNavigator annot, ICadGdtAnnotation annotation)
    //==========================================================================
    {
      foreach (XPathNavigator variatbleText in annot.Select("VariableTexts/VariableText"))
      {
        var key = ReadString(variatbleText, "key");
        var value = ReadString(variatbleText, "value");
        annotation.AddImportedAttributeValue(key, value);
      }
    }

    private void ExtractSurfaceFinishLayoutControlPoints(XPathNavigator annot, ICadGdtAnnotation annotation)
    {
      var locationXPath = annot.SelectSingleNode("LayoutControlPoints/Location/@location");
      // Without a layout location, the leader list is left untouched as well.
      if (locationXPath == null)
        return;

      var location = locationXPath.Value;
      annotation.QipSurfaceFinishLocation = QipPoint(location);

      if (annotation.QipSurfaceFinishLeaders == null)
      {
        annotation.QipSurfaceFinishLeaders = new List<Vector3d>();
      }
      else  // this should be impossible
      {
        logger.LogWarning("(annotation id={}).QipSurfaceFinishLeaders was already populated.", annotation.Id);
      }

      foreach (XPathNavigator leaderPointXPath in annot.Select("LayoutControlPoints/Leaders/Leader"))
      {
        var leaderPoint = ReadString(leaderPointXPath, "point");
        annotation.QipSurfaceFinishLeaders.Add(QipPoint(leaderPoint));
      }
    }

    Selmevex.Core.Framework.Utility.IOutputArgs ReadProEngineerGeneratedStepFile(string stepFileName, ref ICadDocument stepDocument, ProgressTracker progressTracker)
    {
      // The STEP file was exported from Creo has &SELMEVEX as the view name and
      // Also, the parts in the STEP file all have names (such as asm_top.prt) of the
      // component.  The import of the STEP file will show these are file
      // names which will be useless to us as Creo adds SELMEVEX000001 in
      // the parts file for each and every part so, we need to restore
      // the part names to the way they are in the PRT file.  The parts
      // therefore have id's which are defined in the PRT file.
      // This creates the creo part id to geometry mapping table.


      var stepFormat = CoreToolkitFactory.Instance.GetFormat(EFactoryTypes.StepFileFormat) as ICadFileFormat;
      if (stepFormat == null)
      {
        return CoreOutputArgs.Fail("Could not get STEP file format.");
      }
      // The STEP pass only supplies graphics. PMI and attributes are limited to graphics because
      // annotations come from the XML export instead.
      stepFormat.GetImportOptions().ImportPmiScope = EScope.GraphicsOnly;

      stepFormat.GetImportOptions().ImportAttributesScope = EScope.GraphicsOnly;
      stepFormat.GetImportOptions().ImportSupplementalGeometryScope = importPreferences.SupplementalGeometryImportScope;
      // An empty option set clears any named options left over from an earlier read with this
      // shared format instance.
      stepFormat.SetNamedOptions(new ListDictionary());

      IOutputArgs outputArg = stepFormat.ReadDocument(stepFileName, ref stepDocument, importActionId, progressTracker);

      if (outputArg.Success)
      {
        if (stepDocument?.GetProduct() == null)
        {
          return CoreOutputArgs.Fail("No new components created");
        }
        // A product with no parts is treated as a failed read, even when the STEP reader reported
        // success.
        if (stepDocument.GetProduct().PartCount == 0)
        {
          return CoreOutputArgs.Fail("No new parts created");
        }
        // Instancing is corrected before the supplemental geometry is discarded, while the
        // components are still those of this import.
        FormatHelpers.CorrectInstancingOfAssemblies(stepDocument, importActionId);

        DiscardAllSupplementalGeometryButRecordCandidatesForCosmeticTextLines(stepDocument);
      }

      return outputArg;

    }

    /// <summary>
    /// Removes all supplemental geometry from the components of this import. Two-vertex items are
    /// kept aside first as possible cosmetic text lines, because the XML export recreates the rest.
    /// </summary>
    protected void DiscardAllSupplementalGeometryButRecordCandidatesForCosmeticTextLines(ICadDocument stepDocument)
    {
      // each "component" is a root level part. In ProE multilevel assemblies
      // the root level parts may have upstream parts. These are what are presented
      // in the Model Tree of Creo, and is usually much deeper than the three
      // levels of STEP AP214, due to frames i guess
      foreach (var component in stepDocument.GetProduct().Components)
      {
        // Components from other import actions in the same document are left untouched.
        if (component.ActionId != importActionId)
          continue;

        foreach (var sg in component.SupplementalGeometry)
        {
          if (sg.VisualRepresentation.VertexCount == 2)
          {
            CandidateCosmeticTextLines.Add(sg);
          }
        }

        // Removal goes through a copy, because removing from the collection that is being
        // enumerated would break the loop.
        var list = new List<ICadSupplementalGeometry>();
        list.AddRange(component.SupplementalGeometry);
        foreach (var sg in list)
        {
          component.RemoveSupplementalGeometry(sg);
        }
      }
    }

    private void SetDefaultCameraView(INamedView view, BBox bbox)
    {
      view.Projection = EViewProjectionMode.Parallel;
      view.Position = new Vector3d(0, 0, 0);
      // Isometric-style default: looking along (1,1,-1) with Z up, which is normalized to about
      // (0.577,0.577,-0.577).
      view.ViewDirection = new Vector3d(1, 1, -1);
      view.ViewDirection.NormalizeInPlace();
      view.UpVector = new Vector3d(0, 0, 1);
      view.CameraFitToBbox(bbox);
    }

    private INamedView CreateViewFromCreoMatrices(ICadDagComponent component, string viewName, string viewMatrix, string windowMatrix, Vector3d windowCenter)
    {
      var view = cadDocument.GetProduct().CreateNamedView(viewName, RenderMode.Shaded, importActionId, component);

      // Check if we have all the data needed
      if (string.IsNullOrEmpty(viewMatrix) || string.IsNullOrEmpty(windowMatrix) || windowCenter == null)
      {
        SetDefaultCameraView(view, GetComponentGeometryBBox(component));
        return view;
      }

      // Used the saved View Orientation and window center to calculate an automatic view
      var profileViewMatrix = GetUnNormalizedMatrix(viewMatrix);
      var profileWindowMatrix = GetUnNormalizedMatrix(windowMatrix);
      // the model view matrix is the combination of the view matrix and the window matrix
      // mview = view*window. We want the orient view since that goes from model to view
      var orientMview = profileViewMatrix.Multiply(profileWindowMatrix);
      var invMview = orientMview.Inverse();
      // the view matrix rotates but does not translate the model
      var invViewMatrix = profileViewMatrix.Inverse();
      // the window matrix scales and translates, the orient view does not
      var invWindowMatrix = profileWindowMatrix.Inverse();

      // Create the actual underlying selmevex named view
      view = cadDocument.GetProduct().CreateNamedView(viewName, RenderMode.Shaded, importActionId, component);

      // The camera's view direction is simply the inverse model view matrix Z rotation
      view.ViewDirection = invViewMatrix.GetZRotation().Normalize().Scale(-1);

      // The camera's up vector can also be gathered from the view matrix transform
      // However, in this case we want to use the y unit vector rotated by the real
      // view since the view maybe something abnormal and the up vector should
      // be the y rotate vector direction
      view.UpVector = invViewMatrix.GetYRotation().Normalize();

      // default to orthographic camera for now
      view.Projection = EViewProjectionMode.Parallel;

      // The camera's position is the view translation in this case.
      // However, instead of taking the raw view translation, we use the inverted
      // model view matrix translation that way its normalized to the selmevex assembly
      var wcsPosition = invMview.GetTranslate();

      // the ProE windows center is in window space so we moce that to model
      // space using the view transform, use a dummy vector for the WCS camera position for now
      // We want to make the camera center by moving the default center of the view using the profile data
      // so take the default camera center and move it by the window center and the window display center in model
      // space
      var defaultCameraCenter = new Vector3d(windowCenter.X, windowCenter.Y, 0);
      // TransformNormal moves the window center by rotation and scale only, so it becomes an
      // offset and not a point.
      var modelSpaceDefaultCameraCenter = invMview.TransformNormal(defaultCameraCenter);

      // This is the transform with which we want to orient the camera in order to position it in model space
      var cameraModelSpaceTransform = new Matrix4x4(invMview);
      // Shifting the camera translation by that offset centres the camera on the saved window
      // center.
      cameraModelSpaceTransform.SetTranslate(cameraModelSpaceTransform.GetTranslate().Add(modelSpaceDefaultCameraCenter));

      var cameraModelSpacePosition = cameraModelSpaceTransform.GetTranslate();
      view.Position = cameraModelSpacePosition;
      // The target distance is the distance from the camera to the shifted window center.
      view.TargetDistance = (float)modelSpaceDefaultCameraCenter.DistanceBetween(cameraModelSpacePosition);

      // orthographic camera is centered around the ortho3d window matrix translation
      NormalizeProEMatrix(ref cameraModelSpaceTransform);

      // Also, we need to use the clipping values as the camera's display range in order to get the proper sized window.
      // We use the position transformed into camera space to do this
      var positionCameraSpace = cameraModelSpaceTransform.Inverse().TransformPosition(wcsPosition);

      // save the ortho clipping values
      view.ClipX = (float)(-positionCameraSpace.X);
      view.ClipY = (float)(-positionCameraSpace.Y);
      // The window size follows the vertical clip extent.
      view.WindowSize = view.ClipY;

      return view;
    }

    private INamedView CreateMbdView(ICadDagComponent component, string viewName, string viewMatrix, string windowMatrix, Vector3d windowCenter)
    {
      // The bounding box is taken before the view is built, and it includes annotations, so that
      // the refit covers them too.
      var bbox = GetComponentGeomPlusGdtBBox(component);
      var view = CreateViewFromCreoMatrices(component, viewName, viewMatrix, windowMatrix, windowCenter);

      if (view != null)
      {
        component.AddView(view);

        //add this to each view visible
        foreach (var occ in component.Occurrences)
        {
          ICoreFingerprint fp = new TemporaryOccurrencesFingerprint(occ.BreadCrumbPath);
          view.AddEntityToShow(fp);
        }

        //Refit camera since all geometry is now present
        view.AdjustCameraToAvoidClipping(bbox);
        if (view.Projection == EViewProjectionMode.Parallel)
        //Position and Target distance need to be updated ... but why?
        {
          var geomBbox = GetComponentGeometryBBox(component);
          // In orthographic views the target distance is reset to the distance to the geometry
          // center, which leaves out annotations.
          view.TargetDistance = (float)view.Position.DistanceBetween(geomBbox.Center());
        }
      }
      return view;
    }

    private void CopyStream(Stream input, Stream output)
    {
      var buffer = new byte[8192];
      int bytesRead;
      while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
      {
        output.Write(buffer, 0, bytesRead);
      }
    }

    private Stream GetEmbeddedStream(string embeddedFilename)
    {
      var assembly = Assembly.GetExecutingAssembly();
      // Resource names are the namespace prefix plus the file name, so a renamed file or folder
      // makes this throw.
      var stepConfigStream = assembly.GetManifestResourceStream("ProEngineerAdvancedFormat." + embeddedFilename);
      if (stepConfigStream == null)
      {
        throw new Exception("The embedded file " + embeddedFilename + " was not found.");
      }
      return stepConfigStream;
    }

    private void CopyStepConfigFile(string theFolderPath)
    {
      // the structure of this embedded resource is namespace.object where the file was added
      // so, this is ProEngineerAdvancedFormat folder, which contains the step config file
      // it would be possible to embed a folder wide configuration file that could be selected
      // based on the version of Creo we are using, but we don't (yet)
      using (var stepConfigStream = GetEmbeddedStream("creo4_profile_ap203_is.dep_step"))
      using (var outputStream = File.Create(theFolderPath + Path.DirectorySeparatorChar + "creo4_profile_ap203_is.dep_step"))
      {
        CopyStream(stepConfigStream, outputStream);
      }
    }

    string GetProToolkitTranslatorName()
    {
      // If the parametric executable is missing, the version cannot be checked, so the older
      // translator name is used.
      if (!File.Exists(ParametricExePath))
      {
        return Creo8TranslatorName;
      }
      // A null installed version compares false, so it also gets the older translator name.
      return CreoInstalledVersion?.Major >= 11 ? Creo11TranslatorName : Creo8TranslatorName;
    }
  }
}
