/*
 * Runs the monitoring agent as a Windows service and exposes the agent service contract, mostly by
 * logging each call and passing it to PluggableWindowsServiceBase. The constructor hands the
 * endpoint, credentials and application id to the base, then sets the service name and control
 * options. Members declared with new hide the base members rather than overriding them, so their
 * logging runs only when called through a MonitorService reference. GetConfiguration is an
 * explicit interface member, reached only through ITCMonitoringAgentService.
 */
using System.ServiceProcess;
using System.ServiceModel;

using Gallerel.Libraries.Agents;
using Gallerel.MonitoringAgent.WindowsServer.Controllers;
using Gallerel.Libraries.Api.Responses;
using Gallerel.MonitoringAgent.WindowsServer.Model.Parameters.VALRITOLognCallAuthorizationFilter;

using VALRITO.Logn.Host;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.MonitoringAgent.WindowsServer
{
    /// <summary>
    /// MonitorService
    /// </summary>
    public partial class MonitorService : PluggableWindowsServiceBase, ITCMonitoringAgentService
    {
        #region Constructor

        /// <summary>
        /// The service name is Vendor.Company plus a fixed suffix. Pause and continue are turned
        /// off, while shutdown handling is turned on.
        /// </summary>
        public MonitorService(EndpointAddress endpointAddress, string userName, string password, long applicationId)
            : base(endpointAddress, userName, password, applicationId)
        {
            log.Info($"Contructor...");

            this.ServiceName = Vendor.Company + " Monitoring Agent for Windows Server";
            log.Info($"Setting Windows Service name to {this.ServiceName}");

            CanPauseAndContinue = false;
            CanShutdown = true;
        }

        #endregion


        #region Overrides

        /// <summary>
        /// Internal, so only code in this assembly reaches this logging wrapper; other callers go
        /// straight to the base Stop.
        /// </summary>
        internal new void Stop()
        {
            log.Debug($"Stop called by base class...");

            base.Stop(); // In PluggableWindowsServiceBase
        }

        #endregion

        public new bool Acknowledge(long endpointId)
        {
            log.Debug($"Acknowledge called with endpointId {endpointId}...");

            return base.Acknowledge(endpointId); // In PluggableWindowsServiceBase
        }

        public new bool Complete(long endpointId)
        {
            log.Debug($"Complete called with endpointId {endpointId}...");

            return base.Complete(endpointId); // In PluggableWindowsServiceBase
        }

        void ITCMonitoringAgentService.GetConfiguration(long endpointId)
        {
            log.Debug($"Calling GetConfiguration with endpointId {endpointId}...");

            base.GetConfiguration(endpointId); // In PluggableWindowsServiceBase
        }

        public new void LoadConfiguration()
        {
            // Unlike the other wrappers, this one writes its debug message only in debug mode.
            if (DebugFlag.DebugMode)
            {
                log.Debug($"Lets call back home through {nameof(PluggableWindowsServiceBase)} and get stuff loaded...");
            }

            base.LoadConfiguration();
        }

        public new ListResponse<BusinessMonitorConfigurationSubscription> ListConfigurations()
        {
            log.Debug($"ListConfigurations called");

            return base.ListConfigurations(); // In PluggableWindowsServiceBase
        }

        #region Services

        public new ListResponse<HostService> ListHostServices()
        {
            log.Debug($"ListHostServices called");

            return base.ListHostServices(); // In PluggableWindowsServiceBase
        }

        public new ServiceResponse StartService(string serviceName)
        {
            log.Debug($"StartService called with {serviceName}");

            return base.StartService(serviceName); // In PluggableWindowsServiceBase
        }

        public new ServiceResponse StopService(string serviceName)
        {
            log.Debug($"StopService called with {serviceName}");

            return base.StopService(serviceName); // In PluggableWindowsServiceBase
        }

        #endregion
    }
}
