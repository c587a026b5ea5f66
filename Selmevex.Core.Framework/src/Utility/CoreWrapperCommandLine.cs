/*
 * Reads the wrapper process's switches into out parameters and decides whether the current process
 * was launched by an expected host. The authorization path re-parses this process's own arguments
 * to get the caller file. It then looks up the parent process through a native process query,
 * checks the embedded signatures of the parent executable and the caller file, and requires the
 * caller file to be loaded as a module in the parent. Any failed check returns false at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace Selmevex.Core.Framework.Utility
{
    public static class CoreWrapperCommandLine
    {

        /// <summary>
        /// Every output is reset to empty, false or a new list first, so switches that are absent
        /// leave empty values. Matching is exact and case-sensitive, and arguments that match
        /// nothing are stepped over one at a time. A switch that takes a value but comes last makes
        /// args[++i] throw IndexOutOfRangeException.
        /// </summary>
        public static void ParseCoreWrapperCommandLineArgs(string[] args,
            out string processId,
            out string recipeId,
            out string deleteCaxFile,
            out string deleteCadFile,
            out string recipeFile,
            out string logFile,
            out string dbConnString,
            out string progressPipe,
            out string callerLocation,
            out string runId,
            out bool enableStdoutProgress,
            out List<SpinInfo> spinDetails)
        {
            recipeId = string.Empty;
            runId = string.Empty;
            deleteCaxFile = string.Empty;
            deleteCadFile = string.Empty;
            processId = string.Empty;
            recipeFile = string.Empty;
            logFile = string.Empty;
            dbConnString = string.Empty;
            progressPipe = string.Empty;
            callerLocation = string.Empty;
            enableStdoutProgress = false;
            spinDetails = new List<SpinInfo>();

            int i = 0;
            while (i < args.Length)
            {
                string arg = args[i];
                if (arg == "-id")
                {
                    processId = args[++i];
                }
                else if (arg == "-runId")
                {
                    runId = args[++i];
                }
                else if (arg == "-caxId")
                {
                    recipeId = args[++i];
                }
                else if (arg == "-deletecax")
                {
                    deleteCaxFile = args[++i];
                }
                else if (arg == "-deletecad")
                {
                    deleteCadFile = args[++i];
                }
                else if (arg == "-recipeFile")
                {
                    recipeFile = args[++i];
                }
                else if (arg == "-logFile")
                {
                    logFile = args[++i];
                }
                else if (arg == "-dbconn")
                {
                    dbConnString = args[++i];
                }
                else if (arg == "-progressPipe")
                {
                    progressPipe = args[++i];
                }
                else if (arg == "-callerlocation")
                {
                    callerLocation = args[++i];
                }
                else if (arg == "-enableStdoutProgress")
                {
                    enableStdoutProgress = true;
                }
                else if (arg == "-spinidle")
                {
                    // double.Parse uses the current culture, so the decimal separator the
                    // probability needs depends on the machine's settings.
                    spinDetails.Add(new SpinInfo(SpinType.Idle, double.Parse(args[++i])));
                }
                else if (arg == "-spincpu")
                {
                    spinDetails.Add(new SpinInfo(SpinType.Cpu, double.Parse(args[++i])));
                }
                else if (arg == "-spinmem")
                {
                    spinDetails.Add(new SpinInfo(SpinType.Memory, double.Parse(args[++i])));
                }
                else if (arg == "-spindisk")
                {
                    // "-spindisk" consumes two following arguments, the probability and then the
                    // data string. Example: "-spindisk 0.5 x" adds SpinInfo(Disk, 0.5, "x").
                    spinDetails.Add(new SpinInfo(SpinType.Disk, double.Parse(args[++i]), args[++i]));
                }
                // This single increment steps past the switch itself; value-taking branches have
                // already advanced i onto their value.
                ++i;
            }


        }

        /// <summary>
        /// Its field layout mirrors the native structure so the struct can be passed by ref
        /// straight into NtQueryInformationProcess.
        /// </summary>
        private struct ParentProcessUtilities
        {
            /// <summary>
            /// A non-zero status throws Win32Exception. The method returns null when the recorded
            /// parent id no longer matches a running process, which GetProcessById signals with
            /// ArgumentException.
            /// </summary>
            public static Process GetParentProcess()
            {
                IntPtr currentHandle = Process.GetCurrentProcess().Handle;

                var pbi = new ParentProcessUtilities();
                int returnLength;

                int status = NtQueryInformationProcess(currentHandle,
                    0, ref pbi,
                    Marshal.SizeOf(pbi), out returnLength);
                if (status != 0)
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                try
                {
                    return Process.GetProcessById(
                        pbi.InheritedFromUniqueProcessId.ToInt32());
                }
                catch (ArgumentException)
                {
                    // not found
                    return null;
                }
            }

            // These members must match PROCESS_BASIC_INFORMATION
            internal IntPtr Reserved1;
            internal IntPtr PebBaseAddress;
            internal IntPtr Reserved2_0;
            internal IntPtr Reserved2_1;
            internal IntPtr UniqueProcessId;
            /// <summary>
            /// The parent's process id, which is the only field GetParentProcess reads.
            /// </summary>
            internal IntPtr InheritedFromUniqueProcessId;

            [DllImport("ntdll.dll")]
            private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass,
                ref ParentProcessUtilities processInformation, int processInformationLength, out int returnLength);
        }

        /// <summary>
        /// Calls ParseCoreWrapperCommandLineArgs on the full GetCommandLineArgs array, so the
        /// program path at index 0 is just skipped as an unmatched argument. Authorization needs
        /// all of the following, in order: a "-callerlocation" naming an existing file, a live
        /// parent that passes the host-process check, a vendor signature on the parent's
        /// executable, the given company signature on the caller file, that file loaded in the
        /// parent, and the expected file name.
        /// </summary>
        public static bool IsAuthorizedCaller()
        {
            string processPid, recipeId, recipeUtility, cadUtility, recipeXmlFile, statusLogFile, databaseConnectionString,
                progressPipe, callerLocation, runId;
            bool enableStdoutProgress;
            ParseCoreWrapperCommandLineArgs(Environment.GetCommandLineArgs(), out processPid, out recipeId, out recipeUtility, out cadUtility, out recipeXmlFile, out statusLogFile,
                out databaseConnectionString, out progressPipe, out callerLocation, out runId, out enableStdoutProgress, out List<SpinInfo> spinDetails);

            if (string.IsNullOrEmpty(callerLocation))
            {
                return false;
            }

            if (!File.Exists(callerLocation))
            {
                return false;
            }

            var parent = ParentProcessUtilities.GetParentProcess();

            if (parent == null)
            {
                return false;
            }

            if (!ProcessUtility.IsAutodeskInventorProcess(parent))
            {
                return false;
            }

            // Reading MainModule and Modules of another process can throw when access is denied;
            // no exception is caught in this method.
            if (!HasProperlySignedCertificate(parent.MainModule.FileName, "Autodesk"))
            {
                return false;
            }

            if (!HasProperlySignedCertificate(callerLocation, "Selmevex Corporation"))
            {
                return false;
            }

            // Both sides are lowercased, so the full module path must match the caller path
            // exactly, apart from case.
            if (!parent.Modules.Cast<ProcessModule>()
                .Select(m => m.FileName.ToLowerInvariant()).Contains(callerLocation.ToLowerInvariant()))
            {
                return false;
            }

                return callerLocation.EndsWith("SelmevexCoreInventorAddIn.dll", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The same parent lookup and host-process test as IsAuthorizedCaller, without any
        /// signature or module checks.
        /// </summary>
        public static bool IsParentProcessNamedInventor()
        {
            var parent = ParentProcessUtilities.GetParentProcess();

            if (parent == null)
            {
                return false;
            }
            
            return ProcessUtility.IsAutodeskInventorProcess(parent);
        }

        /// <summary>
        /// Queries the file's embedded signed message. The encoded bytes are fetched in two calls,
        /// first for the size and then for the data, and decoded with SignedCms.
        /// CheckSignature(false) verifies both the signature and the signer certificates and throws
        /// CryptographicException on failure, and that exception is not caught here. The result is
        /// true only if some signer certificate's subject contains the company text; a file with no
        /// readable signature returns false.
        /// </summary>
        private static bool HasProperlySignedCertificate(string filename, string company)
        {
            IntPtr pStore = IntPtr.Zero;
            IntPtr pMsg = IntPtr.Zero;
            IntPtr pErrorInfo = IntPtr.Zero;
            int encodingType;
            int contextType;
            int formatType;

            bool isSignatureValid = false;

            if (WinCrypt.CryptQueryObject(
                    1,
                    Marshal.StringToHGlobalUni(filename),
                    0x00003FFE,
                    0x0000000E,
                    0,
                    out encodingType,
                    out contextType,
                    out formatType,
                    ref pStore,
                    ref pMsg,
                    ref pErrorInfo))
            {

                int verifyResult = 0;

                // The first call passes no buffer and only writes the required byte count into
                // verifyResult.
                if (WinCrypt.CryptMsgGetParam(pMsg, 29, 0, IntPtr.Zero, ref verifyResult))
                {
                    Byte[] pvData = new Byte[verifyResult];
                    if (WinCrypt.CryptMsgGetParam(pMsg, 29, 0, pvData, ref verifyResult))
                    {
                        SignedCms signedCms = new SignedCms();

                        signedCms.Decode(pvData);

                        signedCms.CheckSignature(false);

                        isSignatureValid = signedCms.SignerInfos.Cast<SignerInfo>()
                            .Select(s => s.Certificate)
                            .Any(c => c != null && c.Subject.Contains(company));
                    }
                }
            }
            
            // Each native handle is released only if the query actually set it.
            if (pStore != IntPtr.Zero)
            {
                WinCrypt.CryptMsgClose(pStore);
            }

            if (pMsg != IntPtr.Zero)
            {
                WinCrypt.CryptMsgClose(pMsg);
            }

            if (pErrorInfo != IntPtr.Zero)
            {
                WinCrypt.CryptMsgClose(pErrorInfo);
            }


            return isSignatureValid;
        }
    }

    /// <summary>
    /// One spin request taken from the wrapper command line: its kind, a probability and optional
    /// data, which only "-spindisk" supplies.
    /// </summary>
    public class SpinInfo
    {
        public SpinType SpinType { get; }
        public double Probability { get; }
        public string Data { get; }

        public SpinInfo(SpinType spinType, double probability, string data = null)
        {
            SpinType = spinType;
            Probability = probability;
            Data = data;
        }
    }
}
