using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using Xunit;

namespace Selmevex.Tests.CoreService
{
    /// <summary>
    /// Starts the Core Service stand-in from the test output folder for the tests of this
    /// collection, and stops it afterwards.
    /// </summary>
    public sealed class CoreServiceFixture : IDisposable
    {
        private readonly Process standIn;

        public CoreServiceFixture()
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(ProgramRunner.OutputFolder, "CoreServiceStandIn.exe.config") };
            Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            DbConnectionString = configuration.ConnectionStrings.ConnectionStrings["CoreServiceDatabase"].ConnectionString;
            string baseAddress = "http://127.0.0.1:" + configuration.AppSettings.Settings["Port"].Value + "/";

            string exe = Path.Combine(ProgramRunner.OutputFolder, "CoreServiceStandIn.exe");
            // Under Mono or on Unix the executable cannot be started directly, so mono runs it.
            // The path is quoted in case it contains spaces.
            bool onMono = Type.GetType("Mono.Runtime") != null || Environment.OSVersion.Platform == PlatformID.Unix;
            standIn = Process.Start(new ProcessStartInfo(onMono ? "mono" : exe, onMono ? "\"" + exe + "\"" : "")
            {
                UseShellExecute = false,
                WorkingDirectory = ProgramRunner.OutputFolder,
            });

            using (var client = new HttpClient { BaseAddress = new Uri(baseAddress), Timeout = TimeSpan.FromSeconds(5) })
            {
                // There is at least one attempt, each limited to 5 seconds, with 500 ms between
                // attempts. A non-success status retries, as does a failed connection, which
                // .Result wraps in an AggregateException. After 60 seconds a TimeoutException is
                // thrown.
                for (DateTime giveUp = DateTime.Now.AddSeconds(60); ; Thread.Sleep(500))
                {
                    try
                    {
                        if (client.GetAsync("coreservice/api/recipes").Result.IsSuccessStatusCode)
                            break;
                    }
                    catch (AggregateException)
                    {
                    }

                    if (DateTime.Now > giveUp)
                        throw new TimeoutException("The Core Service stand-in does not answer at " + baseAddress);
                }
            }
        }

        public string DbConnectionString { get; }

        public void Dispose()
        {
            // The process is killed only if it is still running. The wait ensures it has ended
            // before the handle is disposed.
            if (!standIn.HasExited)
                standIn.Kill();
            standIn.WaitForExit();
            standIn.Dispose();
        }
    }

    /// <summary>
    /// Test classes marked with this collection name share a single fixture instance, and so a
    /// single process.
    /// </summary>
    [CollectionDefinition(Name)]
    public class CoreServiceCollection : ICollectionFixture<CoreServiceFixture>
    {
        public const string Name = "Core Service stand-in";
    }
}
