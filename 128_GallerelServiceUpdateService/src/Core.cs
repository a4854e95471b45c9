/*
 * Hosts a service API over WCF web endpoints and then announces those endpoints on the network.
 * The constructor logs the version, builds a ServiceApi and hands it to StartWebServiceHost. That
 * method wires JSON handling into every web-encoded endpoint and opens the host. Only after the
 * host is open does it start a beacon whose payload lists each of those endpoints' addresses.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Common.Network.AutoDiscovery;
using Gallerel.Libraries.Contracts.Formatters;
using Gallerel.Libraries.Contracts.Helpers;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Gallerel.Libraries.Models.Update;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Core;
using Microsoft.ServiceBus;
using Newtonsoft.Json;

namespace Gallerel.Service.UpdateService
{
    public class Core : ServiceCore
    {
        protected WebServiceHost _webServiceHost;

        /// <summary>
        /// Holds the API key that is copied into every per-endpoint connection built in
        /// StartWebServiceHost.
        /// </summary>
        protected ApiConnection _apiConnection;

        protected Beacon _beacon;

        /// <summary>
        /// Settings are passed by reference to the base class and then to ServiceApi, so both work
        /// on the same settings variable.
        /// </summary>
        public Core(ref IServiceSettings settings) : base(typeof(Core), ref settings)
        {
            try
            {
                // Create Api Connection
                this._apiConnection = new ApiConnection("URI=test;X-ApiKey=YOUR_API_KEY");

                // initialize
                this.Log("Gallerel Update Service version : " + _version);

                // Construct API, WebHost, ...
                var apiService = new ServiceApi(_version, ref _apiConnection, _currentUser, ref _settings);

                // Build web service host
                this.StartWebServiceHost(typeof(ServiceApi), apiService);
            }
            catch (ConfigurationErrorsException ex)
            {
                // Configuration errors are logged and rethrown without an Application event log
                // entry.
                this.LogError("Failed to start", ex);
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other startup failure is also written to the Windows Application event log
                // under the service name, then rethrown.
                this.LogError("Failed to start", ex);

                // write to app event log, if not already done
                using (var log = new EventLog("Application") { Source = this._settings.ServiceName })
                    log.WriteEntry(ex.ToString(), EventLogEntryType.Error);

                throw ex;
            }
        }

        /// <summary>
        /// An already open host is closed and replaced, so calling this again rebuilds the host
        /// rather than adding a second one.
        /// </summary>
        protected void StartWebServiceHost(Type serviceType, IBaseContract serviceApi)
        {
            // close opened host if any
            if (this._webServiceHost != null)
            {
                this.LogWarning("Closing Web Service Host that expected to be closed");
                this._webServiceHost.Close();
            }

            this.Log("Create new Web Service Host");
            this._webServiceHost = new WebServiceHost(serviceType);

            // Set the api behavior. How is the API constructed?
            this._webServiceHost.Description.Behaviors.Add(new ServiceApiBehavior(() => serviceApi));

            // Set the behaviors and content type mapper
            this.Log("Set behavior and content type mapper for end points");
            var jsonBehavior = new NewtonsoftJsonBehavior
            {
                DefaultOutgoingRequestFormat = WebMessageFormat.Json,
                DefaultOutgoingResponseFormat = WebMessageFormat.Json
            };

            // One behavior instance and one content type mapper are shared by all qualifying
            // endpoints.
            IEndpointBehavior newtonsoftWebBehavior = jsonBehavior;
            WebContentTypeMapper newtonsoftJsonMapper = new NewtonsoftJsonContentTypeMapper();

            var apiConnections = new List<ApiConnection>();

            foreach (var endpoint in this._webServiceHost.Description.Endpoints)
            {
                // Endpoints with no binding, or with a binding that lacks web message encoding,
                // get no JSON setup and are not advertised by the beacon.
                if (endpoint.Binding?.CreateBindingElements().Find<WebMessageEncodingBindingElement>() == null)
                    continue;

                this.Log(string.Format("Endpoint address : {0}", endpoint.Address));

                // Create
                var apiConnection = new ApiConnection(endpoint.Address.ToString().Replace("/localhost:", "/" + Environment.MachineName + ":"), _apiConnection.XApiKey);

                apiConnections.Add(apiConnection);

                // The check is on the exact type, so a subclass of either binding gets the JSON
                // behavior but not the mapper.
                if (endpoint.Binding.GetType() == typeof(WebHttpBinding))
                {
                    ((WebHttpBinding)endpoint.Binding).ContentTypeMapper = newtonsoftJsonMapper;
                }
                else if (endpoint.Binding.GetType() == typeof(WebHttpRelayBinding))
                {
                    ((WebHttpRelayBinding)endpoint.Binding).ContentTypeMapper = newtonsoftJsonMapper;
                }

                endpoint.Behaviors.Add(newtonsoftWebBehavior);
            }

            // start host once all has setup
            this.Log("Opening Web Service Host for connections");
            // Opening comes last because WCF does not apply description and binding changes made
            // after the host is open.
            this._webServiceHost.Open();
            this.Log("Web Service Host started OK!");

            // Start the beacon
            this.Log("Let the world know where we are here, start the beacon...");

            var info = new AutoDiscoveryInformation
            {
                MachineName = Environment.MachineName,
                UtcNow = DateTime.UtcNow,
                Locations = apiConnections.Select(ac => new AutoDiscoveryInformationLocation { Uri = ac.Uri, ConnectionType = (int)ac.ConnectionType })
                    .ToList()
            };

            var rnd = new Random();
            // Random.Next excludes its upper bound, so the beacon port falls in 32021 to 59999.
            _beacon = new Beacon("Gallerel Update", (ushort)rnd.Next(32021, 60000))
            {
                BeaconData = JsonConvert.SerializeObject(info)
            };
            _beacon.Start();

            this.Log("Beacon started OK!");
        }
    }
}
