/*
 * Describes one certificate for display: its identity and type, its expiry date and days until
 * expiry, its location, environment and deployed containers, and its warning and error day
 * thresholds with a description.
 */
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiResult;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.ViewModels
{
    public class CertificateDetailsViewModel
    {
        public string CertificateName { get; set; }

        public string CertificateId { get; set; }

        public string CertificateType { get; set; }

        public DateTimeOffset ExpirationDate { get; set; }

        /// <summary>
        /// Set by the caller; nothing here derives it from ExpirationDate.
        /// </summary>
        public int DaysUntilExpiration { get; set; }

        public string Location { get; set; }

        public BoomiEnvironment Environment { get; set; }

        public List<string> DeployedContainers { get; set; }

        public int WarningDays { get; set; }

        public int ErrorDays { get; set; }

        public string Description { get; set; }
    }
}
