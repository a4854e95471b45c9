/*
 * Runs the file folder agent against real folders and checks its HTTP answers. FileFolderAgentHost
 * is shared by every test in the class as an xUnit class fixture. It writes backdated files under
 * the FTP and SFTP roots, in folders named by a random Id, and writes an appsettings.json with one
 * location per case into a temporary content root. It then starts the agent on a port obtained
 * from TestPorts. Each test first waits in ResourcesAsync until the source endpoint answers OK,
 * and GetAsync adds the resource, category and application query and unwraps the item's Data.
 * Because the host is shared, the tests that save thresholds or configuration change the
 * appsettings.json and the live settings that later tests read.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using Gallerel.Agent.FileFolder.Services;

namespace Gallerel.Tests.FileFolderAgent;

/// <summary>
/// Starts the agent's own Program on 127.0.0.1 with a settings file in a temporary content root. It
/// watches folders that the test fills on the vsftpd (127.0.0.1:2121, anonymous, root /tmp/ff056/ftp)
/// and sshd (127.0.0.1:2222, user ff056sftp, password Sftp-056-pass) that .ci/run starts, an NFS
/// export on 127.0.0.1 (no server) and an SMB folder read with Windows impersonation.
/// </summary>
public sealed class FileFolderAgentHost
{
    /// <summary>
    /// Eight hex characters of a new GUID make the folder names unique per run, so files left over
    /// from earlier runs are not counted.
    /// </summary>
    public string Id { get; } = "t056-" + Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// Content root of the agent, where appsettings.json is written and re-read; the SMB location
    /// points at this folder too.
    /// </summary>
    public string Root { get; } = Directory.CreateTempSubdirectory("agent056").FullName;
    public string SftpFolder { get; }
    public HttpClient Http { get; }

    public FileFolderAgentHost()
    {
        // FTP: one fresh file, and one two hours old (past the 20-minute error time span).
        WriteFile($"/tmp/ff056/ftp/{Id}/fresh/new.txt", TimeSpan.Zero);
        WriteFile($"/tmp/ff056/ftp/{Id}/old/old.txt", TimeSpan.FromHours(2));
        // SFTP: one fresh file, and three fresh files a minute apart (past the warning count of 2).
        SftpFolder = $"/tmp/ff056/sftp/{Id}";
        WriteFile($"{SftpFolder}/fresh/new.txt", TimeSpan.Zero);
        // Ages of 0, 1 and 2 minutes give three files, one more than the warning count of 2 and
        // fewer than the error count of 5.
        for (var i = 0; i < 3; i++) WriteFile($"{SftpFolder}/many/f{i}.txt", TimeSpan.FromMinutes(i));

        // The $$ raw strings keep single braces as JSON and treat {{...}} as interpolation. FTP
        // folders are paths under the FTP root, while SFTP folders are absolute paths on the host.
        string Ftp(string name, string folder) => $$"""{ "Name": "{{name}}", "ApplicationId": 1, "Host": "127.0.0.1", "Port": 2121, "Username": "anonymous", "Password": "t@example.com", "Folder": "/{{Id}}/{{folder}}" }""";
        string Sftp(string name, string folder) => $$"""{ "Name": "{{name}}", "ApplicationId": 1, "Host": "127.0.0.1", "Port": 2222, "Username": "ff056sftp", "Password": "Sftp-056-pass", "Folder": "{{SftpFolder}}/{{folder}}", "CountEvaluationEnabled": true, "WarningCount": 2, "ErrorCount": 5 }""";
        // The settings file must exist before the agent starts with this content root; later saves
        // rewrite this same file, which the tests read back.
        File.WriteAllText(Path.Combine(Root, "appsettings.json"), $$"""
            { "Environment": "Test", "Version": "9.0.0",
              "SecretManagement": { "AutoGenerateCertificate": true, "DefaultCertificateStoreId": "FileCertificateStore" },
              "Settings": { "Monitoring": { "IntervalInSeconds": 60,
                "Applications": [ { "ApplicationId": 1, "Name": "Transfers" } ],
                "FtpLocations": [ {{Ftp("FTP fresh", "fresh")}}, {{Ftp("FTP old", "old")}} ],
                "SshLocations": [ {{Sftp("SFTP fresh", "fresh")}}, {{Sftp("SFTP many", "many")}} ],
                "NfsLocations": [ { "Name": "NFS export", "ApplicationId": 1, "Host": "127.0.0.1", "Folder": "/export" } ],
                "Folders": [ { "Name": "SMB share", "ApplicationId": 1, "Folder": "{{Root}}", "Impersonation": { "Enabled": true, "DomainUser": "CORP\\svc", "Password": "p" } } ] } } }
            """);

        // The callback receives the port and builds the agent's command line from it, and the
        // returned port then forms the client's base address.
        var port = TestPorts.Start(typeof(LocationsService), p => ["--contentRoot", Root, "--urls", $"http://127.0.0.1:{p}", "--applicationName", "Gallerel.Agent.FileFolder"]);
        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
    }

    private static void WriteFile(string path, TimeSpan age)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, "content of " + Path.GetFileName(path));
        // The tests' expected states depend on this backdated write time. For example, two hours
        // exceeds the 20-minute error span.
        File.SetLastWriteTimeUtc(path, DateTime.UtcNow - age);
    }

    /// <summary>
    /// GET source answers 304 until every collector's first pass is processed.
    /// </summary>
    public async Task<Dictionary<string, JsonElement>> ResourcesAsync()
    {
        // Retries every 500 ms and swallows connection errors while the agent starts. At i == 120,
        // roughly a minute in, the answer is parsed whatever its status.
        for (var i = 0; ; i++)
        {
            try
            {
                var response = await Http.GetAsync("source");
                // Resources are keyed by Name, so two resources with the same name would make
                // ToDictionary throw.
                if (response.StatusCode == HttpStatusCode.OK || i == 120)
                    return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("Resources").EnumerateArray().ToDictionary(r => r.GetProperty("Name").GetString()!);
            }
            catch (HttpRequestException) { }

            await Task.Delay(500);
        }
    }

    public async Task<JsonElement> GetAsync(string action, string resource, string category, string query = "")
    {
        // Waits for the first pass of every collector, so list and download calls see a ready
        // agent.
        await ResourcesAsync();
        // The query suffix is appended as given, so callers start it with '&' and escape its
        // values themselves.
        var response = await Http.GetAsync($"{action}?resourceName={Uri.EscapeDataString(resource)}&categoryName={Uri.EscapeDataString(category)}&applicationName=Transfers{query}");
        // A failed call returns its body text as a JSON string element, so tests read errors with
        // GetString and successes as the first item's Data object.
        return response.IsSuccessStatusCode
            ? (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("Collection").GetProperty("Items")[0].GetProperty("Data")
            : JsonSerializer.SerializeToElement(await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Content holds base64 of gzip data, and decoding then decompressing it gives the file text.
    /// </summary>
    public static string Unzip(JsonElement transfer) =>
        new StreamReader(new GZipStream(new MemoryStream(transfer.GetProperty("Content").GetBytesFromBase64()), CompressionMode.Decompress)).ReadToEnd();
}

/// <summary>
/// One FileFolderAgentHost is created for the whole class and passed to each test.
/// </summary>
public class FileFolderAgentTests(FileFolderAgentHost host) : IClassFixture<FileFolderAgentHost>
{
    [Fact]
    public async Task Source_gives_ftp_and_sftp_folders_the_states_of_their_thresholds()
    {
        var resources = await host.ResourcesAsync();
        int Status(string name) => resources[name].GetProperty("StatusCode").GetInt32();

        // The codes expected here are 0 for a fresh folder, 2 for a file past the error span and 1
        // for a folder over the warning count.
        Assert.Equal(0, Status("FTP fresh"));
        Assert.Equal(2, Status("FTP old"));
        Assert.Equal("Files in the specified folder have surpassed the error threshold time limit of 20 minutes", resources["FTP old"].GetProperty("LogText").GetString());
        Assert.Equal(0, Status("SFTP fresh"));
        Assert.Equal(1, Status("SFTP many"));
        Assert.Equal("There are more files in the specified folder than the warning threshold count of 2", resources["SFTP many"].GetProperty("LogText").GetString());
    }

    [Fact]
    public async Task Nfs_and_smb_reach_their_client_calls()
    {
        var resources = await host.ResourcesAsync();

        // The NFS client opens the portmapper connection on 127.0.0.1, which nothing answers.
        Assert.Equal(3, resources["NFS export"].GetProperty("StatusCode").GetInt32());
        Assert.EndsWith("Error: Connection refused", resources["NFS export"].GetProperty("LogText").GetString());
        // Impersonation calls LogonUser in advapi32, which only Windows has.
        Assert.Equal(3, resources["SMB share"].GetProperty("StatusCode").GetInt32());
        Assert.Contains("advapi32", resources["SMB share"].GetProperty("LogText").GetString());
    }

    [Fact]
    public async Task Ftp_folder_files_are_listed_downloaded_and_its_thresholds_saved()
    {
        var list = await host.GetAsync("ListFiles", "FTP old", "FTP/FTPS");
        var file = Assert.Single(list.GetProperty("Files").EnumerateArray());
        // FullPath is relative to the FTP root and begins with the random Id folder.
        Assert.Equal($"/{host.Id}/old/old.txt", file.GetProperty("FullPath").GetString());
        // The listed file carries the same error status as its folder.
        Assert.Equal(2, file.GetProperty("StatusCode").GetInt32());

        var download = await host.GetAsync("filedownload", "FTP old", "FTP/FTPS", $"&identifier=/{host.Id}/old/old.txt");
        Assert.Equal("content of old.txt", FileFolderAgentHost.Unzip(download));
        // A file on the same server but in another location's folder is refused, which keeps
        // downloads within the resource's own folder.
        var outside = await host.GetAsync("filedownload", "FTP old", "FTP/FTPS", $"&identifier=/{host.Id}/fresh/new.txt");
        Assert.EndsWith("File not found in FTP resource 'FTP old'", outside.GetString());

        // Edit still shows the 20-minute error span before the save changes it.
        Assert.Equal("00:20:00", (await host.GetAsync("Edit", "FTP fresh", "FTP/FTPS")).GetProperty("ErrorTimeSpan").GetString());
        // Data is a JSON string inside the JSON body and holds the new spans and counts.
        var save = await host.Http.PostAsJsonAsync("Save", new { ResourceName = "FTP fresh", ApplicationName = "Transfers", CategoryName = "FTP/FTPS",
            Data = """{"ErrorTimeSpan":"03:00:00","WarningTimeSpan":"01:00:00","CountEvaluationEnabled":true,"WarningCount":1,"ErrorCount":3}""" });
        save.EnsureSuccessStatusCode();
        using var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(host.Root, "appsettings.json")));
        // Index 0 is FTP fresh, the first FTP location in the file written by the constructor.
        var saved = settings.RootElement.GetProperty("Settings").GetProperty("Monitoring").GetProperty("FtpLocations")[0];
        Assert.Equal("03:00:00", saved.GetProperty("ErrorTimeSpan").GetString());
        // Saving encrypts the passwords of the live settings as well, until the saved file is read back.
        for (var i = 0; i < 40 && (await host.GetAsync("ListFiles", "FTP fresh", "FTP/FTPS")).ValueKind != JsonValueKind.Object; i++) await Task.Delay(250);
    }

    [Fact]
    public async Task Nfs_thresholds_are_saved_under_a_url_encoded_name()
    {
        await host.ResourcesAsync();
        // The name is sent already percent-encoded, and the save must still find the location
        // named NFS export.
        var save = await host.Http.PostAsJsonAsync("Save", new { ResourceName = "NFS%20export", ApplicationName = "Transfers", CategoryName = "NFS",
            Data = """{"ErrorTimeSpan":"04:00:00","WarningTimeSpan":"02:00:00"}""" });
        save.EnsureSuccessStatusCode();
        using var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(host.Root, "appsettings.json")));
        Assert.Equal("04:00:00", settings.RootElement.GetProperty("Settings").GetProperty("Monitoring").GetProperty("NfsLocations")[0].GetProperty("ErrorTimeSpan").GetString());
    }

    [Fact]
    public async Task Configuration_is_read_saved_protected_and_used_and_a_bad_value_is_refused()
    {
        await host.ResourcesAsync();
        var read = await host.Http.GetFromJsonAsync<JsonElement>("configuration");
        // The configuration's Settings value comes as a JSON string, so it is parsed into a
        // JsonNode tree that can be edited and sent back.
        var settings = System.Text.Json.Nodes.JsonNode.Parse(read.GetProperty("Collection").GetProperty("Items")[0].GetProperty("Data").GetProperty("Settings").GetString()!)!;
        var sftp = settings["Settings"]!["Monitoring"]!["SshLocations"]!.AsArray().First(l => (string?)l!["Name"] == "SFTP fresh")!;
        // Passwords come back in protected form with a PROTECTED_ prefix, not as the fixture wrote
        // them.
        Assert.StartsWith("PROTECTED_", (string?)sftp["Password"]);

        // Applications lists only ApplicationId 1, so 9 must fail validation with a BadRequest
        // whose items carry the messages.
        sftp["ApplicationId"] = 9;
        var refused = await host.Http.PutAsJsonAsync("saveconfiguration", settings.ToJsonString());
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        var errors = (await refused.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("Collection").GetProperty("Items").EnumerateArray().Select(e => e.GetProperty("Data").GetProperty("Message").GetString());
        Assert.Contains("SSH configuration SFTP fresh is set to use ApplicationId '9', which is not present in the Applications collection", errors);

        // With the id restored, the only real change is the warning span, which is saved as
        // 00:05:00.
        sftp["ApplicationId"] = 1;
        sftp["WarningTimeSpan"] = "00:05:00";
        (await host.Http.PutAsJsonAsync("saveconfiguration", settings.ToJsonString())).EnsureSuccessStatusCode();
        var saved = File.ReadAllText(Path.Combine(host.Root, "appsettings.json"));
        Assert.Contains("\"00:05:00\"", saved);
        // The saved file must not hold the plain SFTP password.
        Assert.DoesNotContain("Sftp-056-pass", saved);
        // The collector reloads the saved file and uses it on its next pass (within the 60-second interval).
        for (var i = 0; i < 140 && !(await host.ResourcesAsync())["SFTP fresh"].GetProperty("Description").GetString()!.Contains("Warning time span: 5 minutes"); i++) await Task.Delay(500);
        // The loop waits up to 140 rounds of 500 ms for the next collector pass, and this
        // assertion fails if that pass never came.
        Assert.Contains("Warning time span: 5 minutes", (await host.ResourcesAsync())["SFTP fresh"].GetProperty("Description").GetString());
    }

    /// <summary>
    /// The first case climbs out of the root with '..' segments, and the second asks for an empty
    /// identifier.
    /// </summary>
    [Theory]
    [InlineData("/../../etc/passwd", "is not allowed: it contains a '..' segment")]
    [InlineData("", "File not found in FTP resource 'FTP old'")]
    public async Task Ftp_download_refuses_a_path_that_climbs_out_and_an_empty_name(string identifier, string error)
    {
        // EscapeDataString also encodes the slashes, and an empty identifier gives "&identifier="
        // with no value.
        var refused = await host.GetAsync("filedownload", "FTP old", "FTP/FTPS", "&identifier=" + Uri.EscapeDataString(identifier));

        Assert.Contains(error, refused.GetString());
    }

    [Fact]
    public async Task Sftp_folder_files_are_listed_and_downloaded_and_other_paths_refused()
    {
        var list = await host.GetAsync("ListFiles", "SFTP many", "SFTP (SSH)");
        // Exactly the three files written to the many folder are listed.
        Assert.Equal(3, list.GetProperty("Files").GetArrayLength());
        // Newest first, as the view model's Sort says.
        Assert.Equal(["f0.txt", "f1.txt", "f2.txt"], list.GetProperty("Files").EnumerateArray().Select(f => f.GetProperty("Name").GetString()));

        // A file inside the resource's own folder downloads.
        var download = await host.GetAsync("filedownload", "SFTP many", "SFTP (SSH)", $"&identifier={host.SftpFolder}/many/f1.txt");
        Assert.Equal("content of f1.txt", FileFolderAgentHost.Unzip(download));

        // An absolute path outside the SFTP folder, a file from a sibling location and an empty
        // name all get the same not-found answer.
        foreach (var outside in new[] { "/etc/passwd", $"{host.SftpFolder}/fresh/new.txt", "" })
        {
            var refused = await host.GetAsync("filedownload", "SFTP many", "SFTP (SSH)", "&identifier=" + Uri.EscapeDataString(outside));
            Assert.EndsWith("Error: File not found in SSH resource 'SFTP many'", refused.GetString());
        }
    }
}
