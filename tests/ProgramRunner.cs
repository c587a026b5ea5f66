/*
 * Runs a program from the test assembly's folder with every argument quoted. It starts the program
 * through mono when the Mono runtime is loaded or the platform is Unix, and returns its exit code
 * with standard output followed by standard error.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Selmevex.Tests
{
    /// <summary>Starts one of the project's programs from the test output folder, as a user would.</summary>
    public static class ProgramRunner
    {
        public static string OutputFolder => Path.GetDirectoryName(typeof(ProgramRunner).Assembly.Location);

        public static (int ExitCode, string Output) Run(string exeName, params string[] args)
        {
            string exe = Path.Combine(OutputFolder, exeName);
            // On mono, the program path is passed as mono's first argument, itself quoted.
            bool onMono = Type.GetType("Mono.Runtime") != null || Environment.OSVersion.Platform == PlatformID.Unix;
            var info = new ProcessStartInfo(onMono ? "mono" : exe)
            {
                Arguments = (onMono ? "\"" + exe + "\" " : "") + string.Join(" ", Array.ConvertAll(args, Quote)),
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = OutputFolder,
            };
            using (Process process = Process.Start(info))
            {
                // Standard error is read asynchronously while standard output is read to its end,
                // so a child that fills one pipe cannot stall while the other is waited on.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output + error.Result);
            }
        }

        /// <summary>
        /// Wraps the argument in double quotes and puts a backslash before each inner quote, so a"b
        /// becomes "a\"b".
        /// </summary>
        private static string Quote(string arg) => "\"" + arg.Replace("\"", "\\\"") + "\"";
    }
}
