/*
 * Wraps a hybrid connection manager and maps resources to Runtime Manager calls. Reads unwrap the
 * API's data envelope through HybridsResponse<T>, and the list reads fall back to an empty list.
 * Application and flow changes are PATCH requests with a desiredStatus of STARTED or STOPPED.
 * Server restart and stop are POST requests with an empty body. The performance query goes to the
 * monitoring address, which AnypointConnections may point at a custom control plane, and it yields
 * null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.CloudHub.Managers;
using Gallerel.MonitoringAgent.Mule.Models.Data.Hybrid;
using Gallerel.MonitoringAgent.Mule.Models.Data.Hybrid.Applications;
using Gallerel.MonitoringAgent.Mule.Models.Data.Hybrid.Servers;
using Gallerel.MonitoringAgent.Mule.Models.Settings;
using log4net;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.Mule.Helpers
{
    /// <summary>
    /// Runtime Manager's hybrid API for one organization and environment: applications deployed
    /// to registered servers, their flows, the servers, and the monitoring query for an
    /// application. A failed read throws, so the worker item marks the environment unavailable; an
    /// action returns the API's answer.
    /// </summary>
    public class HybridsManagementHelper
    {
        private static readonly ILog log = LogManager.GetLogger("Gallerel Monitoring Agent - Mule (HybridsManagementHelper)");

        private readonly Guid _correlationId;
        private readonly HybridConnectionManager _connection;

        public HybridsManagementHelper(Guid correlationId, Mule4Object mule, AnypointEnvironment environment)
        {
            // Stops before any connection is built when the resource's organization or environment
            // is not configured.
            if (mule == null || environment == null)
            {
                throw new ArgumentException("No configured Mule 4.x environment matches the resource.");
            }

            _correlationId = correlationId;
            _connection = AnypointConnections.Hybrid(mule, environment);
        }

        /// <summary>
        /// The target server of a hybrid resource named "mule/environment/server/..."; the name
        /// itself when it has fewer parts.
        /// </summary>
        public static string GetServerName(string resourceName)
        {
            // A null name is split as empty. For example, "m/prod/srv1/app" gives "srv1", while
            // "m/prod" comes back unchanged and null comes back as null.
            var parts = (resourceName ?? "").Split('/');
            return parts.Length > 2 ? parts[2] : resourceName;
        }

        public List<HybridsApplication> GetApplications()
        {
            // A null or absent data member becomes an empty list.
            return Read<List<HybridsApplication>>("applications") ?? new List<HybridsApplication>();
        }

        public List<HybridsFlow> GetFlows(int applicationId)
        {
            return Read<List<HybridsFlow>>($"applications/{applicationId}/flows") ?? new List<HybridsFlow>();
        }

        public HybridsFlow GetFlowById(int applicationId, int flowId)
        {
            // Lists every flow of the application and searches it locally by id. A missing flow
            // throws, which differs from the CloudHub lookup by name that returns null.
            return GetFlows(applicationId).FirstOrDefault(f => f.Id == flowId)
                   ?? throw new Exception($"The flow {flowId} is not in the application {applicationId}.");
        }

        public List<HybridsServer> GetServers()
        {
            return Read<List<HybridsServer>>("servers") ?? new List<HybridsServer>();
        }

        /// <summary>
        /// Message count, errors and response times of the application over the last hour; null
        /// when the monitoring query does not answer.
        /// </summary>
        public HybridMonitoringPerformance GetApplicationPerformance(int applicationId)
        {
            // The window is the hour before now, in Unix milliseconds. With to = 1700003600000,
            // from is 1700000000000, because 3600000 ms is 60 minutes.
            var to = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var response = _connection.GetMonitoringRequest($"applications?appIds={applicationId}&from={to - 3600000}&to={to}");
            // A failed query logs a warning and returns null, so an application view can still be
            // built without metrics.
            if (response.Exception != null)
            {
                log.Warn($"{_correlationId} No monitoring data for application {applicationId}: {response.StatusCode} {response.Body}", response.Exception);
                return null;
            }

            // This answer is not wrapped in data, unlike the answers Read handles, so it
            // deserializes straight into HybridMonitoringPerformance.
            return JsonConvert.DeserializeObject<HybridMonitoringPerformance>(response.Body);
        }

        public ApiResponse StartApplication(int applicationId)
        {
            // The same Patch path with "/flows/{id}" added targets one flow instead of the whole
            // application.
            return Patch($"applications/{applicationId}", "STARTED");
        }

        public ApiResponse StopApplication(int applicationId)
        {
            return Patch($"applications/{applicationId}", "STOPPED");
        }

        public ApiResponse StartFlow(int applicationId, int flowId)
        {
            return Patch($"applications/{applicationId}/flows/{flowId}", "STARTED");
        }

        public ApiResponse StopFlow(int applicationId, int flowId)
        {
            return Patch($"applications/{applicationId}/flows/{flowId}", "STOPPED");
        }

        public ApiResponse RestartServer(int serverId)
        {
            log.Info($"{_correlationId} Restart server {serverId}");
            // Server actions return the response unchecked and log no failure, whereas the
            // application actions go through Patch.
            return _connection.PostRequest($"servers/{serverId}/restart", "");
        }

        public ApiResponse StopServer(int serverId)
        {
            log.Info($"{_correlationId} Stop server {serverId}");
            return _connection.PostRequest($"servers/{serverId}/stop", "");
        }

        private ApiResponse Patch(string path, string desiredStatus)
        {
            log.Info($"{_correlationId} {path} desired status {desiredStatus}");
            // The body is {"desiredStatus":"STARTED"} or {"desiredStatus":"STOPPED"}; the member
            // name becomes the JSON key.
            return _connection.PatchRequest(path, JsonConvert.SerializeObject(new { desiredStatus }));
        }

        private T Read<T>(string path)
        {
            log.Debug($"{_correlationId} GET {path}");
            var response = _connection.GetRequest(path);
            if (response.Exception != null)
            {
                throw new Exception($"Anypoint hybrid API '{path}' answered {(int)response.StatusCode} {response.Body}", response.Exception);
            }

            // Only the data member of the envelope is returned to the caller.
            return JsonConvert.DeserializeObject<HybridsResponse<T>>(response.Body).Data;
        }
    }
}
