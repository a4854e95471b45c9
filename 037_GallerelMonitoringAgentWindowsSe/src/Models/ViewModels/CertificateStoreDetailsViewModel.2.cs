/*
 * Pairs a list of expired certificates for display with pagination data for moving between pages.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.ViewModels;
public class CertificateStoreDetailsViewModel
{
    public List<Data.Certificate> ExpiredCertificates { get; set; }

    public PaginationViewModel Pagination { get; set; }

}
