using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Utility.Extensions;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Holds plug-in types found on disk, grouped by TypeNames and keyed by full type name. All
    /// access to the map goes through one lock.
    /// </summary>
    [Serializable]
	public class CoreTypeLoader : ITypeLoader
	{
        readonly Dictionary<TypeNames, Dictionary<string, Type>> typeHash;
	    private bool foundBlockedFiles = false;
        private Object sync = new Object();
	 
		public CoreTypeLoader()
		{
		    lock (sync)
		    {
                typeHash = new Dictionary<TypeNames, Dictionary<String, Type>>();
            }
		}

		private Dictionary<string, Type> LoadTypes(string folderPath, string interfaceName)
		{
            lock (sync)
		    {
                DirectoryInfo dir = new DirectoryInfo(folderPath);

                // A missing folder returns null, so LoadCollection leaves that group unset and
                // later lookups for it return null.
                if (!dir.Exists)
                {
                    return null;
                }

                Dictionary<string, Type> returnValue = new Dictionary<string, Type>();
                foreach (FileInfo file in dir.GetFiles("*.dll"))
                {
                    if (CoreFileUtility.IsFileBlocked(file.FullName))
                    {
                        // The summary box appears at most once per loader instance, while each
                        // blocked file still gets its own log entry and message.
                        if (!foundBlockedFiles)
                        {
                            // Server processes never show dialogs; blocked files are only logged
                            // there.
                            if (!ApplicationInfo.IsServer())
                            {
                                MessageBox.Show("Blocked Files Found!", "Selmevex Blocked File Warning", MessageBoxButtons.OK);
                            }
                            foundBlockedFiles = true;
                        }
                        string warningMessage = "Warning: Unable to load Blocked File: " + file.FullName + "\r\n\r\nPlease consult with an administrator for help with unblocking the file from its Properties menu. More information may be available in the relevant Installation Guide.";
                        LoggingDocument.LogError(warningMessage);
                        if (!ApplicationInfo.IsServer())
                        {
                            MessageBox.Show(warningMessage,"Selmevex Blocked File Warning", MessageBoxButtons.OK);
                        }
                        
                        // A blocked file is skipped, so its types are absent from the result.
                        continue;
                    }
                    foreach (Type type in CoreLoadAssembly.GetTypes(file.FullName, interfaceName))
                    {
                        // A later library in the same folder exposing the same full name
                        // replaces the earlier entry.
                        returnValue[type.FullName] = type;
                    }
                }

                return returnValue;
            }
		}

        private void LoadCollection(TypeNames type, string fullTypeMapping, string path)
        {
            lock (sync)
            {
                Dictionary<string, Type> returnValue = LoadTypes(path, fullTypeMapping);
            
            if (returnValue != null)
                SetCollectionInHash(type, returnValue);
            }
        }

        public Type GetType(string inTypeFullName, TypeNames inTypeGroupName)
		{
		    lock (sync)
		    {
                // Returns null if the group was never loaded.
                Dictionary<string, Type> collection = this.GetCollectionFromHash(inTypeGroupName);
                if (collection == null)
                {
                    return null;
                }
                return collection.GetValueOrDefault(inTypeFullName);
            }
		}

        public void LoadAllTypes()
        {
            lock (sync)
            {
                // Clearing first means a group whose folder is now missing stays unset rather than
                // keeping stale types.
                typeHash.Clear();
                LoadCollection(TypeNames.FormatType, "Selmevex.Core.Framework.Formats.IFormat",
                    CoreFileUtility.GetFormatPath());
                LoadCollection(TypeNames.AttributeDataConnectorType,
                    "Selmevex.Core.Framework.DynamicObjectModel.IAttributeDataConnector",
                    CoreFileUtility.GetAttributeDataConnectorPath()); 
                LoadCollection(TypeNames.SdkPlugInType, "Selmevex.CoreSdkApi.ISdkPlugIn",
                   CoreFileUtility.GetSdkPlugInPath());
            }
        }

        public Dictionary<string, Type> GetFormatTypes()
        {
            // Returns null until LoadAllTypes has loaded this group.
            return GetCollectionFromHash(TypeNames.FormatType);
        }

        public Dictionary<string, Type> GetAttributeDataConnectorTypes()
        {
            return GetCollectionFromHash(TypeNames.AttributeDataConnectorType);
        }

        public Dictionary<string, Type> GetSdkPlugInTypes()
        {
            return GetCollectionFromHash(TypeNames.SdkPlugInType);
        }

        private Dictionary<string, Type> GetCollectionFromHash(TypeNames type)
        {
            lock (sync)
            {
                Dictionary<string, Type> returnValue;

                typeHash.TryGetValue(type, out returnValue);

                return returnValue;
            }
        }

        private void SetCollectionInHash(TypeNames type, Dictionary<string, Type> collection)
        {
            lock (sync)
            {
            typeHash[type] = collection;
            }
        }
    }
}
