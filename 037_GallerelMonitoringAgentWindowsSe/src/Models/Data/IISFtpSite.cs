/*
 * Carries an FTP site's name and a state for reporting; the caller supplies the state instead of
 * it being read from the site.
 */
using log4net;
using Microsoft.Web.Administration;
using Gallerel.MonitoringAgent.WindowsServer.IIS;
using System;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data
{
    public class IISFtpSite : BaseUsage
    {
        public IISFtpSite()
        {

        }

        public IISFtpSite(Site ftpSite, ILog log, String address, IISResourceState ftpSiteState)
        {
            // A failure reading the name is logged with the server address, not thrown, which
            // leaves Name null and State at its enum default.
            try
            {
                this.Name = ftpSite.Name;
                this.State = ftpSiteState;
            }
            catch (Exception ex)
            {
                log.Warn("Failed to get site name for IIS - FtpSite on server: " + address, ex);
            }
        }

        public String Name { get; set; }

        public IISResourceState State { get; set; }
    }
}
