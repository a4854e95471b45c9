/*
 * Wraps the platform API of one account. The public methods build a path under the account and,
 * for reads, a filter expression. QueryAsync pages through query and queryMore, and each request
 * goes through SendAsync, which serialises the body, throws HttpRequestException on a non-success
 * answer and deserialises the reply. CreateClient makes a signed client for each request and
 * counts it, so NumberOfApiCallsDone includes every queryMore page and log download.
 * GetLogFileContent bypasses SendAsync: it fetches request.Uri synchronously, reports failures in
 * its result and unpacks zip payloads into one text.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Headers;
using System.Text;

using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Requests;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiRequests;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiResult;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.Process;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Helpers;

/// <summary>
/// The AtomSphere platform API of one account: every call goes to {AccountId}/{object} under the
/// base address of the "BoomiApi" HTTP client (the settings' ApiUri), signed with the account's
/// Basic credentials, in JSON.
/// </summary>
public class BoomiApiHelper
{
    /// <summary>
    /// Name of the HttpClient registration. Its base address must end in a slash so that the
    /// relative account path is appended to it rather than replacing its last segment.
    /// </summary>
    public const string HttpClientName = "BoomiApi";

    private readonly IBoomiAuthentication _authentication;
    /// <summary>
    /// The lookback window in days, read only by GetExecutionRecords.
    /// </summary>
    private readonly int _maxLookbackTime;
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Incremented atomically in CreateClient, once for each client created, which means once for
    /// each request sent, so concurrent requests each add exactly one.
    /// </summary>
    private int _numberOfApiCallsDone;

    public BoomiApiHelper(string accountId, IBoomiAuthentication authentication, int maxLookbackTime, IHttpClientFactory httpClientFactory)
    {
        AccountId = accountId;
        _authentication = authentication;
        _maxLookbackTime = maxLookbackTime;
        _httpClientFactory = httpClientFactory;
    }

    public string AccountId { get; }

    /// <summary>
    /// How many requests this helper has sent to the platform.
    /// </summary>
    public int NumberOfApiCallsDone => _numberOfApiCallsDone;

    public Task<List<Atom>> GetAtoms() => QueryAsync<Atom>("Atom", null);

    public Task<List<BoomiEnvironment>> GetEnvironments() => QueryAsync<BoomiEnvironment>("Environment", null);

    public Task<List<EnvironmentAtomAttachment>> GetEnvironmentAtomAttachments() => QueryAsync<EnvironmentAtomAttachment>("EnvironmentAtomAttachment", null);

    public async Task<Account> GetAccounts(string accountId) =>
        await SendAsync<Account>(HttpMethod.Get, $"Account/{Uri.EscapeDataString(accountId)}", null);

    public Task<List<ProcessSchedule>> GetProcessSchedules() => QueryAsync<ProcessSchedule>("ProcessSchedules", null);

    /// <summary>
    /// Ids that are null, empty or repeated are dropped in QueryByAnyAsync before the filter is
    /// built.
    /// </summary>
    public Task<List<Process>> GetProcesses(List<string> processIds) => QueryByAnyAsync<Process>("Process", "id", processIds);

    public Task<List<ComponentMetadata>> GetComponentMetadataByProcessIds(List<string> processIds) =>
        QueryByAnyAsync<ComponentMetadata>("ComponentMetadata", "componentId", processIds);

    public Task<List<Folder>> GetFoldersByFolderIds(List<string> folderIds) => QueryByAnyAsync<Folder>("Folder", "id", folderIds);

    public Task<List<ProcessScheduleStatus>> GetProcessScheduleStatus() => QueryAsync<ProcessScheduleStatus>("ProcessScheduleStatus", null);

    /// <summary>
    /// The deployed certificates that expire within a year.
    /// </summary>
    public Task<List<DeployedExpiredCertificate>> GetDeployedExpiredCertificates() =>
        QueryAsync<DeployedExpiredCertificate>("DeployedExpiredCertificate", new Expression("expirationBoundary", "LESS_THAN_OR_EQUAL", ["365"]));

    /// <summary>
    /// The executions of the account's lookback window (MaxLookbackTime days) in the given states.
    /// </summary>
    public Task<List<ExecutionRecord>> GetExecutionRecords(List<ExecutionRecordStatus> statuses)
    {
        // One timestamp serves both ends, so the window is exactly MaxLookbackTime days: with 7,
        // the filter is executionTime BETWEEN now minus 7 days and now, both in the platform's
        // date format.
        var now = DateTimeOffset.UtcNow;
        var window = new Expression("executionTime", "BETWEEN",
            [now.AddDays(-_maxLookbackTime).ToString(Constants.BOOMIDATETIMEFORMAT), now.ToString(Constants.BOOMIDATETIMEFORMAT)]);
        // With no statuses the window is the only filter. Otherwise it is ANDed with AnyOf: two
        // statuses A and B give window and (status EQUALS A or status EQUALS B), and one status
        // gives a single EQUALS.
        var filter = statuses.Count == 0 ? window : new Expression { Operator = "and", NestedExpression = [window, AnyOf("status", statuses.Select(s => s.ToString()).ToList())] };

        return QueryAsync<ExecutionRecord>("ExecutionRecord", filter);
    }

    /// <summary>
    /// The clusters of the requested molecules (a bulk GET of the atoms); answers that failed on their own are left out.
    /// </summary>
    public async Task<List<MoleculeCluster>> GetMoleculeClusterStatus(BulkRequest bulkRequest)
    {
        // An empty bulk request returns no clusters and makes no call to the platform.
        if (bulkRequest.Request.Count == 0)
        {
            return [];
        }

        var response = await SendAsync<Response>(HttpMethod.Post, "Atom/bulk", bulkRequest);
        // Each bulk answer carries its own status code. Only 200 answers that hold a cluster are
        // kept, and an empty reply gives an empty list.
        return response?.AtomResponseWithCluster?.Where(r => r.StatusCode == 200 && r.MoleculeCluster != null).Select(r => r.MoleculeCluster).ToList() ?? [];
    }

    public Task<ProcessScheduleStatus> StartProcessSchedule(ProcessScheduleStatusUpdate schedule) => SetScheduleStatus(schedule, true);

    public Task<ProcessScheduleStatus> StopProcessSchedule(ProcessScheduleStatusUpdate schedule) => SetScheduleStatus(schedule, false);

    public async Task<ExecutionProcessResponse> ExecutionRequest(ExecutionProcess process) =>
        await SendAsync<ExecutionProcessResponse>(HttpMethod.Post, "ExecutionRequest", process);

    public async Task<LogDownloadObject> GetDownloadProcessLogUrl(DownloadLogProcessRequest request) =>
        await SendAsync<LogDownloadObject>(HttpMethod.Post, "ProcessLog", request);

    /// <summary>
    /// The text of a downloaded log (every file of a zip one after the other); a failed download
    /// answers with its Exception set.
    /// </summary>
    public ApiResponse GetLogFileContent(ApiGetRequest request)
    {
        // Unlike SendAsync, this method does not throw: any failure, from the send, the read or
        // the unzip, is stored in Exception and the response is returned.
        var response = new ApiResponse { Request = request };
        try
        {
            using var message = new HttpRequestMessage(HttpMethod.Get, request.Uri);
            // This is a synchronous send on a client from CreateClient, so the download is counted
            // and carries the account's Basic header.
            using var answer = CreateClient().Send(message);
            response.StatusCode = answer.StatusCode;
            // The body is read and kept even when the status fails, so the text of an error answer
            // sits in Body next to the Exception.
            var bytes = answer.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
            response.Body = ReadLogContent(bytes);
            if (!answer.IsSuccessStatusCode)
            {
                response.Exception = new HttpRequestException($"The log download answered {(int)answer.StatusCode}", null, answer.StatusCode);
            }
        }
        catch (Exception ex)
        {
            response.Exception = ex;
        }

        return response;
    }

    public async Task<AtomUpdate> UpdateAtomProperties(AtomUpdate atomProperties) =>
        await SendAsync<AtomUpdateResponse>(HttpMethod.Post, $"Atom/{atomProperties.AtomId}", atomProperties);

    /// <summary>
    /// Removes nodes from a molecule's cluster (the platform's NodeOffboard).
    /// </summary>
    public async Task<NodeOffBoard> DeleteClusterStatusNode(string objectName, NodeOffBoard nodeOffBoard) =>
        await SendAsync<NodeOffBoard>(HttpMethod.Post, objectName, nodeOffBoard);

    /// <summary>
    /// Reruns the documents of an execution in the given state (any state for "ANY").
    /// </summary>
    public async Task<RerunDocumentResponse> ReRunDocumentIdsAsync(string executionId, CancellationToken ct, string documentStatus)
    {
        var request = new RerunDocumentRequest { OriginalExecutionId = executionId };
        // "ANY", in any letter case, reruns all documents; any other value is passed on as the
        // document status to match.
        if (string.Equals(documentStatus, "ANY", StringComparison.OrdinalIgnoreCase))
        {
            request.AllDocuments = new AllDocuments();
        }
        else
        {
            request.FailedDocuments = new FailedDocuments { DocumentStatus = documentStatus };
        }

        // The token is checked once, here, and is not passed to the send, so cancelling after this
        // point does not stop the request.
        ct.ThrowIfCancellationRequested();
        return await SendAsync<RerunDocumentResponse>(HttpMethod.Post, "RerunDocument", request);
    }

    private async Task<ProcessScheduleStatus> SetScheduleStatus(ProcessScheduleStatusUpdate schedule, bool enabled)
    {
        // Sets Enabled on the caller's own object, which stays changed after the call. The
        // schedule id is escaped into the path.
        schedule.Enabled = enabled;
        return await SendAsync<ProcessScheduleStatus>(HttpMethod.Post, $"ProcessScheduleStatus/{Uri.EscapeDataString(schedule.Id)}", schedule);
    }

    /// <summary>
    /// Every result of a query: the first page from {object}/query, the next ones from {object}/queryMore.
    /// </summary>
    private async Task<List<T>> QueryAsync<T>(string objectName, Expression filter)
    {
        // A null filter leaves QueryFilter null, and SendAsync omits null values from the JSON.
        var body = new PostQuery { QueryFilter = filter == null ? null : new QueryFilter(filter) };
        var page = await SendAsync<QueryResult<T>>(HttpMethod.Post, $"{objectName}/query", body);
        var results = new List<T>(page?.Result ?? []);

        // A page may carry a token. The loop posts that token as plain text to queryMore until a
        // page comes back without one. A blank reply deserialises to null, and that also ends the
        // loop.
        while (!string.IsNullOrEmpty(page?.QueryToken))
        {
            page = await SendAsync<QueryResult<T>>(HttpMethod.Post, $"{objectName}/queryMore", new StringContent(page.QueryToken, Encoding.UTF8, "text/plain"));
            results.AddRange(page?.Result ?? []);
        }

        return results;
    }

    private async Task<List<T>> QueryByAnyAsync<T>(string objectName, string property, List<string> values)
    {
        var distinct = values.Where(v => !string.IsNullOrEmpty(v)).Distinct().ToList();
        // When no usable values remain, an empty list is returned and no request is made.
        return distinct.Count == 0 ? [] : await QueryAsync<T>(objectName, AnyOf(property, distinct));
    }

    /// <summary>
    /// One value gives a single EQUALS. Several values give an "or" of EQUALS terms: id with [a, b]
    /// becomes (id EQUALS a) or (id EQUALS b).
    /// </summary>
    private static Expression AnyOf(string property, List<string> values) =>
        values.Count == 1
            ? new Expression(property, "EQUALS", [values[0]])
            : new Expression { Operator = "or", NestedExpression = values.Select(v => new Expression(property, "EQUALS", [v])).ToList() };

    private async Task<T> SendAsync<T>(HttpMethod method, string path, object body)
    {
        // The path is relative, so it resolves to {base address}{AccountId}/{path}. The account id
        // is escaped here; the rest of the path is used exactly as the caller built it.
        using var request = new HttpRequestMessage(method, $"{Uri.EscapeDataString(AccountId)}/{path}")
        {
            Content = body switch
            {
                null => null,
                HttpContent content => content,
                _ => new StringContent(JsonConvert.SerializeObject(body, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), Encoding.UTF8, "application/json")
            }
        };

        using var response = await CreateClient().SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
        {
            // Any non-success status throws, with the answer's text in the message. QueryAsync
            // does not catch this, so one failed page fails the whole query.
            throw new HttpRequestException($"The Boomi API answered {(int)response.StatusCode} ({response.StatusCode}) to {request.RequestUri}: {text}", null, response.StatusCode);
        }

        // An empty or blank reply gives default(T), which is null for classes. This is why the
        // callers use ?. on the result.
        return string.IsNullOrWhiteSpace(text) ? default : JsonConvert.DeserializeObject<T>(text, QueryResultConverter.Settings);
    }

    private HttpClient CreateClient()
    {
        var client = _httpClientFactory.CreateClient(HttpClientName);
        // IHttpClientFactory returns a new HttpClient on each call, so these default headers are
        // set once per client and do not pile up.
        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", _authentication.CreateAuthorizationHeader());
        Interlocked.Increment(ref _numberOfApiCallsDone);

        return client;
    }

    private static string ReadLogContent(byte[] bytes)
    {
        // A zip starts with the bytes P and K. Any payload shorter than 4 bytes, or not starting
        // that way, is decoded as UTF-8 text.
        if (bytes.Length < 4 || bytes[0] != 'P' || bytes[1] != 'K')
        {
            return Encoding.UTF8.GetString(bytes);
        }

        using var archive = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read);
        var text = new StringBuilder();
        // Entries with an empty Name are folders and are skipped. The file texts are joined in
        // archive order with no separator between them.
        foreach (var entry in archive.Entries.Where(e => !string.IsNullOrEmpty(e.Name)))
        {
            using var reader = new StreamReader(entry.Open(), Encoding.UTF8);
            text.Append(reader.ReadToEnd());
        }

        return text.ToString();
    }
}
