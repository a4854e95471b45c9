/*
 * Starts the classic Azure Logic Apps host as a separate mono-service process from a copied folder
 * and talks to it over HTTP. The test copies assemblies, database packages and both executables,
 * points the host's config at a free port, and writes settings whose agent database is the bare
 * listener and whose Azure endpoints have no listener. It polls until IsAlive answers, checks that
 * the key is required, waits for the category 5 resource to be rated, then checks a failing
 * statistics request. It stops the host with SIGTERM, and the finally block kills a host still
 * running and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Gallerel.Classic.Tests.Installers;
using Gallerel.Classic.Tests.Service;
using Newtonsoft.Json.Linq;

namespace Gallerel.Classic.Tests.AzureLogicAppsClassic
{
    /// <summary>
    /// The classic Azure Logic Apps agent (048/Classic) in its service host 053, started under
    /// mono-service from a folder of its own with the database installer (017) beside it, as the
    /// README starts it. The agent database (SQL Server) answers at a bare listener that closes each
    /// connection; Azure's management API and sign-in at a port where nothing listens.
    /// </summary>
    public class AzureLogicAppsHostTests
    {
        private const string Key = "00000000-0000-0000-0000-000000000000";

        [Fact]
        public void HostServesItsRoutesOnlyWithTheApiKeyAndReachesTheAgentDatabase()
        {
            // Disposed last, so the listener outlives the host process that connects to it.
            using (var sqlServer = new BareListener())
            {
                var folder = ClassicDomain.NewFolder();
                var bin = AppDomain.CurrentDomain.BaseDirectory;
                // Copies everything the host and the installer load from their folder, including
                // both .exe.config files matched by the exe* patterns.
                foreach (var file in Directory.GetFiles(bin, "*.dll").Concat(Directory.GetFiles(bin, "*.dacpac"))
                    .Concat(Directory.GetFiles(bin, "Gallerel.Agent.AzureLogicAppsHost.exe*")).Concat(Directory.GetFiles(bin, "Gallerel.DatabaseInstaller.AzureLogicApps.exe*")))
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));

                var url = $"http://127.0.0.1:{TestPorts.FreePort()}/";
                var config = Path.Combine(folder, "Gallerel.Agent.AzureLogicAppsHost.exe.config");
                // The shipped default address is swapped for the free port; if that text is not
                // found, the host keeps its default port and the polling below runs until its
                // timeout.
                File.WriteAllText(config, File.ReadAllText(config).Replace("http://127.0.0.1:8048/", url));
                // A second free port with nothing listening, used for both management and sign-in,
                // so Azure calls fail to connect.
                var azure = $"http://127.0.0.1:{TestPorts.FreePort()}/";
                File.WriteAllText(Path.Combine(folder, "Settings.json"), new JObject
                {
                    ["Environment"] = "Test", ["Version"] = "3.3", ["CultureInfo"] = "en-US",
                    ["MonitorAgentConnectionString"] = $"Server=127.0.0.1,{sqlServer.Port};Database=Gallerel_Agent_AzureLogicApps;User ID=gallerel;Password=gallerel;Connect Timeout=5",
                    ["Subscriptions"] = new JArray(new JObject
                    {
                        ["Enabled"] = true, ["Name"] = "Integration", ["AzureId"] = "11111111-2222-3333-4444-555555555555",
                        ["TenantId"] = "contoso", ["ClientId"] = "monitor", ["ClientSecret"] = "secret",
                        ["ManagementEndpoint"] = azure, ["AuthorityHost"] = azure,
                        ["ResourceGroups"] = new JArray(new JObject { ["Enabled"] = true, ["Name"] = "integration-rg" })
                    })
                }.ToString());

                // --no-daemon keeps the service in the foreground so this Process tracks it; the
                // lock file and working directory both sit in the test folder.
                var host = Process.Start(new ProcessStartInfo("mono-service", $"--no-daemon -l:{Path.Combine(folder, "lock")} -d:{folder} Gallerel.Agent.AzureLogicAppsHost.exe")
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
                // Output is read and dropped so the redirected pipes cannot fill and block the
                // host.
                host.OutputDataReceived += (sender, line) => { };
                host.ErrorDataReceived += (sender, line) => { };
                host.BeginOutputReadLine();
                host.BeginErrorReadLine();
                try
                {
                    // The Core first runs the installer, which checks the agent database, then opens the routes.
                    var watch = Stopwatch.StartNew();
                    // Call returns status 0 while nothing listens, so the loop goes on until 200
                    // arrives, three minutes pass or the process exits.
                    while (Call(url + "IsAlive", null).Status != HttpStatusCode.OK && watch.Elapsed < TimeSpan.FromSeconds(180) && !host.HasExited)
                        System.Threading.Thread.Sleep(500);
                    Assert.False(host.HasExited);
                    // The listener must have taken at least one connection, so the agent database
                    // was tried.
                    Assert.True(sqlServer.Accepted > 0);

                    Assert.Equal(HttpStatusCode.Unauthorized, Call(url + "Source", null).Status);
                    Assert.Equal(HttpStatusCode.Unauthorized, Call(url + "Configuration", Guid.NewGuid().ToString()).Status);

                    // The subscription is rated from the agent database.
                    JToken subscription = null;
                    watch.Restart();
                    // The resource may be missing from early answers, so Source is polled once a
                    // second for up to three minutes.
                    while (subscription == null && watch.Elapsed < TimeSpan.FromSeconds(180))
                    {
                        var source = Call(url + "Source", Key);
                        Assert.Equal(HttpStatusCode.OK, source.Status);
                        subscription = JObject.Parse(source.Body)["Resources"].FirstOrDefault(r => (int)r["CategoryId"] == 5);
                        if (subscription == null)
                            System.Threading.Thread.Sleep(1000);
                    }
                    Assert.Equal("Integration", (string)subscription["Name"]);
                    Assert.Equal(3, (int)subscription["StatusCode"]);
                    Assert.StartsWith("Can not connect to the Agent database", (string)subscription["LogText"]);

                    var statistics = Call(url + "Statistics?resourceName=integration-rg&categoryName=Resource%20Group&applicationName=Integration", Key);
                    // A statistics request for the configured resource group fails with 500 and a
                    // message naming it.
                    Assert.Equal(HttpStatusCode.InternalServerError, statistics.Status);
                    Assert.Contains("There is a problem to present details for the Resource Group: 'integration-rg'", statistics.Body);

                    // SIGTERM lets mono-service stop the service normally, and the host must exit
                    // within 30 seconds.
                    Process.Start("kill", $"-TERM {host.Id}").WaitForExit();
                    Assert.True(host.WaitForExit(30000));
                }
                finally
                {
                    // Kills a host left running after a failed assertion before its folder is
                    // deleted.
                    if (!host.HasExited) host.Kill();
                    Directory.Delete(folder, true);
                }
            }
        }

        private static (HttpStatusCode Status, string Body) Call(string url, string apiKey)
        {
            var request = WebRequest.CreateHttp(url);
            // A long timeout and no keep-alive, so every request opens its own connection.
            request.Timeout = 120000;
            request.KeepAlive = false;
            if (apiKey != null)
                request.Headers.Add("X-ApiKey", apiKey);

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            catch (WebException)
            {
                // No response at all, as when the port has no listener yet: reported as status 0
                // with no body so polling continues.
                return (0, null);
            }

            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return (response.StatusCode, reader.ReadToEnd());
        }
    }
}
