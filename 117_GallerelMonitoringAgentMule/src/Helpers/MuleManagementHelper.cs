/*
 * Wraps the REST management interface of one Mule server for the monitoring agent. The constructor
 * binds an ApiConnectionManager to the server's address, and each instance method sends one GET or
 * POST to a path built from application, endpoint, connector or flow names. GET methods turn the
 * JSON body into model lists with Json.NET. POST methods send an empty body and report success
 * only when the status is 200 OK. Request failures are logged with their exception rather than
 * thrown. Static helpers split "server/application" strings and find configured servers by name,
 * which RestartServer uses to reach a server without an existing helper.
 */
namespace Gallerel.MonitoringAgent.Mule.Helpers
{
    using Newtonsoft.Json;
    using Gallerel.Libraries.Api;
    using Gallerel.MonitoringAgent.Mule.Models;
    using Gallerel.MonitoringAgent.Mule.Models.Data;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Net;

    public class MuleManagementHelper
    {
        /// <summary>
        /// One logger is shared by all instances and by the static methods, and its name tags every
        /// message from this helper.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger("Gallerel Monitoring Agent - Mule (ManagementHelper)");

        /// <summary>
        /// Prefixed to the debug and info messages so that lines from one monitoring pass can be
        /// matched up; it is set once, in the constructor.
        /// </summary>
        private Guid _correlationId;
        private readonly ApiConnectionManager _apiConnectionManager;

        public MuleManagementHelper(System.Guid correlationId, MuleObject mule)
        {
            this._correlationId = correlationId;

            // The manager is created once per helper and every request path below is relative to
            // it, so a helper talks to exactly one server for its whole lifetime.
            _apiConnectionManager = new ApiConnectionManager(mule.Address, "1337");
        }

        public List<MuleApplication> GetApplications()
        {
            log.Debug($"{_correlationId} GetApplications()");
            var response = _apiConnectionManager.GetRequest("applications");
            // A failed request is only logged; the method does not return early and goes on to
            // deserialize whatever Body the response carries.
            if (response.Exception != null)
            {
                log.Error("There is problem to fetch Applications: '" + response.Exception.Message + "'.", response.Exception);
            }

            // Of the GET methods, only this one logs the raw body before parsing it.
            log.Debug("Body: " + response.Body);

            // Json.NET maps the top-level JSON array onto the list, and by default it ignores JSON
            // properties that have no matching member.
            var deserializedObject = JsonConvert.DeserializeObject<List<MuleApplication>>(response.Body);

            return deserializedObject;
        }

        public List<MuleEndPoint> GetEndPoints(string applicationName)
        {
            log.Debug($"{_correlationId} GetEndPoints()");

            // The path has the shape application/{name}/endpoints; the next two methods use the
            // same pattern with connectors and flows.
            var response = _apiConnectionManager.GetRequest($"application/{applicationName}/endpoints");
            if (response.Exception != null)
            {
                log.Error("There is problem to fetch Endpoints: '" + response.Exception.Message + "'.", response.Exception);
            }

            var deserializedObject = JsonConvert.DeserializeObject<List<MuleEndPoint>>(response.Body);

            return deserializedObject;
        }

        public List<MuleConnector> GetConnectors(string applicationName)
        {
            log.Debug($"{_correlationId} GetConnectors()");

            var response = _apiConnectionManager.GetRequest($"application/{applicationName}/connectors");
            if (response.Exception != null)
            {
                log.Error("There is problem to fetch Connectors: '" + response.Exception.Message + "'.", response.Exception);
            }

            var deserializedObject = JsonConvert.DeserializeObject<List<MuleConnector>>(response.Body);

            return deserializedObject;
        }

        /// <summary>
        /// Unlike its sibling getters this one is internal, so flows can be fetched only from
        /// inside this assembly.
        /// </summary>
        internal List<MuelFlow> GetFlows(string applicationName)
        {
            log.Debug($"{_correlationId} GetFlows()");

            var response = _apiConnectionManager.GetRequest($"application/{applicationName}/flows");
            if (response.Exception != null)
            {
                log.Error("There is problem to fetch Flows: '" + response.Exception.Message + "'.", response.Exception);
            }

            var deserializedObject = JsonConvert.DeserializeObject<List<MuelFlow>>(response.Body);

            return deserializedObject;
        }

        public bool StartApplication(string applicationName)
        {
            log.Info($"{_correlationId} Start Application {applicationName}");

            // Commands are POSTs with an empty string body; the action is carried entirely by the
            // path.
            var response = _apiConnectionManager.PostRequest($"application/{applicationName}/start", "");
            if (response.Exception != null)
            {
                log.Error("There is problem to start the Application: '" + applicationName + "'.", response.Exception);
            }

            // Any status other than 200, including other 2xx codes such as 202 or 204, yields
            // false; the exception check above has no effect on the result.
            return response.StatusCode == HttpStatusCode.OK;
        }

        public bool StopApplication(string applicationName)
        {
            log.Info($"{_correlationId} Stop Application {applicationName}");

            var response = _apiConnectionManager.PostRequest($"application/{applicationName}/stop", "");
            if (response.Exception != null)
            {
                log.Error("There is problem to stop the Application: '" + applicationName + "'.", response.Exception);
            }

            return response.StatusCode == HttpStatusCode.OK;
        }

        public bool ConnectEndPoint(string applicationName, string endPointName)
        {
            log.Info($"{_correlationId} Connect Endpoint {applicationName}");

            // Example: application "orders" and endpoint "http-in" give the path
            // "application/orders/endpoint/http-in/connect".
            var response = _apiConnectionManager.PostRequest($"application/{applicationName}/endpoint/{endPointName}/connect", "");
            if (response.Exception != null)
            {
                log.Error("There is problem to connect: '" + applicationName + "', endpoint: '" + endPointName + "'.", response.Exception);
            }

            return response.StatusCode == HttpStatusCode.OK;
        }

        public bool DisconnectEndPoint(string applicationName, string endPointName)
        {
            log.Info($"{_correlationId} Disconnect Endpoint {applicationName}");

            var response = _apiConnectionManager.PostRequest($"application/{applicationName}/endpoint/{endPointName}/disconnect", "");
            if (response.Exception != null)
            {
                log.Error("There is problem to disconnect: '" + applicationName + "', endpoint: '" + endPointName + "'.", response.Exception);
            }

            return response.StatusCode == HttpStatusCode.OK;
        }

        public bool StartConnector(string applicationName, string connectorName)
        {
            log.Info($"{_correlationId} Start Connector {applicationName}");

            var response = _apiConnectionManager.PostRequest($"application/{applicationName}/connector/{connectorName}/start", "");
            if (response.Exception != null)
            {
                log.Error("There is problem to start the connector: '" + applicationName + "', connector: '" + connectorName + "'.", response.Exception);
            }

            return response.StatusCode == HttpStatusCode.OK;
        }

        public bool StopConnector(string applicationName, string connectorName)
        {
            log.Info($"{_correlationId} Stop Connector {applicationName}");

            var response = _apiConnectionManager.PostRequest($"application/{applicationName}/connector/{connectorName}/stop", "");
            if (response.Exception != null)
            {
                log.Error("There is problem to stop the connector: '" + applicationName + "', connector: '" + connectorName + "'.", response.Exception);
            }

            return response.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// The flow name comes first and the application name second, unlike the other methods;
        /// swapping the two arguments builds a path for the wrong resource.
        /// </summary>
        public bool ClearFlowStatistics(string flowName, string applicationName)
        {
            log.Info($"{_correlationId} Stop Connector {applicationName}");

            var response = _apiConnectionManager.PostRequest($"application/{applicationName}/flow/{flowName}/clearStatistics", "");
            if (response.Exception != null)
            {
                log.Error("There is problem to clear the flow statistics: '" + applicationName + "', flowName: '" + flowName + "'.", response.Exception);
            }

            return response.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Returns the trimmed part after the first "/": "srv1 / orders" gives "orders", and
        /// "a/b/c" gives "b/c". Without a slash the input comes back unchanged and untrimmed, and
        /// null stays null.
        /// </summary>
        internal static string GetApplicatioName(string application)
        {
            string appName = application;
            if (application != null)
            {
                int idx = application.IndexOf("/");
                if (idx != -1)
                {
                    appName = application.Substring(idx + 1).Trim();
                }
            }
            return appName;
        }

        /// <summary>
        /// Counterpart of GetApplicatioName that returns the trimmed part before the first "/", so
        /// "srv1 / orders" gives "srv1". Without a slash the whole input is returned, so a bare
        /// name is treated as a server name; null returns null.
        /// </summary>
        internal static string GetServerName(string application)
        {
            string serverName = application;
            if (application != null)
            {
                int idx = application.IndexOf("/");
                if (idx != -1)
                {
                    serverName = application.Substring(0, idx).Trim();
                }
            }

            return serverName;
        }

        /// <summary>
        /// Asks the agent application of the named Mule 3.x server to restart its runtime; false
        /// when no configured server has that name or the agent does not answer 200.
        /// </summary>
        public static bool RestartServer(string serverName, ExtendedServiceSettings settings)
        {
            // Looks up the server in the settings by its exact name; null means no server is
            // configured under that name.
            var mule = GetMuleInstance(serverName, settings);
            if (mule == null)
            {
                log.Error($"No Mule server is configured with the name '{serverName}'.");
                return false;
            }

            log.Info($"Restart server {serverName}");
            // A throwaway helper with a fresh correlation id is built only to reach its connection
            // manager; the static method can read that private field because it belongs to the
            // same class.
            var response = new MuleManagementHelper(Guid.NewGuid(), mule)._apiConnectionManager.PostRequest("server/restart", "");
            if (response.Exception != null)
            {
                log.Error("There is problem to restart the server: '" + serverName + "'.", response.Exception);
            }

            return response.StatusCode == HttpStatusCode.OK;
        }

        private static MuleObject GetMuleInstanceFromApplication(string application, ExtendedServiceSettings settings)
        {
            // Takes the server part of a "server/application" string and finds the configured
            // server by it; a string without "/" is used whole as the server name.
            return GetMuleInstance(GetServerName(application), settings);
        }

        private static MuleObject GetMuleInstance(string serverName, ExtendedServiceSettings settings)
        {
            // List.Find returns the first server whose Name matches by case-sensitive ordinal
            // equality, or null when none matches.
            return settings.Mules.Find(n => n.Name == serverName);
        }
    }
}
