/*
 * Declares a WCF service contract through which a client pushes data into the service, mostly as
 * dictionaries or sets keyed by uint component, view or entity ids. Through it the client also
 * reads back import preferences, reports errors and a version string, keeps the session alive and
 * forwards log calls. NXEntityType lists the entity kinds those records can name. Sessions are
 * allowed but not required, and ProtectionLevel.None asks for no signing or encryption of the
 * messages.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.ServiceModel;

namespace Selmevex.Core.Framework.Formats
{

   //-------------------------------------------------------------------------
   // Enum:  NXEntityType
   //-------------------------------------------------------------------------
   public enum NXEntityType
   {
      /// <summary>
      /// None is 15, not 0, so a default(NXEntityType) reads as Face rather than None.
      /// </summary>
      Face,
      Edge,
      Body,
      Point,
      Curve,
      DatumPlane,
      DatumAxis,
      DatumCsys,
      Component,
      Annotation,
      ToleranceDisplayInstance,
      BodyFeature,
      FacetedBody,
      RemoteAnnotation,
      RemoteGeometry,
      None,
      // Appended for the NX format: the other kinds its translator names.
      LINE,
      Part,
      GDT,
      GDTLeader,
      GDTGroup,
      File,
      View,
      AnnotationParent,
   }

   //-------------------------------------------------------------------------
   // Interface:  INXAdvancedFormatService
   //-------------------------------------------------------------------------
   [ServiceContract(SessionMode = SessionMode.Allowed, ProtectionLevel = System.Net.Security.ProtectionLevel.None)]
   public interface INXAdvancedFormatService
   {

      [OperationContract]
      void AddPmiAssociations(HashSet<NXAssociatedEntityInfo> associationInfo);

      [OperationContract]
      void AddPmiAttributes(Dictionary<uint, Dictionary<string, string>> pmiAttributesMap);

      [OperationContract]
      void AddComponentAttributes(Dictionary<uint, Dictionary<string, string>> componentIdToAttributesMap);

      [OperationContract]
      void AddPartLists(Dictionary<uint, Collection<DataTable>> componentIdToPartListsMap);

      /// <summary>
      /// Takes every hide/show record for one view of one component in a single call; the next
      /// operation sends them one at a time.
      /// </summary>
      [OperationContract]
      void AddArrayOfHideShowStatesForViews(uint componentId, string viewName, NXViewHideShowInfo[] visibleEntities);

      [OperationContract]
      void AddHideShowStatesForViews(uint componentId, string viewName, NXViewHideShowInfo visibleEntityInfo);

      /// <summary>
      /// The inner dictionary maps each view name of a component to its global view name.
      /// </summary>
      [OperationContract]
      void AddComponentIdToViewNameToGlobalViewNameMap(Dictionary<uint, Dictionary<string, string>> componentIdToViewNameToGlobalViewNameMap);

      [OperationContract]
      void AddCustomNames(Dictionary <uint, NXCustomNameInfo > customNamesMap);

      [OperationContract]
      void AddWireFrameGeometry(Dictionary<uint, List<NXWireFrameGeometryInfo>> componentIdToWireFrameMap);

      [OperationContract]
      void AddCutViewInfo(Dictionary<uint, NXCutViewInfo> viewIdToCutViewsMap);

      [OperationContract]
      void AddViewXYClips(Dictionary<uint, NXViewXYClips> viewIdToCutViewsMap);
      
      [OperationContract]
      void ReportImportErrors(string importErrors);

      [OperationContract]
      NXAdvancedImportOptions GetImportPreferences();

      [OperationContract]
      void KeepSessionAlive();

      [OperationContract]
      void ReportNXVersion(string nxVersion);

      [OperationContract]
      void AddMissingPmiIds(Dictionary<uint, List<NXPmiWithMissingIdInfo>> componentIdToMissingPmiIdMap);

      [OperationContract]
      void AddCompositePMIs(System.Collections.Generic.Dictionary<uint, Dictionary<string, CompositePMI> > componentIdToCompositeNameAndCompositeMap);

      [OperationContract]
      void AddEntityIdToOriginalName(Dictionary<uint, string> entityIdToOriginalName);

      [OperationContract]
      void AddNonGeometricComponentIds(HashSet<uint> nonGeometricComponentIds);

      [OperationContract]
      void UpdateJtConfigFile(string jtSubFolderPath, double nxVersionNumber, IEnumerable<int> userSpecifiedLayers);

      /// <summary>
      /// The property itself is not an operation; only its setter carries OperationContract, so the
      /// getter stays outside the contract.
      /// </summary>
      bool IsAssemblyImport
      {
         get;
         [OperationContract]
         set;
      }

      /// <summary>
      /// One-way: the caller does not wait for a reply and gets back no result or fault, so a lost
      /// log message goes unreported.
      /// </summary>
      [OperationContract(IsOneWay = true)]
      void Log(LogLevel level, string message);

      [OperationContract(IsOneWay = true)]
      void BeginLogScope(string scopeName);
      /// <summary>
      /// EndLogScope names no scope, so matching it to its BeginLogScope rests on call order alone.
      /// </summary>
      [OperationContract(IsOneWay = true)]
      void EndLogScope();
   }
}
