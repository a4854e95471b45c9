/*
 * Declares the operations the agent can request from Mule runtimes, grouped by the arguments they
 * take. Members that take a plain string MuleAddress report success as a bool or return lists of
 * flows, endpoints, connectors and applications. Members that take a Mule4Object with an
 * AnypointEnvironment return an ApiResponse, a bool or typed models. Two factory methods return
 * connection managers built from a Mule4Object plus an environment id and name. The interface
 * holds no state, and any required order of calls is left to implementations.
 */
using Gallerel.Libraries.CloudHub.Managers;
using Gallerel.Libraries.Api;
using Gallerel.Agent.Mule.Models;
using Gallerel.Agent.Mule.Models.CloudHubs;
using Gallerel.Agent.Mule.Models.Hybrid;
using Gallerel.Agent.Mule.Models.Settings;
using System.Text.Json;

namespace Gallerel.Agent.Mule.Services;

public interface IMuleHelperService
{
  (string applicationName, string serverName) GetApplicationAndServerName(string application);

  bool StartApplication(string applicationName, string MuleAddress);

  bool StopApplication(string applicationName, string MuleAddress);

  bool StartConnector(string applicationName, string connectorName, string MuleAddress);

  bool StopConnector(string applicationName, string connectorName, string MuleAddress);

  bool ConnectEndPoint(string applicationName, string endPointName, string MuleAddress);

  bool DisconnectEndPoint(string applicationName, string endPointName, string MuleAddress);

  bool ClearFlowStatistics(string applicationName, string flowName, string MuleAddress);

  List<MuleFlow> GetFlows(string applicationName, string MuleAddress);

  List<MuleEndPoint> GetEndPoints(string applicationName, string MuleAddress);

  List<MuleConnector> GetConnectors(string applicationName, string MuleAddress);

  List<MuleApplication> GetApplications(string MuleAddress);

  JsonSerializerOptions JsonSerializerOptions();

  /// <summary>
  /// The startApplication flag selects start or stop in one call. The two CloudHub variants below
  /// follow the same pattern, but the hybrid one identifies the application by an int id, CloudHub
  /// by name and CloudHub2 by a string id.
  /// </summary>
  ApiResponse HybridStartStopApplication(int applicationId, Mule4Object mule, AnypointEnvironment environment, bool startApplication);

  bool CloudHubStartStopApplication(string applicationName, Mule4Object mule, AnypointEnvironment environment, bool startApplication);

  bool CloudHub2StartStopApplication(string applicationId, Mule4Object mule, AnypointEnvironment environment, bool startApplication);

  List<HybridsApplication> GetHybridsApplications(Mule4Object mule, AnypointEnvironment environment);

  List<HybridsServer> GetHybridsServers(Mule4Object mule, AnypointEnvironment environment);

  List<HybridsFlow> GetHybridFlows(Mule4Object mule, AnypointEnvironment environment, int applicationId);

  HybridMonitoringPerformance GetApplicationPerformance(int applicationId, Mule4Object mule, AnypointEnvironment environment);

  CloudHubsApplication GetApplicationsByName(string cloudHubApplicationName, Mule4Object mule, AnypointEnvironment environment);

  CloudHubsApplication GetCloudHub2ApplicationsById(string cloudHubApplicationName, Mule4Object mule, AnypointEnvironment environment);

  List<CloudHubLogs> GetApplicationLogs(string applicationName, Mule4Object mule, AnypointEnvironment environment);

  List<CloudHub2LogEntry> GetCloudhub2ApplicationLogs(string applicationId, string specsId, Mule4Object mule, AnypointEnvironment environment);

  /// <summary>
  /// These are the only asynchronous members. Both take credentials, organization and environment
  /// ids and an isEuPanel flag directly instead of a Mule4Object.
  /// </summary>
  Task<List<CloudHubsApplication>> GetCloudhubApplicationsAsync(string userName, string password, string organizationId, string environmentId, string environment, bool isEuPanel, bool useConnectedApps);

  Task<List<CloudHubsApplication>> GetCloudHub2ApplicationsAsync(string clientId, string clientSecret, string organizationId, string environmentId, bool isEuPanel);

  CloudHubConnectionManager GetCloudHubConnectionManager(Mule4Object mule, string eId, string eName);

  HybridConnectionManager GetHybridConnectionManager(Mule4Object mule, string eId, string eName);

  ApiResponse StopServer(int serverId, Mule4Object mule, AnypointEnvironment environment);

  ApiResponse RestartServer(int serverId, Mule4Object mule, AnypointEnvironment environment);

  ApiResponse StartFlow(int applicationId, int flowId, Mule4Object mule, AnypointEnvironment environment);

  ApiResponse StopFlow(int applicationId, int flowId, Mule4Object mule, AnypointEnvironment environment);

  /// <summary>
  /// Both lookups map a resource name to an int id, matching the int serverId and flowId taken by
  /// StopServer, RestartServer, StartFlow and StopFlow.
  /// </summary>
  int GetMuleServerId(string resourceName, Mule4Object muleObject);

  int GetMuleFlowId(string resourceName, Mule4Object muleObject);

  /// <summary>
  /// This is the only lookup with a nullable return type, so callers must handle the case where no
  /// flow is returned.
  /// </summary>
  HybridsFlow? GetHybridFlowById(Mule4Object mule, AnypointEnvironment environment, int applicationId, int flowId);
}
