using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Selmevex.Core.Framework.Factory
{
    /// <summary>
    /// This is a helper class to create the PATH variable entry to let the CAD systems locate the correct
    /// third party libraries.  It works in two modes:
    /// - Virtual path generation (Default)
    /// - Direct path generation based on the system registry entry 
    /// </summary>
    /// <remarks>This is only in a source module to make it more accessible and easier to distribute.</remarks>
    public class DynamicThirdPartyPathUpdater
    {
        private readonly string baseExePath;
        
        /// <summary>
        /// Ctor; determine the main assembly path as basis for the retrieving all existing library paths.
        /// </summary>
        public DynamicThirdPartyPathUpdater()
        {
            // NOTE
            // using System.Reflection.Assembly.GetEntryAssembly() in VSTools failed to retrieve the location
            // as entry assembly is null
            string assemblyCodeBase = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // GetExecutingAssembly is used because the entry assembly can be null when hosted.
            // Every base library folder is then resolved relative to this assembly's directory.
            baseExePath = Path.GetDirectoryName(assemblyCodeBase);
        }

        /// <summary>
        /// Updates the PATH - environment variable as needed for XCADE to locate the correct third party libs at
        /// runtime.
        /// </summary>
        public bool Update()
        {
            // A null or empty base folder makes Update return false without touching PATH.
            var baseLibFolder = GetBaseLibraryFolder(out bool skipDirectoryChecking);
            if (!string.IsNullOrEmpty(baseLibFolder))
            {
                List<string> paths = new List<string>
                {
                    GetParasolidPath(),
                    GetRealDwgPath(),
                    GetJtOpenToolkitPath(),
                    GetGraphicalInteropPath(),
                    GetPdfLibrarySdkPath(),
                    GetPDFLibraryFontPath(),
                    GetPDFLibraryFontCMapPath(),
                    GetHoopsPath(),
                };


                List<string> statelPaths = new List<string>();

                // The CATIA integration folder is put first and is never checked for existence.
                var cNurbsPath = GetCatiaIntegrationPath();
                if (cNurbsPath != null)
                {
                    statelPaths.Add(cNurbsPath);
                }
                

                foreach (var path in paths)
                {
                    var completePath = MakeCompletePath(baseLibFolder, path);

                    // One missing library folder aborts the whole update before PATH is changed,
                    // unless the base folder came from a mode that skips checking.
                    if (!skipDirectoryChecking && !Directory.Exists(completePath))
                    {
                        return false;
                    }

                    statelPaths.Add(completePath);
                }

                if (statelPaths.Count > 0)
                {
                    // The joined entries come first in PATH, in list order, so these libraries win
                    // over copies elsewhere on PATH.
                    var pathExtension = string.Join(";", statelPaths);
                    PrependAdapterToEnviromentPath(pathExtension);                   
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// This method determines the RealDwg library path used by the CAD adapters that make use
        /// of RealDwg.
        /// </summary>
        private string GetRealDwgPath()
        {
            return @"RealDwg\x64";
        }

        /// <summary>
        /// This method determines the Parasolid library path used by the CAD adapters that make use
        /// of Parasolid.
        /// </summary>
        private string GetParasolidPath()
        {
            return @"Parasolid\win_64_VS2019\dll";
        }

        /// <summary>
        /// This method determines the JtOpenToolkit library path used by the CAD adapters that make use
        /// of JtOpenToolkit.
        /// </summary>
        private string GetJtOpenToolkitPath()
        {
            return @"JtOpenToolkit\win_64_VS2019\lib";
        }

        private string GetHoopsPath()
        {
            return @"Hoops3dx\bin\win64_v142";
        }

        private string GetHoopsFontPath()
        {
            return @"Hoops3dx\bin\resource\Font";
        }

        private string GetGraphicalInteropPath()
        {
            return @"GraphicalInterop\win_b64\code\bin";
        }

        private string GetPdfLibrarySdkPath()
        {
            return @"Adobe\PdfLibrary15Sdk\APDFL18.0.0\DotNET\Binaries";
        }

        private string GetPDFLibraryFontPath()
        {
            return @"Adobe\PdfLibrary15Sdk\APDFL18.0.0\Resources\Font";
        }

        private string GetPDFLibraryFontCMapPath()
        {
            return @"Adobe\PdfLibrary15Sdk\APDFL18.0.0\Resources\CMap";
        }

        private string GetCatiaIntegrationPath()
        {
            //Reading the catia nurbs converter install path from registry.
            var registryKey = Registry.LocalMachine.OpenSubKey(@"Software\Selmevex\Install\Selmevex Core Catia Integration");
            if (registryKey != null)
            {
                // The value is concatenated with no separator, so the registry InstallFolder must
                // end with a backslash. A missing value gives just "win_b64\code\bin".
                string catiaNurbsConverterInstallRootFolder = (string)registryKey.GetValue("InstallFolder");
                registryKey.Close();
                catiaNurbsConverterInstallRootFolder = catiaNurbsConverterInstallRootFolder + @"win_b64\code\bin";
                return catiaNurbsConverterInstallRootFolder;
            }

            return null;
        }

        private static string MakeCompletePath(string baseLibraryFolder, string subPath)
        {
            // Path.Combine throws if baseLibraryFolder is null, which can happen in the public
            // getters when no mode finds a folder.
            return Path.Combine(baseLibraryFolder, subPath);
        }

        /// <summary>
        /// This method returns the absolute HOOPS library path used by CAD applications using HOOPS. This path will be added 
        /// to the Path variable by the Update() method.
        /// </summary>
        /// <returns>Absolute path to HOOPS library for use by the Path variable.</returns>
        public string GetCompleteHoopsPath()
        {
            // The skip flag is not needed by these getters, which do no existence checks.
            bool temp;
            var baseLibFolder = GetBaseLibraryFolder(out temp);
            return MakeCompletePath(baseLibFolder, GetHoopsPath());
        }

        public string GetCompleteHoopsFontPath()
        {
            bool temp;
            var baseLibFolder = GetBaseLibraryFolder(out temp);
            return MakeCompletePath(baseLibFolder, GetHoopsFontPath());
        }

        public string GetCompletePdfLibrarySdkPath()
        {
            bool temp;
            var baseLibFolder = GetBaseLibraryFolder(out temp);
            return MakeCompletePath(baseLibFolder, GetPdfLibrarySdkPath());
        }

        public string GetCompletePdfLibraryFontPath()
        {
            bool temp;
            var baseLibFolder = GetBaseLibraryFolder(out temp);
            return MakeCompletePath(baseLibFolder, GetPDFLibraryFontPath());
        }

        public string GetCompletePdfLibraryFontCMapPath()
        {
            bool temp;
            var baseLibFolder = GetBaseLibraryFolder(out temp);
            return MakeCompletePath(baseLibFolder, GetPDFLibraryFontCMapPath());
        }

        public string GetParasolidSchemaPath()
        {
            bool temp;
            var baseLibFolder = GetBaseLibraryFolder(out temp);
            return MakeCompletePath(baseLibFolder, @"Parasolid\win_64_VS2019\schema");
        }

        /// <summary>
        /// Determines the base library folder relative to the main exe. A number of modes are supported:
        /// - virtual path generation where the Libs folder is a child folder of the solution root
        /// - virtual path generation where the Libs folder is in the bin folder directly
        /// - direct path generation based on the installation registry entry
        ///  
        /// Note that we use multiple modes to also support integration scenarios here.
        /// </summary>
        /// <param name="skipDirectoryChecking">flag set to true in some modes since the corresponding paths is known ti be valid (there is no physical check)</param>
        /// <returns>path to the library folder used when modifying the global PATH variable</returns>
        private string GetBaseLibraryFolder(out bool skipDirectoryChecking)
        {
            string baseLibFolder = null;
            skipDirectoryChecking = false;

            // this tries to determine the lib folder if a solution folder structure is used (e.g. Main\Source\CoreFingerprintPlayground\bin\debug)
            Regex baseRegex = new Regex("^(.*)\\Solution", RegexOptions.IgnoreCase);

            var result = baseRegex.Match(baseExePath);
            if (result.Success)
            {
                baseLibFolder = Path.Combine(result.Groups[1].Value, "Libs");
            }

            // if virtual library path generation for a solution folder structure did not work, we try
            // to use the library path relative to the executable path assumption that we run in the bin folder
            if (!System.IO.Directory.Exists(baseLibFolder))
            {
                // Finding Hoops3dx or Adobe beside the assembly counts as a bin-folder layout;
                // later per-library checks are then skipped.
                if (System.IO.Directory.Exists(Path.Combine(baseExePath, "Hoops3dx")) || System.IO.Directory.Exists(Path.Combine(baseExePath, "Adobe")))
                {
                    baseLibFolder = baseExePath;
                    skipDirectoryChecking = true;
                }
            }

            // if both virtual lib folder detection modes did not work, we resort to the direct library path generation mode
            if (!System.IO.Directory.Exists(baseLibFolder))
            {
                // the direct mode relies on the installation registry entry in HKEY_LOCAL_MACHINE
                baseLibFolder = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Selmevex\CORE4.0\CORE", "LIBRARYPATH", null)?.ToString();
                skipDirectoryChecking = true;
            }
            
            return baseLibFolder;
        }

        private void PrependAdapterToEnviromentPath(string adapterPath )
        {
            var existingPath = Environment.GetEnvironmentVariable("PATH");
            if (string.IsNullOrEmpty(existingPath))
            {
                Environment.SetEnvironmentVariable("PATH", adapterPath);
            }
            else
            {
                // The substring test stops the same block from being prepended twice when Update
                // runs more than once, and it only changes this process's PATH.
                if (!existingPath.Contains(adapterPath))
                {
                    Environment.SetEnvironmentVariable("PATH", adapterPath + ";" + existingPath);
                }
            }
        }
    }
}
