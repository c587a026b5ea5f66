using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;


namespace Selmevex.Core.Framework.Formats
{
   /// <summary>
   /// Operations against the Web Content Nexus REST service. Most calls report their status through
   /// the IOutputArgs they are given.
   /// </summary>
   public interface IMBEWebServices
   {
      //Template Functions

      // Uses server application properties to build list of templates
      void GetTemplateMetadata(ICoreApplicationSettings preferences, out string viewImageWidth, out string viewImageHeight, out string viewImageBackground, out string imageThumbnailWidth, out string imageThumbnailHeight, out string imageThumbnailBackground, out string outputVersion, Utility.IOutputArgs result, out string documentHeight, out string documentWidth, out string illustrationWidth, out string illustrationHeight, out string pmiInFront);

      //Content Item Functions

      // Uploads zip file to content item using Web Content Nexus REST service
      void UploadZipFile(ICoreApplicationSettings preferences, MbeWebContentItem contentItem, Selmevex.Core.Framework.Documents.ProgressTracker progressTracker, string zipFile, IOutputArgs result);

      // Returns list of representation templates for the UI
      List<MBEWebTemplateItem> GetListOfTemplates(ICoreApplicationSettings preferences, IOutputArgs result);

      // Checks global connection info. If already exists then just verifies by making call to Web Content Nexus, otherwise gets info from user.
      Task<IOutputArgs> CheckConnectionAsync(ICoreApplicationSettings preferences, CancellationToken cancellationToken);

      // Get all URL names and values. Required since these are not metadata that can be queried and are more like types.
      Task<IEnumerable<NameValuePair>> GetContentPropertySchemaAsync(ICoreApplicationSettings preferences);

      // Create new content item or select a previously created one using user preferences
      MbeWebContentItem CreateOrUpdateContentItem(ICoreApplicationSettings preferences, IOutputArgs result, bool targetsComponent);

      // Add Model Component, Data Component, Visual Component, etc. to content item on Web Content Nexus
      Task<MbeWebComponent> AddComponent(ICoreApplicationSettings preferences, MbeWebContentItem contentItem, string name, MbeWebComponentType type, int actionId, IOutputArgs result);

      // If component references a data file then it must be queued for upload to work around dataset count limitation. Then the content-modifying action will upload.
      int QueueDataComponentUpload(MbeWebContentItem contentItem, MbeWebComponent component, string filename);

      // The content-modifying action ensures that all components referencing a data file are uploaded.
      Task<IOutputArgs> UploadQueuedDataComponents(ICoreApplicationSettings prefs);

      // This is used when MBEWeb content-modifying operation fails and none of the content should be created.
      void Rollback(ICoreApplicationSettings preferences, string contentId, string action, List<string> componentIds, IOutputArgs result);
   }
}
