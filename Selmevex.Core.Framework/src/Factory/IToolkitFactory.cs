using System;
using System.Collections.Generic;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using IDocument = Selmevex.Core.Framework.Documents.IDocument;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Framework.Factory
{
	/// <summary>
	/// Supplies the interface for the ToolkitFactory singleton implementation.
	/// </summary>
	public interface IToolkitFactory : ISelmevexFormatProvider
	{
		/// <summary>
		/// Typed as object so this contract does not depend on the kernel or render assemblies.
		/// </summary>
		object CadKernel { get; set; }
		object RenderToolkit { get; set; }
		/// <summary>
		/// Raised when SetCadDocument replaces the current document.
		/// </summary>
		event EventHandler<EventArgs> CadDocumentChanged;

		/// <summary>
		/// Defines main documents as CoreScriptDocuments only.
		/// </summary>
		IDocument GetCadDocument();

		/// <summary>
		/// Replaces the current document, which GetCadDocument then returns.
		/// </summary>
		void SetCadDocument(IDocument inDoc);

		/// <summary>
		/// Loads the formats and connectors that the getters below return.
		/// </summary>
		void LoadAllTypes();

		/// <summary>
		/// Every connector type that LoadAllTypes loaded.
		/// </summary>
		IList<IAttributeDataConnector> GetAllAttributeDataConnectors();


		/// <summary>
		/// Model shared by the connectors of the current session.
		/// </summary>
		AttributeDataConnectorModel DataConnectorModel { get; set; }

		/// <summary>
		/// When off, do not run the optimization that enables a server cache.
		/// </summary>
		bool EnableMeshOptimizationCache { get; set; }

		/// <summary>
		/// Dictionary of variables usually found in a workorder's AdditionalPropertyBag.
		/// </summary>
		IDictionary<string, string> PreprocessorVariables { get; }

		/// <summary>
		/// Set by anarkworkorder client to flag the conditional PropertyBag preprocessor variable.
		/// </summary>
		bool IsQipEnabled { get; set; }

		/// <summary>
		/// Alerts integration of success or failure of non-optional 3D data for publishing and archiving
		/// </summary>
		bool Is3DDataAvailableForPublishing { get; set; }

		/// <summary>
		/// Alerts integration of success or failure of non-optional non-3D data for publishing and archiving
		/// </summary>
		bool IsNon3dDataAvailableForPublishing { get; set; }

		/// <summary>
		/// This is only for preprocessing variables and POC here.
		/// </summary>
		/// <param name="variableName"></param>
		/// <param name="variableValue"></param>
		void SetPreprocessorVariable(string variableName, string variableValue);

		/// <summary>
		/// Returns the connector with this id from the loaded set.
		/// </summary>
		IAttributeDataConnector GetAttributeDataConnector(AttributeDataConnectorId attributeDataConnectorId);

		/// <summary>
		/// Get all preference file names
		/// </summary>
		/// <returns></returns>
		IEnumerable<PreferencesItem> GetPreferenceItems();

		/// <summary>
		/// gets all SDK plug ins. a plug in is an exe that uses the sdk for some function.
		/// </summary>
		/// <returns></returns>
		IEnumerable<SdkPlugInInfo> GetAllSdkPlugIns();

		/// <summary>
		/// save the path for deletion when Cleanup is called
		/// </summary>
		/// <param name="path"></param>
		void AddTempPathToCleanupAtEndOfSession(string path);
	}
}
