/*
 * Resolves items read from a PMI XML document, each identified by owner name, owner type and PTC
 * id, to components, supplemental geometry, GD&T annotations and named views that already exist in
 * the CAD document, and then applies layer blanking, occurrence colors and combined-state views.
 * Component lookups go through OwnerNameToComponentsMap and AllCreatedComponents: an exact id
 * match is tried first and a name-and-type match is the fallback. ProcessLayers,
 * ProcessAssemblyOccurrences and ProcessViews walk the XML and fill shared collections such as
 * BlankNamedLayers, SupplementalGeometryIsHidden and the per-view visibility data.
 * FindComponentsByOwnerName throws while OwnerNameToComponentsMap is empty, so that map has to be
 * filled before any lookup that falls back to it.
 */
using Selmevex.Core.Component.Cad.Implementation.FormatUtility;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.TranslationLogging;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Xml.XPath;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
  public partial class ProEngineerAdvancedFileFormat : CadFileFormat
  {
    /// <summary>
    /// Linear scan over every owner's component list that returns the featId of the first entry
    /// whose component Id equals componentId. If an id appears more than once, enumeration order
    /// decides which entry wins, and -1 means no entry matched.
    /// </summary>
    private int GetPtcFeatureIdFromComponentId(int componentId)
    {
      foreach (KeyValuePair<string, ICollection<PtcComponentInfo>> item in OwnerNameToComponentsMap)
      {
        foreach (PtcComponentInfo item2 in item.Value)
        {
          if (item2.component.Id == componentId)
          {
            return item2.featId;
          }
        }
      }
      return -1;
    }

    /// <summary>
    /// Returns -1 for null input or when the string has no "=[". Otherwise it takes the text after
    /// the first "=[" up to the first "(" and passes it to FormatHelpers.GetCadIdFromPersistentId.
    /// For the example below, parts[1] is "379(pid);990(type)]=", so "379" is passed on.
    /// </summary>
    public static int ExtractSourceCadId(string cadIdString)
    {
      if (cadIdString == null) { return -1; }
      // example: //CADId="Pid(Part3.asm.2)=[379(pid);990(type)]="
      var parts = cadIdString.Split(new[] { "=[" }, 2, StringSplitOptions.None);

      if (parts.Length == 2)
      {
        return FormatHelpers.GetCadIdFromPersistentId(parts[1].Split(new[] { '(' })[0]);
      }
      return -1;
    }

    /// <summary>
    /// Collects supplemental geometry on components with the given owner name and type whose source
    /// id resolves to datumId. With SupplementalGeometryType.Any, only the name filter applies.
    /// With a specific type, sgName is ignored and only the geometry type has to match.
    /// </summary>
    IEnumerable<ICadSupplementalGeometry> FindSupplementalGeometries(string datumOwnerName, string datumOwnerType, int datumId, string sgName, SupplementalGeometryType suppGeomType)
    {
      var list = new List<ICadSupplementalGeometry>();
      foreach(var c in FindComponentsByOwnerName(datumOwnerName, datumOwnerType)) {
        foreach(var sg in c.SupplementalGeometry) {
          if (ExtractSourceCadId(sg.SourceCadId) == datumId) {
            if (suppGeomType == SupplementalGeometryType.Any) {
              // An empty sgName acts as a wildcard, so every geometry with the matching id is
              // accepted.
              if (sgName == "" || sgName == sg.Name) {
                list.Add(sg);
              }
            }
            else {
              if (sg.SupplementalGeometryType == suppGeomType) {
                list.Add(sg);
              }
            }
          }
        }
      }
      return list;
    }

    IEnumerable<ICadSupplementalGeometry> FindSupplementalGeometriesLoose(string datumOwnerName, string ownerType, int datumId)
    {
      // Empty name plus Any means every geometry on the owner's components whose source id equals
      // datumId is returned.
      return FindSupplementalGeometries(datumOwnerName, ownerType, datumId, "", SupplementalGeometryType.Any);
    }

    List<ICadDagComponent> FindComponentsByOwnerName(string componentName, string ownerType)
    {
      // The empty-map check stops lookups that run before the map is populated. After it, the map
      // is indexed directly by componentName, so an unknown name is not turned into an empty
      // result here.
      if (OwnerNameToComponentsMap.Count == 0)
      {
        throw new Exception("ownerNameToComponentsMap not initialized");
      }
      return OwnerNameToComponentsMap[componentName]
          .Where(ptcComp => ptcComp.componentType == GetComponentType(ownerType))
          .Select(ptcComp => ptcComp.component).ToList();
    }

    /// <summary>
    /// Returns every created component that matches name, type and PTC id exactly. When there is
    /// none, it falls back to all components with that owner name and type, regardless of id, so
    /// callers can get several components or ones with a different id.
    /// </summary>
    List<ICadDagComponent> FindAllComponentsByOwnerNameAndTypeAndId(string componentName, string type, int ptcId)
    {
      var foundComponents = new List<ICadDagComponent>();
      foreach (var c in AllCreatedComponents)
      {
        if (c.ownerName == componentName && c.type == type && c.ptcId == ptcId)
        {
          foundComponents.Add(c.component);
        }
      }
      if (foundComponents.Count > 0)
      {
        return foundComponents;
      }
      return FindComponentsByOwnerName(componentName, type);
    }

    ICadDagComponent FindComponentByOwnerNameAndTypeAndId(string componentName, string type, int ptcId)
    {
      // Holds the first component that matches name and type but not ptcId. It is returned only if
      // the scan finds no exact match.
      CreatedComponent sloppyMatchComponent = null;
      foreach (var c in AllCreatedComponents)
      {
        if (c.ownerName == componentName && c.type == type && c.ptcId == ptcId)
        {
          return c.component;
        }
        else if (c.ownerName == componentName && c.type == type && sloppyMatchComponent == null)
        {
          sloppyMatchComponent = c;
        }
      }
      // Reached only when no exact match exists. The warning is logged even when the result is
      // null.
      logger.LogWarning("Returning {} from FindComponentByOwnerNameAndTypeAndId which doesn't match the specified ptcId ({} {} {})",
          sloppyMatchComponent == null ? "null" : sloppyMatchComponent.ownerName, componentName, type, ptcId);
      return sloppyMatchComponent?.component;
    }

    bool ComponentNameMatchesMangledStepName(ICadDagComponent component, string stepName)
    {
      // Tries the close match first and uses the truncated-name rule only as a fallback.
      return ComponentNameCloselyMatchesMangledStepName(component, stepName) || ComponentNameSloppyMatchesMangledStepName(component.Name, stepName);
    }

    bool ComponentNameCloselyMatchesMangledStepName(ICadDagComponent component, string stepName)
    {
      // Case-insensitive equality is always tried. The suffix rules below apply only to parts and
      // assemblies, so other component kinds match on equality alone.
      if (component.Name.ToLower().Equals(stepName.ToLower(), StringComparison.Ordinal))
      {
        return true;
      }

      if (component is ICadPart)
      {
        // works: "PART1-150:19"."150-Oct2018-PD-Complete-v.1.prt"."PART1"."150-Oct2018-PD-Complete-v.1_af".123456("pid").101("geomtag").1
        // works: "PART1-150:19"."Part1.prt"."Part1"."Part1".123456("pid").101("geomtag").1
        // works: "PART1-150:19"."Part1.prt"."Part1"."Part1_AF".123456("pid").101("geomtag").1

        // works: "PART1-150:19"."150-Oct2018-PD-Complete-v.1.prt"."PART1"."150-Oct2018-PD-Co".123456("pid").101("geomtag").1
        // works: "PART1-150:19"."Part1.prt"."Part1"."Part1".123456("pid").101("geomtag").1
        // works: "PART1-150:19"."Part1.prt"."Part1"."Part1_AF".123456("pid").101("geomtag").1

        foreach (String suffix in new string[] {".prt", "_af"})
        {
          // Checked in both directions, because either name may carry the suffix. Example:
          // component "Part1_AF" and step name "part1" give "part1_af".StartsWith("part1_af"),
          // which is true. Component "Part1" and step name "PART1.prt" match through the second
          // test.
          if (component.Name.ToLower().StartsWith(stepName.ToLower() + suffix.ToLower(), StringComparison.Ordinal)
              || stepName.ToLower().StartsWith(component.Name.ToLower() + suffix.ToLower(), StringComparison.Ordinal))
          {
            return true;
          }
        }
      }
      else
      if (component is ICadAssembly)
      {
        // "Insp_PCB.asm"."Insp_PCB.asm"."Insp_PCB_AF_2".2832970("pid").104("geomtag").1
        foreach (String suffix in new string[] {".asm", "_af", "_asm"})
        {
          if (component.Name.ToLower().StartsWith(stepName.ToLower() + suffix.ToLower(), StringComparison.Ordinal)
              || stepName.ToLower().StartsWith(component.Name.ToLower() + suffix.ToLower(), StringComparison.Ordinal))
          {
            return true;
          }
        }
      }

      return false;
    }

    static public bool ComponentNameSloppyMatchesMangledStepName(string componentName, string stepName)
    {
      // Only step names of exactly 31 characters qualify. Example:
      // "LONG_ASSEMBLY_NAME_TRUNCATE_AF2" has "_AF" at index 27, the "2" after it parses as an
      // int, and the prefix "LONG_ASSEMBLY_NAME_TRUNCATE" then matches a component named
      // "long_assembly_name_truncated" case-insensitively.
      if (stepName.Length == 31)
      {
        // LastIndexOf is ordinal and case-sensitive, so only an upper-case "_AF" is found.
        var i1 = stepName.LastIndexOf("_AF", StringComparison.Ordinal);
        if (i1 != -1)
        {
          var n = stepName.Substring(i1 + 3);
          // A name ending in "_AF" with nothing after it fails here, because an empty string does
          // not parse.
          if (!int.TryParse(n, out var _))
          {
            return false;
          }
          var s1 = stepName.Substring(0, i1);
          return componentName.ToUpper().StartsWith(s1.ToUpper());
        }
      }
      return false;
    }

    /// <summary>
    /// Searches only parts or assemblies created by this import action (ActionId ==
    /// importActionId). Close matches are collected first, and the sloppy rule runs only when no
    /// close match was found at all. Any type other than "PART" or "ASSEMBLY" produces a console
    /// message and an empty result.
    /// </summary>
    IEnumerable<ICadDagComponent> FindComponentsByMangledStepName(ICadProduct product, string componentName, string type)
    {
      var foundComponents = new List<ICadDagComponent>();
      if (type == "PART")
      {
        foreach (var p in product.Parts)
        {
          if (p.ActionId == importActionId && ComponentNameCloselyMatchesMangledStepName(p, componentName))
          {
            foundComponents.Add(p);
          }
        }
        // The sloppy pass runs only when the close pass found nothing, so a single close match
        // keeps sloppy candidates out.
        if (foundComponents.Count == 0)
        {
          foreach (var p in product.Parts)
          {
            if (p.ActionId == importActionId && ComponentNameSloppyMatchesMangledStepName(p.Name, componentName))
            {
              foundComponents.Add(p);
            }
          }
        }
      }
      else
      if (type == "ASSEMBLY")
      {
        foreach (var a in product.Assemblies)
        {
          if (a.ActionId == importActionId && ComponentNameCloselyMatchesMangledStepName(a, componentName))
          {
            foundComponents.Add(a);
          }
        }
        if (foundComponents.Count == 0)
        {
          foreach (var a in product.Assemblies)
          {
            if (a.ActionId == importActionId && ComponentNameSloppyMatchesMangledStepName(a.Name, componentName))
            {
              foundComponents.Add(a);
            }
          }
        }
      }
      else
      {
        Console.WriteLine("Bad component type: " + type + " on " + componentName);
      }

      if (foundComponents.Count == 0)
      {
        Console.WriteLine(componentName + " foundComponents NONE");
      }
      return foundComponents;
    }

    /// <summary>
    /// Components are resolved with the id fallback, so annotations may come from several
    /// components. An annotation qualifies when the persistent id decoded from its SourceCadId
    /// equals gdtId. It must then match by name when gdtType is Unknown, or by CAD type value
    /// otherwise.
    /// </summary>
    List<ICadGdtAnnotation> FindGdtAnnotation(string ownerName, string ownerType, int ownerId, int gdtId, string gdtName, ProGdtType gdtType)
    {
      var foundAnnotations = new List<ICadGdtAnnotation>();

      foreach (var component in FindAllComponentsByOwnerNameAndTypeAndId(ownerName, ownerType, ownerId))
      {
        foreach (var annot in component.GdtAnnotations)
        {
          DecomposePersistentId(annot.SourceCadId, out int cadType, out _, out int persistId, out _);
          if (persistId == gdtId)
          {
            if (gdtType == ProGdtType.Unknown)
            {
              if (annot.Name == gdtName)
              {
                foundAnnotations.Add(annot);
              }
            }
            else
            {
              if (cadType == GetJtkPmiCadTypeValue(gdtType))
              {
                foundAnnotations.Add(annot);
              }
            }
          }
        }
      }

      return foundAnnotations;
    }

    /// <summary>
    /// Like FindGdtAnnotation, but the owner id is ignored and a feature id test is added. A value
    /// of -1 on either side acts as a wildcard: with annotFeatureId -1, any decoded featId is
    /// accepted.
    /// </summary>
    List<ICadGdtAnnotation> FindGdtAnnotationIgnoreOwnerId(string ownerName, string ownerType, int id, string name, int annotFeatureId, ProGdtType gdtType)
    {
      var foundAnnotations = new List<ICadGdtAnnotation>();
      foreach (var component in FindComponentsByOwnerName(ownerName, ownerType))
      {
        foreach (var annot in component.GdtAnnotations)
        {
          DecomposePersistentId(annot.SourceCadId, out int cadType, out _, out int persistId, out int featId);
          if (persistId == id)
          {
            if (featId == -1 || annotFeatureId == -1 || featId == annotFeatureId)
            {
              if (gdtType == ProGdtType.Unknown)
              {
                if (annot.Name == name)
                {
                  foundAnnotations.Add(annot);
                }
              }
              else
              {
                if (cadType == GetJtkPmiCadTypeValue(gdtType))
                {
                  foundAnnotations.Add(annot);
                }
              }
            }
          }
        }
      }
      return foundAnnotations;
    }

    /// <summary>
    /// Strings not listed here map to Unknown. That makes the find methods above match by
    /// annotation name instead of by CAD type.
    /// </summary>
    ProGdtType GetProGdtTypeFromString(string typeStr)
    {
      switch (typeStr)
      {
        case "DIMENSION": return ProGdtType.ProDimension;
        case "REF_DIMENSION": return ProGdtType.ProRefDimension;
        case "SYMBOL_INSTANCE": return ProGdtType.ProSymbolInstance;
        case "SET_DATUM_TAG": return ProGdtType.ProDatumFeatureSymbol;
        case "NOTE": return ProGdtType.ProNote;
        case "GTOL": return ProGdtType.ProFeatureControlFrame;
        case "MBD_TABLE": return ProGdtType.ProTable;
        case "SURF_FIN": return ProGdtType.ProSurfaceFinish;
        default: return ProGdtType.Unknown;
      }
    }

    /// <summary>
    /// Reads the owner and annotation fields from one annotation element and creates one annotation
    /// on each component the owner resolves to. The list therefore has one entry per resolved
    /// component and is empty when none resolve.
    /// </summary>
    List<ICadGdtAnnotation> BuildGdtAnnotation(XPathNavigator annotNav)
    {
      var annotName = ReadString(annotNav, "ownerName");
      var ownerType = ReadString(annotNav, "ownerType");
      var ownerId = ReadInt(annotNav, "ownerId");
      var gdtName = ReadString(annotNav, "name");
      var gdtAeName = ReadString(annotNav, "aeName");
      var gdtId = ReadInt(annotNav, "id");
      // -1 when the element has no annotFeatId value.
      var annotFeatId = GetAnnotFeatId(annotNav);

      var gdtType = GetProGdtTypeFromString(ReadString(annotNav, "type"));
      var planeType = GetProPlaneTypeFromString(ReadString(annotNav, "planeType"));

      var gdtAnnotationList = new List<ICadGdtAnnotation>();
      foreach (var component in FindAllComponentsByOwnerNameAndTypeAndId(annotName, ownerType, ownerId))
      {
        var gdtAnnotation = CreateCadGdtAnnotation(gdtName, gdtAeName, gdtId, annotFeatId, gdtType, component);
        gdtAnnotationList.Add(gdtAnnotation);

        // Flat-to-screen annotations get only an attribute flag. Every other plane type gets its
        // graphics converted into the annotation's visual representation.
        if (planeType == ProPlaneType.ProPlaneFlatToScreen)
        {
          gdtAnnotation.AddImportedAttributeValue("displayFlatToScreen", true);
        }
        else
        {
          gdtAnnotation.VisualRepresentation = MakePrimitivesFromGraphics(annotNav);
        }
      }
      return gdtAnnotationList;
    }

    /// <summary>
    /// Encodes the persistent id as "=[&lt;pid&gt;(pid);&lt;type&gt;(type)]=". That is the same
    /// shape ExtractSourceCadId reads back, so later lookups can find the annotation by its id.
    /// PublishedName falls back to Name when aeName is null or empty.
    /// </summary>
    ICadGdtAnnotation CreateCadGdtAnnotation(string annotName, string aeName, int gdtId, int featId, ProGdtType proGdtType, ICadDagComponent component)
    {
      var persistId = MakePersistentId(GetJtkPmiCadTypeValue(proGdtType), component.Id, gdtId, featId);
      var sourceCadId = string.Format(CultureInfo.InvariantCulture, "=[{0}(pid);{1}(type)]=", persistId, GetJtkPmiTypeValue(proGdtType));
      var gdtAnnotation = component.CreateCadGdtAnnotation(sourceCadId, GetGdtType(proGdtType));
      gdtAnnotation.Name = annotName;
      gdtAnnotation.PublishedName = string.IsNullOrEmpty(aeName) ? gdtAnnotation.Name : aeName;
      component.AddGdt(gdtAnnotation);
      return gdtAnnotation;
    }

    /// <summary>
    /// Returns at most one component, and only when components have been created. The component may
    /// be a name-and-type match with a different ptcId, in which case
    /// FindComponentByOwnerNameAndTypeAndId logs a warning.
    /// </summary>
    List<ICadDagComponent> FindNamedPartForMeshReplace(string partName, string type, int ptcId)
    {
      var foundComponents = new List<ICadDagComponent>();
      if (AllCreatedComponents.Count > 0)
      {
        var component = FindComponentByOwnerNameAndTypeAndId(partName, type, ptcId);
        if (component != null)
        {
          foundComponents.Add(component);
        }
      }
      return foundComponents;
    }

    IEnumerable<INamedView> FindNamedViews(string ownerName, string ownerType, int ownerId, string viewName)
    {
      var views = new List<INamedView>();

      // Resolution uses the id fallback, so views with the same name on several components are all
      // returned. The console messages below only report that case and the empty case.
      foreach (var comp in FindAllComponentsByOwnerNameAndTypeAndId(ownerName, ownerType, ownerId))
      {
        views.AddRange(comp.Views.Where(view => view.Name == viewName));
      }

      if (views.Count == 0)
      {
        Console.WriteLine("foundViews None");
      }
      if (views.Count > 1)
      {
        Console.WriteLine("foundViews Multiple");
      }

      return views;
    }

    /// <summary>
    /// Does nothing when supplemental geometry import scope is None. Each blank layer is recorded
    /// per resolved component in BlankNamedLayers. Items on a blank layer, or on a layer with the
    /// same name blanked on an ancestor assembly, have their supplemental geometry added to
    /// SupplementalGeometryIsHidden.
    /// </summary>
    void ProcessLayers(XPathDocument xPathDocument)
    {
      // PTCPartLayer
      // <Layers>
      //      <Layer name="Cosmetics" layerDisplay="LAYER_TYPE_BLANK">
      //          <LayerItem>
      //              <ownerType>FEATURE</ownerType>
      //              <id>737992</id>
      //              <name>no_name</name>
      //              <ownerName>Part1</ownerName>
      //              <ownerId>245699</ownerId>
      //          </LayerItem>
      //          <LayerItem>
      //              <ownerType>FEATURE</ownerType>
      //              <id>737975</id>
      //              <name>no_name</name>
      //              <ownerName>Part1</ownerName>
      //              <ownerId>245699</ownerId>
      //          </LayerItem>
      //          <LayerItem>
      //              <ownerType>FEATURE</ownerType>
      //              <id>737058</id>
      //              <name>no_name</name>
      //              <ownerName>Part1</ownerName>
      //              <ownerId>245699</ownerId>
      //          </LayerItem>
      //      </Layer>
      //  </Layers>
      if (importPreferences.SupplementalGeometryImportScope == EScope.None)
      {
        return;
      }
      foreach (XPathNavigator xComponent in xPathDocument.CreateNavigator().Select("/PMI/Component"))
      {
        var ownerName = ReadString(xComponent, "ownerName");
        var ownerType = ReadString(xComponent, "ownerType");
        var ownerId = ReadInt(xComponent, "ownerId");
        // These components are used both for recording blank layers and for the ancestor check.
        List<ICadDagComponent> components = FindAllComponentsByOwnerNameAndTypeAndId(ownerName, ownerType, ownerId);

        foreach (XPathNavigator xLayer in xComponent.Select("Layers/Layer"))
        {
          var layerName = ReadString(xLayer, "name");
          Console.WriteLine(layerName);
          var layerDisplay = ReadString(xLayer, "layerDisplay");

          if (layerDisplay == "LAYER_TYPE_BLANK")
          {
            foreach (var component in components)
            {
              BlankNamedLayers.Add(new BlankLayer(layerName, component));
            }
          }

          // IsBlankedByParentComponent reads only the BlankNamedLayers entries recorded so far. An
          // ancestor's blank layer therefore counts only if that ancestor's Component element came
          // earlier in the document.
          if (layerDisplay == "LAYER_TYPE_BLANK" || IsBlankedByParentComponent(layerName, components))
          {
            foreach (XPathNavigator xLayerItem in xLayer.Select("LayerItem"))
            {
              var ownerName2 = ReadString(xLayerItem, "ownerName");
              var ownerType2 = ReadString(xLayerItem, "ownerType");
              var ownerId2 = ReadInt(xLayerItem, "ownerId");
              // Layer items carry their own owner, which can differ from the component that owns
              // the layer.
              var components2 = FindAllComponentsByOwnerNameAndTypeAndId(ownerName2, ownerType2, ownerId2);

              var type = ReadString(xLayerItem, "type");
              var ptcId = ReadInt(xLayerItem, "id");
              var itemName = ReadString(xLayerItem, "name");

              foreach (var component2 in components2)
              {
                foreach (var sg in FindSupplementalGeometryOnComponent(component2, itemName, ptcId, type))
                {
                  SupplementalGeometryIsHidden.Add(sg);
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns true when a blank layer with the same name was recorded on any component that
    /// contains one of the given components somewhere in its instance tree.
    /// </summary>
    bool IsBlankedByParentComponent(string layerName, List<ICadDagComponent> components)
    {
      foreach (var blankLayer in BlankNamedLayers)
      {
        if (blankLayer.layerName == layerName)
        {
          foreach (var component in components)
          {
            if (IsChildComponent(blankLayer.component, component))
            {
              return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Depth-first search through assembly instances at any depth, comparing by Id. A part as
    /// parent always yields false.
    /// </summary>
    bool IsChildComponent(ICadDagComponent parentComponent, ICadDagComponent childComponent)
    {
      if (parentComponent is ICadAssembly ca)
      {
        foreach (var i in ca.Instances)
        {
          if (i.ReferencedEntity.Id == childComponent.Id)
          {
            return true;
          }
          if (IsChildComponent(i.ReferencedEntity, childComponent))
          {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// NOTE and DIMENSION items never map to supplemental geometry. FEATURE items use the feature
    /// map filtered to this component, CURVE and POINT items use the component's own geometry, and
    /// any other type returns an empty list.
    /// </summary>
    IEnumerable<ICadSupplementalGeometry> FindSupplementalGeometryOnComponent(ICadDagComponent component, string itemName, int itemId, string itemType)
    {
      var foundSuppGeom = new List<ICadSupplementalGeometry>();

      if (itemType == "NOTE" || itemType == "DIMENSION")
      {
        return foundSuppGeom;
      }
      if (itemType == "FEATURE")
      {
        // The feature map is indexed directly by itemId rather than through a guarded lookup.
        foreach (var suppGeom in PtcFeatureId2SuppGeomMap[itemId])
        {
          if (suppGeom.OwnerComponent.Id == component.Id)
          {
            foundSuppGeom.Add(suppGeom);
          }
        }
      }
      if (itemType == "CURVE" || itemType == "POINT")
      {
        // Try the file-level embedded curves
        if (itemType == "CURVE" && ComponentId2CurveId2SuppGeomCurveMap.TryGetValue(component.Id, out var curveId2SuppGeomCurve) &&
            curveId2SuppGeomCurve.TryGetValue(itemId, out var suppGeom1))
        {
          foundSuppGeom.Add(suppGeom1);
        }

        foreach (var suppGeom in component.SupplementalGeometry)
        {
          if (ExtractSourceCadId(suppGeom.SourceCadId) == itemId)
          {
            // Curves accept reference geometry or B-rep curves, while points accept only reference
            // points.
            if (itemType == "CURVE")
            {
              if (suppGeom.SupplementalGeometryType == SupplementalGeometryType.ReferenceGeometry ||
                   suppGeom.SupplementalGeometryType == SupplementalGeometryType.BrepCurve)
                {
                  foundSuppGeom.Add(suppGeom);
                }
            }
            else
            {
              if (itemType == "POINT")
                {
                  // These can have big sourceCadIds with embedded .01 values, like this:
                  // 87.46036372208593920(deredurferveridfer.prt2.2)=[9d2(pid)8(type)].0100J
                  if (suppGeom.SupplementalGeometryType == SupplementalGeometryType.ReferencePoint)
                  {
                    foundSuppGeom.Add(suppGeom);
                  }
                }
              }
          }
        }
      }
      // "no_name" marks an unnamed item, as in the layer XML example above. Warnings about zero or
      // several matches are printed only for named items.
      if (!string.IsNullOrEmpty(itemName) && itemName != "no_name")
      {
        if (foundSuppGeom.Count == 0)
        {
          Console.WriteLine("Warning: Not found " + itemName);
        }
        if (foundSuppGeom.Count > 1)
        {
          Console.WriteLine("Warning: Multiple found " + itemName);
        }
      }
      return foundSuppGeom;
    }

    /// <summary>
    /// Only PART occurrences get the override color. Every occurrence found by the path receives
    /// the same color.
    /// </summary>
    void ProcessAssemblyOccurrences(XPathDocument xPathDocument)
    {
      foreach (XPathNavigator xAsmComp in xPathDocument.CreateNavigator().Select("/PMI/AssemblyOccurrences/AsmComp"))
      {
        var compPath = ReadString(xAsmComp, "compPath");
        var type = ReadString(xAsmComp, "type");
        var color = GetXmlColor(xAsmComp, "Color");

        if (type == "PART")
        {
          foreach (var occurrence in FindOccurrenceByPath(compPath))
          {
            if (occurrence is ICadPartOccurrence po)
            {
              po.OverrideColor = color;
            }
          }
        }
      }
    }

    /// <summary>
    /// Builds one named view per CombinedState, in a fixed order: suppressed features are recorded,
    /// bodies and occurrences are added, layer-state visibility is applied, then cross sections,
    /// annotations, explode states, quilts or default geometry, and finally embedded curves. The
    /// ownerNameToVisibleSuppGeomIds dictionary returned by the occurrence step is passed to every
    /// later step that changes visibility.
    /// </summary>
    void ProcessViews(XPathDocument xPathDocument)
    {
      // See doc\ptc_pmi_xml.xsd
      var n = xPathDocument.CreateNavigator();
      var views = new List<INamedView>();

      foreach (XPathNavigator nComb in n.Select("/PMI/Component//CombinedStates/CombinedState"))
      {
        var viewName = ReadString(nComb, "name");
        var ownerName = ReadString(nComb, "ownerName");
        var ownerType = ReadString(nComb, "ownerType");
        var ownerId = ReadInt(nComb, "ownerId");
        var viewMatrixStr = ReadString(nComb, "viewMatrix");
        var windowMatrixStr = ReadString(nComb, "windowMatrix");
        // Stays null when the combined state has no windowCenter value.
        Vector3d windowCenter = null;
        var windowCenterStr = ReadString(nComb, "windowCenter");
        if (!string.IsNullOrEmpty(windowCenterStr))
        {
          windowCenter = new Vector3d(windowCenterStr);
        }
        var isSgConstrainedByDetailTree = ReadString(nComb, "isSuppGeomConstrainedByDetailTree") == "true";

        INamedView mbdView = null;
        // A view is created for each resolved top-level component. If several qualify, only the
        // last one is kept and processed.
        foreach (var c in FindAllComponentsByOwnerNameAndTypeAndId(ownerName, ownerType, ownerId))
        {
          if (IsTopLevel(c))
          {
            mbdView = CreateMbdView(c, viewName, viewMatrixStr, windowMatrixStr, windowCenter);
          }
        }

        if (mbdView != null)
        {
          views.Add(mbdView);

          // Suppress annotations referencing containing simpReps first.  If an
          // annotation references the master rep, then that takes priority.
          if (nComb.MoveToChild("PartSimpRep", ""))
          {
            RecordAnnotationFeaturesSuppressedInPartLevelSimpRep(nComb, mbdView);
            nComb.MoveToParent();
          }

          var usingSimpRep = false;
          if (nComb.MoveToChild("PartSimpRep", ""))
          {
            var simpRepName = AddPartSimplifiedRepBodiesToView(nComb, mbdView);

            // usingSimpRep is true only when a simplified rep exists and does not match the master
            // rep. That setting disables layer-state visibility and the default-geometry fallback
            // below.
            usingSimpRep = !IsSimpRepCompatibleWithMasterRep(simpRepName, mbdView);

            RecordSupplementalGeometrySuppressedInPartLevelSimpRep(nComb, mbdView);

            nComb.MoveToParent();
          }
          else
          {
            AddPartMasterRepBodiesToView(mbdView);
          }

          var ownerNameToVisibleSuppGeomIds = AddComponentOccurrencesToView(nComb, ownerName, ownerType, ownerId, mbdView);

          // Records whether a LayerState element exists, even when it is then skipped, so the
          // fallback at the end knows that the XML described visibility.
          var couldAddVisibleSuppGeomFromXml = nComb.MoveToChild("LayerState", "");
          if (couldAddVisibleSuppGeomFromXml)
          {
            if (!usingSimpRep)
            {
              AddVisibleSupplementalGeometryFromLayerState(nComb, ownerName, ownerType, ownerId, mbdView, ownerNameToVisibleSuppGeomIds);
            }
            nComb.MoveToParent();
          }

          if (nComb.MoveToChild("XSec", ""))
          {
            AddXSecToView(nComb, ownerName, ownerType, ownerId, viewName);
            nComb.MoveToParent();
          }

          foreach (XPathNavigator a in nComb.Select("CombstateAnnotations/Annotation"))
          {
            // ownerName and ownerId for Annotations are not the componentName and Id (for parts)
            var annotName = ReadString(a, "ownerName");
            var ownerType2 = ReadString(a, "ownerType");
            ReadInt(a, "ownerId");
            var gdtId = ReadInt(a, "id");
            var annotFeatId = GetAnnotFeatId(a);
            var gdtName = ReadString(a, "name");
            var gdtType = ReadString(a, "type");
            var statusFlag = ReadString(a, "statusFlag");
            var isInactive = ReadString(a, "isInactive");
            var isShown = ReadString(a, "isShown");

            // Only annotations with statusFlag "0" are processed. POINT and AXIS items are shown
            // by id. FEATURE and CURVE items are shown by feature, using the combined state's
            // ownerId. Every other type is shown only when active and shown and not suppressed for
            // this view.
            if (statusFlag == "0") // hidden in view
            {
              if (gdtType == "POINT" || gdtType == "AXIS")
              {
                var suppGeomType = GetSuppGeomTypeFromTypeString(gdtType);
                ViewShowSuppGeomById(annotName, ownerType2, mbdView, suppGeomType, gdtId, gdtName, ownerNameToVisibleSuppGeomIds);
              }
              else
              if (gdtType == "FEATURE" || gdtType == "CURVE")
              {
                ViewShowSuppGeomByFeature(annotName, ownerType2, ownerId, mbdView, gdtType, gdtId, gdtName, ownerNameToVisibleSuppGeomIds);
              }
              else
              if (isInactive == "0" && isShown == "1")
              {
                // An annotation whose feature id has an entry for this view in
                // AnnotationElemIsSuppressedInView is left out of the view.
                if (!(AnnotationElemIsSuppressedInView.ContainsKey(mbdView) && AnnotationElemIsSuppressedInView[mbdView].ContainsKey(annotFeatId)))
                {
                  ViewShowGdt(annotName, ownerType2, mbdView, gdtType, gdtId, gdtName, annotFeatId, ownerNameToVisibleSuppGeomIds);
                }
              }
            }
          }

          if (nComb.MoveToChild("ExplodeState", ""))
          {
            AddExplodeStatesToView(nComb, ownerName, ownerType, ownerId, viewName);
            nComb.MoveToParent();
          }

          // Quilts are used when the detail tree constrains supplemental geometry and the XML
          // lists them. The default component geometry is added only when no layer state,
          // detail-tree constraint or incompatible simplified rep decided visibility.
          if (isSgConstrainedByDetailTree && nComb.MoveToChild("VisibleEntitiesWithQuilts", ""))
          {
            AddVisibleQuiltsToView(nComb, mbdView, ownerNameToVisibleSuppGeomIds);
            nComb.MoveToParent();
          }
          else
          if (!isSgConstrainedByDetailTree && !couldAddVisibleSuppGeomFromXml && !usingSimpRep)
          {
            // Handle version PTC submits
            MissingLayerStateSoAddDefaultComponentSupplementalGeometryToView(mbdView, ownerName, ownerType, ownerId, ownerNameToVisibleSuppGeomIds);
          }

          // It's hard to tell which geometry comes in on a feature's old GtolSurface
          // and which geometry comes from an embedded curve that was visible,
          // So we just always import visible embedded curves and various fringe features will also be there.
          AddEmbeddedCurvesToView(mbdView, ownerNameToVisibleSuppGeomIds);
        }
      }

      // A default view is assigned only when at least one combined state produced a view.
      if (views.Count > 0)
      {
        cadDocument.AssignDefaultView(views);
      }
    }

    /// <summary>
    /// Missing or empty values give -1. Other text goes through Convert.ToInt32, which throws on
    /// non-numeric or out-of-range input.
    /// </summary>
    static int GetAnnotFeatId(XPathNavigator annotItem)
    {
      var annotFeatIdStr = ReadString(annotItem, "annotFeatId");
      if (string.IsNullOrEmpty(annotFeatIdStr))
      {
        return -1;
      }
      else
      {
        return Convert.ToInt32(annotFeatIdStr, CultureInfo.InvariantCulture);
      }
    }

    /// <summary>
    /// The name "Master Rep" is compatible by definition. For parts, both bodies must exist and
    /// their mesh bounding boxes must format identically with ToString(3), so a missing body gives
    /// false. Owners that are not parts are treated as compatible.
    /// </summary>
    bool IsSimpRepCompatibleWithMasterRep(string simpRepName, INamedView view)
    {
      if (simpRepName == "Master Rep")
      {
        return true;
      }
      if (view.OwnerComponent is ICadPart pc)
      {
        var simpRepBody = pc.BodyByName(simpRepName);
        var masterRepBody = pc.BodyByName("Master Rep");
        if (simpRepBody != null && masterRepBody != null)
        {
          // Compare the mesh bounding boxes to test for the same rep.
          // Does not cover cases of rounding errors.
          var a = simpRepBody.GetMesh().GetBBox().ToString(3);
          var b = masterRepBody.GetMesh().GetBBox().ToString(3);
          if (a == b)
          {
            return true;
          }
        }
        return false;
      }
      // not implemented by JT file writer. SimpReps only on files writen with PTC part files
      return true;
    }
  }
}
