/*
 * Runs the Dynamics CRM database installer in a fresh folder holding copies of the host's
 * executable and config, plus a Settings.json with the connection string each test picks, then
 * checks its exit code and console output. The last test calls DatabaseHelper.DeployWithSqlPackage
 * directly with an echoing SqlPackage and checks the arguments it was given.
 */
using System.IO;
using Gallerel.Classic.Tests.Service;
using IM.Installer.MonitorAgent.DynamicsCRMDatabase.Helpers;

namespace Gallerel.Classic.Tests.Installers
{
    /// <summary>
    /// The Dynamics CRM agent database installer (090) started under Mono from the folder of the agent's
    /// host (104), whose .exe.config names the settings file. SQL Server can't run here, so the agent
    /// database's address is a loopback port where nothing answers; SqlPackage is a script that echoes.
    /// </summary>
    public class DynamicsCRMInstallerTests
    {
        [Fact]
        public void StartsFromTheHostsSettingsAndChecksTheServerNamedThere()
        {
            // BareListener counts accepted connections, so Accepted > 0 shows the installer dialed
            // the server named in the settings.
            using (var sqlServer = new BareListener())
            {
                // SQL Server's host,port form.
                var server = "127.0.0.1," + sqlServer.Port;
                // Connect Timeout=5 bounds how long the failing check waits.
                var run = Run("Server=" + server + ";Database=Gallerel_MonitoringAgent_Dynamics;Connect Timeout=5", "/autoupdate=True");

                Assert.True(sqlServer.Accepted > 0);
                // The installer exits with 0 even after the check failed; on failure the output
                // becomes the assertion message.
                Assert.True(run.ExitCode == 0, run.Output);
                Assert.Contains(" Connection String: Server=" + server + ";Database=Gallerel_MonitoringAgent_Dynamics", run.Output);
                Assert.Contains(" Check connection to SQL Server " + server + " ... Failed! (", run.Output);
                Assert.Contains(" Press any key to quit", run.Output);
                // After a failed connection the installer does not go on to check the database.
                Assert.DoesNotContain("Check if database", run.Output);
            }
        }

        [Fact]
        public void RefusesAConnectionStringWithoutAServerName()
        {
            var run = Run("Database=Gallerel_MonitoringAgent_Dynamics;Connect Timeout=5", "/autoupdate=true");

            Assert.True(run.ExitCode == 0, run.Output);
            // Without a Server the name is empty, hence the two spaces before the dots.
            Assert.Contains(" Check connection to SQL Server  ... Failed! (", run.Output);
            Assert.DoesNotContain("Install the database", run.Output);
        }

        [Fact]
        public void DeploysTheDacpacWithSqlPackageRegisteredAsADataTierApplication()
        {
            var folder = ClassicDomain.NewFolder();
            try
            {
                var log = DatabaseHelper.DeployWithSqlPackage(InstallerRun.EchoingSqlPackage(folder), "Gallerel_MonitoringAgent_Dynamics", "127.0.0.1,1433",
                    "/opt/agent/Gallerel_MonitoringAgent_Dynamics.dacpac");

                foreach (var argument in new[] { "/Action:Publish", "/TargetDatabaseName:Gallerel_MonitoringAgent_Dynamics", "/TargetServerName:127.0.0.1,1433",
                    "/SourceFile:/opt/agent/Gallerel_MonitoringAgent_Dynamics.dacpac", "/Properties:RegisterDataTierApplication=True" })
                    Assert.Contains("[" + argument + "]", log);
                // The echoing script's log ends with its exit code.
                Assert.EndsWith("Exit code: 3", log);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        private static InstallerRun Run(string connectionString, string arguments)
        {
            return InstallerRun.Start("Gallerel.Installer.MonitoringAgent.DynamicsCRMDatabase.exe", arguments, folder =>
            {
                // The pattern takes the executable and its .exe.config, which names the settings
                // file.
                foreach (var file in Directory.GetFiles(System.AppDomain.CurrentDomain.BaseDirectory, "Gallerel.MonitoringAgent.DynamicsCRMHost.exe*"))
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
                // The connection string goes into the JSON as it is.
                File.WriteAllText(Path.Combine(folder, "Settings.json"), "{\"MonitorAgentConnectionString\":\"" + connectionString + "\"}");
            });
        }
    }
}
