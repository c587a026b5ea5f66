/*
 * Holds one request's file locations, ids, run settings and option lists. The constructor gives
 * every string an empty value, both ids Guid.Empty and every list an empty instance, so callers
 * can Add to the lists without a null check.
 */
using System;
using System.Collections.Generic;

namespace Selmevex.Core.Client.CoreSOAClient
{
   /// <summary>
   /// A key and value pair; a default instance has both members null.
   /// </summary>
   internal struct FormatOption
   {
      public string OptionKey { get; set; }

      public string OptionValue { get; set; }
   }

   /// <summary>
   /// Pairs one output path with its own format options, kept apart from the request-wide
   /// FormatOptions list. Because this is a struct, a default instance has a null list.
   /// </summary>
   internal struct MiscOutputFileInfo
   {
      public string FilePath { get; set; }

      public List<FormatOption> FormatOptions { get; set; }
   }

   /// <summary>
   /// Parameters to send to server.
   /// </summary>
   internal class ServiceInputParameters
   {
      #region Constructors

      public ServiceInputParameters()
      {
         CadFileLocation = string.Empty;
         RecipeId = Guid.Empty;
         PdfTemplateLocation = string.Empty;
         Attachments = new List<string>();
         PdfFilesToEmbed = new List<string>();
         PdfFileLocation = string.Empty;
         DataConnectorFiles = new List<string>();
         RunId = Guid.Empty;
         RunMetaData = string.Empty;
         FormatOptions = new List<FormatOption>();
         RunPriority = string.Empty;
         MiscOutputFileInfos = new List<MiscOutputFileInfo>();
      }

      #endregion Constructors

      #region Properties

      public string CadFileLocation { get; set; }

      public Guid RecipeId { get; set; }

      public string PdfTemplateLocation { get; set; }

      public List<string> Attachments { get; set; }

      public List<string> PdfFilesToEmbed { get; set; }

      public string PdfFileLocation { get; set; }

      public List<string> DataConnectorFiles { get; set; }

      public Guid RunId { get; set; }

      public string RunMetaData { get; set; }

      public List<FormatOption> FormatOptions { get; set; }

      public string RunPriority { get; set; }

      public List<MiscOutputFileInfo> MiscOutputFileInfos { get; set; }

      #endregion Properties
   }
}
