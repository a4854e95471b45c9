/*
 * Provides abstract Windows service bases that log through the Log4Net logger they inherit from.
 * They also record the file version of the assembly declaring the given service type and the
 * current Windows account name, and read connection strings and WCF endpoint addresses from the
 * executable's configuration. The settings reference goes to the logger base first and is then
 * stored here, so both work on the same object. A second base adds a field holding
 * WorkItemController.Instance.
 */
using Gallerel.Libraries.Service.Loggers;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel.Configuration;
using System.ServiceProcess;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems;
using Log = Gallerel.Libraries.Service.Loggers.Log4NetLogger;
using Gallerel.Libraries.Service.Validate;

namespace Gallerel.Libraries.Service.Core
{
    /// <summary>
    /// Basic Windows Service Core Base class
    /// </summary>
    public abstract class ServiceCore : Log
    {
        private static readonly log4net.ILog _log = null;
        public readonly string _version;
        public readonly string _currentUser;
        public IServiceSettings _settings;

        public ServiceCore(Type serviceType, ref IServiceSettings settings) : base(ref settings)
        {
            // Assembly.GetAssembly returns the assembly that declares serviceType, so the version
            // is that of the concrete service rather than of this library.
            string fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(serviceType).Location).FileVersion;
            this._currentUser = WindowsIdentity.GetCurrent().Name;
            this._version = fileVersion;
            this._settings = settings;
        }

        public string GetAndVerifyConnectionString(string name)
        {
            return SettingsFileValidate.GetAndVerifyConnectionString(name);
        }

        public string GetEndPointAddressByName(string name)
        {
            // Opens the running executable's own configuration file at application level, not per
            // user, on every call.
            ServiceModelSectionGroup serviceGroup = ServiceModelSectionGroup.GetSectionGroup(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None));

            string endpointAddress = null;
            foreach (ServiceElement service in serviceGroup.Services.Services)
            {
                foreach (ServiceEndpointElement endpoint in service.Endpoints)
                {
                    if (endpoint.Name == name)
                    {
                        endpointAddress = endpoint.Address.ToString().Replace("http://localhost:", "http://" + Environment.MachineName + ":");
                        break;
                    }
                }
            }

            // Null when no endpoint has the given name.
            return endpointAddress;
        }
    }

    public abstract class WorkItemControllerServiceCore : ServiceCore
    {
        public WorkItemController workItemController = WorkItemController.Instance;

        public WorkItemControllerServiceCore(Type serviceType, ref IServiceSettings settings) : base(serviceType, ref settings)
        {
        }
    }
}
