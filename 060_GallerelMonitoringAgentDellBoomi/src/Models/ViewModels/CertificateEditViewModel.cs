/*
 * Edit form state for a certificate. It has the same identity, expiry, environment, container and
 * threshold fields as the details model, without days-until-expiry or location, and adds an IsNew
 * flag.
 */
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiResult;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.ViewModels
{
    public class CertificateEditViewModel
    {
        public string CertificateName { get; set; }

        public string CertificateId { get; set; }

        public string CertificateType { get; set; }

        public DateTimeOffset ExpirationDate { get; set; }

        public BoomiEnvironment Environment { get; set; }

        public List<string> DeployedContainers { get; set; }

        public int WarningDays { get; set; }

        public int ErrorDays { get; set; }

        public string Description { get; set; }

        public bool IsNew { get; set; }
    }
}
