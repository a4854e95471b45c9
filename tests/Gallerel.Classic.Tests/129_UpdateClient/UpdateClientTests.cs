/*
 * Runs the update client's self-host as a class fixture beside the shared update service and
 * checks the client's HTTP API and SignalR hub against it. ClientHost writes App_Data under the
 * output folder (a settings.json whose installation parts all point at the update service, plus a
 * versions folder holding one monitoring package). It then starts the self-host on its own port
 * and polls GetCustomers until the host answers. The tests call the client through the Get and
 * Post helpers, or through a hub connection, and check results either in the client's answers or
 * directly on the update service. Dispose kills the self-host and deletes App_Data.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gallerel.Classic.Tests.UpdateService;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json.Linq;

namespace Gallerel.Classic.Tests.UpdateClient
{
    /// <summary>
    /// The update client's OWIN self-host (129/SelfHost) as its README line starts it, with the App.config shipped
    /// beside it (the update services' key) and the address given on its command line, over App_Data written here:
    /// one customer whose parts all name the update service started by the fixture.
    /// </summary>
    public sealed class ClientHost : IDisposable
    {
        private readonly Process _process;

        public ClientHost()
        {
            // The port comes from TestPorts.FreePort and is passed on the command line, so the
            // client's address differs on every run.
            Url = $"http://127.0.0.1:{TestPorts.FreePort()}/";

            Directory.CreateDirectory(Path.Combine(Data, "versions", "6.3.0.0"));
            File.WriteAllBytes(Path.Combine(Data, "versions", "6.3.0.0", "monitoringservice.zip"), Convert.FromBase64String(UpdateServiceProcess.Package(("Monitoring Service/readme.txt", "6.3"))));
            // One shared JObject gives five parts the same ServiceAddress; only the monitoring
            // part carries a WindowsService, the one part the update tests expect to fail.
            var part = new JObject { ["ServiceAddress"] = UpdateServiceProcess.Url };
            var installation = new JObject
            {
                ["Environment"] = "Test", ["LastVersion"] = "6.2.0.0",
                ["DatabaseInstallation"] = part, ["LoggingServiceInstallation"] = part, ["WebApiInstallation"] = part, ["WebClientInstallation"] = part, ["LogApiInstallation"] = part,
                ["MonitoringServiceInstallation"] = new JObject
                {
                    ["ServiceAddress"] = UpdateServiceProcess.Url,
                    ["WindowsService"] = new JObject { ["Server"] = "127.0.0.1", ["Path"] = Path.GetTempPath(), ["ServiceName"] = "GallerelMonitoring", ["Executable"] = "Gallerel.Service.MonitoringServiceHost.exe" }
                }
            };
            File.WriteAllText(Path.Combine(Data, "settings.json"), new JArray { new JObject { ["Name"] = "Acme", ["Installations"] = new JArray { installation } } }.ToString());

            // WorkingDirectory is the output folder, the same folder Data lies under.
            _process = Process.Start(new ProcessStartInfo("mono", $"Gallerel.UpdateClient.SelfHost.exe {Url}")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            _process.OutputDataReceived += (s, e) => { };
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            // Up to 120 tries 250 ms apart. Any successful download ends the loop; if every try
            // throws WebException the constructor returns anyway.
            for (var i = 0; i < 120; i++)
            {
                try
                {
                    using (var client = new WebClient())
                        client.DownloadString(Url + "api/Instances/GetCustomers");
                    break;
                }
                catch (WebException)
                {
                    Thread.Sleep(250);
                }
            }
        }

        public string Url { get; }

        public string Data { get; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");

        public void Dispose()
        {
            try
            {
                _process.Kill();
                _process.WaitForExit(10000);
            }
            catch (InvalidOperationException)
            {
            }

            // Deletes App_Data recursively, including any package files the tests added under
            // versions.
            Directory.Delete(Data, true);
        }
    }

    /// <summary>
    /// In the shared collection, so the update service process is running and its uploads are
    /// visible to these tests.
    /// </summary>
    [Collection("Update service")]
    public class UpdateClientTests : IClassFixture<ClientHost>
    {
        private readonly string _url;
        private readonly string _data;

        public UpdateClientTests(UpdateServiceProcess service, ClientHost client)
        {
            _url = client.Url;
            _data = client.Data;
        }

        [Fact]
        public void UploadedFilesOfEveryInstallationAddressComeFromItsUpdateService()
        {
            UpdateServiceProcess.Call("Upload", UpdateServiceProcess.Key, new JObject { ["Version"] = "6.3.0.0", ["Filename"] = "logapi.zip", ["File"] = UpdateServiceProcess.Package(("a.txt", "a")) }.ToString());

            // All five parts name one address, so exactly one entry is expected, listing that
            // service's uploads.
            var body = Get("api/UpdateService/GetUploadedFiles");
            var items = JObject.Parse(body)["Collection"]["Items"];
            var address = Assert.Single(items)["Data"];
            Assert.Equal(UpdateServiceProcess.Url, (string)address["Address"]);
            Assert.Contains(address["Files"], f => (string)f["Name"] == "logapi.zip" && (string)f["Folder"] == "upload/6.3.0.0");
        }

        [Fact]
        public void EachPackageIsListedOnceWithTheVersionItsVersionFileHolds()
        {
            // Written at the top of versions; version.txt inside the zip holds the version the
            // listing must report.
            File.WriteAllBytes(Path.Combine(_data, "versions", "webclient.zip"), Convert.FromBase64String(UpdateServiceProcess.Package(("Web Client/index.html", "<html/>"), ("version.txt", "6.3.0.0"))));

            var packages = JArray.Parse(Get("api/CheckVersion/Get"));

            var package = Assert.Single(packages);
            Assert.Equal("webclient.zip", Path.GetFileName((string)package["FileName"]));
            Assert.Equal("6.3.0.0", (string)package["Version"]);
        }

        [Fact]
        public void RelayedCallAnswersTheUpdateServicesResultOrItsError()
        {
            // The client relays the body to the update service named in address. A path ending in
            // a separator must list its subfolders, versions among them.
            var raw = Post($"api/UpdateService/ServerPath?address={UpdateServiceProcess.Url}", new JObject { ["Server"] = "127.0.0.1", ["Path"] = _data + Path.DirectorySeparatorChar });
            var search = JObject.Parse(raw);
            Assert.Contains(search["Collection"]["Items"], i => (string)i["Data"]["Value"] == Path.Combine(_data, "versions"));

            // Windows' service control is not here: the service's own error comes back through the client.
            var exists = JObject.Parse(Post($"api/UpdateService/ServiceExists?address={UpdateServiceProcess.Url}", new JObject { ["Server"] = "127.0.0.1", ["ServiceName"] = "GallerelMonitoring" }));
            Assert.Equal("500", (string)exists["Collection"]["Error"]["Code"]);
        }

        [Fact]
        public void UpdateAllReportsProgressAndTheFailedParts()
        {
            // Reports arrive on the SignalR callback thread; BlockingCollection lets this thread
            // take them with a timeout.
            var reports = new BlockingCollection<JObject>();
            using (var connection = new HubConnection(_url))
            {
                var hub = connection.CreateHubProxy("UpdateManagerHub");
                hub.On<JObject>("progressChanged", t =>
                {
                    // After the last part the hub reports once more with no task left.
                    if (t != null)
                        reports.Add(t);
                });
                connection.Start().Wait(TimeSpan.FromSeconds(30));

                // Wait with a timeout returns false instead of throwing, so a slow update shows up
                // only in the assertions below.
                hub.Invoke<string>("UpdateAll", new List<object>(), "Acme", "Test", "6.3.0.0", null).Wait(TimeSpan.FromSeconds(60));

                var seen = new List<JObject>();

                // Drains reports until none arrives for 5 s; if none came at all, Last throws.
                while (reports.TryTake(out var report, TimeSpan.FromSeconds(5)))
                    seen.Add(report);
                // Progress is reported asynchronously, so only the task's last report is sure to arrive.
                var last = seen.Last();
                Assert.Equal(100, (int)last["taskPercent"]);
                Assert.Equal("Failed", (string)last["status"]);
                // The package reached the service, which unpacked it; registering the Windows service (sc) fails here.
                var failed = Assert.Single(last["items"]);
                Assert.Equal("MonitoringService", (string)failed["Data"]["Title"]);
                // The monitoring package from the client's versions folder must now be listed by
                // the update service under upload/6.3.0.0.
                Assert.Contains(JObject.Parse(UpdateServiceProcess.Call("GetUploadedFiles", null).Body)["Collection"]["Items"], f => (string)f["Data"]["Folder"] == "upload/6.3.0.0" && (string)f["Data"]["Name"] == "monitoringservice.zip");
            }
        }

        [Fact]
        public void LocateFindsTheUpdateServiceByItsBeaconAndReadsItsVersionWithTheKey()
        {
            JToken found = null;
            // Polls Locate up to 20 times a second apart until an entry starts with the update
            // service's fixed address without its trailing slash.
            for (var i = 0; i < 20 && found == null; i++)
            {
                found = JObject.Parse(Get("api/UpdateService/Locate?address="))["Collection"]["Items"].FirstOrDefault(item => ((string)item["Data"]["Value"]).StartsWith("http://127.0.0.1:8128"));
                if (found == null)
                    Thread.Sleep(1000);
            }

            Assert.NotNull(found);
            Assert.Contains("Connectable: Yes", (string)found["Data"]["Description"]);
            // Information needs the update service's key.
            var version = FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Gallerel.Service.UpdateService.dll")).FileVersion;
            Assert.Contains("Version: " + version, (string)found["Data"]["Description"]);
        }

        /// <summary>
        /// On an HTTP error status the error body is returned instead of an exception, so tests can
        /// read the error JSON; a failure with no response still throws.
        /// </summary>
        private string Get(string path)
        {
            using (var client = new WebClient())
            {
                try
                {
                    return client.DownloadString(_url + path);
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                        return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Posts the JSON body and, like Get, returns the body of an error answer when one exists.
        /// </summary>
        private string Post(string path, JObject body)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                try
                {
                    return client.UploadString(_url + path, body.ToString());
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                        return reader.ReadToEnd();
                }
            }
        }
    }
}
