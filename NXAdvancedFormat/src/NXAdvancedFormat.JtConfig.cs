/*
 * Rewrites a per-export copy of the tessellation configuration file so that its layer, PMI, merge
 * and JT-format settings match the current import options and the NX version number. It also
 * forwards logging and copies option values for the NX format class. UpdateJtConfigFile copies the
 * template from the root path into the JT sub-folder and reads it line by line. It replaces,
 * renames or drops each recognized setting, then overwrites the copy as UTF-8 text. The rewrite
 * reads nxAdvancedImportOptions, which SetNXAdvancedImportOptions fills, so options set before the
 * call decide the output.
 */
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Utility;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
	/// <summary>
	/// This class provides the low level implementation for converting NX files to JT files.
	/// </summary>
	public partial class NXAdvancedFormat : CadFileFormat, INXAdvancedFormatService
	{
		/// <summary>
		/// Orders view names by raw character codes, so the comparison is case-sensitive and
		/// independent of the current culture.
		/// </summary>
		private struct NXViewNameComparer : IComparer<string>
		{
			public int Compare(string str1, string str2) => String.CompareOrdinal(str1, str2);
		}

		/// <summary>
		/// Built once by plain concatenation, so "NXTemp" is a child folder only if the temp
		/// directory path already ends with a separator. The trailing separator lets file names be
		/// appended directly.
		/// </summary>
		private static readonly string tempFolderPath = ApplicationInfo.GetSelmevexCoreTempDirectoryPath() + "NXTemp" + Path.DirectorySeparatorChar;
		
		/// <summary>
		/// Updates the tessUG.config file and sets the update flag.
		/// </summary>
		/// <param name="jtSubFolderPath">Path of where the JT data is being exported to.</param>
		/// <param name="nxVersionNumber">NX version number.</param>
		public void UpdateJtConfigFile(string jtSubFolderPath, double nxVersionNumber,
									   IEnumerable<int> userSpecifiedLayers)
		{
			var jtConfigPath = Path.Combine(CoreFileUtility.GetRootPath(), "tessUG.config");
			var destPath = Path.Combine(jtSubFolderPath, "tessUG.config");
			var myVersion = nxVersionNumber;
			// File.Copy without the overwrite flag throws when the destination exists, so any
			// earlier copy is removed first.
			if (File.Exists(destPath))
				File.Delete(destPath);
			File.Copy(jtConfigPath, destPath);
			// Clears attributes such as read-only that the copy inherits from the template, so the
			// later delete and rewrite of this file can succeed.
			File.SetAttributes(destPath, FileAttributes.Normal);
			var layerFilter = nxAdvancedImportOptions.LayerCategoryFilter;
			bool filterLayers = false;
			int[] hiddenLayerIds = null;
			//If we have a layerCategoryFilter then we need to modify the tessUG.config file to take user specified layer restrictions into account
			if (!String.IsNullOrEmpty(layerFilter))
			{
				filterLayers = true;
				// Every layer from 1 to 256 that the user did not ask for becomes hidden. For
				// example, user layers {1, 5} give 2, 3, 4, 6, …, 256. Duplicates in the input
				// collapse, and numbers outside 1–256 change nothing.
				hiddenLayerIds = Enumerable.Range(1, 256).Except(userSpecifiedLayers).ToArray();
			}
			var buffer = new StringBuilder();
			using (var reader = File.OpenText(destPath))
			{
				string input;
				// The branches below form one else-if chain, so the first key that matches wins.
				// Keys matched with a trailing space, such as "checkLayers ", do not match a line
				// written as "checkLayers=". A matched line is replaced as a whole, so its
				// original indentation and trailing text are lost.
				while ((input = reader.ReadLine()) != null)
				{
					if (input.Contains("checkLayers "))
					{
						buffer.Append("checkLayers = ");
						if (filterLayers)
							buffer.Append("true");
						else
							buffer.Append("false");
						buffer.AppendLine();
					}
					else if (input.Contains("layerON "))
					{
						// Layers are switched on with "ALL" and then narrowed by a layerOFF list,
						// which is emitted only when a layer filter is set.
						buffer.Append("\tlayerON = ");
						//We want all layers on, then we apply the "off" layers below
						buffer.Append("\"ALL\"");
						buffer.AppendLine();
						//if filtering layers, and some layers are identified to be "off"
						if (hiddenLayerIds != null)
						{
							buffer.Append("\tlayerOFF = ");
							buffer.Append("\"");
							buffer.Append(string.Join(",", Array.ConvertAll(hiddenLayerIds,
								new Converter<int, string>(l => l.ToString(CultureInfo.InvariantCulture)))));
							buffer.Append("\"");
							buffer.AppendLine();
						}
					}
					else if (input.Contains("activateCsysPMI "))
					{
						// The key name depends on the version: below 1899 it is activateCsysPMI,
						// otherwise activateDatums. Both are driven by the supplemental geometry
						// scope.
						if (myVersion < 1899d)
							UpdatePmiPreference(buffer, "activateCsysPMI", nxAdvancedImportOptions.SupplementalGeometryImportScope);
						else
							UpdatePmiPreference(buffer, "activateDatums", nxAdvancedImportOptions.SupplementalGeometryImportScope);
					}
					else if (input.Contains("processThreads") && ((myVersion >= 1847d && myVersion < 1899d) || myVersion >= 1953d))
					{
						// processThreads lines are dropped for versions 1847–1898 and from 1953
						// on. A version such as 1926 falls through to the final else branch and
						// keeps the line unchanged.
						var log = logger;
						if (log != null)
							log.LogDebug($" removing line \"{input}\" from {destPath}.");
						// Skipping the append is what removes the line from the output.
						continue;
					}
					else if (input.Contains("activateNotePMI "))
					{
						UpdatePmiPreference(buffer, "activateNotePMI", nxAdvancedImportOptions.PmiImportScope);
					}
					else if (input.Contains("activateWeldPMI ") || input.Contains("activateWelds"))
					{
						// Whichever weld key the template holds, the name written follows the
						// version. For example, 11 gives activateWeldPMI, 1899 gives activateWelds
						// and 2007 gives IncludeJoinFeatures.
						if (myVersion < 12d)
							UpdatePmiPreference(buffer, "activateWeldPMI", nxAdvancedImportOptions.PmiImportScope);
						else if (myVersion < 1953d)
							UpdatePmiPreference(buffer, "activateWelds", nxAdvancedImportOptions.PmiImportScope);
						else
							UpdatePmiPreference(buffer, "IncludeJoinFeatures", nxAdvancedImportOptions.PmiImportScope);
					}
					else if (input.Contains("activateMpawPMI "))
					{
						UpdatePmiPreference(buffer, "activateMpawPMI", nxAdvancedImportOptions.PmiImportScope);
					}
					else if (input.Contains("activateGDTPMI "))
					{
						UpdatePmiPreference(buffer, "activateGDTPMI", nxAdvancedImportOptions.PmiImportScope);
					}
					else if (input.Contains("activateFosPMI "))
					{
						UpdatePmiPreference(buffer, "activateFosPMI", nxAdvancedImportOptions.PmiImportScope);
					}
					else if (input.Contains("activateDimPMI "))
					{
						UpdatePmiPreference(buffer, "activateDimPMI", nxAdvancedImportOptions.PmiImportScope);
					}
					else if (input.Contains("activateSymbolPMI "))
					{
						UpdatePmiPreference(buffer, "activateSymbolPMI", nxAdvancedImportOptions.PmiImportScope);
					}
					else if (input.Contains("activateSupplementalGeomPMI "))
					{
						EScope @as = nxAdvancedImportOptions.SupplementalGeometryImportScope;
						// With top-level scope and legacy PMI enabled, supplemental geometry follows
						// the PMI scope instead of its own.
						if (@as == EScope.TopLevel && !nxAdvancedImportOptions.DisableTablesAndLegacyPMI)
							@as = nxAdvancedImportOptions.PmiImportScope;
						UpdatePmiPreference(buffer, "activateSupplementalGeomPMI", @as);
					}
					else if (input.Contains("applyPMIRefset "))
					{
						// True only when PMI is imported at top level. This branch precedes the
						// final else, so a line containing "applyPMIRefset " is rewritten even
						// below version 1847. Only other spellings of that key reach the removal
						// list.
						buffer.AppendFormat("{0} = {1}", "applyPMIRefset", nxAdvancedImportOptions.PmiImportScope == EScope.TopLevel ? "true" : "false");
						buffer.AppendLine();
					}
					else if (input.Contains("mergeSheets "))
					{
						UpdateMergePreference(buffer, "mergeSheets", nxAdvancedImportOptions.MergeBodies);
					}
					else if (input.Contains("mergeSolids "))
					{
						UpdateMergePreference(buffer, "mergeSolids", nxAdvancedImportOptions.MergeBodies);
					}
					else if (input.Contains("includeInvisible"))
					{
						// The value is inverted: filtering to what is shown in views means
						// invisible items are excluded.
						UpdateMergePreference(buffer, "includeInvisible", !nxAdvancedImportOptions.ImportFilterShownInViews);
					}
					else if (input.Contains("JtFileFormat"))
					{
						// Versions 1953 and up write format 11, and versions 10 up to 1952 write
						// format 10. Older versions keep the template line as it is.
						if (myVersion >= 1953d)
						{
							buffer.Append("JtFileFormat = \"11\"");
							buffer.AppendLine();
						}
						else if (myVersion >= 10d)
						{
							buffer.Append("JtFileFormat = \"10\"");
							buffer.AppendLine();
						}
						else
						{
							buffer.AppendLine(input);
						}
					}
					else if (input.Contains("processPMIValidationProperties") && myVersion >= 1980d)
					{
						// Renames the key and keeps everything between the first and second '='.
						// For example, "processPMIValidationProperties = true" becomes
						// "getPMIValidationProperties =  true", with the value's leading space
						// preserved. A matching line without '=' would make item[1] throw.
						var item = input.Split('=');
						buffer.Append("getPMIValidationProperties = " + item[1]);
						buffer.AppendLine();
					}
					else if (input.Contains("processArrangement") && myVersion >= 1980d)
					{
						var item = input.Split('=');
						buffer.Append("getArrangement = " + item[1]);
						buffer.AppendLine();
					}
					else
					{
						// Below version 1847, lines naming these newer settings are dropped. For
						// any other line, or any newer version, the line is copied unchanged.
						if (myVersion < 1847d)
						{
							if (
								input.Contains("activateDraftingAnnotationIn3D") ||
								input.Contains("activateDatums") ||
								input.Contains("activateFaceAttributes") ||
								input.Contains("processThreads") ||
								input.Contains("applyPMIRefset") ||
								input.Contains("processArrangement")
							)
							{
								var log = logger;
								if (log != null)
									log.LogDebug($" removing line \"{input}\" from {destPath}.");
								continue;
							}
						}
						buffer.AppendLine(input);
					}
				}
			}
			// File.OpenWrite does not truncate, so deleting first keeps stray bytes of a longer
			// original from surviving past the new content. Encoding.UTF8.GetBytes adds no
			// byte-order mark.
			File.Delete(destPath);
			using (var stream = File.OpenWrite(destPath))
			{
				var bytes = Encoding.UTF8.GetBytes(buffer.ToString());
				stream.Write(bytes, 0, bytes.Length);
			}
		}

		/// <summary>
		/// These counters and flags are static, so their values are shared by every instance in the
		/// process rather than reset per import.
		/// </summary>
		private static bool debugKeepTempDirectories;
		private static int numReplacements;
		private static int numDuplicateFilenames;
		private static int numDuplicateDebugFiles;
		private static bool needToDeleteSupplementalGeometryAfterCompositePMIsAreCreated;

		/// <summary>
		/// Gets or sets whether the current import is an assembly import.
		/// </summary>
		/// <returns></returns>
		public bool IsAssemblyImport { get; set; }

		/// <summary>
		/// Logs a message.
		/// </summary>
		/// <param name="level"></param>
		/// <param name="message"></param>
		public void Log(LogLevel level, string message)
		{
			// Lets callers of the service interface write through this instance's logger at any
			// level.
			logger.Log(level, message);
		}

		/// <summary>
		/// Starts a New LogScope.
		/// </summary>
		/// <param name="scopeName">The friendly name for the LogScope.</param>
		/// <returns></returns>
		public void BeginLogScope(string scopeName)
		{
			// Scopes are kept on a stack, so each BeginLogScope needs a matching EndLogScope, and
			// nested scopes close in reverse order of opening.
			this.remoteLogScopes.Push(this.logger.BeginScope(scopeName));
		}

		/// <summary>
		/// Called to end a the wrapping LogScope.
		/// </summary>
		/// <returns></returns>
		public void EndLogScope()
		{
			// Disposing the scope object returned by BeginScope is what ends that logging scope.
			this.remoteLogScopes.Pop().Dispose();
		}

		/// <summary>
		/// Copies the option values specified by the file format preferences into the import options.
		/// </summary>
		/// <param name="opts"></param>
		public void CopyFromPreferencesToOptions(ref NXAdvancedFileFormatImportPreferences prefs, ref NXAdvancedImportOptions opts)
		{
			// Several paired option fields receive the same preference value, so both names stay
			// consistent.
			opts.ApplyReferenceSetsToAllAssemblyLevels = prefs.ApplyReferenceSetsToAllAssemblyLevels;
			opts.CompressClippingPlaneCaps = prefs.CompressClippingPlaneCaps;
			opts.CrossSectionCapColor = prefs.CrossSectionCapColor;
			opts.DeleteComponentsWithEmptyReferenceSets = prefs.DeleteComponentsWithEmptyReferenceSets;
			opts.DisableTablesAndLegacyPMI = prefs.DisableTablesAndLegacyPMI;
			opts.ImportFilterShownInViews = opts.FilterShownInViews = prefs.ImportFilterShownInViews;
			opts.HeavyWeightMeshSections = prefs.HeavyWeightMeshSections;
			opts.AttributeImportScope = opts.ImportAttributesScope = prefs.AttributeImportScope;
			opts.ImportCutViews = prefs.ImportCutViews;
			opts.PmiImportScope = opts.ImportPmiScope = prefs.PmiImportScope;
			opts.ImportReferenceSetsOrder = prefs.ImportReferenceSetsOrder;
			opts.SupplementalGeometryImportScope = opts.ImportSupplementalGeometryScope = prefs.SupplementalGeometryImportScope;
			opts.CleanControlCharactersFromAttributes = prefs.CleanControlCharactersFromAttributes;
			// Visualization-only import is forced on here whatever the preferences say.
			opts.ImportVisualizationOnly = true;
			opts.IncorporateClippingPlanes = prefs.IncorporateClippingPlanes;
			opts.JoinVertexData = prefs.JoinVertexData;
			// The layer preference becomes LayerCategoryFilter, whose emptiness later decides
			// whether UpdateJtConfigFile writes a layerOFF list.
			opts.LayerCategoryFilter = prefs.ImportLayers;
			opts.MergeBodies = prefs.MergeBodies;
			opts.MeshChordHeight = prefs.MeshChordHeight;
			opts.MeshFacetAngle = prefs.MeshFacetAngle;
			opts.UsePartOccurrenceColor = prefs.UsePartOccurrenceColor;
		}
		
		/// <summary>
		/// Sets the options required for importing an NX file.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public void SetNXAdvancedImportOptions(ref NXAdvancedImportOptions other)
		{
			// Copies values into this instance's options field and leaves the passed struct
			// unchanged. The paired names FilterShownInViews, ImportAttributesScope,
			// ImportPmiScope and ImportSupplementalGeometryScope are not copied by this method.
			nxAdvancedImportOptions.ApplyReferenceSetsToAllAssemblyLevels = other.ApplyReferenceSetsToAllAssemblyLevels;
			nxAdvancedImportOptions.CompressClippingPlaneCaps = other.CompressClippingPlaneCaps;
			nxAdvancedImportOptions.CrossSectionCapColor = other.CrossSectionCapColor;
			nxAdvancedImportOptions.DeleteComponentsWithEmptyReferenceSets = other.DeleteComponentsWithEmptyReferenceSets;
			nxAdvancedImportOptions.DisableTablesAndLegacyPMI = other.DisableTablesAndLegacyPMI;
			nxAdvancedImportOptions.ImportFilterShownInViews = other.ImportFilterShownInViews;
			nxAdvancedImportOptions.HeavyWeightMeshSections = other.HeavyWeightMeshSections;
			nxAdvancedImportOptions.AttributeImportScope = other.AttributeImportScope;
			nxAdvancedImportOptions.ImportCutViews = other.ImportCutViews;
			nxAdvancedImportOptions.PmiImportScope = other.PmiImportScope;
			nxAdvancedImportOptions.ImportReferenceSetsOrder = other.ImportReferenceSetsOrder;
			nxAdvancedImportOptions.SupplementalGeometryImportScope = other.SupplementalGeometryImportScope;
			nxAdvancedImportOptions.CleanControlCharactersFromAttributes = other.CleanControlCharactersFromAttributes;
			// Unlike CopyFromPreferencesToOptions, this copies the caller's
			// ImportVisualizationOnly value instead of forcing it to true.
			nxAdvancedImportOptions.ImportVisualizationOnly = other.ImportVisualizationOnly;
			nxAdvancedImportOptions.IncorporateClippingPlanes = other.IncorporateClippingPlanes;
			nxAdvancedImportOptions.JoinVertexData = other.JoinVertexData;
			nxAdvancedImportOptions.LayerCategoryFilter = other.LayerCategoryFilter;
			nxAdvancedImportOptions.MergeBodies = other.MergeBodies;
			nxAdvancedImportOptions.MeshChordHeight = other.MeshChordHeight;
			nxAdvancedImportOptions.MeshFacetAngle = other.MeshFacetAngle;
			nxAdvancedImportOptions.UsePartOccurrenceColor = other.UsePartOccurrenceColor;
		}	
	}
}
