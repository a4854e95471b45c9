/*
 * Hosts a monitor agent as a Windows service that exposes WCF web endpoints with JSON formatting.
 * The constructor records the file version of the agent's assembly and the running Windows
 * account. It also sets up the shared logger from the settings and builds a base ApiConnection
 * whose key every published endpoint reuses. OnStart hands control to the derived class's Init,
 * which can call the Verify helpers and StartWebServiceHost. That method rebuilds the host,
 * records one ApiConnection per web-encoded endpoint and writes the README files before opening
 * the host, while OnStop closes the host and clears the field so a later start builds a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.ServiceProcess;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Contracts.Formatters;
using Gallerel.Libraries.Contracts.Helpers;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.Libraries.Service.Validate;

namespace Gallerel.Libraries.Agents.Core
{
    public abstract class MonitorAgentHostServiceBase : ServiceBase
    {
        public enum LogLevel
        {
            DEBUG,
            INFO,
            WARNING,
            ERROR,
            FATAL
        }

        /// <summary>
        /// Static, so each newly built instance replaces the logger that the Log methods of every
        /// instance write through.
        /// </summary>
        static Log4NetLogger _log4NetLogger;
        protected WebServiceHost _webServiceHost;
        /// <summary>
        /// Only its key is used: StartWebServiceHost copies it into each endpoint's ApiConnection,
        /// and this connection itself is never added to _apiConnections.
        /// </summary>
        protected ApiConnection _apiConnection;
        /// <summary>
        /// Rebuilt on each StartWebServiceHost call and handed to the README writer, with one entry
        /// per web-encoded endpoint.
        /// </summary>
        protected List<ApiConnection> _apiConnections;
        protected readonly string _currentUser;
        protected readonly string _version;

        protected IServiceSettings _settings;

        public abstract void Init();

        public MonitorAgentHostServiceBase(string serviceName, Type typeOfMonitorAgent, IServiceSettings settings)
        {
            // The version comes from the assembly that contains typeOfMonitorAgent, not from this
            // base class's assembly, so the log and README show the concrete agent's file version.
            string version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(typeOfMonitorAgent).Location).FileVersion;

            _apiConnections = new List<ApiConnection>();
            _currentUser = WindowsIdentity.GetCurrent().Name;
            _version = version;

            _settings = settings;
            // ServiceName is written into the settings before the logger is built from them, so
            // the logger sees it.
            _settings.ServiceName = serviceName;

            ServiceName = serviceName;
            _log4NetLogger = new Log4NetLogger(
                                               ref _settings,
                                               serviceName);

            _apiConnection = new ApiConnection("URI=test;X-ApiKey=00000000-0000-0000-0000-000000000000");
            LogInformation($"Monitor Agent version : {_version}");
        }

        public void LogInformation(string message, Exception exception = null)
        {
            _log4NetLogger.LogInformation(message, exception);
        }

        public void LogWarning(string message, Exception exception = null)
        {
            _log4NetLogger.LogWarning(message, exception);
        }

        public void LogError(string message, Exception exception = null)
        {
            _log4NetLogger.LogError(message, exception);
        }

        public void LogFatal(string message, Exception exception = null)
        {
            _log4NetLogger.LogFatal(message, exception);
        }

        protected void VerifyEnvironment()
        {
            // A null, empty or whitespace-only Environment only logs a warning, and startup goes
            // on.
            if (!string.IsNullOrWhiteSpace(_settings.Environment))
            {
                LogInformation($"Checking environment: '{_settings.Environment}' - OK!");
            }
            else
            {
                LogWarning($"Checking environment: WARNING environment '{_settings.Environment}' is not set!");
            }
        }

        protected void VerifyIfSettingsFileExists(string appSettingsKeyName)
        {
            // The success line is logged only after the check returns, and it prints the path
            // stored under that AppSettings key.
            SettingsFileValidate.VerifyIfSettingsFileExists(appSettingsKeyName);
            LogInformation(
                           $"Verified that the settings file exists: ({ConfigurationManager.AppSettings[appSettingsKeyName]}) OK!");
        }

        /// <summary>
        /// Reads the whole file named by the SettingsFile key in AppSettings; if that key is
        /// missing, the ToString call throws before any file is opened.
        /// </summary>
        public static string ReadFromSettingsFile()
        {
            string settings;

            using (StreamReader sr = new StreamReader(ConfigurationManager.AppSettings["SettingsFile"].ToString()))
            {
                settings = sr.ReadToEnd();
                sr.Close();
            }

            return settings;
        }

        /// <summary>
        /// Creates or overwrites the file named by the same SettingsFile key with the given text.
        /// </summary>
        public static void WriteToSettingsFile(string settings)
        {
            File.WriteAllText(ConfigurationManager.AppSettings["SettingsFile"].ToString(), settings);
        }

        protected string GetAndVerifyConnectionString(string name)
        {
            string connectionString = SettingsFileValidate.GetAndVerifyConnectionString(name);

            LogInformation($"Verified that connection string with name '{name}' is OK!");

            return connectionString;
        }

        void WriteSourceInformation()
        {
            Helpers.SourceInformationHelper.WriteSourceInformation(_settings, _version, _apiConnections);
        }

        protected void StartWebServiceHost(Type serviceType, IBaseContract serviceApi, bool openWebServiceHost = true)
        {
            // A host left from an earlier start is shut down first: a faulted host is aborted
            // because Close on a faulted communication object throws, and any other host is closed
            // normally.
            if (_webServiceHost != null)
            {
                LogWarning("Closing Web Service Host that expected to be closed");
                if (_webServiceHost.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    _webServiceHost.Abort();
                }
                else
                {
                    _webServiceHost.Close();
                }
            }

            LogInformation("Create new host");
            // The host is built from serviceType alone, so its endpoints come from that service's
            // configuration, and the behavior added next gets a lambda that returns the same
            // serviceApi object every time.
            _webServiceHost = new WebServiceHost(serviceType);
            _webServiceHost.Description.Behaviors.Add(new ServiceApiBehavior(() => serviceApi));

            LogInformation("Set behavior and content type mapper for end points");
            // One behavior instance and one mapper instance are shared by every matching endpoint.
            IEndpointBehavior behavior = new NewtonsoftJsonBehavior
                                         {
                                             DefaultOutgoingRequestFormat = WebMessageFormat.Json,
                                             DefaultOutgoingResponseFormat = WebMessageFormat.Json
                                         };
            WebContentTypeMapper mapper = new NewtonsoftJsonContentTypeMapper();
            // Cleared so a restart does not keep the entries of the previous host.
            _apiConnections.Clear();
            foreach (ServiceEndpoint endpoint in _webServiceHost.Description.Endpoints)
            {
                // Only endpoints whose binding stack contains a WebMessageEncodingBindingElement
                // are configured and published; the others are left untouched.
                if (endpoint.Binding != null && endpoint.Binding.CreateBindingElements().Find<WebMessageEncodingBindingElement>() != null)
                {
                    // Only the '/localhost:' form is rewritten, so '/localhost:8080' becomes
                    // '/MYHOST:8080', while an address naming localhost without a port keeps
                    // localhost.
                    ApiConnection apiConnection = new ApiConnection(endpoint.Address.ToString().Replace("/localhost:", "/" + Environment.MachineName + ":"), _apiConnection.XApiKey);

                    LogInformation("End point address : " + endpoint.Address.ToString().Replace("/localhost:", "/" + Environment.MachineName + ":"));

                    // Types are compared exactly, so a subclass of either binding does not get
                    // this content type mapper.
                    if (endpoint.Binding.GetType() == typeof(System.ServiceModel.WebHttpBinding))
                    {
                        ((System.ServiceModel.WebHttpBinding) endpoint.Binding).ContentTypeMapper = mapper;
                    }
                    else if (endpoint.Binding.GetType() == typeof(Microsoft.ServiceBus.WebHttpRelayBinding))
                    {
                        ((Microsoft.ServiceBus.WebHttpRelayBinding) endpoint.Binding).ContentTypeMapper = mapper;
                    }

                    endpoint.Behaviors.Add(behavior);
                    _apiConnections.Add(apiConnection);
                }
            }

            // The README files are written before Open, so they exist even when openWebServiceHost
            // is false or Open later throws.
            WriteSourceInformation();

            // Logs only whether the key text is non-empty, not the key itself.
            LogInformation($"Connection secured with X-ApiKey : {_apiConnection.XApiKey.ToString().Length > 0}");

            LogInformation("Opening host for connections...");

            // With false the host is built and configured but not listening, and the 'started'
            // line below is still logged.
            if (openWebServiceHost)
            {
                _webServiceHost.Open();
            }

            LogInformation("Host started OK!");
        }

        protected override void OnStart(string[] args)
        {
            // All startup work is left to the derived class's Init, and args is not passed on.
            Init();
        }

        protected override void OnStop()
        {
            try
            {
                // The field is nulled only after Close succeeds; if Close throws, the error is
                // logged and swallowed, and the old host stays in the field for the next
                // StartWebServiceHost call to abort or close.
                if (_webServiceHost != null)
                {
                    _webServiceHost.Close();
                    _webServiceHost = null;
                }
            }
            catch (Exception ex)
            {
                LogError("An error occured while stoping the service", ex);
            }
        }
    }
}
