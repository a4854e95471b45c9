/*
 * Starts the update service host under mono-service as an xUnit collection fixture, then drives
 * its HTTP endpoints end to end. UpdateServiceProcess launches the host from the test output
 * folder and polls IsAlive until it answers. On disposal it asks the host to delete its uploads,
 * then kills it. Its static Call and Package helpers send the requests and build the base64 zip
 * payloads used throughout. Every class in the "Update service" collection shares that one
 * process, so uploads made by one test stay visible to later ones. The tests cover key checks,
 * listing and download, service install, web application update, path refusal and the host
 * surviving bad input.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Gallerel.Classic.Tests.UpdateService
{
    /// <summary>
    /// The update service host (034 over 128) as its README line starts it: mono-service over the host's build
    /// output, with the app.config shipped beside it (http://127.0.0.1:8128/).
    /// </summary>
    public sealed class UpdateServiceProcess : IDisposable
    {
        /// <summary>
        /// Fixed address the host must listen on; the client tests also match their Locate result
        /// against it.
        /// </summary>
        public const string Url = "http://127.0.0.1:8128/";
        /// <summary>
        /// Sent as X-ApiKey wherever a call must be accepted; the tests send "wrong" or no key to
        /// get Unauthorized instead.
        /// </summary>
        public const string Key = "YOUR_API_KEY";

        private readonly Process _process;
        /// <summary>
        /// A fresh lock path for each fixture instance, so a lock left by an earlier run cannot
        /// collide with this one; Dispose deletes it.
        /// </summary>
        private readonly string _lock = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".lock");

        public UpdateServiceProcess()
        {
            // Test output directory: passed as -d so the host runs over the build output, and
            // later used to check that the host's own dll is still there.
            Folder = AppDomain.CurrentDomain.BaseDirectory;
            _process = Process.Start(new ProcessStartInfo("mono-service", $"--no-daemon -l:{_lock} -d:{Folder} Gallerel.Service.UpdateServiceHost.exe")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Redirected output is read asynchronously and discarded, so full pipe buffers cannot
            // block the child process.
            _process.OutputDataReceived += (s, e) => { };
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            // Up to 120 tries 250 ms apart, about 30 s plus the time each call takes. While
            // nothing listens, Call returns a null body and the loop continues. It stops once the
            // body is exactly "true". After the last try the constructor returns without error,
            // whatever the host's state.
            for (var i = 0; i < 120 && Call("IsAlive", null).Body != "true"; i++)
                Thread.Sleep(250);
        }

        public string Folder { get; }

        /// <summary>
        /// Uses GET when body is null and POST with a JSON body otherwise. GetResponse throws
        /// WebException for 4xx/5xx statuses, so the response is taken from the exception and error
        /// answers come back with their status and body. Only when no response exists at all
        /// (refused connection, 30 s timeout) does it return status 0 and a null body.
        /// </summary>
        public static (HttpStatusCode Status, string Body) Call(string path, string apiKey, string body = null)
        {
            var request = WebRequest.CreateHttp(Url + path);
            request.Timeout = 30000;
            request.Method = body == null ? "GET" : "POST";
            if (apiKey != null)
                request.Headers.Add("X-ApiKey", apiKey);
            try
            {
                // The writer is disposed inside this block so the request stream is closed before
                // GetResponse is called.
                if (body != null)
                {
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
            catch (WebException)
            {
                return (0, null);
            }
        }

        /// <summary>
        /// A zip holding the given files (name, content), as base64.
        /// </summary>
        public static string Package(params (string Name, string Content)[] files)
        {
            using (var stream = new MemoryStream())
            {
                // leaveOpen is true so the MemoryStream outlives the archive. The archive must be
                // disposed before ToArray, since the zip's central directory is written only then.
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (var file in files)
                        using (var writer = new StreamWriter(archive.CreateEntry(file.Name).Open()))
                            writer.Write(file.Content);
                }

                return Convert.ToBase64String(stream.ToArray());
            }
        }

        public void Dispose()
        {
            // Runs while the host still serves, so uploads do not outlive the fixture; its result
            // is ignored.
            Call("DeleteAllUploadedFiles", Key);
            try
            {
                // Kill throws InvalidOperationException if the process has already exited; that is
                // swallowed so the lock file is still removed.
                _process.Kill();
                _process.WaitForExit(10000);
            }
            catch (InvalidOperationException)
            {
            }

            File.Delete(_lock);
        }
    }

    /// <summary>
    /// Every class marked with this collection gets the same UpdateServiceProcess instance, and
    /// those classes do not run in parallel with each other.
    /// </summary>
    [CollectionDefinition("Update service")]
    public class UpdateServiceCollection : ICollectionFixture<UpdateServiceProcess>
    {
    }

    [Collection("Update service")]
    public class UpdateServiceTests
    {
        /// <summary>
        /// Name of the config file inside the monitoring package, and the file ServiceInstall is
        /// told to rewrite.
        /// </summary>
        private const string Config = "Gallerel.Service.MonitoringServiceHost.exe.config";

        private readonly UpdateServiceProcess _service;

        public UpdateServiceTests(UpdateServiceProcess service)
        {
            _service = service;
        }

        [Fact]
        public void UploadedPackageIsListedByVersionAndDownloaded()
        {
            var file = UpdateServiceProcess.Package(("readme.txt", "hello"));
            var body = new JObject { ["Version"] = "6.2.0.0", ["Filename"] = "webapi.zip", ["File"] = file }.ToString();
            // The same body is rejected with a wrong key before it is accepted with the right one.
            Assert.Equal(HttpStatusCode.Unauthorized, UpdateServiceProcess.Call("Upload", "wrong", body).Status);

            var upload = JObject.Parse(UpdateServiceProcess.Call("Upload", UpdateServiceProcess.Key, body).Body);
            Assert.True((bool)upload["Collection"]["Items"][0]["Data"]);

            // Listing needs no key; each upload is reported under the folder "upload/" plus its
            // version.
            var files = JObject.Parse(UpdateServiceProcess.Call("GetUploadedFiles", null).Body)["Collection"]["Items"];
            Assert.Contains(files, f => (string)f["Data"]["Name"] == "webapi.zip" && (string)f["Data"]["Folder"] == "upload/6.2.0.0");

            // Download is refused without a key. With the key it returns the stored zip as base64,
            // which must equal the uploaded string exactly.
            Assert.Equal(HttpStatusCode.Unauthorized, UpdateServiceProcess.Call("UploadedFileDownload?path=upload/6.2.0.0&fileName=webapi.zip", null).Status);
            var download = JObject.Parse(UpdateServiceProcess.Call("UploadedFileDownload?path=upload/6.2.0.0&fileName=webapi.zip", UpdateServiceProcess.Key).Body);
            Assert.Equal(file, (string)download["Collection"]["Items"][0]["Data"]);
        }

        [Fact]
        public void ServiceInstallUnpacksThePackageAndRewritesItsConnectionStrings()
        {
            // Entries sit under "Monitoring Service/", matching the Folder given to
            // ServiceInstall, so they land in target/Monitoring Service.
            var package = UpdateServiceProcess.Package(
                ("Monitoring Service/" + Config, "<configuration><connectionStrings><add name=\"GallerelConfig\" connectionString=\"Data Source=old\" /></connectionStrings></configuration>"),
                ("Monitoring Service/Gallerel.Service.MonitoringServiceHost.exe", "exe"));
            UpdateServiceProcess.Call("Upload", UpdateServiceProcess.Key, new JObject { ["Version"] = "6.1.0.0", ["Filename"] = "monitoringservice.zip", ["File"] = package }.ToString());
            var target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var service = new JObject
            {
                ["Server"] = "127.0.0.1", ["Path"] = target, ["Folder"] = "Monitoring Service", ["Filename"] = "monitoringservice.zip", ["Version"] = "6.1.0.0",
                ["ServiceName"] = "GallerelMonitoring", ["Executable"] = "Gallerel.Service.MonitoringServiceHost.exe", ["ServiceAccount"] = new JObject { ["Name"] = "svc", ["Password"] = "p" },
                ["AppConfig"] = JObject.Parse("{\"Filename\":\"" + Config + "\",\"EndPoints\":[],\"ConnectionStrings\":[{\"Action\":1,\"XmlPath\":\"/configuration/connectionStrings/add\",\"Name\":\"GallerelConfig\",\"Value\":\"Data Source=127.0.0.1,1433;Initial Catalog=GallerelConfig\"}]}")
            };

            try
            {
                var answer = JObject.Parse(UpdateServiceProcess.Call("ServiceInstall", UpdateServiceProcess.Key, service.ToString()).Body);

                // The files stand in the install path; registering the service is Windows' service control (sc), not here.
                Assert.Equal("500", (string)answer["Collection"]["Error"]["Code"]);
                Assert.Contains("sc", (string)answer["Collection"]["Error"]["Message"]);
                Assert.True(File.Exists(Path.Combine(target, "Monitoring Service", "Gallerel.Service.MonitoringServiceHost.exe")));
                var config = File.ReadAllText(Path.Combine(target, "Monitoring Service", Config));
                // The expected text has Encrypt and Trust Server Certificate segments that the
                // requested Value lacks, so the host appends them when it replaces "Data
                // Source=old".
                Assert.Contains("Data Source=127.0.0.1,1433;Initial Catalog=GallerelConfig;Encrypt=True;Trust Server Certificate=True", config);
            }
            finally
            {
                if (Directory.Exists(target))
                    Directory.Delete(target, true);
            }
        }

        [Fact]
        public void PackagesOutsideTheUploadFolderAreRefused()
        {
            // Filename climbs out of the upload folder; the host must answer 404 instead of
            // reading it.
            var service = new JObject { ["Server"] = "127.0.0.1", ["Path"] = Path.GetTempPath(), ["Folder"] = "x", ["Filename"] = "../../../etc/passwd", ["Version"] = "6.1.0.0" };
            var install = JObject.Parse(UpdateServiceProcess.Call("ServiceInstall", UpdateServiceProcess.Key, service.ToString()).Body);
            Assert.Equal("404", (string)install["Collection"]["Error"]["Code"]);

            // Item1/Item2 carry the folder and file name. A folder that leaves the upload area
            // must be refused with 400, and the host's own dll must survive.
            var delete = JObject.Parse(UpdateServiceProcess.Call("DeleteUploadedFile", UpdateServiceProcess.Key, "{\"Item1\":\"upload/../..\",\"Item2\":\"Gallerel.Service.UpdateService.dll\"}").Body);
            Assert.Equal("400", (string)delete["Collection"]["Error"]["Code"]);
            Assert.True(File.Exists(Path.Combine(_service.Folder, "Gallerel.Service.UpdateService.dll")));
        }

        [Fact]
        public void WebApplicationUpdateKeepsTheInstalledSettingsInTheNewWebConfig()
        {
            // Template filled once with the installed values and once with the package's values,
            // so the test can tell which ones end up on disk.
            const string config = "<configuration><appSettings><add key=\"Environment\" value=\"{0}\" /></appSettings><system.web><identity impersonate=\"{1}\" /></system.web></configuration>";
            var target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(target, "WebAPI"));
            File.WriteAllText(Path.Combine(target, "WebAPI", "web.config"), string.Format(config, "Production", "true"));
            // The package's web.config carries Default/false; after the update the installed
            // Production/true must remain, while the new dll is still copied in.
            var package = UpdateServiceProcess.Package(("WebAPI/web.config", string.Format(config, "Default", "false")), ("WebAPI/bin/Gallerel.WebApi.dll", "6.2"));
            UpdateServiceProcess.Call("Upload", UpdateServiceProcess.Key, new JObject { ["Version"] = "6.2.0.0", ["Filename"] = "webapi.zip", ["File"] = package }.ToString());
            var application = new JObject
            {
                ["Server"] = "127.0.0.1", ["Path"] = target, ["Folder"] = "WebAPI", ["Filename"] = "webapi.zip", ["Version"] = "6.2.0.0",
                ["ApplicationPool"] = new JObject { ["Name"] = "GallerelWebApi" }, ["WebConfig"] = new JObject { ["Filename"] = "web.config" }
            };

            try
            {
                var answer = JObject.Parse(UpdateServiceProcess.Call("WebApplicationUpdate", UpdateServiceProcess.Key, application.ToString()).Body);

                // A null Error token means the update succeeded, unlike ServiceInstall, which ends
                // in a 500 once the files are in place.
                Assert.Equal(JTokenType.Null, answer["Collection"]["Error"].Type);
                Assert.True(File.Exists(Path.Combine(target, "WebAPI", "bin", "Gallerel.WebApi.dll")));
                var webConfig = File.ReadAllText(Path.Combine(target, "WebAPI", "web.config"));
                Assert.Contains("<add key=\"Environment\" value=\"Production\" />", webConfig);
                Assert.Contains("<identity impersonate=\"true\" />", webConfig);
            }
            finally
            {
                Directory.Delete(target, true);
            }
        }

        [Fact]
        public void MalformedBodyIsAnsweredBadRequestAndTheHostKeepsServing()
        {
            // Truncated JSON must produce an HTTP 400 with a matching error code in the body, and
            // a later IsAlive must still answer "true".
            var answer = UpdateServiceProcess.Call("Upload", UpdateServiceProcess.Key, "{\"Name\":");

            Assert.Equal(HttpStatusCode.BadRequest, answer.Status);
            Assert.Equal("400", (string)JObject.Parse(answer.Body)["Collection"]["Error"]["Code"]);
            Assert.Equal("true", UpdateServiceProcess.Call("IsAlive", null).Body);
        }

        [Fact]
        public void DatabaseOperationAnswersTheConnectionErrorAndTheServiceKeepsRunning()
        {
            var database = new JObject { ["Server"] = "127.0.0.1,1433", ["Name"] = "GallerelConfig", ["SqlAuthentication"] = new JObject { ["Name"] = "sa", ["Password"] = "p" } };
            var answer = JObject.Parse(UpdateServiceProcess.Call("DatabaseTestConnection", UpdateServiceProcess.Key, database.ToString()).Body);
            Assert.Contains("error occurred while establishing a connection to SQL Server", (string)answer["Collection"]["Error"]["Message"]);

            // The upload's GC.Collect runs the finalizers of what SqlClient left behind.
            var upload = UpdateServiceProcess.Call("Upload", UpdateServiceProcess.Key, new JObject { ["Version"] = "6.4.0.0", ["Filename"] = "database.zip", ["File"] = UpdateServiceProcess.Package(("a.txt", "a")) }.ToString());
            Assert.Equal(HttpStatusCode.OK, upload.Status);
            // Gives finalizers started by the upload time to run before checking that the host is
            // still alive.
            Thread.Sleep(1000);
            Assert.Equal("true", UpdateServiceProcess.Call("IsAlive", null).Body);
        }

        [Fact]
        public void InformationNamesTheServiceVersion()
        {
            var information = JObject.Parse(UpdateServiceProcess.Call("Information", UpdateServiceProcess.Key).Body)["Collection"]["Items"][0]["Data"];
            // The reported version must equal the file version of the service dll in the output
            // folder.
            Assert.Equal(FileVersionInfo.GetVersionInfo(Path.Combine(_service.Folder, "Gallerel.Service.UpdateService.dll")).FileVersion, (string)information["Version"]);
        }
    }
}
