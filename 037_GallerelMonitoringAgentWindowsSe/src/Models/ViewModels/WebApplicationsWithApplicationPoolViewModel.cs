/*
 * Pairs each IIS web application with its application pool by name and lists the pairs sorted by
 * application name for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Query;
using IISApplicationPool = Gallerel.MonitoringAgent.WindowsServer.Models.Query.IISApplicationPool;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.ViewModels
{
    public class WebApplicationsWithApplicationPoolViewModel
    {
        private List<WebApplicationsWithApplicationPoolInfo> _applications;

        public WebApplicationsWithApplicationPoolViewModel(bool applicationPoolsupported, List<IISWebApplication> applications, List<IISApplicationPool> applicationPools)
        {
            _applications = new List<WebApplicationsWithApplicationPoolInfo>();

            foreach (var app in applications)
            {
                // The match is exact and case-sensitive on the name, and the first pool wins when
                // names repeat; with no match, the pool name, status and icon stay null.
                var applicationPool = applicationPools.FirstOrDefault(a => a.Name == app.ApplicationPoolName);

                this._applications.Add(new WebApplicationsWithApplicationPoolInfo() { Name = app.Name, ApplicationPoolName = applicationPool?.Name, Status = applicationPool?.StateDescription, StatusIcon = applicationPool?.StateIcon, ApplicationPoolsupported = applicationPoolsupported });
            }

            // The sort uses string.CompareTo, which is culture-aware; an application with a null
            // Name makes it throw.
            _applications.Sort((a, b) => a.Name.CompareTo(b.Name));
        }

        /// <summary>
        /// Returns the internal list itself, not a copy.
        /// </summary>
        public List<WebApplicationsWithApplicationPoolInfo> Applications => _applications;
    }

    public class WebApplicationsWithApplicationPoolInfo
    {
        public string Name { get; set; }
        public string Status { get; set; }
        public string StatusIcon { get; set; }
        public bool ApplicationPoolsupported { get; set; }

        public string ApplicationPoolName { get; set; }
    }
}
