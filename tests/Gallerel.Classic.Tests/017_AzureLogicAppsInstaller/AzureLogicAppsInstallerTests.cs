using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gallerel.Classic.Tests.Service;
using Gallerel.DatabaseInstaller.AzureLogicApps.Helpers;

namespace Gallerel.Classic.Tests.Installers
{
    /// <summary>
    /// The Logic Apps agent database installer (017) started under Mono as the agent starts it: from the
    /// host's folder, whose .exe.config names the settings file. SQL Server can't run here, so the agent
    /// database's address is a loopback port where nothing answers; SqlPackage is a script that echoes.
    /// </summary>
    public class AzureLogicAppsInstallerTests
    {
        [Fact]
        public void StartsFromTheHostsSettingsAndChecksTheServerNamedThere()
        {
            using (var sqlServer = new BareListener())
            {
                var server = "127.0.0.1," + sqlServer.Port;
                var run = Run("Server=" + server + ";Database=Gallerel_Agent_AzureLogicApps;Connect Timeout=5", "/AutoUpdate=\"true\"");

                Assert.True(sqlServer.Accepted > 0);

                Assert.True(run.ExitCode == 0, run.Output);
                Assert.Contains("Connection String: Server=" + server + ";Database=Gallerel_Agent_AzureLogicApps", run.Output);
                Assert.Contains("TargetTrustServerCertificate: True", run.Output);
                Assert.Contains("DACPAC: '1.0.0.0'", run.Output);
                Assert.Contains(" Checking the connection with SQL Server: " + server + " ... Failed! (", run.Output);
                Assert.DoesNotContain("Checking if database", run.Output);
            }
        }

        [Fact]
        public void RefusesAConnectionStringWithoutADatabaseName()
        {
            var run = Run("Server=127.0.0.1,1;Connect Timeout=5", "/autoupdate=true");

            Assert.True(run.ExitCode == 0, run.Output);
            // Without both keys neither is taken: the check runs against no server and stops there.
            Assert.Contains(" Checking the connection with SQL Server:  ... Failed! (", run.Output);
            Assert.Contains(" All done, press any key to quit", run.Output);
            Assert.DoesNotContain("Installing", run.Output);
        }

        [Fact]
        public void DeploysTheDacpacWithSqlPackageAndTheSettingsConnectionOptions()
        {
            var folder = ClassicDomain.NewFolder();
            try
            {
                var sqlPackage = InstallerRun.EchoingSqlPackage(folder);

                var log = DatabaseHelper.DeployWithSqlPackage(sqlPackage, "Gallerel_Agent_AzureLogicApps", "127.0.0.1,1433", "/opt/agent/Gallerel_Agent_AzureLogicApps.dacpac",
                    true, false, true, true, "/v:CustomPathData=\"null\"");

                foreach (var argument in new[] { "/Action:Publish", "/TargetDatabaseName:Gallerel_Agent_AzureLogicApps", "/TargetServerName:127.0.0.1,1433",
                    "/SourceFile:/opt/agent/Gallerel_Agent_AzureLogicApps.dacpac", "/SourceEncryptConnection:True", "/SourceTrustServerCertificate:False",
                    "/TargetEncryptConnection:True", "/TargetTrustServerCertificate:True", "/Properties:RegisterDataTierApplication=True", "/v:CustomPathData=null" })
                    Assert.Contains("[" + argument + "]", log);
                Assert.EndsWith("Exit code: 3", log);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        private static InstallerRun Run(string connectionString, string arguments)
        {
            // Beside the installer as in 053's folder: it only needs the host's exe to exist and its .exe.config. Its
            // SettingsFile is the installer's own, as shipped: Mono's appSettings are read-only, so another
            // value would throw where the installer copies it over.
            return InstallerRun.Start("Gallerel.DatabaseInstaller.AzureLogicApps.exe", arguments, folder =>
            {
                File.WriteAllBytes(Path.Combine(folder, "Gallerel.Agent.AzureLogicAppsHost.exe"), new byte[0]);
                File.WriteAllText(Path.Combine(folder, "Gallerel.Agent.AzureLogicAppsHost.exe.config"),
                    "<configuration><appSettings><add key=\"SettingsFile\" value=\"Settings.json\"/></appSettings></configuration>");
                File.WriteAllText(Path.Combine(folder, "Settings.json"),
                    "{\"MonitorAgentConnectionString\":\"" + connectionString + "\",\"SourceEncryptConnection\":true,\"TargetEncryptConnection\":true,\"TargetTrustServerCertificate\":true}");
            });
        }
    }

    /// <summary>
    /// One run of an installer under Mono in a folder of its own, holding the test's assemblies, the
    /// installer's files and what the host would have beside it.
    /// </summary>
    public class InstallerRun
    {
        public int ExitCode;
        public string Output;

        public static InstallerRun Start(string installer, string arguments, Action<string> prepare)
        {
            var folder = ClassicDomain.NewFolder();
            try
            {
                var bin = AppDomain.CurrentDomain.BaseDirectory;
                foreach (var file in Directory.GetFiles(bin, "*.dll").Concat(Directory.GetFiles(bin, "*.dacpac")).Concat(Directory.GetFiles(bin, installer + "*")))
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
                prepare(folder);

                using (var process = Process.Start(new ProcessStartInfo("mono", installer + " " + arguments)
                { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true }))
                {
                    var error = process.StandardError.ReadToEndAsync();
                    var output = process.StandardOutput.ReadToEnd();
                    Assert.True(process.WaitForExit(60000));
                    // Mono may abort its timer thread at exit while that thread sorts its timers; the
                    // sort wraps the abort in an InvalidOperationException that ends the process with 1 after
                    // Main has returned. That exit is Mono's, not the installer's.
                    var timerAbortedAtExit = error.Result.Contains("System.Threading.ThreadAbortException") && error.Result.Contains("Timer+Scheduler.RunSchedulerLoop");
                    return new InstallerRun { ExitCode = timerAbortedAtExit ? 0 : process.ExitCode, Output = output + error.Result };
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// A SqlPackage that prints each argument it was given in brackets and exits with 3.
        /// </summary>
        public static string EchoingSqlPackage(string folder)
        {
            var script = Path.Combine(folder, "SqlPackage");
            File.WriteAllText(script, "#!/bin/sh\nfor a in \"$@\"; do echo \"[$a]\"; done\nexit 3\n");
            Process.Start("chmod", "+x " + script).WaitForExit();
            return script;
        }

    }

    /// <summary>
    /// Where the agent database's SQL Server would answer: it takes each connection and closes it, so
    /// the installer's check fails at once at the address from its settings.
    /// </summary>
    public sealed class BareListener : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        public int Accepted;

        public BareListener()
        {
            _listener.Start();
            Accept();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        private void Accept()
        {
            _listener.AcceptTcpClientAsync().ContinueWith(client =>
            {
                if (client.Status != System.Threading.Tasks.TaskStatus.RanToCompletion) return;
                Interlocked.Increment(ref Accepted);
                client.Result.Close();
                Accept();
            });
        }

        public void Dispose() => _listener.Stop();
    }
}
