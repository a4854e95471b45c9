/*
 * Wraps every REST call the agent makes and turns the answers into the model classes. Mule 3.x
 * reads and actions go to the runtime's agent application through a new ApiConnectionManager per
 * call. Hybrid, CloudHub 1.0 and CloudHub 2.0 calls each build a new connection manager from the
 * Mule4Object's sign-in, proxy and EU settings, rooted at the control plane that ControlPlane
 * reads from live settings. Reads throw when the response carries an exception, while actions log
 * the failure and return false or the raw ApiResponse. RuntimeStateStore is used only to map
 * resource names to ids.
 */
using System.Net;
using System.Text.Json;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.CloudHub.Managers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.Agent.Mule.Services;

/// <summary>
/// The REST calls of the agent: the agent application of a Mule 3.x runtime at its Address
/// (X-ApiKey 1337), and Anypoint's CloudHub 1.0, CloudHub 2.0 (Application Manager), hybrid and
/// monitoring APIs through 063's connection managers. Anypoint is reached at
/// Settings:Monitoring:AnypointUri when set, else at Anypoint's own US or EU control plane.
/// Reads throw when the API does not answer; actions report the answer.
/// </summary>
public class MuleHelperService(ILogger<MuleHelperService> logger, IOptionsMonitor<AgentSettingsModel> settings, RuntimeStateStore runtimeState) : IMuleHelperService
{
    /// <summary>
    /// Sent with every Mule 3.x request; ReadMule and PostMule are its only users.
    /// </summary>
    private const string MuleAgentApiKey = "1337";

    /// <summary>
    /// "server/application" gives the application and the server ("Mule3/orders": orders, Mule3);
    /// without a slash both are the whole name.
    /// </summary>
    public (string applicationName, string serverName) GetApplicationAndServerName(string application)
    {
        // The null-conditional makes a null application take the no-slash branch and yield two
        // empty strings.
        var index = application?.IndexOf('/') ?? -1;
        // Only the first slash splits: "srv/app/x" gives application "app/x" and server "srv", and
        // "/app" gives an empty server name.
        return index < 0
            ? (application ?? string.Empty, application ?? string.Empty)
            : (application![(index + 1)..].Trim(), application[..index].Trim());
    }

    #region Mule 3.x runtimes

    /// <summary>
    /// Application, flow, connector and endpoint names go into these paths unescaped.
    /// </summary>
    public List<MuleApplication> GetApplications(string MuleAddress) => ReadMule<List<MuleApplication>>(MuleAddress, "applications");

    public List<MuleFlow> GetFlows(string applicationName, string MuleAddress) => ReadMule<List<MuleFlow>>(MuleAddress, $"application/{applicationName}/flows");

    public List<MuleEndPoint> GetEndPoints(string applicationName, string MuleAddress) => ReadMule<List<MuleEndPoint>>(MuleAddress, $"application/{applicationName}/endpoints");

    public List<MuleConnector> GetConnectors(string applicationName, string MuleAddress) => ReadMule<List<MuleConnector>>(MuleAddress, $"application/{applicationName}/connectors");

    /// <summary>
    /// Success means a 200 answer, as PostMule judges it.
    /// </summary>
    public bool StartApplication(string applicationName, string MuleAddress) => PostMule(MuleAddress, $"application/{applicationName}/start");

    public bool StopApplication(string applicationName, string MuleAddress) => PostMule(MuleAddress, $"application/{applicationName}/stop");

    public bool StartConnector(string applicationName, string connectorName, string MuleAddress) => PostMule(MuleAddress, $"application/{applicationName}/connector/{connectorName}/start");

    public bool StopConnector(string applicationName, string connectorName, string MuleAddress) => PostMule(MuleAddress, $"application/{applicationName}/connector/{connectorName}/stop");

    public bool ConnectEndPoint(string applicationName, string endPointName, string MuleAddress) => PostMule(MuleAddress, $"application/{applicationName}/endpoint/{endPointName}/connect");

    public bool DisconnectEndPoint(string applicationName, string endPointName, string MuleAddress) => PostMule(MuleAddress, $"application/{applicationName}/endpoint/{endPointName}/disconnect");

    public bool ClearFlowStatistics(string applicationName, string flowName, string MuleAddress) => PostMule(MuleAddress, $"application/{applicationName}/flow/{flowName}/clearStatistics");

    /// <summary>
    /// Returns a new options instance on each call, matching JSON property names regardless of
    /// case.
    /// </summary>
    public JsonSerializerOptions JsonSerializerOptions() => new() { PropertyNameCaseInsensitive = true };

    /// <summary>
    /// Shared by all Mule 3.x reads; it either returns data or throws, never a partial result.
    /// </summary>
    private T ReadMule<T>(string address, string path) where T : new()
    {
        var response = new ApiConnectionManager(address, MuleAgentApiKey).GetRequest(path);
        if (response.Exception is not null)
        {
            // Wraps the response's exception with the status code and path, so the caller sees
            // which read failed.
            throw new InvalidOperationException($"The Mule agent at '{address}' answered {(int)response.StatusCode} to {path}", response.Exception);
        }

        // A body that deserializes to null, such as the literal null, yields an empty T instead of
        // null.
        return JsonConvert.DeserializeObject<T>(response.Body) ?? new T();
    }

    private bool PostMule(string address, string path)
    {
        logger.LogInformation("POST {Path} to the Mule agent at {Address}", path, address);
        // Every Mule 3.x action is a POST with an empty body.
        var response = new ApiConnectionManager(address, MuleAgentApiKey).PostRequest(path, string.Empty);
        if (response.Exception is not null)
        {
            // Only logged; the result still comes from the status code below.
            logger.LogError(response.Exception, "The Mule agent at {Address} refused {Path}", address, path);
        }

        // Only 200 counts as success, so a 202 or 204 reply returns false even without an
        // exception.
        return response.StatusCode == HttpStatusCode.OK;
    }

    #endregion

    #region Hybrids

    /// <summary>
    /// ReadHybrid gives null for a missing Mule4Object or a missing data member, and the ?? turns
    /// both into an empty list.
    /// </summary>
    public List<HybridsApplication> GetHybridsApplications(Mule4Object mule, AnypointEnvironment environment) =>
        ReadHybrid<List<HybridsApplication>>(mule, environment, "applications") ?? [];

    public List<HybridsServer> GetHybridsServers(Mule4Object mule, AnypointEnvironment environment) =>
        ReadHybrid<List<HybridsServer>>(mule, environment, "servers") ?? [];

    public List<HybridsFlow> GetHybridFlows(Mule4Object mule, AnypointEnvironment environment, int applicationId) =>
        ReadHybrid<List<HybridsFlow>>(mule, environment, $"applications/{applicationId}/flows") ?? [];

    /// <summary>
    /// Fetches the whole flow list and scans it, so each lookup costs a full request; it returns
    /// null when no flow has the id.
    /// </summary>
    public HybridsFlow? GetHybridFlowById(Mule4Object mule, AnypointEnvironment environment, int applicationId, int flowId) =>
        GetHybridFlows(mule, environment, applicationId).FirstOrDefault(f => f.Id == flowId);

    /// <summary>
    /// Message count, errors and response times of the application over the last hour; null when
    /// there is no runtime or the monitoring query does not answer.
    /// </summary>
    public HybridMonitoringPerformance GetApplicationPerformance(int applicationId, Mule4Object mule, AnypointEnvironment environment)
    {
        // A missing source returns null before any request is made.
        if (mule is null)
        {
            return null!;
        }

        // The window is the last hour in Unix milliseconds: with to = 5,000,000 the query runs
        // from 1,400,000 to 5,000,000.
        var to = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // Goes to the monitoring base URI that Hybrid sets, not to the hybrid API path.
        var response = GetHybridConnectionManager(mule, environment.EnvironmentId!, environment.Environment!)
            .GetMonitoringRequest($"applications?appIds={applicationId}&from={to - 3600000}&to={to}");
        if (response.Exception is not null)
        {
            // Failures here are only warnings and give null, unlike the hybrid reads, which throw.
            logger.LogWarning(response.Exception, "No monitoring data for the hybrid application {ApplicationId}", applicationId);
            return null!;
        }

        return JsonConvert.DeserializeObject<HybridMonitoringPerformance>(response.Body)!;
    }

    /// <summary>
    /// The body is {"desiredStatus":"STARTED"} or {"desiredStatus":"STOPPED"}; the raw ApiResponse
    /// goes back for the caller to judge.
    /// </summary>
    public ApiResponse HybridStartStopApplication(int applicationId, Mule4Object mule, AnypointEnvironment environment, bool startApplication) =>
        PatchHybrid(mule, environment, $"applications/{applicationId}", new { desiredStatus = startApplication ? "STARTED" : "STOPPED" });

    public ApiResponse StartFlow(int applicationId, int flowId, Mule4Object mule, AnypointEnvironment environment) =>
        PatchHybrid(mule, environment, $"applications/{applicationId}/flows/{flowId}", new { desiredStatus = "STARTED" });

    public ApiResponse StopFlow(int applicationId, int flowId, Mule4Object mule, AnypointEnvironment environment) =>
        PatchHybrid(mule, environment, $"applications/{applicationId}/flows/{flowId}", new { desiredStatus = "STOPPED" });

    public ApiResponse RestartServer(int serverId, Mule4Object mule, AnypointEnvironment environment)
    {
        logger.LogInformation("Restart the hybrid server {ServerId}", serverId);
        // The POST has an empty body, and the response is returned unchecked.
        return GetHybridConnectionManager(mule, environment.EnvironmentId!, environment.Environment!).PostRequest($"servers/{serverId}/restart", string.Empty);
    }

    public ApiResponse StopServer(int serverId, Mule4Object mule, AnypointEnvironment environment)
    {
        logger.LogInformation("Stop the hybrid server {ServerId}", serverId);
        return GetHybridConnectionManager(mule, environment.EnvironmentId!, environment.Environment!).PostRequest($"servers/{serverId}/stop", string.Empty);
    }

    /// <summary>
    /// Gives 0 without a Mule4Object; otherwise the id is looked up by the source's Name and the
    /// resource name.
    /// </summary>
    public int GetMuleServerId(string resourceName, Mule4Object muleObject) =>
        muleObject is null ? 0 : runtimeState.GetResourceId(muleObject.Name!, resourceName);

    public int GetMuleFlowId(string resourceName, Mule4Object muleObject) =>
        muleObject is null ? 0 : runtimeState.GetResourceId(muleObject.Name!, resourceName);

    /// <summary>
    /// Builds the hybrid API manager with the source's own connected-apps flag.
    /// </summary>
    public HybridConnectionManager GetHybridConnectionManager(Mule4Object mule, string eId, string eName) =>
        Hybrid(mule.UserName, mule.Password, mule.OrganizationId, eId, eName, mule.IsEUPanel, mule.UseConnectedAppsAuth, "hybrid/api/v1/", mule);

    private T? ReadHybrid<T>(Mule4Object mule, AnypointEnvironment environment, string path)
    {
        if (mule is null)
        {
            return default;
        }

        var response = GetHybridConnectionManager(mule, environment.EnvironmentId!, environment.Environment!).GetRequest(path);
        ThrowOnError(response, "hybrid", path);
        // Returns only the wrapper's data member, which is null when the answer has none.
        return JsonConvert.DeserializeObject<HybridsResponse<T>>(response.Body)!.Data;
    }

    private ApiResponse PatchHybrid(Mule4Object mule, AnypointEnvironment environment, string path, object body)
    {
        logger.LogInformation("PATCH hybrid {Path}", path);
        // Newtonsoft keeps the anonymous object's lower-case member names, so the JSON key is
        // desiredStatus.
        return GetHybridConnectionManager(mule, environment.EnvironmentId!, environment.Environment!).PatchRequest(path, JsonConvert.SerializeObject(body));
    }

    #endregion

    #region CloudHub 1.0 and 2.0

    public Task<List<CloudHubsApplication>> GetCloudhubApplicationsAsync(string userName, string password, string organizationId, string environmentId, string environment, bool isEuPanel, bool useConnectedApps)
    {
        // No Mule4Object is passed, so this manager gets no proxy settings.
        var response = CloudHub(userName, password, organizationId, environmentId, environment, isEuPanel, useConnectedApps, null).GetRequest("applications");
        ThrowOnError(response, "CloudHub", "applications");
        // The work is done synchronously, and the returned Task is already complete.
        return Task.FromResult(JsonConvert.DeserializeObject<List<CloudHubsApplication>>(response.Body) ?? []);
    }

    public Task<List<CloudHubsApplication>> GetCloudHub2ApplicationsAsync(string clientId, string clientSecret, string organizationId, string environmentId, bool isEuPanel)
    {
        // ApplicationManager forces connected-app sign-in, so the two credentials act as client id
        // and secret.
        var response = ApplicationManager(clientId, clientSecret, organizationId, environmentId, isEuPanel, null).GetRequest("deployments");
        ThrowOnError(response, "CloudHub 2.0", "deployments");
        // A missing or non-array items member gives an empty list; each element must be a JSON
        // object, or the cast throws.
        var deployments = JObject.Parse(response.Body)["items"] as JArray ?? [];
        return Task.FromResult(deployments.Select(d => FromDeployment((JObject)d)).ToList());
    }

    public CloudHubsApplication GetApplicationsByName(string cloudHubApplicationName, Mule4Object mule, AnypointEnvironment environment)
    {
        // Escaping keeps a name with spaces or slashes in one path segment.
        var response = GetCloudHubConnectionManager(mule, environment.EnvironmentId!, environment.Environment!).GetRequest($"applications/{Uri.EscapeDataString(cloudHubApplicationName)}");
        // 404 is checked before ThrowOnError, so an application that does not exist returns null
        // instead of throwing.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null!;
        }

        ThrowOnError(response, "CloudHub", "applications/" + cloudHubApplicationName);
        return JsonConvert.DeserializeObject<CloudHubsApplication>(response.Body)!;
    }

    public CloudHubsApplication GetCloudHub2ApplicationsById(string cloudHubApplicationName, Mule4Object mule, AnypointEnvironment environment)
    {
        // The source's user name and password serve as client id and secret here; the deployment
        // id is not escaped.
        var response = ApplicationManager(mule.UserName!, mule.Password!, mule.OrganizationId!, environment.EnvironmentId!, mule.IsEUPanel, mule).GetRequest($"deployments/{cloudHubApplicationName}");
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null!;
        }

        ThrowOnError(response, "CloudHub 2.0", "deployments/" + cloudHubApplicationName);
        // FromDeployment prefers the application's status over the deployment's own. It leaves
        // LastUpdateTime at 0, the Unix epoch, when lastModifiedDate is absent.
        return FromDeployment(JObject.Parse(response.Body));
    }

    /// <summary>
    /// The latest 100 log records of the CloudHub 1.0 application.
    /// </summary>
    public List<CloudHubLogs> GetApplicationLogs(string applicationName, Mule4Object mule, AnypointEnvironment environment)
    {
        // The limit caps the answer at 100 records.
        var path = $"applications/{Uri.EscapeDataString(applicationName)}/logs?limit=100";
        var response = GetCloudHubConnectionManager(mule, environment.EnvironmentId!, environment.Environment!).GetRequest(path);
        ThrowOnError(response, "CloudHub", path);
        return JsonConvert.DeserializeObject<List<CloudHubLogs>>(response.Body) ?? [];
    }

    public List<CloudHub2LogEntry> GetCloudhub2ApplicationLogs(string applicationId, string specsId, Mule4Object mule, AnypointEnvironment environment)
    {
        // Both ids go in unescaped; specsId is the SpecificationId that FromDeployment reads from
        // desiredVersion.
        var path = $"deployments/{applicationId}/specs/{specsId}/logs";
        var response = ApplicationManager(mule.UserName!, mule.Password!, mule.OrganizationId!, environment.EnvironmentId!, mule.IsEUPanel, mule).GetRequest(path);
        ThrowOnError(response, "CloudHub 2.0", path);
        return JsonConvert.DeserializeObject<List<CloudHub2LogEntry>>(response.Body) ?? [];
    }

    public bool CloudHubStartStopApplication(string applicationName, Mule4Object mule, AnypointEnvironment environment, bool startApplication)
    {
        var status = startApplication ? "start" : "stop";
        logger.LogInformation("CloudHub application {Application}: {Status}", applicationName, status);
        // The body is {"status":"start"} or {"status":"stop"}, posted to the application's status
        // path.
        var response = GetCloudHubConnectionManager(mule, environment.EnvironmentId!, environment.Environment!)
            .PostRequest($"applications/{Uri.EscapeDataString(applicationName)}/status", JsonConvert.SerializeObject(new { status }));
        // Succeeded looks only at the exception, not at the status code.
        return Succeeded(response, "CloudHub " + status + " " + applicationName);
    }

    public bool CloudHub2StartStopApplication(string applicationId, Mule4Object mule, AnypointEnvironment environment, bool startApplication)
    {
        var desiredState = startApplication ? "STARTED" : "STOPPED";
        logger.LogInformation("CloudHub 2.0 deployment {Deployment}: {DesiredState}", applicationId, desiredState);
        // CloudHub 2.0 wants the desired state nested under application:
        // {"application":{"desiredState":"STARTED"}}.
        var response = ApplicationManager(mule.UserName!, mule.Password!, mule.OrganizationId!, environment.EnvironmentId!, mule.IsEUPanel, mule)
            .PatchRequest($"deployments/{applicationId}", JsonConvert.SerializeObject(new { application = new { desiredState } }));
        return Succeeded(response, "CloudHub 2.0 " + desiredState + " " + applicationId);
    }

    /// <summary>
    /// The ! operators only silence nullability warnings; null settings still reach the manager.
    /// </summary>
    public CloudHubConnectionManager GetCloudHubConnectionManager(Mule4Object mule, string eId, string eName) =>
        CloudHub(mule.UserName!, mule.Password!, mule.OrganizationId!, eId, eName, mule.IsEUPanel, mule.UseConnectedAppsAuth, mule);

    /// <summary>
    /// A CloudHub 2.0 deployment as an application: its name, the application's status, the
    /// deployment id and the specification it runs.
    /// </summary>
    private static CloudHubsApplication FromDeployment(JObject deployment) => new()
    {
        Domain = (string?)deployment["name"],
        Status = (string?)deployment["application"]?["status"] ?? (string?)deployment["status"],
        VersionId = (string?)deployment["id"],
        SpecificationId = (string?)deployment["desiredVersion"],
        LastUpdateTime = (long?)deployment["lastModifiedDate"] ?? 0
    };

    #endregion

    /// <summary>
    /// The control plane: Settings:Monitoring:AnypointUri, or Anypoint's own by the EU flag.
    /// </summary>
    private string ControlPlane(bool isEuPanel)
    {
        // Read from live settings on every call, so a changed AnypointUri applies to the next
        // manager built.
        var configured = settings.CurrentValue.Monitoring?.AnypointUri;
        // Blank or whitespace counts as unset. A configured value has all its trailing slashes
        // trimmed and one added back, so the API paths appended later join with a single slash.
        return !string.IsNullOrWhiteSpace(configured)
            ? configured.TrimEnd('/') + "/"
            : isEuPanel ? "https://eu1.anypoint.mulesoft.com/" : "https://anypoint.mulesoft.com/";
    }

    private CloudHubConnectionManager CloudHub(string userName, string password, string organizationId, string environmentId, string environment, bool isEuPanel, bool useConnectedApps, Mule4Object? mule)
    {
        var root = ControlPlane(isEuPanel);
        // AccountsBaseUri is the bare root, and the CloudHub API sits under cloudhub/api/v2/. The
        // proxy settings come from mule and are off when mule is null.
        return new CloudHubConnectionManager(userName, password, organizationId, environmentId, root + "cloudhub/api/v2/", environment, isEuPanel,
            mule?.UseProxy ?? false, mule?.ProxyUri, mule?.ProxyPort, ProxyCredential(mule), useConnectedApps)
        {
            AccountsBaseUri = root
        };
    }

    /// <summary>
    /// Serves both the hybrid API and, through ApplicationManager, CloudHub 2.0; only the API path
    /// differs.
    /// </summary>
    private HybridConnectionManager Hybrid(string? userName, string? password, string? organizationId, string environmentId, string? environment, bool isEuPanel, bool useConnectedApps, string api, Mule4Object? mule)
    {
        var root = ControlPlane(isEuPanel);
        // The monitoring URI uses the same root plus the organization and environment ids, and
        // GetApplicationPerformance queries it.
        return new HybridConnectionManager(userName!, password!, organizationId!, environmentId, root + api, environment, isEuPanel,
            mule?.UseProxy ?? false, mule?.ProxyUri, mule?.ProxyPort, ProxyCredential(mule), useConnectedApps)
        {
            AccountsBaseUri = root,
            _baseMonitoringUri = $"{root}monitoring/query/api/v1/organizations/{organizationId}/environments/{environmentId}/"
        };
    }

    /// <summary>
    /// CloudHub 2.0's Application Manager, which takes connected-app sign-in only.
    /// </summary>
    private HybridConnectionManager ApplicationManager(string clientId, string clientSecret, string organizationId, string environmentId, bool isEuPanel, Mule4Object? mule) =>
        Hybrid(clientId, clientSecret, organizationId, environmentId, null, isEuPanel, true, $"amc/application-manager/api/v2/organizations/{organizationId}/environments/{environmentId}/", mule);

    /// <summary>
    /// Gives no credential unless a proxy user name is set; the password may still be null.
    /// </summary>
    private static ICredentials? ProxyCredential(Mule4Object? mule) =>
        string.IsNullOrEmpty(mule?.ProxyUsername) ? null : new NetworkCredential(mule.ProxyUsername, mule.ProxyPassword);

    private static void ThrowOnError(ApiResponse response, string api, string path)
    {
        if (response.Exception is not null)
        {
            // The message carries the status code and body, and the original exception stays as
            // the inner exception.
            throw new InvalidOperationException($"The Anypoint {api} API answered {(int)response.StatusCode} to {path}: {response.Body}", response.Exception);
        }
    }

    private bool Succeeded(ApiResponse response, string action)
    {
        if (response.Exception is not null)
        {
            // Logs the refusal with the response body and reports false instead of throwing.
            logger.LogError(response.Exception, "{Action} was refused: {Body}", action, response.Body);
            return false;
        }

        // Any response without an exception counts as success, whatever its status code.
        return true;
    }
}
