using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;

using Boomi.Execution;

using Gallerel.Agent.Boomi.Models.Boomi;
using Gallerel.Agent.Boomi.Models.Boomi.Api;
using Gallerel.Agent.Boomi.Services.Exceptions;
using Gallerel.Agent.Boomi.Settings.Models;

namespace Gallerel.Agent.Boomi.Services;

/// <summary>
/// The AtomSphere platform API of one account at a time: every call goes to
/// {Settings:Monitoring:ApiUri}{AccountId}/{object}, signed with the account's credentials
/// (BoomiConnectionService), and answers in JSON.
/// </summary>
public class BoomiApiService(
    BoomiConnectionService connectionService,
    IOptionsMonitor<AgentSettingsModel> settingsMonitor,
    ILogger<BoomiApiService> logger)
{
    private const string PlatformNamespace = "http://api.platform.boomi.com/";

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// Checks that the account carries what a call needs (account id and credentials); throws when not.
    /// </summary>
    public void Initialize(BoomiAccount account)
    {
        using var client = connectionService.CreateAuthenticatedClient(account);
        logger.LogDebug("Boomi API ready for account {AccountName} at {BaseUri}", account.Name, GetBaseUri(account));
    }

    public Task<List<Atom>> GetAtomsAsync(BoomiAccount account) => QueryAsync<Atom>(account, "Atom", null);

    public Task<List<BoomiEnvironment>> GetEnvironmentsAsync(BoomiAccount account) => QueryAsync<BoomiEnvironment>(account, "Environment", null);

    public Task<List<EnvironmentAtomAttachment>> GetEnvironmentAtomAttachmentsAsync(BoomiAccount account) =>
        QueryAsync<EnvironmentAtomAttachment>(account, "EnvironmentAtomAttachment", null);

    public Task<List<ProcessScheduleStatus>> GetProcessScheduleStatusAsync(BoomiAccount account) =>
        QueryAsync<ProcessScheduleStatus>(account, "ProcessScheduleStatus", null);

    public Task<List<ProcessSchedule>> GetProcessSchedulesAsync(BoomiAccount account) =>
        QueryAsync<ProcessSchedule>(account, "ProcessSchedules", null);

    /// <summary>
    /// The current version of each given component; no call for an empty list.
    /// </summary>
    public async Task<List<ComponentMetadata>> GetComponentMetadataAsync(BoomiAccount account, List<string> componentIds)
    {
        if (componentIds.Count == 0)
        {
            return [];
        }

        var filter = And(AnyOf("componentId", componentIds), Filter("currentVersion", "EQUALS", "true"));
        return await QueryAsync<ComponentMetadata>(account, "ComponentMetadata", filter).ConfigureAwait(false);
    }

    public async Task<List<Folder>> GetFoldersAsync(BoomiAccount account, List<string> folderIds)
    {
        if (folderIds.Count == 0)
        {
            return [];
        }

        return await QueryAsync<Folder>(account, "Folder", AnyOf("id", folderIds)).ConfigureAwait(false);
    }

    /// <summary>
    /// The executions of the last lookbackDays days in the given states (all states when none is given).
    /// </summary>
    public Task<List<ExecutionRecord>> GetExecutionRecordsAsync(BoomiAccount account, List<ExecutionRecordStatus> statuses, int lookbackDays)
    {
        var now = DateTimeOffset.UtcNow;
        var window = new Expression("executionTime", "BETWEEN",
            [now.AddDays(-lookbackDays).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'"), now.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'")]);
        var filter = statuses.Count == 0
            ? window
            : And(window, AnyOf("status", statuses.Select(s => s.ToString()).ToList()));

        return QueryAsync<ExecutionRecord>(account, "ExecutionRecord", filter);
    }

    /// <summary>
    /// The cluster of each molecule (a bulk GET of the atoms); answers that failed on their own are left out.
    /// </summary>
    public async Task<List<MoleculeCluster>> GetMoleculeClusterStatusAsync(BoomiAccount account, List<Guid> moleculeIds)
    {
        if (moleculeIds.Count == 0)
        {
            return [];
        }

        var body = new { type = "GET", request = moleculeIds.Select(id => new Request { Id = id }).ToList() };
        var response = await SendJsonAsync<BulkResponse>(account, HttpMethod.Post, "Atom/bulk", body).ConfigureAwait(false);

        return response?.AtomResponseWithCluster?
            .Where(r => r.StatusCode == 200 && r.MoleculeCluster != null)
            .Select(r => r.MoleculeCluster!)
            .ToList() ?? [];
    }

    /// <summary>
    /// The deployed certificates that expire within the account's widest warning window.
    /// </summary>
    public Task<List<DeployedExpiredCertificate>> GetDeployedExpiredCertificatesAsync(BoomiAccount account)
    {
        var boundary = account.CertificateSpecific
            .Select(c => c.WarningDays ?? 0)
            .Append(account.CertificateWarningDays)
            .Max();

        return QueryAsync<DeployedExpiredCertificate>(account, "DeployedExpiredCertificate",
            Filter("expirationBoundary", "LESS_THAN_OR_EQUAL", boundary.ToString()));
    }

    public async Task<Account> GetAccountAsync(BoomiAccount account) =>
        await SendJsonAsync<Account>(account, HttpMethod.Get, $"Account/{Uri.EscapeDataString(account.AccountId)}", null).ConfigureAwait(false)
        ?? throw new BoomiApiException("The Boomi API answered no account", HttpStatusCode.NoContent, endpoint: "Account");

    /// <summary>
    /// Starts the process on the atom; answers the request id of the execution.
    /// </summary>
    public async Task<string> ExecuteProcessAsync(BoomiAccount account, Guid processId, Guid atomId)
    {
        var request = new ExecutionProcess { Type = "ExecutionRequest", ProcessId = processId, AtomId = atomId };
        var response = await SendJsonAsync<JsonObject>(account, HttpMethod.Post, "ExecutionRequest", request).ConfigureAwait(false);
        return response?["requestId"]?.GetValue<string>() ?? string.Empty;
    }

    public Task<ProcessScheduleStatus> StartProcessScheduleAsync(BoomiAccount account, Guid processId, Guid atomId, string scheduleStatusId) =>
        SetProcessScheduleStatusAsync(account, processId, atomId, scheduleStatusId, enabled: true);

    public Task<ProcessScheduleStatus> StopProcessScheduleAsync(BoomiAccount account, Guid processId, Guid atomId, string scheduleStatusId) =>
        SetProcessScheduleStatusAsync(account, processId, atomId, scheduleStatusId, enabled: false);

    public async Task<Atom> UpdateAtomPropertiesAsync(BoomiAccount account, AtomUpdate atomUpdate) =>
        await SendJsonAsync<Atom>(account, HttpMethod.Post, $"Atom/{atomUpdate.AtomId}", atomUpdate).ConfigureAwait(false)
        ?? throw new BoomiApiException("The Boomi API answered no atom", HttpStatusCode.NoContent, endpoint: "Atom");

    /// <summary>
    /// The process log of an execution at the given level (SEVERE ... ALL): requested with ProcessLog,
    /// then downloaded from the URL the answer carries (a zip of log files, or plain text).
    /// </summary>
    public async Task<string> GetProcessLogAsync(BoomiAccount account, string executionId, string logLevel)
    {
        var download = await SendJsonAsync<JsonObject>(account, HttpMethod.Post, "ProcessLog",
            new { executionId, logLevel }).ConfigureAwait(false);

        var url = download?["url"]?.GetValue<string>();
        if (string.IsNullOrEmpty(url))
        {
            throw new BoomiApiException($"The process log of execution '{executionId}' cannot be downloaded: {download?["message"]}",
                HttpStatusCode.NotFound, download?.ToJsonString(), "ProcessLog");
        }

        using var client = connectionService.CreateAuthenticatedClient(account);
        for (var attempt = 1; ; attempt++)
        {
            using var response = await SendAsync(client, new HttpRequestMessage(HttpMethod.Get, url), url, account).ConfigureAwait(false);

            // The log is prepared in the background; 202 or 204 means it is not ready yet.
            if (response.StatusCode is HttpStatusCode.Accepted or HttpStatusCode.NoContent && attempt < 10)
            {
                await Task.Delay(TimeSpan.FromSeconds(1)).ConfigureAwait(false);
                continue;
            }

            var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            return ReadLogContent(bytes);
        }
    }

    /// <summary>
    /// The whole process log of an execution, or its last lineCount lines when lineCount is not negative.
    /// </summary>
    public async Task<string> GetExecutionLogAsync(BoomiAccount account, string executionId, int lineCount)
    {
        var log = await GetProcessLogAsync(account, executionId, "ALL").ConfigureAwait(false);
        if (lineCount < 0)
        {
            return log;
        }

        var lines = log.Split('\n');
        return string.Join('\n', lines.Skip(Math.Max(0, lines.Length - lineCount)));
    }

    /// <summary>
    /// The error part (SEVERE) of the process log of the process's newest failed execution;
    /// empty when the process has no failed execution in the lookback window.
    /// </summary>
    public async Task<string> GetErrorLogFromLogAPIAsync(BoomiAccount account, string processName)
    {
        var failures = await GetExecutionRecordsAsync(account, [ExecutionRecordStatus.ERROR], account.MaxLookbackTime).ConfigureAwait(false);
        var newest = failures
            .Where(e => string.Equals(e.ProcessName, processName, StringComparison.OrdinalIgnoreCase))
            .MaxBy(e => e.ExecutionTime);

        return newest == null ? string.Empty : await GetProcessLogAsync(account, newest.ExecutionId, "SEVERE").ConfigureAwait(false);
    }

    /// <summary>
    /// The documents the connectors of the given executions handled (GenericConnectorRecord), each
    /// with its index in the execution.
    /// </summary>
    public async Task<List<DocumentMetadata>> GetDocumentMetadataAsync(BoomiAccount account, List<string> executionIds)
    {
        var documents = new List<DocumentMetadata>();
        foreach (var executionId in executionIds.Distinct())
        {
            documents.AddRange(await QueryAsync<DocumentMetadata>(account, "GenericConnectorRecord",
                Filter("executionId", "EQUALS", executionId)).ConfigureAwait(false));
        }

        return documents;
    }

    /// <summary>
    /// What the connector recorded of one document of an execution, one "Name: value" line each.
    /// </summary>
    public async Task<string> GetDocumentLogDataAsync(BoomiAccount account, string executionId, int documentIndex)
    {
        var document = (await GetDocumentMetadataAsync(account, [executionId]).ConfigureAwait(false))
            .FirstOrDefault(d => d.DocumentIndex == documentIndex);

        if (document == null)
        {
            return string.Empty;
        }

        return string.Join('\n',
            $"Execution: {document.ExecutionId}",
            $"Document: {document.DocumentIndex}",
            $"Connector: {document.ConnectorType} {document.ActionType}",
            $"Status: {document.Status}",
            $"Processed: {document.DateProcessed:yyyy-MM-dd HH:mm:ss}",
            $"Error: {document.ErrorMessage}");
    }

    /// <summary>
    /// The data of one document of an execution, downloaded through ConnectorDocument; empty when
    /// the execution has no such document.
    /// </summary>
    public async Task<string> GetProcessDataXmlAsync(BoomiAccount account, string executionId, int documentIndex, int attempt)
    {
        var document = (await GetDocumentMetadataAsync(account, [executionId]).ConfigureAwait(false))
            .FirstOrDefault(d => d.DocumentIndex == documentIndex && d.Attempt == attempt)
            ?? throw new BoomiApiException($"Execution '{executionId}' has no document {documentIndex} (attempt {attempt})",
                HttpStatusCode.NotFound, endpoint: "GenericConnectorRecord");

        var download = await SendJsonAsync<JsonObject>(account, HttpMethod.Post, "ConnectorDocument",
            new { genericConnectorRecordId = document.Id }).ConfigureAwait(false);
        var url = download?["url"]?.GetValue<string>()
            ?? throw new BoomiApiException($"Document {documentIndex} of execution '{executionId}' cannot be downloaded",
                HttpStatusCode.NotFound, download?.ToJsonString(), "ConnectorDocument");

        using var client = connectionService.CreateAuthenticatedClient(account);
        using var response = await SendAsync(client, new HttpRequestMessage(HttpMethod.Get, url), url, account).ConfigureAwait(false);
        return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// The atom and process ids a ProcessData document names (as attributes or elements called
    /// atomId and processId); empty strings for those it does not name.
    /// </summary>
    public static (string AtomId, string ProcessId) ExtractIdsFromProcessData(string processDataXml)
    {
        try
        {
            var nodes = XDocument.Parse(processDataXml).Descendants()
                .SelectMany(e => e.Attributes().Select(a => (Name: a.Name.LocalName, a.Value))
                    .Append((Name: e.Name.LocalName, Value: e.HasElements ? string.Empty : e.Value)))
                .ToList();

            string Find(string name) => nodes.FirstOrDefault(n => n.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && Guid.TryParse(n.Value, out _)).Value ?? string.Empty;

            return (Find("atomId"), Find("processId"));
        }
        catch (System.Xml.XmlException)
        {
            return (string.Empty, string.Empty);
        }
    }

    /// <summary>
    /// The atom's persisted process properties as a ProcessProperties element, with every value
    /// whose key names a notification set to false, so that runs started with it send none.
    /// Empty when the properties cannot be read.
    /// </summary>
    public async Task<string> CreateProcessPropertiesOverrideXml(BoomiAccount account, string atomId)
    {
        try
        {
            var persisted = await SendJsonAsync<JsonObject>(account, HttpMethod.Get, $"PersistedProcessProperties/{Uri.EscapeDataString(atomId)}", null).ConfigureAwait(false);
            XNamespace bns = PlatformNamespace;
            var properties = new XElement(bns + "ProcessProperties");

            foreach (var definition in persisted?["Process"]?.AsArray() ?? [])
            {
                var property = new XElement(bns + "ProcessProperty", new XAttribute("componentId", definition?["componentId"]?.GetValue<string>() ?? string.Empty));
                foreach (var value in definition?["ProcessProperty"]?.AsArray() ?? [])
                {
                    var key = value?["key"]?.GetValue<string>() ?? string.Empty;
                    var text = key.Contains("notif", StringComparison.OrdinalIgnoreCase) ? "false" : value?["value"]?.GetValue<string>() ?? string.Empty;
                    property.Add(new XElement(bns + "ProcessPropertyValue", new XAttribute("key", key), new XAttribute("value", text)));
                }

                properties.Add(property);
            }

            return properties.ToString(SaveOptions.DisableFormatting);
        }
        catch (BoomiApiException ex)
        {
            logger.LogWarning(ex, "The process properties of atom {AtomId} could not be read", atomId);
            return string.Empty;
        }
    }

    /// <summary>
    /// Runs the process again on the atom with the document's data as its input (the dynamic
    /// process property "document", Base64) and the given ProcessProperties override.
    /// </summary>
    public async Task<(bool Success, string Message)> ResubmitDocumentToAtomAsync(
        BoomiAccount account, string atomId, string processId, string componentId, byte[] payload, string processPropertiesOverrideXml)
    {
        XNamespace bns = PlatformNamespace;
        var request = new XElement(bns + "ExecutionRequest",
            new XAttribute(XNamespace.Xmlns + "bns", PlatformNamespace),
            new XAttribute("atomId", atomId),
            new XAttribute("processId", processId),
            new XElement(bns + "DynamicProcessProperties",
                new XElement(bns + "DynamicProcessProperty", new XAttribute("name", "document"), new XAttribute("value", Convert.ToBase64String(payload))),
                new XElement(bns + "DynamicProcessProperty", new XAttribute("name", "componentId"), new XAttribute("value", componentId))),
            XElement.Parse(processPropertiesOverrideXml));

        using var client = connectionService.CreateAuthenticatedClient(account);
        var endpoint = GetBaseUri(account) + "ExecutionRequest";
        var message = new HttpRequestMessage(HttpMethod.Post, endpoint)
        {
            Content = new StringContent(request.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "application/xml")
        };

        try
        {
            using var response = await SendAsync(client, message, endpoint, account).ConfigureAwait(false);
            var answer = JsonNode.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            return (true, answer?["requestId"]?.GetValue<string>() ?? string.Empty);
        }
        catch (BoomiApiException ex) when (ex is not BoomiAuthenticationException)
        {
            return (false, ex.Message);
        }
    }

    private async Task<ProcessScheduleStatus> SetProcessScheduleStatusAsync(BoomiAccount account, Guid processId, Guid atomId, string scheduleStatusId, bool enabled)
    {
        var status = new ProcessScheduleStatus
        {
            Type = "ProcessScheduleStatus",
            Id = scheduleStatusId,
            ProcessId = processId,
            AtomId = atomId,
            Enabled = enabled
        };

        return await SendJsonAsync<ProcessScheduleStatus>(account, HttpMethod.Post, $"ProcessScheduleStatus/{Uri.EscapeDataString(scheduleStatusId)}", status).ConfigureAwait(false)
            ?? status;
    }

    /// <summary>
    /// Every result of a query: the first page from {object}/query, the next ones from
    /// {object}/queryMore with the token of the page before.
    /// </summary>
    private async Task<List<T>> QueryAsync<T>(BoomiAccount account, string objectName, Expression? expression)
    {
        var body = expression == null ? new PostQuery() : new PostQuery(new QueryFilter(expression));
        var page = await SendJsonAsync<QueryResult<T>>(account, HttpMethod.Post, $"{objectName}/query", body).ConfigureAwait(false);
        var results = new List<T>(page?.Result ?? []);

        while (!string.IsNullOrEmpty(page?.QueryToken))
        {
            var content = new StringContent(page.QueryToken, Encoding.UTF8, "text/plain");
            page = await SendJsonAsync<QueryResult<T>>(account, HttpMethod.Post, $"{objectName}/queryMore", content).ConfigureAwait(false);
            results.AddRange(page?.Result ?? []);
        }

        logger.LogDebug("Boomi query {Object} for account {AccountName} answered {Count} results", objectName, account.Name, results.Count);
        return results;
    }

    private async Task<T?> SendJsonAsync<T>(BoomiAccount account, HttpMethod method, string path, object? body)
    {
        using var client = connectionService.CreateAuthenticatedClient(account);
        var endpoint = GetBaseUri(account) + path;
        var request = new HttpRequestMessage(method, endpoint)
        {
            Content = body switch
            {
                null => null,
                HttpContent content => content,
                _ => new StringContent(JsonSerializer.Serialize(body, body.GetType(), JsonOptions), Encoding.UTF8, "application/json")
            }
        };

        using var response = await SendAsync(client, request, endpoint, account).ConfigureAwait(false);
        var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        return string.IsNullOrWhiteSpace(json) ? default : JsonSerializer.Deserialize<T>(json, JsonOptions);
    }

    /// <summary>
    /// Sends the request and turns a failed answer into the Boomi exception that matches it.
    /// </summary>
    private async Task<HttpResponseMessage> SendAsync(HttpClient client, HttpRequestMessage request, string endpoint, BoomiAccount account)
    {
        HttpResponseMessage response;
        try
        {
            response = await client.SendAsync(request).ConfigureAwait(false);
        }
        catch (TaskCanceledException ex)
        {
            throw new BoomiTimeoutException($"The Boomi API did not answer {endpoint} in time", client.Timeout, endpoint, ex);
        }
        finally
        {
            request.Dispose();
        }

        if (response.IsSuccessStatusCode)
        {
            return response;
        }

        var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        var statusCode = response.StatusCode;
        response.Dispose();

        if (statusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
        {
            throw new BoomiAuthenticationException($"The Boomi API refused the credentials of account '{account.Name}' ({(int)statusCode})",
                account.Name, account.UseTokenAuthentication, responseBody, endpoint);
        }

        throw new BoomiApiException($"The Boomi API answered {(int)statusCode} ({statusCode}) to {endpoint}: {responseBody}",
            statusCode, responseBody, endpoint);
    }

    private string GetBaseUri(BoomiAccount account)
    {
        var apiUri = settingsMonitor.CurrentValue.Monitoring?.ApiUri ?? "https://api.boomi.com/api/rest/v1/";
        return $"{apiUri.TrimEnd('/')}/{Uri.EscapeDataString(account.AccountId)}/";
    }

    /// <summary>
    /// The text of a downloaded log: every file of a zip one after the other, or the text itself.
    /// </summary>
    private static string ReadLogContent(byte[] bytes)
    {
        if (bytes.Length < 4 || bytes[0] != 'P' || bytes[1] != 'K')
        {
            return Encoding.UTF8.GetString(bytes);
        }

        using var archive = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read);
        var text = new StringBuilder();
        foreach (var entry in archive.Entries.Where(e => !string.IsNullOrEmpty(e.Name)))
        {
            using var reader = new StreamReader(entry.Open(), Encoding.UTF8);
            text.Append(reader.ReadToEnd());
        }

        return text.ToString();
    }

    private static Expression Filter(string property, string queryOperator, string argument) =>
        new(property, queryOperator, [argument]);

    private static Expression And(params Expression[] expressions) =>
        new() { Operator = "and", NestedExpression = [.. expressions] };

    /// <summary>
    /// The property equals one of the values (one value: a plain EQUALS).
    /// </summary>
    private static Expression AnyOf(string property, List<string> values) =>
        values.Count == 1
            ? Filter(property, "EQUALS", values[0])
            : new() { Operator = "or", NestedExpression = [.. values.Select(v => Filter(property, "EQUALS", v))] };
}
