/*
 * Carries the expired certificates of one store and the paging state for the page that lists them.
 */
using System.Collections.Generic;

using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.ViewModels
{
    public class CertificateStoreDetailsViewModel
    {
        public List<Certificate>? ExpiredCertificates { get; set; }
        public PaginationViewModel? Pagination { get; set; }
    }
}
