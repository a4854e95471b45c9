/*
 * Captures an IIS website's name and its state, read from the site, for reporting.
 */
using log4net;
using Microsoft.Web.Administration;
using Gallerel.MonitoringAgent.WindowsServer.IIS;
using System;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data
{
    public class IISWebSite : BaseUsage
    {
        public IISWebSite()
        {
                 
        }

        public IISWebSite(Site webSite, ILog log, String address)
        {
            this.Name = webSite.Name;

            // Only reading the state is guarded. A failure marks the site Unavailable and logs it,
            // while an exception from reading Name reaches the caller.
            try
            {
                this.State = (IISResourceState)webSite.State;
            }
            catch (Exception ex)
            {
                this.State = IISResourceState.Unavailable;
                log.Warn("Failed to get State for IIS - Webiste: " + Name + " on server: " + address, ex);
            }
        }

        public String Name { get; set; }

        /// <summary>
        /// Neither constructor sets this, so callers must assign it.
        /// </summary>
        public String AppPoolId { get; set; }

        public IISResourceState State { get; set; }
    }
}
