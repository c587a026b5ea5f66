using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using Microsoft.Win32;

namespace Selmevex.Core.Framework.Utility
{

    public static class ApplicationInfo
    {
        /// <summary>
        /// Reports the version of this framework assembly, not of the entry executable.
        /// </summary>
        public static string AppVersionText { get { return AppVersion.ToString(); } }
        public static Version AppVersion
        {
            get
            {
                Assembly currentAssembly = Assembly.GetExecutingAssembly();
                return currentAssembly.GetName().Version;
            }
        }

        /// <summary>
        /// Reads LegalCopyright from the entry executable's file version info. It falls back to the
        /// fixed text when there is no entry assembly, its location is empty, or the field is
        /// empty.
        /// </summary>
        public static string Copyright
        {
            get
            {
                string copyright = "";
                
                var entryAssy = Assembly.GetEntryAssembly();
                if (entryAssy != null)
                {
                    var location = entryAssy.Location;
                    if (!string.IsNullOrEmpty(location))
                    {
                        copyright = FileVersionInfo.GetVersionInfo(location).LegalCopyright;
                    }
                }

                if (string.IsNullOrEmpty(copyright))
                {
                    copyright = "Copyright Selmevex Corporation. All rights reserved.";
                }

                return copyright;
            }
        }

        /// <summary>
        /// ForceIsServer overrides detection. With no entry assembly, which is the unit-test case,
        /// the answer is true. Otherwise the simple name is the text before the first comma of
        /// FullName, so "CoreWrapper, Version=..." counts as server.
        /// </summary>
        public static bool IsServer()
        {
            if (ForceIsServer != null) return (bool)ForceIsServer;

            Assembly assembly = Assembly.GetEntryAssembly();
            // Unit testing
            if (assembly == null) return true;
            string assemblyName = assembly.FullName.Split(',')[0];
            if (assemblyName == "CoreWrapper") return true;

            return false;
        }

        public static bool IsTest()
        {
            var assembly = Assembly.GetEntryAssembly();
            return assembly == null;
        }

        /// <summary>
        /// The registry key is chosen by IsServer, and the result is true only when this framework
        /// assembly's path starts with that key's InstallFolder value, ignoring case. A missing key
        /// or value gives false.
        /// </summary>
        public static bool IsInstall()
        {
            string exeName = Assembly.GetExecutingAssembly().Location;
            bool isCoreServer = IsServer();
            if (isCoreServer)
            {
                const string serverRoot = @"SOFTWARE\Selmevex\Install\Selmevex Core Server";
                var serverPath = GetExePath(serverRoot);
                if (serverPath != null && exeName.StartsWith(serverPath, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            else
            {
                const string workRoot = @"SOFTWARE\Selmevex\Install\Selmevex Core Workstation";
                var workPath = GetExePath(workRoot);
                if (workPath != null && exeName.StartsWith(workPath, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private static string GetExePath(string root)
        {
            var registryKey = Registry.LocalMachine.OpenSubKey(root);
            if (registryKey != null)
            {
                var path = registryKey.GetValue("InstallFolder");
                if (path != null)
                {
                    return path.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null for a null name. Without replacement it appends "_" and day, hour, minute,
        /// second and millisecond with no padding; at day 5, 14:03:07.042, "cache" becomes
        /// "cache_5143742". With replacement it keeps everything up to the last '_' and appends a
        /// fresh stamp, or returns null when the name has no '_'.
        /// </summary>
        public static string GetCacheDirectoryName(string inName, bool inReplaceTimeStamp)
        {
            string stamp = null;
            if (inName != null)
            {
                DateTime currentTime = System.DateTime.Now;
                if (!inReplaceTimeStamp)
                {
                    stamp = String.Format(CultureInfo.InvariantCulture, "{0}_{1}{2}{3}{4}{5}",
                        inName, currentTime.Day, currentTime.Hour, currentTime.Minute, currentTime.Second, currentTime.Millisecond);
                }
                else
                {
                    int splitIndex = inName.LastIndexOf('_');
                    if (splitIndex != -1)
                    {
                        // The left operand is a string, so each number is appended as digits
                        // rather than added together.
                        stamp = inName.Substring(0, splitIndex + 1) + currentTime.Day + currentTime.Hour + currentTime.Minute +
                                         currentTime.Second + currentTime.Millisecond;
                    }
                }
            }

            return stamp;
        }

        /// <summary>
        /// True only for a DWORD value equal to 1; a missing value, any other type or value, or an
        /// exception while reading gives false.
        /// </summary>
        public static bool IsQipEnabled
        {
            get
            {
                try
                {
                    var enabled = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Selmevex\\CORE4.0\\CORE", "ENABLEQIP", null);
                    if (enabled is int && (int)enabled == 1)
                    {
                        return true;
                    }
                }
                catch
                {
                    return false;
                }
                return false;
            }
        }

        /// <summary>
        /// Null means detect from the entry assembly; true or false forces IsServer's answer.
        /// </summary>
        static public bool? ForceIsServer { get; set; }

        /// <summary>
        /// Tries the user temp path, then local application data, keeping the first one whose write
        /// permission belongs to the current AppDomain's grant set. Failing both, it uses C:\temp\
        /// without checking it. The result is that folder plus Selmevex\Core\ with a trailing
        /// separator, created if missing; the creation step is not guarded.
        /// </summary>
        static public string GetSelmevexCoreTempDirectoryPath()
        {
            string directoryPath;
            bool gotDirectory = false;

            // Get the temporary path, with a permission check
            try
            {
                directoryPath = Path.GetTempPath();
            }
            catch (Exception ex)
            {
                Core.Framework.Logging.Documents.LoggingDocument.LogError("Failed GetTempPath, error: " + ex.Message); // note this is caught below as gotDirectory = false
                directoryPath = "";
            }

            if (directoryPath != "" && Directory.Exists(directoryPath))
            {
                PermissionSet PermissionSetTemp = new PermissionSet(PermissionState.None);
                FileIOPermission FileIOPermissionTemp = new FileIOPermission(FileIOPermissionAccess.Write, directoryPath);
                PermissionSetTemp.AddPermission(FileIOPermissionTemp);

                // IsSubsetOf checks that the domain's granted permissions include write access to
                // this directory.
                gotDirectory = PermissionSetTemp.IsSubsetOf(AppDomain.CurrentDomain.PermissionSet);
            }

            if (!gotDirectory)
            {
                if (directoryPath != "")
                    Core.Framework.Logging.Documents.LoggingDocument.LogError("Failed permissions on directory '" + directoryPath + "' , trying GetFolderPath . . .");
                    
                directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (Directory.Exists(directoryPath))
                {
                    // Try to get permissions
                    PermissionSet PermissionSetTemp = new PermissionSet(PermissionState.None);
                    FileIOPermission FileIOPermissionTemp = new FileIOPermission(FileIOPermissionAccess.Write, directoryPath);
                    PermissionSetTemp.AddPermission(FileIOPermissionTemp);

                    gotDirectory = PermissionSetTemp.IsSubsetOf(AppDomain.CurrentDomain.PermissionSet);
                }
            }

            if (!gotDirectory)
            {
                Core.Framework.Logging.Documents.LoggingDocument.LogError("GetFolderPath failed Permissions, directory '" + directoryPath + "', ==> setting directory to C:\\temp\\ and punting . . .");
                directoryPath = @"C:\temp\";

            }

            string path = Path.Combine(directoryPath, "Selmevex", "Core") + Path.DirectorySeparatorChar;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        /// <summary>
        /// True only when the variable is exactly "1"; any other value, an unset variable or an
        /// exception while reading gives false.
        /// </summary>
        public static bool IsRecipeProfilingEnabled
        {
            get
            {
                bool enabled = false;
                try
                {
                    enabled = Environment.GetEnvironmentVariable("SELMEVEX_ENABLE_RECIPE_PROFILER") == "1";
                }
                catch { }

                return enabled;
            }
        }
    }


    #region CoreException

    /// <summary>
    /// Records the name of the machine where it was created, and serialization stores that name so
    /// it survives crossing a process boundary.
    /// </summary>
    [Serializable()]
    public class CoreException : System.ApplicationException
    {
        private string strMachineName = System.Environment.MachineName;

        public CoreException()
        {
        }

        public CoreException(string message)
            : base(message)
        {
        }

        public CoreException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Reads the same key GetObjectData writes, so the two key strings must stay identical.
        /// </summary>
        protected CoreException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            strMachineName = info.GetString("strMachineName");

        }

        public string MachineName
        {
            get { return strMachineName; }
            set { strMachineName = value; }
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("strMachineName", strMachineName, typeof(string));
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Throws a plain Exception, not a CoreException, with the three parts joined with no
        /// separator.
        /// </summary>
        public static void ThrowException(string s1, string s2, string s3)
        {
            throw new Exception(s1 + s2 + s3);
        }
    }

    #endregion


    #region CoreFileUtility
    public static class CoreFileUtility
    {
        /// <summary>
        /// Matches any character that is not permitted in a name
        /// </summary>
        const string nonAllowedCharactersRegex = "[^A-Za-z0-9 _,-]";
        /// <summary>
        /// When set by SetRootPath, this replaces the assembly folder as the base for every path
        /// this class builds.
        /// </summary>
        private static string specifiedRootPath;

        /// <summary>
        /// Imported so IsFileBlocked can open a file's alternate data stream by name.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto,
   CallingConvention = CallingConvention.StdCall, SetLastError = true)] public static
   extern Microsoft.Win32.SafeHandles.SafeFileHandle CreateFile(
    [MarshalAs(UnmanagedType.LPTStr)] string filename,
    [MarshalAs(UnmanagedType.U4)] FileAccess access,
    [MarshalAs(UnmanagedType.U4)] FileShare share,
    IntPtr securityAttributes,
    [MarshalAs(UnmanagedType.U4)] FileMode creationDisposition,
    [MarshalAs(UnmanagedType.U4)] FileAttributes flagsAndAttributes,
    IntPtr templateFile);

        public static void SetRootPath(string rootPath)
        {
            specifiedRootPath = rootPath;
        }

        /// <summary>
        /// Uses the root set by SetRootPath if there is one, otherwise the folder of this framework
        /// assembly. It adds a trailing separator when missing, so MakePath can append a relative
        /// part directly.
        /// </summary>
        public static string GetRootPath()
        {
            string root;
            if (specifiedRootPath != null)
            {
                root = specifiedRootPath;
            }
            else
            {
                var appAssembly = Assembly.GetExecutingAssembly().Location; // note this changes between workstation and server - we want this guy, not wrapper
                root = Path.GetDirectoryName(appAssembly);
            }

            if (root.Length > 0 && root[root.Length - 1] != Path.DirectorySeparatorChar)
            {
                root += Path.DirectorySeparatorChar;
            }

            return root;
        }

        private static string MakePath(string endOfPath)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}", GetRootPath(), endOfPath);
        }

        public static string GetFormatPath()
        {
            return MakePath("Formats");
        }

        public static string GetPreferencesFile()
        {
            return MakePath(Path.Combine("Preferences", "Prefs.xml"));
        }

        /// <summary>
        /// Skips a numeric version suffix. "part.prt.3" yields ".3", which splits into "" and "3";
        /// "3" parses as a number, so the extension of "part.prt", ".prt", is returned instead. A
        /// name with no extension returns "", and results are lowercased.
        /// </summary>
        public static string GetCadFileExtension(string inFileName)
        {
            string extension = Path.GetExtension(inFileName).ToLowerInvariant();
            string[] splitExtension = extension.Split(new char[] { '.' });
            if (splitExtension.Length < 2)
            {
                return extension;
            }

            int numericValue;
            if (int.TryParse(splitExtension[1], out numericValue))
            {
                extension = Path.GetExtension(Path.GetFileNameWithoutExtension(inFileName)).ToLowerInvariant();
            }
            return extension;
        }

        /// <summary>
        /// Only '*' works as a wildcard; every other character, '?' included, is matched literally.
        /// The pattern is anchored at the end but not the start, so "a.txt" also matches "ba.txt",
        /// and matching ignores case.
        /// </summary>
        public static bool FileNameMatchesWildcardPattern(string fileName, string filePattern)
        {
            filePattern = System.Text.RegularExpressions.Regex.Escape(filePattern);
            filePattern = filePattern.Replace(@"\*", ".*");
            filePattern += "$";

            var regex = new System.Text.RegularExpressions.Regex(filePattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return regex.IsMatch(fileName);
        }

        public static string GetAttributeDataConnectorPath()
        {
            return MakePath("AttributeDataConnectors");
        }

        public static string GetSdkPlugInPath()
        {
            return MakePath("PlugIns");
        }

        public static string SanitizeName(string originalName)
        {
            return System.Text.RegularExpressions.Regex.Replace(originalName, nonAllowedCharactersRegex, string.Empty);
        }

        /// <summary>
        /// Strips disallowed characters, uses "View" if nothing remains, then appends the lowest
        /// number not already present. Example: with "View" and "View1" taken, "View!" becomes
        /// "View2". The chosen name is added to existingNames so later calls avoid it.
        /// </summary>
        public static string SanitizeViewName(Dictionary<string, bool> existingNames, string originalViewName)
        {
            string newViewName = System.Text.RegularExpressions.Regex.Replace(originalViewName, nonAllowedCharactersRegex, string.Empty);
            if (newViewName == "")
            {
                newViewName = "View";
            }
            if (existingNames.ContainsKey(newViewName))
            {
                int add = 1;
                while (existingNames.ContainsKey(newViewName + add.ToString()))
                {
                    add++;
                }
                newViewName += add.ToString(CultureInfo.InvariantCulture);
            }
            existingNames.Add(newViewName, false);
            return newViewName;
        }

        /// <summary>
        /// Example: "Door #1" with id 42 becomes "Door 1 id42".
        /// </summary>
        public static string SanitizeAnimationViewName(string originalViewName, int cadEntityId)
        {
            return System.Text.RegularExpressions.Regex.Replace(originalViewName, nonAllowedCharactersRegex, string.Empty) + " id" + cadEntityId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Makes up to three attempts, waiting 500 ms after each IO or access failure; other
        /// exceptions propagate. Read-only flags are cleared first, since recursive deletion cannot
        /// remove read-only entries. After three failures it logs the last message and returns
        /// false.
        /// </summary>
        public static bool DeleteTemporaryDirectoryWithRetry(string fullDirectoryPath)
        {
            bool success = false;
            int cntr = 0;
            string lastMessage = "";

            // This sometimes waits around for awhile is a process is not quite finished with it.
            while (!success && cntr < 3)
            {
                try
                {
                    ClearReadOnly(new DirectoryInfo(fullDirectoryPath));
                    Directory.Delete(fullDirectoryPath, true);
                    success = true;
                }
                catch (IOException ioe)
                {
                    lastMessage = ioe.Message;
                    System.Threading.Thread.Sleep(500);
                }
                catch (UnauthorizedAccessException uae)
                {
                    lastMessage = uae.Message;
                    System.Threading.Thread.Sleep(500);
                }
                ++cntr;
            }

            if (!success)
            {
                Core.Framework.Logging.Documents.LoggingDocument.LogError("Unable to delete temporary path '" + fullDirectoryPath + "'. " + lastMessage + "'");
            }

            return success;
        }

        /// <summary>
        /// Recursively sets the directory, its files and all subdirectories to Normal attributes; a
        /// null argument does nothing.
        /// </summary>
        public static void ClearReadOnly(DirectoryInfo parentDirectory)
        {
            if (parentDirectory != null)
            {
                parentDirectory.Attributes = FileAttributes.Normal;
                foreach (FileInfo fi in parentDirectory.GetFiles())
                {
                    fi.Attributes = FileAttributes.Normal;
                }
                foreach (DirectoryInfo di in parentDirectory.GetDirectories())
                {
                    ClearReadOnly(di);
                }
            }
        }


        /// <summary>
        /// A file that does not exist counts as deleted and returns true at once. Otherwise it
        /// follows the same three-attempt, 500 ms retry as the directory version, and also resets
        /// the attributes of the containing directory.
        /// </summary>
        public static bool DeleteTemporaryFileWithRetry(string fullFilePath)
        {
            if(File.Exists(fullFilePath))
            {
                bool success = false;
                int cntr = 0;
                string lastMessage = "";

                // This sometimes waits around for awhile is a process is not quite finished with it.
                while (!success && cntr < 3)
                {
                    try
                    {
                        new DirectoryInfo(System.IO.Path.GetDirectoryName(fullFilePath)).Attributes = FileAttributes.Normal;
                        new FileInfo(fullFilePath).Attributes = FileAttributes.Normal;
                        File.Delete(fullFilePath);
                        success = true;
                    }
                    catch (IOException ioe)
                    {
                        lastMessage = ioe.Message;
                        System.Threading.Thread.Sleep(500);
                    }
                    catch (UnauthorizedAccessException uae)
                    {
                        lastMessage = uae.Message;
                        System.Threading.Thread.Sleep(500);
                    }
                    ++cntr;
                }

                if (!success)
                {
                    Core.Framework.Logging.Documents.LoggingDocument.LogError("Unable to delete temporary file '" + fullFilePath + "'. " + lastMessage + "'");
                }

                return success;
            }
            return true;
        }

        /// <summary>
        /// Reads at most the first 32 bytes of the file's Zone.Identifier stream and treats
        /// "ZoneId=3" or "ZoneId=4" in that text as blocked. A stream that cannot be opened means
        /// not blocked.
        /// </summary>
        public static bool IsFileBlocked(string fileName)
        {
            // The Zone.Identifier stream that marks a downloaded file exists only on Windows.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return false;

            Microsoft.Win32.SafeHandles.SafeFileHandle safeFileHandle = CreateFile(fileName + ":Zone.Identifier",
                FileAccess.Read,
                FileShare.None,
                IntPtr.Zero,
                FileMode.Open,
                FileAttributes.Normal,
                IntPtr.Zero);

            if (safeFileHandle.IsInvalid)
            {
                safeFileHandle.Close();
                return false;
            }

            FileStream fileStream = new FileStream(safeFileHandle, FileAccess.Read);
            byte[] bytes = new byte[32];
            fileStream.Read(bytes, 0, 32);

            // Decodes with the system default code page; the short marker searched for is plain
            // ASCII text.
            string content = System.Text.Encoding.Default.GetString(bytes);
            bool isBlocked = content.Contains("ZoneId=3") || content.Contains("ZoneId=4");
            safeFileHandle.Close();
            return isBlocked;
        }

    }
    #endregion

    /// <summary>
    /// Returns null for a null or empty file name and an empty list when loading fails, logging the
    /// error and writing it to the console. Otherwise it returns every class whose interfaces
    /// include the given name.
    /// </summary>
    [Serializable]
    static public class CoreLoadAssembly
    {
        static public List<Type> GetTypes(string dllFileName, string inInterfaceName)
        {
            List<Type> types = null;
            if (!string.IsNullOrEmpty(dllFileName))
            {
                types = new List<Type>();
                try
                {
                    // You can't actually load the assemly via Assemby.LoadFile because
                    // their dependents are not in this program's load path and would fail.
                    // So we get the name and from the name we can load it because the name
                    // knows the whole path name.
                    var loadName = AssemblyName.GetAssemblyName(dllFileName);
                    Assembly assembly = Assembly.Load(loadName);
                    Type[] assemblyTypes = assembly.GetTypes();
                    // IsClass is also true for abstract classes, so callers that create instances
                    // need to filter those out.
                    types.AddRange(from t in assemblyTypes where t.IsClass && t.GetInterface(inInterfaceName) != null select t);
                }
                catch (ReflectionTypeLoadException e)
                {
                    // These errors are very likely due to one assembly not finding another that it depends on
                    string loaderExMessage = e.LoaderExceptions.Aggregate("", (prev, lex) => prev + (lex.Message + " " + lex.StackTrace + "\r\n"));
                    string msg = "Unable to load '" + dllFileName + "'. " + e.Message + " LoaderExceptions=" + loaderExMessage;
                    Core.Framework.Logging.Documents.LoggingDocument.Instance.Log(Core.Framework.Logging.LoggingLevel.Error, "error", msg);
                    Console.Write(msg);
                }
                catch (Exception ex)
                {
                    string msg = "Unable to load " + dllFileName + ". " + ex.Message;
                    Core.Framework.Logging.Documents.LoggingDocument.Instance.Log(Core.Framework.Logging.LoggingLevel.Error, "error", msg);
                    Console.Write(msg);
                }
            } 
            return types;
        }
    }

}
