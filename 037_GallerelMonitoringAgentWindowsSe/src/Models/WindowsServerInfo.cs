/*
 * Plain data holder for a server's version, product name, install date and uptime, all kept as
 * strings. Only code in this assembly can set Uptime.
 */
using LazyCache;
using Newtonsoft.Json;
using Gallerel.MonitoringAgent.WindowsServer.Helpers;
using Gallerel.MonitoringAgent.WindowsServer.Models.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models.Query;
using System;
namespace Gallerel.MonitoringAgent.WindowsServer.Models
{
    public class WindowsServerInfo
    {
        public string	Version      { get; set; }
        public string	ProductName  { get; set; }
        public string	InstallDate  { get; set; }
        public string	Uptime       { get; internal set; }
    }
}
