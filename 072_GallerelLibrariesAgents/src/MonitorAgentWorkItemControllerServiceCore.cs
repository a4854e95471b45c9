/*
 * Adds monitor-agent web hosting to WorkItemControllerServiceCore, repeating the checks and the
 * StartWebServiceHost sequence of MonitorAgentHostServiceBase. The sequence shuts down any earlier
 * host, builds a new one for the service type, attaches JSON formatting to each web-encoded
 * endpoint, records one ApiConnection per endpoint, writes the README files, then opens the host
 * if asked. Unlike that class, it logs each endpoint twice, once with the machine name in place of
 * localhost and once with the raw address, and it defines no stop handling of its own.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Contracts.Formatters;
using Gallerel.Libraries.Contracts.Helpers;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Core;
using Gallerel.Libraries.Service.Validate;

namespace Gallerel.Libraries.Agents
{
    public abstract class MonitorAgentWorkItemControllerServiceCore : WorkItemControllerServiceCore
    {
        /// <summary>
        /// Public, so code outside the class can reach the host, for example to open it after
        /// StartWebServiceHost ran with openWebServiceHost set to false.
        /// </summary>
        public WebServiceHost _webServiceHost;
        protected ApiConnection _apiConnection;
        protected List<ApiConnection> _apiConnections;

        /// <summary>
        /// settings is passed by ref to the base constructor, and the log line reads ServiceName
        /// from it only after the base constructor has run.
        /// </summary>
        public MonitorAgentWorkItemControllerServiceCore(Type serviceType, ref IServiceSettings settings)
            : base(serviceType, ref settings)
        {
            _apiConnections = new List<ApiConnection>();
            // Only this connection's key is reused; it is copied into each endpoint's
            // ApiConnection.
            _apiConnection = new ApiConnection("URI=test;X-ApiKey=00000000-0000-0000-0000-000000000000");

            LogInformation($"Monitor Agent version '{_version}' started. Service Name: {settings.ServiceName}.");
        }

        protected void VerifyEnvironment()
        {
            // Whitespace-only counts as unset, and in either case startup continues.
            if (!string.IsNullOrWhiteSpace(_settings.Environment))
            {
                LogInformation($"Checking environment: ({_settings.Environment}) OK!");
            }
            else
            {
                LogWarning($"Checking environment: WARNING environment '{_settings.Environment}' is not set!");
            }
        }

        protected void VerifyIfSettingsFileExists(string appSettingsKeyName)
        {
            SettingsFileValidate.VerifyIfSettingsFileExists(appSettingsKeyName);
            LogInformation(
                $"Checking that settings file exist: ({System.Configuration.ConfigurationManager.AppSettings[appSettingsKeyName]}) OK!");
        }

        void WriteSourceInformation()
        {
            Helpers.SourceInformationHelper.WriteSourceInformation(_settings, _version, _apiConnections);
        }

        protected void StartWebServiceHost(Type serviceType, IBaseContract serviceApi, bool openWebServiceHost = true)
        {
            if (_webServiceHost != null)
            {
                Log("Closing Host that is expected to be closed.", LogLevel.WARNING);
                // A faulted host is aborted because Close would throw on it; any other host is
                // closed normally.
                if (_webServiceHost.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    _webServiceHost.Abort();
                }
                else
                {
                    _webServiceHost.Close();
                }
            }

            Log("Create new Host");
            _webServiceHost = new WebServiceHost(serviceType);
            // The behavior's lambda returns the same serviceApi instance every time.
            _webServiceHost.Description.Behaviors.Add(new ServiceApiBehavior(() => serviceApi));

            Log("Set behavior and content type mapper for endpoints.");
            IEndpointBehavior behavior = new NewtonsoftJsonBehavior
                                         {
                                             DefaultOutgoingRequestFormat = WebMessageFormat.Json,
                                             DefaultOutgoingResponseFormat = WebMessageFormat.Json
                                         };

            WebContentTypeMapper mapper = new NewtonsoftJsonContentTypeMapper();

            _apiConnections.Clear();
            foreach (System.ServiceModel.Description.ServiceEndpoint endpoint in _webServiceHost.Description.Endpoints)
            {
                // Endpoints without web message encoding are skipped and are not listed in the
                // README files.
                if (endpoint.Binding != null && endpoint.Binding.CreateBindingElements().Find<WebMessageEncodingBindingElement>() != null)
                {
                    // Only the '/localhost:' form is rewritten, so an address naming another host,
                    // or naming localhost without a port, is kept as it is.
                    ApiConnection apiConnection = new ApiConnection(endpoint.Address.ToString().Replace("/localhost:", "/" + Environment.MachineName + ":"), _apiConnection.XApiKey);

                    LogInformation("Service URL: " + endpoint.Address.ToString().Replace("/localhost:", "/" + Environment.MachineName + ":"));

                    // The raw address is logged as well and still shows localhost.
                    Log($"Endpoint address: {endpoint.Address}");
                    // Types are compared exactly, so a subclass of either binding does not get
                    // this mapper.
                    if (endpoint.Binding.GetType() == typeof(System.ServiceModel.WebHttpBinding))
                    {
                        ((System.ServiceModel.WebHttpBinding)endpoint.Binding).ContentTypeMapper = mapper;
                    }
                    else if (endpoint.Binding.GetType() == typeof(Microsoft.ServiceBus.WebHttpRelayBinding))
                    {
                        ((Microsoft.ServiceBus.WebHttpRelayBinding)endpoint.Binding).ContentTypeMapper = mapper;
                    }

                    endpoint.Behaviors.Add(behavior);
                    // The list is cleared before the endpoints are added, so the README files list
                    // each endpoint once.
                    _apiConnections.Add(apiConnection);
                }
            }

            // The README files are written before Open, so they exist even if the host is never
            // opened or Open throws.
            WriteSourceInformation();

            // Logs only whether the key text is non-empty, never the key itself.
            Log($"Connection is secured with an X-ApiKey : {_apiConnection.XApiKey.ToString().Length > 0}");

            Log("Opening host for connections...");

            // With false the host stays unopened, yet 'Host started' is still logged.
            if (openWebServiceHost)
            {
                _webServiceHost.Open();
            }

            Log("Host started");
        }
    }
}
