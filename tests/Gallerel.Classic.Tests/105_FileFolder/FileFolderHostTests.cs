/*
 * Runs the File Folder service host in its own AppDomain and drives it over HTTP, checking how it
 * rates local, FTP and SFTP folders and how it lists, downloads and saves them. Each test passes
 * Agent a function that returns the resource arrays of the settings file. Agent sets up its
 * folders first, so that function can use their paths. Agent then writes the settings, starts the
 * host on a free port and stops it on Dispose. Files are written with a chosen last-write age, so
 * each age is set against the shared 1 hour warning and 1 day error spans.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Gallerel.Classic.Tests.Service;
using Gallerel.MonitoringAgent.FileFolderHost;
using Newtonsoft.Json.Linq;

namespace Gallerel.Classic.Tests.FileFolder
{
    /// <summary>
    /// Each test starts the File Folder service host (071 over 105) on its own port, with folders
    /// written here: on local disk, on the vsftpd (127.0.0.1:2121, anonymous, root /tmp/ff056/ftp)
    /// and on the sshd (127.0.0.1:2222, user ff056sftp) that .ci/run starts.
    /// </summary>
    public class FileFolderHostTests
    {
        /// <summary>
        /// Sent as the X-ApiKey header on every authorised call. BaseRoutesAnswerOnlyWithTheApiKey
        /// shows that the host accepts this key and refuses any other.
        /// </summary>
        private const string Key = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// These fields are shared by every resource: a warning after 1 hour and an error after 1
        /// day, since "1.00:00:00" is one day in TimeSpan format. All the expected status texts
        /// depend on these two spans.
        /// </summary>
        private const string Times = "\"ApplicationId\":1,\"Enabled\":true,\"WarningTimeSpan\":\"01:00:00\",\"ErrorTimeSpan\":\"1.00:00:00\"";

        /// <summary>
        /// Builds a local folder resource. When extra is given it must begin with a comma, because
        /// it goes in after the last field but inside the object.
        /// </summary>
        private static string Local(string name, string folder, string extra = "") =>
            $"{{{Times},\"Name\":\"{name}\",\"Folder\":\"{folder}\",\"TimeEvaluationType\":2{extra}}}";

        /// <summary>
        /// Builds an FTP resource. The port defaults to that of the test FTP server, and a caller
        /// can pass a closed port to get a connection failure.
        /// </summary>
        private static string Ftp(string name, string folder, int port = 2121) =>
            $"{{{Times},\"Name\":\"{name}\",\"Host\":\"127.0.0.1\",\"Port\":{port},\"Username\":\"anonymous\",\"Password\":\"t@example.com\",\"TimeZone\":\"UTC\",\"Folder\":\"{folder}\"}}";

        /// <summary>
        /// Builds an SFTP resource with count evaluation turned on: a warning above 2 files and an
        /// error above 5. The age spans still apply as well.
        /// </summary>
        private static string Sftp(string name, string folder) =>
            $"{{{Times},\"Name\":\"{name}\",\"Host\":\"127.0.0.1\",\"Port\":2222,\"Username\":\"ff056sftp\",\"Password\":\"Sftp-056-pass\",\"UseUsernamePasswordEnabled\":true,\"Folder\":\"{folder}\",\"CountEvaluationEnabled\":true,\"WarningCount\":2,\"ErrorCount\":5}}";

        [Fact]
        public void BaseRoutesAnswerOnlyWithTheApiKey()
        {
            // No resource arrays are added, so only the base routes are being tested.
            using (var agent = new Agent(f => ""))
            {
                // IsAlive answers without a key.
                Assert.Equal("true", agent.Call("IsAlive", null).Body);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Source", null).Status);
                // A well-formed GUID that is not the configured key is refused just as a missing
                // key is.
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Information", Guid.NewGuid().ToString()).Status);
                Assert.Equal(HttpStatusCode.OK, agent.Call("Information", Key).Status);
            }
        }

        [Fact]
        public void SourceRatesLocalFtpAndSftpFoldersByAgeAndCount()
        {
            using (var agent = new Agent(f =>
                $",\"Folders\":[{Local("Local fresh", f.Local + "/fresh")},{Local("Local old", f.Local + "/old")}]" +
                $",\"FTPLocations\":[{Ftp("FTP fresh", f.Ftp + "/fresh")},{Ftp("FTP old", f.Ftp + "/old")}]" +
                $",\"SSHLocations\":[{Sftp("SFTP fresh", f.Sftp + "/fresh")},{Sftp("SFTP many", f.Sftp + "/many")}]"))
            {
                // Each folder gets files of a chosen age, and the age alone decides the outcome.
                // Fresh files pass, 2 days is past the 1 day error span, and 3 hours is past only
                // the 1 hour warning span.
                agent.Write(agent.Local + "/fresh/a.txt", TimeSpan.Zero);
                agent.Write(agent.Local + "/old/a.txt", TimeSpan.FromDays(2));
                // FTP files are written through FtpRoot, the path on disk, while the resource
                // names the same folder through Ftp, the path the FTP client uses.
                agent.Write(agent.FtpRoot + "/fresh/a.txt", TimeSpan.Zero);
                agent.Write(agent.FtpRoot + "/old/a.txt", TimeSpan.FromHours(3));
                agent.Write(agent.Sftp + "/fresh/a.txt", TimeSpan.Zero);
                // Three files is above the warning count of 2 and not above the error count of 5,
                // so "SFTP many" should give a warning even though all its files are fresh.
                for (var i = 0; i < 3; i++)
                    agent.Write(agent.Sftp + $"/many/f{i}.txt", TimeSpan.Zero);

                var resources = agent.Resources();
                Assert.Equal(0, (int)resources["Local fresh"]["StatusCode"]);
                // Status 2 comes with the error text, which names the 1 day span.
                Assert.Equal(2, (int)resources["Local old"]["StatusCode"]);
                Assert.Contains("1 file(s) in the specified folder have surpassed the error threshold time limit of 1 day", (string)resources["Local old"]["LogText"]);
                Assert.Equal(0, (int)resources["FTP fresh"]["StatusCode"]);
                // Status 1 comes with the warning text for the 1 hour span.
                Assert.Equal(1, (int)resources["FTP old"]["StatusCode"]);
                Assert.Equal("1 file(s) in the specified folder have surpassed the warning threshold time limit of 1 hour", (string)resources["FTP old"]["LogText"]);
                Assert.Equal(100002, (int)resources["FTP old"]["CategoryId"]);
                Assert.Equal(0, (int)resources["SFTP fresh"]["StatusCode"]);
                Assert.Equal(1, (int)resources["SFTP many"]["StatusCode"]);
                Assert.Equal("There are 3 files in the specified folder, more than the warning threshold count of 2", (string)resources["SFTP many"]["LogText"]);
            }
        }

        [Fact]
        public void MissingFoldersAndServersGiveTheirErrorStates()
        {
            int closedPort;
            // FreePort is taken here and never bound, so the FTP client finds nothing listening on
            // it and its connect fails.
            closedPort = TestPorts.FreePort();

            using (var agent = new Agent(f =>
                $",\"Folders\":[{Local("Local missing", f.Local + "/missing")}]" +
                $",\"FTPLocations\":[{Ftp("FTP down", "/", closedPort)}]" +
                $",\"SSHLocations\":[{Sftp("SFTP missing", f.Sftp + "/missing")}]" +
                $",\"NFSLocations\":[{{{Times},\"Name\":\"NFS export\",\"Host\":\"127.0.0.1\",\"Folder\":\"/export\",\"Version\":3}}]"))
            {
                var resources = agent.Resources();
                // A local folder that does not exist is rated 2 with some log text, whereas the
                // FTP and SFTP failures below are rated 3.
                Assert.Equal(2, (int)resources["Local missing"]["StatusCode"]);
                Assert.NotEmpty((string)resources["Local missing"]["LogText"]);
                Assert.Equal(3, (int)resources["FTP down"]["StatusCode"]);
                Assert.StartsWith("Unable to connect to the FTP/FTPS service", (string)resources["FTP down"]["LogText"]);
                // For SFTP the login succeeds and the failure comes from listing a folder that
                // does not exist.
                Assert.Equal(3, (int)resources["SFTP missing"]["StatusCode"]);
                Assert.StartsWith("There was an issue listing files for SFTP (SSH)", (string)resources["SFTP missing"]["LogText"]);
                // The NFS client (a stand-in) gets as far as its first connection on 127.0.0.1.
                Assert.Equal(2, (int)resources["NFS export"]["StatusCode"]);
                Assert.StartsWith("Unable to connect to the NFS share", (string)resources["NFS export"]["LogText"]);
            }
        }

        [Fact]
        public void FilesAreListedWithTheirStatesAndDownloaded()
        {
            using (var agent = new Agent(f =>
                $",\"Folders\":[{Local("Local", f.Local)}]" +
                $",\"FTPLocations\":[{Ftp("FTP", f.Ftp)}]" +
                $",\"SSHLocations\":[{Sftp("SFTP", f.Sftp)}]"))
            {
                // The files of all three kinds are written before any call, so the host sees them
                // on the first request.
                agent.Write(agent.FtpRoot + "/new.txt", TimeSpan.Zero);
                agent.Write(agent.FtpRoot + "/old.txt", TimeSpan.FromHours(3));
                agent.Write(agent.Sftp + "/s.txt", TimeSpan.Zero);
                var local = agent.Write(agent.Local + "/l.txt", TimeSpan.Zero);

                // The identifier is the path as the FTP client names it, not the path on disk.
                var ftpFile = agent.Ftp + "/old.txt";
                // Category names contain "/" and spaces, so they are sent already URL-encoded. The
                // local folder's category is empty.
                Assert.Equal("content of old.txt", agent.Download("FTP", "FTP%2FFTPS", ftpFile));
                Assert.Equal("content of s.txt", agent.Download("SFTP", "SFTP%20(SSH)", agent.Sftp + "/s.txt"));
                Assert.Equal("content of l.txt", agent.Download("Local", "", local));

                // A path outside the configured folders is refused.
                var outside = JObject.Parse(agent.Call($"FileDownload?resourceName=Local&categoryName=&applicationName=Files&identifier={Uri.EscapeDataString(agent.Local + "/../settings.json")}", Key).Body)["Collection"];
                Assert.Null(outside["Items"]?.FirstOrDefault()?["Data"]?["Content"]);
                Assert.Equal("500", (string)outside["Error"]["Code"]);

                // Listed last: the rows' HttpUtility.UrlEncode starts Mono's System.Web configuration,
                // which in a test AppDomain (unlike the host's own) no longer reads its appSettings.
                var list = JObject.Parse(agent.Call("ListFiles?resourceName=FTP&categoryName=FTP%2FFTPS&applicationName=Files&page=1", Key).Body)["Collection"];
                // Rows are keyed by file name so that each state can be looked up without
                // depending on the listing order.
                var files = list["Items"][0]["Data"]["Files"].ToDictionary(r => (string)r["Name"]);
                Assert.Equal(new[] { "new.txt", "old.txt" }, files.Keys.OrderBy(n => n));
                // old.txt is 3 hours old, past the 1 hour warning span, so its state is Warning.
                // The fresh file has an empty state.
                Assert.Equal("Warning", (string)files["old.txt"]["State"]);
                Assert.Equal("", (string)files["new.txt"]["State"]);
                Assert.NotNull(list["Template"]);
            }
        }

        [Fact]
        public void SftpFilesAreListedNewestFirst()
        {
            using (var agent = new Agent(f => $",\"SSHLocations\":[{Sftp("SFTP", f.Sftp)}]"))
            {
                // old.txt is written first and is 3 hours older, so the listing order has to come
                // from age, not from write order.
                agent.Write(agent.Sftp + "/old.txt", TimeSpan.FromHours(3));
                agent.Write(agent.Sftp + "/new.txt", TimeSpan.Zero);

                var list = JObject.Parse(agent.Call("ListFiles?resourceName=SFTP&categoryName=SFTP%20(SSH)&applicationName=Files&page=1", Key).Body)["Collection"];
                Assert.Equal(new[] { "new.txt", "old.txt" }, list["Items"][0]["Data"]["Files"].Select(r => (string)r["Name"]));
            }
        }

        [Fact]
        public void FiltersAndSchedulesDecideWhatIsEvaluated()
        {
            // Local time is used so that the day of the week matches the one the schedule is
            // checked against.
            var now = DateTime.Now;
            // Three days ahead is never today's day of the week, so the whole-day interval below
            // never covers the moment of the test.
            var other = now.AddDays(3).DayOfWeek;
            // The interval runs from 00:00:00 to 23:59:59 on that other day only, so "Off
            // schedule" is skipped on any day the test runs.
            var schedule = $",\"SchedulingEnabled\":true,\"SchedulingIntervals\":[{{\"Type\":0,\"Start\":{{\"DayOfWeek\":{(int)other},\"Time\":\"00:00:00\"}},\"End\":{{\"DayOfWeek\":{(int)other},\"Time\":\"23:59:59\"}}}}]";

            // All three resources watch the same folder. The C# string "\\\\.csv$" becomes the
            // JSON "\\.csv$" and so the regex \.csv$.
            using (var agent = new Agent(f =>
                $",\"Folders\":[{Local("Csv only", f.Local, ",\"Filter\":\"\\\\.csv$\"")},{Local("Small only", f.Local, ",\"FilterSizeEnabled\":true,\"FilterSizeMin\":0,\"FilterSizeMax\":20")},{Local("Off schedule", f.Local, schedule)}]"))
            {
                // Each file holds "content of " plus its name. That is 18 bytes for old.txt and
                // new.csv, but 38 bytes for the long name.
                agent.Write(agent.Local + "/old.txt", TimeSpan.FromDays(2));
                agent.Write(agent.Local + "/new.csv", TimeSpan.Zero);
                agent.Write(agent.Local + "/a-much-longer-file-name.txt", TimeSpan.FromDays(2));

                var resources = agent.Resources();
                // Only new.csv passes the filter, and it is fresh, so the result is 0.
                Assert.Equal(0, (int)resources["Csv only"]["StatusCode"]);
                // The 38 byte file is above the size limit of 20. That leaves old.txt as the one
                // file past the 1 day error span, and the new.csv that is checked alongside it is
                // fresh.
                Assert.Equal(2, (int)resources["Small only"]["StatusCode"]);
                Assert.Contains("1 file(s)", (string)resources["Small only"]["LogText"]);
                Assert.Equal(0, (int)resources["Off schedule"]["StatusCode"]);
                Assert.Equal("Not evaluated due to scheduling", (string)resources["Off schedule"]["LogText"]);
            }
        }

        [Fact]
        public void AFolderSaveIsWrittenOnlyWhenTheConfigurationIsValid()
        {
            using (var agent = new Agent(f => $",\"Folders\":[{Local("Local", f.Local)}]"))
            {
                // "soon" is not a TimeSpan, so the host refuses the save.
                var refused = agent.Save("Local", "{\"Description\":\"Local\",\"WarningTimeSpan\":\"soon\",\"ErrorTimeSpan\":\"1.00:00:00\"}");
                Assert.Equal(HttpStatusCode.InternalServerError, refused.Status);
                // The settings file still holds the original 1 hour, so a refused save must leave
                // the file untouched.
                Assert.Equal("01:00:00", (string)JObject.Parse(File.ReadAllText(agent.SettingsFile))["Folders"][0]["WarningTimeSpan"]);

                Assert.Equal(HttpStatusCode.OK, agent.Save("Local", "{\"Description\":\"Local\",\"WarningTimeSpan\":\"02:00:00\",\"ErrorTimeSpan\":\"1.00:00:00\"}").Status);
                // A valid save rewrites the same field in the settings file on disk.
                Assert.Equal("02:00:00", (string)JObject.Parse(File.ReadAllText(agent.SettingsFile))["Folders"][0]["WarningTimeSpan"]);
            }
        }

        /// <summary>
        /// The 071 host in its own AppDomain, with the host kit (app.config, settings file) and
        /// this test's own folders on disk, on the FTP root and in the SFTP home.
        /// </summary>
        private sealed class Agent : IDisposable
        {
            /// <summary>
            /// Runs in the host's AppDomain. Calls to it cross over through the MarshalByRefObject
            /// proxy.
            /// </summary>
            private readonly HostRunner _runner;
            private readonly string _url;

            public Agent(Func<Agent, string> configurations)
            {
                // Each Agent gets its own free port, so hosts from different tests do not clash.
                _url = $"http://127.0.0.1:{TestPorts.FreePort()}/";
                var folder = ClassicDomain.NewFolder();
                // The name of the new folder is the unique id that keeps this test's FTP and SFTP
                // subfolders apart from those of other tests.
                var id = Path.GetFileName(folder);
                Local = Directory.CreateDirectory(Path.Combine(folder, "local")).FullName;
                Ftp = "/filefolder/" + id;
                FtpRoot = "/tmp/ff056/ftp" + Ftp;
                Sftp = "/tmp/ff056/sftp/filefolder/" + id;
                var settingsFile = SettingsFile = Path.Combine(folder, "settings.json");
                // configurations is called only after Local, Ftp and Sftp are set, because the
                // lambdas read them. Its text is added straight after the Applications array, so
                // it has to begin with a comma.
                File.WriteAllText(settingsFile, "{\"Environment\":\"Test\",\"Version\":\"2.3\",\"CultureInfo\":\"en-US\",\"Applications\":[{\"ApplicationId\":1,\"Name\":\"Files\"}]" + configurations(this) + "}");
                // The service endpoint is given as app.config XML for the new domain. It binds the
                // host's contract to this Agent's own URL over webHttpBinding.
                _runner = ClassicDomain.Create<HostRunner>(folder, settingsFile,
                    $"<system.serviceModel><behaviors><serviceBehaviors><behavior/></serviceBehaviors></behaviors><services><service name=\"Gallerel.MonitoringAgent.FileFolder.ServiceApi\"><endpoint address=\"{_url}\" binding=\"webHttpBinding\" contract=\"Gallerel.MonitoringAgent.FileFolder.Contracts.IFileFolderContract\"/></service></services></system.serviceModel>");
                // The host has to be listening before the constructor returns, since the tests
                // call it right away.
                _runner.Start();
            }

            public string Local { get; }

            public string SettingsFile { get; }

            /// <summary>The FTP folder as the FTP client names it, and as it is on disk.</summary>
            public string Ftp { get; }

            public string FtpRoot { get; }

            public string Sftp { get; }

            public string Write(string path, TimeSpan age)
            {
                // Missing parent folders are created, so a test can write straight into new
                // subfolders such as "/many".
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "content of " + Path.GetFileName(path));
                // The last-write time is set back by age, which is how the tests place a file
                // before or after the warning and error spans.
                File.SetLastWriteTimeUtc(path, DateTime.UtcNow - age);
                return path;
            }

            public System.Collections.Generic.Dictionary<string, JToken> Resources() =>
                JObject.Parse(Call("Source", Key).Body)["Resources"].ToDictionary(r => (string)r["Name"]);

            public string Download(string resource, string category, string identifier)
            {
                var body = Call($"FileDownload?resourceName={resource}&categoryName={category}&applicationName=Files&identifier={Uri.EscapeDataString(identifier)}", Key).Body;
                var data = JObject.Parse(body)["Collection"]["Items"][0]["Data"];
                // The downloaded content arrives as Base64 of gzip-compressed bytes, so it is
                // decoded, decompressed and read as UTF-8.
                using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String((string)data["Content"])), CompressionMode.Decompress))
                using (var reader = new StreamReader(gzip, Encoding.UTF8))
                    return reader.ReadToEnd();
            }

            public (HttpStatusCode Status, string Body) Save(string folder, string data) =>
                Call("Save", Key, new JObject { ["resourceName"] = folder, ["categoryName"] = "SMB/Windows", ["applicationName"] = "Files", ["data"] = data }.ToString());

            public (HttpStatusCode Status, string Body) Call(string path, string apiKey, string body = null)
            {
                var request = WebRequest.CreateHttp(_url + path);
                // Calls that reach FTP or SFTP servers can be slow, so a 60 second timeout is
                // used.
                request.Timeout = 60000;
                // When apiKey is null no header is sent, which lets the tests check the
                // unauthorised answers.
                if (apiKey != null)
                    request.Headers.Add("X-ApiKey", apiKey);
                // Sending a body turns the call into a JSON POST. Without one it stays a GET.
                if (body != null)
                {
                    request.Method = "POST";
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
                    response = (HttpWebResponse)ex.Response;
                }

                using (response)
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return (response.StatusCode, reader.ReadToEnd());
            }

            /// <summary>
            /// Stops the host in its own domain, which frees the port and the settings file.
            /// </summary>
            public void Dispose() => _runner.Stop();
        }

        /// <summary>
        /// Created inside the host's AppDomain by ClassicDomain.Create. Start and Stop run there
        /// through the proxy.
        /// </summary>
        public class HostRunner : MarshalByRefObject
        {
            private FileFolderHost _host;

            public void Start()
            {
                _host = new FileFolderHost();
                _host.Init();
            }

            public void Stop() => _host.Stop();
        }
    }
}
