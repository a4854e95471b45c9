/*
 * Each test writes a settings file holding one group built by Group, starts the Windows Server
 * host through Agent in an AppDomain of its own, and talks to it over HTTP with Call, sending the
 * X-ApiKey header. Agent.Source polls the Source route until the resources a test expects appear,
 * because the workers publish them only after the coordinator has run, which HostRunner triggers
 * at start and on demand. Certificate tests first put self-signed certificates made with openssl
 * into Mono's file-based current-user store and delete them afterwards. Two tests call private
 * static members of WindowsServicesHelper by reflection instead of going through the host.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Gallerel.Classic.Tests.Service;
using Gallerel.Libraries.Service.WorkItems;
using Gallerel.Libraries.Models.Generic.Windows.Services;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using Gallerel.MonitoringAgent.WindowsServer.WorkerItems;
using Gallerel.MonitoringAgent.WindowsServerHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WmiService = Gallerel.MonitoringAgent.WindowsServer.Models.Query.Service;

namespace Gallerel.Classic.Tests.WindowsServer
{
    /// <summary>
    /// Each test starts the Windows Server service host (042) on its own port, monitoring this
    /// machine (127.0.0.1) with the checks the test turns on.
    /// </summary>
    public class WindowsServerHostTests
    {
        /// <summary>
        /// Sent as X-ApiKey by Call; the tests expect the host to accept it and to refuse both a
        /// missing key and a new random GUID.
        /// </summary>
        private const string Key = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// CategoryId values looked for among Source's resources; Server is also what Agent.Source
        /// waits for by default, as the sign that the server's worker has published.
        /// </summary>
        private const int Ping = 12, Disk = 2, Memory = 5, Service = 1, EventLog = 11, Iis = 13, CurrentUserCertificate = 18, Server = 10;

        /// <summary>
        /// Builds one group's JSON with a single enabled server, localhost at 127.0.0.1. ping is
        /// pasted in raw as the PingOptions array; windowsChecks turns on the services, event log
        /// and IIS options and moves FreeMemory and FreeDisk from EvaluationType 0 to 2;
        /// currentUserCertificates enables CertificateUsage, whose 30 and 90 day thresholds are
        /// written either way. Doubled braces in the interpolated parts become single literal
        /// braces in the JSON.
        /// </summary>
        private static string Group(string ping = "[]", bool windowsChecks = false, bool currentUserCertificates = false) =>
            "{\"Enabled\":true,\"Name\":\"Local\",\"Description\":\"Local\",\"UptimeWarningTimeSpan\":\"\",\"UptimeErrorTimeSpan\":\"\"," +
            "\"Servers\":[{\"Enabled\":true,\"Name\":\"localhost\",\"Address\":\"127.0.0.1\"}]," +
            $"\"WindowsServicesOptions\":{{\"Enabled\":{Bool(windowsChecks)},\"WindowsServiceFilters\":[]}}," +
            "\"WindowsScheduledTaskOptions\":{\"Enabled\":false}," +
            (windowsChecks ? "\"EventLogOptions\":[{\"Enabled\":true,\"Name\":\"Errors\",\"LogName\":\"Application\",\"LevelError\":true,\"Sources\":[],\"InstanceIds\":[],\"EventData\":[],\"MaxLookBackTime\":1}]," : "\"EventLogOptions\":[],") +
            $"\"FreeMemory\":{{\"EvaluationType\":{(windowsChecks ? 2 : 0)},\"WarningQuota\":10,\"ErrorQuota\":5}}," +
            $"\"FreeDisk\":{{\"EvaluationType\":{(windowsChecks ? 2 : 0)},\"WarningQuota\":10,\"ErrorQuota\":5}},\"FreeDiskSpecifics\":[]," +
            "\"CpuUsageLimitOverall\":{\"Enabled\":false},\"CpuUsageLimitCores\":{\"Enabled\":false},\"NetworkUsageLimit\":{\"EvaluationType\":0}," +
            "\"PingOptions\":" + ping + "," +
            $"\"CertificateUsage\":{{\"Enabled\":{Bool(currentUserCertificates)},\"ErrorTimeSpan\":30,\"WarningTimeSpan\":90,\"CertificateExpirationDateRange\":30," +
            $"\"StoreLocationLocalMachine\":false,\"StoreLocationCurrentUser\":true,\"CurrentUserDisplayName\":\"agent\",\"SpecificCertificate\":[],\"OtherUsers\":[]}}," +
            $"\"IISOptions\":{{\"Enabled\":{Bool(windowsChecks)},\"LogFiles\":{{\"Enabled\":true,\"WarningLimit\":512,\"ErrorLimit\":1024}}}},\"PowerShellScriptCollections\":[]}}";

        /// <summary>
        /// JSON literals must be lower case, while bool.ToString gives True or False.
        /// </summary>
        private static string Bool(bool value) => value ? "true" : "false";

        [Fact]
        public void BaseRoutesAnswerOnlyWithTheApiKeyAndSetEnvironmentRewritesTheSettings()
        {
            using (var agent = new Agent(Group()))
            {
                // IsAlive answers without a key; Source, Information and Metrics_Graph give 401
                // without one or with an unknown GUID, and 200 with Key.
                Assert.Equal("true", agent.Call("IsAlive", null).Body);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Source", null).Status);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Information", Guid.NewGuid().ToString()).Status);
                Assert.Equal(HttpStatusCode.OK, agent.Call("Information", Key).Status);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Metrics_Graph?resourceName=localhost&categoryName=Memory&applicationName=Local", null).Status);
                Assert.Equal(HttpStatusCode.OK, agent.Call("Metrics_Graph?resourceName=localhost&categoryName=Memory&applicationName=Local", Key).Status);

                // For the Ping filter only the Details and Edit action names are expected, in that
                // order.
                var actions = JObject.Parse(agent.Call("Actions?filter=Ping", Key).Body)["Collection"]["Items"].Select(i => (string)i["Data"]["Name"]);
                Assert.Equal(new[] { "Details", "Edit" }, actions);

                // Goes through HostRunner into the host's static SetEnvironment inside its
                // AppDomain, so the result is read back from the settings file on disk.
                agent.SetEnvironment("Prod");
                Assert.Equal("Prod", (string)JObject.Parse(File.ReadAllText(agent.SettingsFile))["Environment"]);
            }
        }

        [Fact]
        public void ConfigurationIsReadSavedExportedAndImportedAndASavedRemovalDropsTheServer()
        {
            using (var agent = new Agent(Group()))
            {
                // Settings and Schema are JSON text inside the JSON body, so Settings is parsed a
                // second time; its Environment is the Test that Agent wrote.
                var configuration = JObject.Parse(agent.Call("Configuration", Key).Body)["Collection"]["Items"][0]["Data"];
                var settings = JObject.Parse((string)configuration["Settings"]);
                Assert.Equal("Test", (string)settings["Environment"]);
                Assert.Contains("\"Groups\"", (string)configuration["Schema"]);

                // Waits for the Server resource first, so the later wait for its removal starts
                // from a state where it was present.
                Assert.Contains(agent.Source(), r => (int)r["CategoryId"] == Server);

                settings["Environment"] = "QA";
                settings["Groups"][0]["Enabled"] = false;
                // The settings JSON is serialized once more, so the body is a JSON string literal
                // that holds the settings, not an object.
                Assert.Equal(HttpStatusCode.OK, agent.Call("SaveConfiguration", Key, "PUT", JsonConvert.SerializeObject(settings.ToString())).Status);
                Assert.Equal(("QA", false), ((string)JObject.Parse(File.ReadAllText(agent.SettingsFile))["Environment"], (bool)JObject.Parse(File.ReadAllText(agent.SettingsFile))["Groups"][0]["Enabled"]));
                // The disabled group only takes effect when the coordinator runs again; Source
                // then polls until no Server resource remains, which may need the ten-second cache
                // to run out.
                agent.RunCoordinator();
                agent.Source(resources => resources.All(r => (int)r["CategoryId"] != Server));

                // Export gives the settings as a string, which must already carry the QA saved
                // above.
                var exported = (string)JObject.Parse(agent.Call("ExportConfiguration", Key).Body)["Collection"]["Items"][0]["Data"];
                Assert.Equal("QA", (string)JObject.Parse(exported)["Environment"]);

                settings["Environment"] = "Imported";
                // Import takes the same string-wrapped body as SaveConfiguration and is likewise
                // checked on disk.
                Assert.Equal(HttpStatusCode.OK, agent.Call("ImportConfiguration", Key, "PUT", JsonConvert.SerializeObject(settings.ToString())).Status);
                Assert.Equal("Imported", (string)JObject.Parse(File.ReadAllText(agent.SettingsFile))["Environment"]);
            }
        }

        [Fact]
        public void AThresholdSaveIsShownByTheNextConfigurationAnswer()
        {
            using (var agent = new Agent(Group("[{\"Enabled\":true,\"Name\":\"Loopback\",\"Address\":\"127.0.0.1\",\"Duration\":60,\"WarningLimit\":100,\"ErrorLimit\":500}]")))
            {
                // Re-reads the configuration on every call, so the second call shows what the save
                // stored; the path leads to the first group's first ping.
                Func<JToken> loopback = () => JObject.Parse((string)JObject.Parse(agent.Call("Configuration", Key).Body)["Collection"]["Items"][0]["Data"]["Settings"])["Groups"][0]["PingOptions"][0];
                Assert.Equal(100, (int)loopback()["WarningLimit"]);

                // resourceName names the ping, applicationName the server it belongs to, and data
                // is again JSON text nested in the body; the save changes 100, 500 and 60 to 50,
                // 200 and 90.
                var save = new JObject { ["resourceName"] = "Loopback", ["categoryName"] = "Ping", ["applicationName"] = "localhost", ["data"] = "{\"Duration\":90,\"WarningLimit\":50,\"ErrorLimit\":200}" };
                Assert.Equal(HttpStatusCode.OK, agent.Call("SavePingThresholds", Key, "POST", save.ToString()).Status);

                var saved = loopback();
                Assert.Equal((50, 200, 90), ((int)saved["WarningLimit"], (int)saved["ErrorLimit"], (int)saved["Duration"]));
            }
        }

        [Fact]
        public void PingRunsForRealAndAnUnknownHostIsReported()
        {
            // The .invalid top-level domain is reserved and does not resolve, so the second ping
            // fails while the loopback one succeeds for real.
            var ping = "[{\"Enabled\":true,\"Name\":\"Loopback\",\"Address\":\"127.0.0.1\",\"Duration\":60,\"WarningLimit\":100,\"ErrorLimit\":500}," +
                "{\"Enabled\":true,\"Name\":\"Nowhere\",\"Address\":\"no-such-host.invalid\",\"Duration\":60,\"WarningLimit\":100,\"ErrorLimit\":500}]";
            using (var agent = new Agent(Group(ping)))
            {
                // Maps each ping's resource name to its StatusCode; 0 is expected for the loopback
                // and any other value for the host that cannot be found.
                var pings = agent.Source().Where(r => (int)r["CategoryId"] == Ping).ToDictionary(r => (string)r["Name"], r => (int)r["StatusCode"]);

                Assert.Equal(0, pings["Loopback"]);
                Assert.NotEqual(0, pings["Nowhere"]);
            }
        }

        [Fact]
        public void CurrentUserCertificatesAreRatedByTheirExpiry()
        {
            // Eight hex characters of a new GUID keep these names apart from other certificates in
            // the same store and from other runs.
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // Validities of 10, 60 and 400 days against ErrorTimeSpan 30 and WarningTimeSpan 90:
            // 10 is under 30 and expects 2, 60 lies between and expects 1, 400 is past 90 and
            // expects 0. Each call returns the store file it wrote.
            var files = new[] { ("cert-soon-" + tag, 10), ("cert-later-" + tag, 60), ("cert-fine-" + tag, 400) }.Select(c => AddCertificate(c.Item1, c.Item2)).ToList();
            try
            {
                using (var agent = new Agent(Group(currentUserCertificates: true)))
                {
                    // The text after "Issued To: " is the certificate's common name, used as the
                    // key; the tag filter keeps out certificates this test did not make.
                    var certificates = agent.Source().Where(r => (int)r["CategoryId"] == CurrentUserCertificate && ((string)r["Name"]).Contains(tag))
                        .ToDictionary(r => ((string)r["Name"]).Split(new[] { "Issued To: " }, StringSplitOptions.None)[1], r => (int)r["StatusCode"]);

                    Assert.Equal(2, certificates["cert-soon-" + tag]);
                    Assert.Equal(1, certificates["cert-later-" + tag]);
                    Assert.Equal(0, certificates["cert-fine-" + tag]);
                }
            }
            finally
            {
                // Removes the store files even when an assertion fails, so later runs don't see
                // these certificates.
                files.ForEach(File.Delete);
            }
        }

        [Fact]
        public void TheCertificateEditFormShowsEachThresholdAsConfigured()
        {
            using (var agent = new Agent(Group()))
            {
                // %20 encodes spaces; the Edit item's nested data must hold the thresholds 30 and
                // 90 even though Group() leaves the certificate check disabled.
                var data = JObject.Parse(agent.Call("Edit?resourceName=X509%20Certificate%20-%20Store&categoryName=X509%20Certificate%20-%20Store&applicationName=localhost", Key).Body)["Collection"]["Items"][0]["Data"]["data"];

                Assert.Equal((30, 90), ((int)data["errorTimeSpan"], (int)data["warningTimeSpan"]));
            }
        }

        [Fact]
        public void AnExpiredCurrentUserCertificateIsListedAmongTheExpiredOnes()
        {
            var name = "cert-expired-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // days is ignored when expired is true.
            var file = AddCertificate(name, 0, expired: true);
            try
            {
                using (var agent = new Agent(Group(currentUserCertificates: true)))
                {
                    // An expired certificate gets no Source resource of its own; Source here first
                    // waits for the Server resource, so the absence is checked after the worker
                    // has published.
                    Assert.DoesNotContain(agent.Source(), r => ((string)r["Name"]).Contains(name));

                    // %5C decodes to a backslash: localhost\agent joins the server's name with the
                    // group's CurrentUserDisplayName.
                    var data = JObject.Parse(agent.Call("Details?resourceName=localhost%5Cagent&categoryName=X509%20Certificate%20-%20Store&applicationName=localhost%5Cagent&page=1", Key).Body)["Collection"]["Items"][0]["Data"];
                    Assert.Contains(data["ViewModel"]["ExpiredCertificates"], c => (string)c["SubjectSimpleName"] == name);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ACertificatePagePastTheLastIsShownEmpty()
        {
            using (var agent = new Agent(Group(currentUserCertificates: true)))
            {
                // Waits for the first publish, so the details are asked for only after the
                // certificate check has had its run.
                agent.Source();

                // page=9 lies past the last page; the view model must still answer, with an empty
                // ExpiredCertificates list.
                var data = JObject.Parse(agent.Call("Details?resourceName=localhost%5Cagent&categoryName=X509%20Certificate%20-%20Store&applicationName=localhost%5Cagent&page=9", Key).Body)["Collection"]["Items"][0]["Data"];
                Assert.Empty(data["ViewModel"]["ExpiredCertificates"]);
            }
        }

        [Fact]
        public void AMemorySaveForAnUnknownServerIsReportedAsAnError()
        {
            using (var agent = new Agent(Group()))
            {
                // nowhere names no server in the group, so the save has nothing to change; the
                // answer is still a collection whose item's Title is Error.
                var save = new JObject { ["resourceName"] = "Memory", ["categoryName"] = "Memory", ["applicationName"] = "nowhere", ["data"] = "{\"EvaluationType\":2,\"WarningQuota\":20,\"ErrorQuota\":10}" };
                var data = JObject.Parse(agent.Call("SaveMemory", Key, "POST", save.ToString()).Body)["Collection"]["Items"][0]["Data"];

                Assert.Equal("Error", (string)data["Title"]);
            }
        }

        [Fact]
        public void WindowsChecksAreFollowedToTheirWindowsCallAndReportItsFailure()
        {
            using (var agent = new Agent(Group(windowsChecks: true)))
            {
                var resources = agent.Source();

                // Each of these categories needs at least one resource (First throws otherwise)
                // with a non-zero status and a log text, while the single Server resource must
                // stay at 0, so these failures don't mark the server itself.
                foreach (var category in new[] { Service, Memory, Disk, EventLog, Iis })
                {
                    var resource = resources.First(r => (int)r["CategoryId"] == category);
                    Assert.NotEqual(0, (int)resource["StatusCode"]);
                    Assert.False(string.IsNullOrWhiteSpace((string)resource["LogText"]));
                }

                Assert.Equal(0, (int)resources.Single(r => (int)r["CategoryId"] == Server)["StatusCode"]);
            }
        }

        [Fact]
        public void TheIisLogFileThresholdsFollowTheLogFileMonitoringCheckbox()
        {
            using (var agent = new Agent(Group()))
            {
                // Schema is JSON text and is parsed again; the recursive filter picks every node,
                // however deep, whose property names either IIS log-file threshold.
                var schema = JToken.Parse((string)JObject.Parse(agent.Call("Configuration", Key).Body)["Collection"]["Items"][0]["Data"]["Schema"]);
                var thresholds = schema.SelectTokens("$..[?(@.property == 'IISOptions.LogFiles.WarningLimit' || @.property == 'IISOptions.LogFiles.ErrorLimit')]").ToList();

                Assert.Equal(2, thresholds.Count);
                // Both AngularJS attributes must point at the log-file Enabled checkbox, so the
                // threshold fields are shown and required only while it is ticked.
                Assert.All(thresholds, t => Assert.Equal(("$data.IISOptions.LogFiles.Enabled", "$data.IISOptions.LogFiles.Enabled"), ((string)t["attr"]["ngShow"], (string)t["attr"]["ngRequired"])));
            }
        }

        [Fact]
        public void TheIisBasicAndLogFileTabsHaveTheirOwnIds()
        {
            using (var agent = new Agent(Group()))
            {
                var schema = JToken.Parse((string)JObject.Parse(agent.Call("Configuration", Key).Body)["Collection"]["Items"][0]["Data"]["Schema"]);
                // SelectToken throws if more than one node matches, so tabIIS must occur once; all
                // tab properties beneath it are collected in order, and comparing with Distinct
                // fails on any repeated id.
                var tabs = schema.SelectToken("$..[?(@.property == 'tabIIS')]").SelectTokens("$..[?(@.type == 'tab')].property").Select(t => (string)t).ToList();

                Assert.Equal(tabs.Distinct(), tabs);
            }
        }

        [Fact]
        public void CommonWindowsServicesAreExcludedAlsoWhenTheGroupHasNoServiceFilters()
        {
            // No filters at all, only the exclude flag.
            var group = new GroupConfiguration { Name = "Local", WindowsServicesOptions = new WindowsServicesOptions { ExcludeCommonWindowsServices = true, WindowsServiceFilters = new List<WindowsServiceFilter>() } };
            // The private helper is reached by reflection with a service and the group as
            // arguments; if its name or binding changes, GetMethod gives null and the call fails.
            var include = ServicesHelper.GetMethod("ShouldIncludeService", BindingFlags.NonPublic | BindingFlags.Static);

            // The per-user service with a random suffix is expected to be left out, while Spooler
            // is kept.
            Assert.False((bool)include.Invoke(null, new object[] { new WmiService { Name = "CDPUserSvc_4f2a9", DisplayName = "CDPUserSvc_4f2a9" }, group }));
            Assert.True((bool)include.Invoke(null, new object[] { new WmiService { Name = "Spooler", DisplayName = "Print Spooler" }, group }));
        }

        [Fact]
        public void AServiceWithAnUnrecognisedStartModeGetsStartupTypeOptionsWithNoneSelected()
        {
            // StartupType null is a start mode the helper doesn't match; the list's elements are
            // typed only as object here, so they are read through JObject.FromObject.
            var options = (List<object>)ServicesHelper.GetMethod("GetStartupType", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new WindowsServiceDetails { ServiceName = "Odd", DisplayName = "Odd", StartupType = null } });

            // The options come in Value order 0, 2, 1 and each Attributes is empty, so none is
            // marked selected.
            Assert.Equal(new[] { "0", "2", "1" }, options.Select(o => (string)JObject.FromObject(o)["Value"]));
            Assert.All(options, o => Assert.Equal(string.Empty, (string)JObject.FromObject(o)["Attributes"]));
        }

        /// <summary>
        /// throwOnError true makes a renamed or moved helper fail at once with TypeLoadException
        /// instead of giving null.
        /// </summary>
        private static Type ServicesHelper => typeof(GroupConfiguration).Assembly.GetType("Gallerel.MonitoringAgent.WindowsServer.Helpers.WindowsServicesHelper", true);

        /// <summary>
        /// Makes a self-signed certificate with openssl that expires in the given days (or, expired, one valid
        /// through January 2020 only) and puts it in the current user's My store, which Mono keeps as files.
        /// </summary>
        private static string AddCertificate(string name, int days, bool expired = false)
        {
            var folder = ClassicDomain.NewFolder();
            if (expired)
            {
                // openssl ca needs a config naming its database and serial files, created here
                // empty and starting at 01; policy any only requires a common name, which -subj
                // supplies.
                File.WriteAllText(Path.Combine(folder, "ca.cnf"), "[ca]\ndefault_ca=test_ca\n[test_ca]\ndatabase=index.txt\nnew_certs_dir=.\nserial=serial\ndefault_md=sha256\npolicy=any\n[any]\ncommonName=supplied\n");
                File.WriteAllText(Path.Combine(folder, "index.txt"), "");
                File.WriteAllText(Path.Combine(folder, "serial"), "01\n");
                // A key and request are made first; the ca command then signs the request with
                // that same key (-selfsign) over a fixed past interval, whereas the -days of the
                // branch below counts from now.
                Run("openssl", $"req -new -newkey rsa:2048 -nodes -keyout \"{folder}/key.pem\" -out \"{folder}/req.pem\" -subj /CN={name}");
                // Runs in the folder because ca.cnf, key.pem, req.pem and the files the config
                // names are relative paths.
                Run("openssl", $"ca -batch -config ca.cnf -selfsign -keyfile key.pem -in req.pem -out cert.pem -startdate 20200101000000Z -enddate 20200201000000Z -notext", folder);
            }
            else
            {
                // Self-signed in one step, valid from now for the given number of days.
                Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -keyout \"{folder}/key.pem\" -out \"{folder}/cert.pem\" -days {days} -subj /CN={name}");
            }
            // Converted to DER, the form written into the store below.
            Run("openssl", $"x509 -in \"{folder}/cert.pem\" -outform der -out \"{folder}/cert.cer\"");

            // Mono keeps the current user's My store as files under .mono/certs/My in the
            // application-data folder, so writing a .cer file there adds the certificate.
            var store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "certs", "My");
            Directory.CreateDirectory(store);
            var bytes = File.ReadAllBytes(Path.Combine(folder, "cert.cer"));
            // Naming the file by thumbprint keeps distinct certificates in separate files; the
            // path is returned so the caller can delete it.
            var file = Path.Combine(store, new X509Certificate2(bytes).Thumbprint + ".cer");
            File.WriteAllBytes(file, bytes);
            return file;
        }

        private static void Run(string program, string arguments, string folder = null)
        {
            // Only stderr is redirected; an empty working directory means the current one.
            using (var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true, WorkingDirectory = folder ?? "" }))
            {
                // Draining stderr before waiting keeps openssl from blocking on a full pipe; the
                // text is discarded and only the exit code is checked.
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>
        /// The 042 host in its own AppDomain, with its app.config endpoint and a settings file
        /// holding the group.
        /// </summary>
        private sealed class Agent : IDisposable
        {
            private readonly HostRunner _runner;
            private readonly string _url;

            public Agent(string group)
            {
                // Each agent gets its own port, so tests don't share an endpoint.
                _url = $"http://127.0.0.1:{TestPorts.FreePort()}/";
                var folder = ClassicDomain.NewFolder();
                SettingsFile = Path.Combine(folder, "settings.json");
                // The group becomes the only element of Groups; Environment Test is what the
                // configuration test reads back first.
                File.WriteAllText(SettingsFile, "{\"Environment\":\"Test\",\"Debug\":false,\"Version\":\"4.3\",\"Groups\":[" + group + "]}");
                // The app.config fragment binds the ServiceApi service to _url over
                // webHttpBinding, so Call reaches it with plain HTTP; the runner is created in the
                // host's AppDomain.
                _runner = ClassicDomain.Create<HostRunner>(folder, SettingsFile,
                    $"<system.serviceModel><behaviors><serviceBehaviors><behavior/></serviceBehaviors></behaviors><services><service name=\"Gallerel.MonitoringAgent.WindowsServer.ServiceApi\"><endpoint address=\"{_url}\" binding=\"webHttpBinding\" contract=\"Gallerel.MonitoringAgent.WindowsServer.Contracts.IWindowsServerContract\"/></service></services></system.serviceModel>");
                // Initialises the host and runs the coordinator at once.
                _runner.Start();
            }

            public string SettingsFile { get; }

            public void SetEnvironment(string environment) => _runner.SetEnvironment(environment);

            public void RunCoordinator() => _runner.RunCoordinator();

            /// <summary>
            /// The Source's resources once they meet the condition, by default once the server's
            /// worker has published them (Source is cached for ten seconds).
            /// </summary>
            public List<JToken> Source(Func<List<JToken>, bool> until = null)
            {
                // By default waits for a Server resource, the sign that the server's worker has
                // published.
                until = until ?? (resources => resources.Any(r => (int)r["CategoryId"] == Server));
                for (var tries = 0; ; tries++)
                {
                    // Each try is a fresh keyed request, whose Resources array is copied into a
                    // list for the condition.
                    var resources = JObject.Parse(Call("Source", Key).Body)["Resources"].ToList();
                    if (until(resources))
                        return resources;
                    // Up to 120 retries 250 ms apart, about 30 seconds, which outlasts the
                    // ten-second cache several times before the test fails.
                    Assert.True(tries < 120, "Source did not show the expected resources");
                    Thread.Sleep(250);
                }
            }

            /// <summary>
            /// Returns status and body of one request; HTTP error statuses come back as values
            /// rather than exceptions.
            /// </summary>
            public (HttpStatusCode Status, string Body) Call(string path, string apiKey, string method = "GET", string body = null)
            {
                var request = WebRequest.CreateHttp(_url + path);
                request.Method = method;
                if (apiKey != null)
                    request.Headers.Add("X-ApiKey", apiKey);
                if (body != null)
                {
                    // The body goes out as JSON and its stream is closed before GetResponse sends
                    // the request.
                    request.ContentType = "application/json";
                    using (var writer = new StreamWriter(request.GetRequestStream()))
                        writer.Write(body);
                }

                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    // A status such as 401 raises WebException with the response attached, which
                    // becomes the result; a failure with no response, such as a refused
                    // connection, still throws.
                    response = (HttpWebResponse)ex.Response;
                }

                // Both the response and its stream are disposed once the body has been read.
                using (response)
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return (response.StatusCode, reader.ReadToEnd());
            }

            public void Dispose() => _runner.Stop();
        }

        /// <summary>
        /// Created in the host's AppDomain; as a MarshalByRefObject it is reached through a proxy,
        /// so each call runs there and sees that domain's static host and WorkItemController.
        /// </summary>
        public class HostRunner : MarshalByRefObject
        {
            private WindowsServerHost _host;

            public void Start()
            {
                _host = new WindowsServerHost();
                _host.Init();
                // Must follow Init: RunCoordinator only runs coordinators already among the
                // controller's threads and does nothing if there are none.
                RunCoordinator();
            }

            /// <summary>
            /// Runs the coordinator now, so that the servers' workers start without its first
            /// minute's wait.
            /// </summary>
            public void RunCoordinator()
            {
                // A copy taken at this moment (List's CopyTo, no enumeration): the service's start and the
                // coordinator add workers to the list meanwhile.
                var threads = new List<WorkThread>((IList<WorkThread>)typeof(WorkItemController).GetField("workThreadItems", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(WorkItemController.Instance));
                // workThreadItems is a private field of the WorkItemController singleton, read by
                // reflection, so renaming it breaks these tests.
                foreach (var thread in threads)
                {
                    // Only coordinator items are run here; the servers' workers are left to the
                    // coordinator.
                    if (thread.WorkItem is WindowsServerCoordinatorWorkerItem coordinator)
                        coordinator.RunNow();
                }
            }

            /// <summary>
            /// Static, so it acts on the host of the domain this runner lives in.
            /// </summary>
            public void SetEnvironment(string environment) => WindowsServerHost.SetEnvironment(environment);

            public void Stop() => _host.Stop();
        }
    }
}
