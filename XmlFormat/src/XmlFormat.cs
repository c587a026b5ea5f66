/*
 * Imports an XML file into a CAD document's workspace as attribute values, once a read license
 * check passes. The reader walks the loaded XML and calls one callback for each workspace-level
 * attribute, which records the value under the import action id. It calls a second callback for
 * each component-level attribute, which only logs an error. Any exception becomes a failed result
 * that carries the messages and stack traces.
 */
using System;
using System.Linq;
using System.Xml.Linq;

using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;



namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
	public class XmlFormat : CadFileFormat
	{
		protected override IOutputArgs OnReadDocument(
			string fileName,
			ICadDocument cadDocument,
			int importActionId,
			ICoreApplicationSettings importPreferences,
			ProgressTracker progressTracker)
		{
			var returnValue = new CoreOutputArgs();

			// Without a read license, the method returns a failure before the file is opened.
			if (!ReadLicensed)
			{
				returnValue.Success = false;
				returnValue.ErrorMessage =
					"Required license to read XML files could not be obtained.";

				return returnValue;
			}



			try
			{
				// A missing or malformed file throws here, and the catch below turns that into a
				// failed result.
				XDocument selmevexXmlDataDoc = XDocument.Load(fileName);
				// The reader passes a data type to both callbacks, but neither callback uses it.
				SelmevexXmlDataReader.ReadXml(selmevexXmlDataDoc,
					(value, dataType, attributeName) =>
						AddWorkspaceAttribute(cadDocument, value, attributeName, importActionId),
					(value, dataType, attributeName, componentKeyAttributeName, keyAttributeValue) =>
						LoggingDocument.LogError("Component level attributes are not yet supported via the XML file import (only workspace-level attributes are supported). To import component-level data from XML, you can use the XML Data Connector. AttributeName='" + attributeName + "'")
				);

				// For the time being, we only support workspace-level XML import.

				returnValue.Success = true;
			}
			catch (Exception e)
			{
				returnValue.Success = false;
				returnValue.ErrorMessage =
					"Error importing from XML:  " + e.Message + " " + e.StackTrace;

				// The inner exception's message and stack trace are appended after a blank line,
				// so the cause is not lost.
				if (e.InnerException != null)
				{
					returnValue.ErrorMessage +=
						"\n\nInner Exception:  " + e.InnerException.Message + " " + e.InnerException.StackTrace;
				}
			}

			return returnValue;
		}


		private void AddWorkspaceAttribute(ICadDocument cadDocument, object value, string attributeName, int importActionId)
		{
			cadDocument.Workspace.AddImportedAttributeValue(
				attributeName,
				value,
				importActionId);
		}
		#region Overridden Methods and Properties


		public override FormatId Id
		{
			get
			{
				return FormatIds.XmlFileFormat;
			}
		}


		protected override ICoreApplicationSettings CreateImportPreferences()
		{
			return new XmlFormatPreferences();
		}


		public override string GetPopularName()
		{
			return "XML";
		}


		public sealed override int ReadBit
		{
			get { return 512; }
		}

		public sealed override int WriteBit
		{
			get { return 56; }
		}

		public override uint GetFormatGroupType()
		{
			return 8u;
		}


		public override string[] GetImportSupportedFileExtensions()
		{
			return new string[] { ".xml" };
		}
		#endregion
	}
}
