/*
 * Wraps a CloudHub connection manager built by AnypointConnections. Reads go through Read, which
 * logs the path and hands the response to Parse. Parse deserializes the JSON body unless the
 * response carries an exception. A lookup by domain treats 404 as absent, and the list reads turn
 * a null result into an empty list. Start and stop post a status body and log any failure with the
 * correlation id.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.CloudHub.Managers;
using Gallerel.MonitoringAgent.Mule.Models.Data.CloudHubs;
using Gallerel.MonitoringAgent.Mule.Models.Settings;
using log4net;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.Mule.Helpers
{
    /// <summary>
    /// The CloudHub API for one organization and environment: its applications (by domain name),
    /// their logs, and starting or stopping them. A failed read throws; an action returns the
    /// API's answer.
    /// </summary>
    public class CloudHubsManagementHelper
    {
        private static readonly ILog log = LogManager.GetLogger("Gallerel Monitoring Agent - Mule (CloudHubsManagementHelper)");

        /// <summary>
        /// Prefixed to every log line, so the entries of one request can be matched up.
        /// </summary>
        private readonly Guid _correlationId;
        private readonly CloudHubConnectionManager _connection;

        public CloudHubsManagementHelper(Guid correlationId, Mule4Object mule, AnypointEnvironment environment)
        {
            // Fails before any connection is built when the resource has no matching organization
            // or environment.
            if (mule == null || environment == null)
            {
                throw new ArgumentException("No configured Mule 4.x environment matches the resource.");
            }

            _correlationId = correlationId;
            _connection = AnypointConnections.CloudHub(mule, environment);
        }

        public List<CloudHubsApplication> GetApplications()
        {
            // A JSON body of null deserializes to null; it becomes an empty list so callers can
            // iterate without checks.
            return Read<List<CloudHubsApplication>>("applications") ?? new List<CloudHubsApplication>();
        }

        /// <summary>
        /// The application with this domain name; null when CloudHub does not know it.
        /// </summary>
        public CloudHubsApplication GetApplicationsByName(string applicationName)
        {
            // The domain is escaped so that a name with reserved characters stays one path
            // segment. The error text further down uses the raw name.
            var response = _connection.GetRequest($"applications/{Uri.EscapeDataString(applicationName)}");
            // A 404 is handled here, before Parse, so an unknown domain gives null and does not
            // reach Parse's error path.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }

            return Parse<CloudHubsApplication>(response, "applications/" + applicationName);
        }

        /// <summary>
        /// The latest 100 log records of the application.
        /// </summary>
        public List<CloudHubLogs> GetApplicationLogs(string applicationName)
        {
            // At most 100 records are asked for through the limit query parameter. Escaping the
            // name keeps it separate from the query part.
            return Read<List<CloudHubLogs>>($"applications/{Uri.EscapeDataString(applicationName)}/logs?limit=100") ?? new List<CloudHubLogs>();
        }

        public ApiResponse StartApplication(string applicationName)
        {
            return SetStatus(applicationName, "start");
        }

        public ApiResponse StopApplication(string applicationName)
        {
            return SetStatus(applicationName, "stop");
        }

        private ApiResponse SetStatus(string applicationName, string status)
        {
            log.Info($"{_correlationId} CloudHub application {applicationName}: {status}");
            // The body is {"status":"start"} or {"status":"stop"}; the anonymous object's member
            // name becomes the JSON key.
            var response = _connection.PostRequest($"applications/{Uri.EscapeDataString(applicationName)}/status", JsonConvert.SerializeObject(new { status }));
            // The failure is logged with the response body but not thrown, so the caller decides
            // from the returned response.
            if (response.Exception != null)
            {
                log.Error($"{_correlationId} Could not {status} the CloudHub application '{applicationName}': {response.Body}", response.Exception);
            }

            return response;
        }

        private T Read<T>(string path)
        {
            log.Debug($"{_correlationId} GET {path}");
            return Parse<T>(_connection.GetRequest(path), path);
        }

        private static T Parse<T>(ApiResponse response, string path)
        {
            // Only Exception is checked. The status is cast to int for the message, so it reads
            // 401 rather than Unauthorized.
            if (response.Exception != null)
            {
                throw new Exception($"CloudHub API '{path}' answered {(int)response.StatusCode} {response.Body}", response.Exception);
            }

            return JsonConvert.DeserializeObject<T>(response.Body);
        }
    }
}
