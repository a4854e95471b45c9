/*
 * Carries a molecule's id, name, header, account, host, status and badge class, together with its
 * cluster nodes, for a paged view.
 */
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.ViewModels;

public class MoleculeClusterDetailsViewModel
{
    public Guid MoleculeId { get; set; }

    public string MoleculeName { get; set; }

    public string Header { get; set; }

    public string AccountId { get; set; }

    public string HostName { get; set; }

    public List<Node> MoleculeClusterNodes { get; set; }

    /// <summary>
    /// Starts as a new object, so it is never null unless reassigned.
    /// </summary>
    public PaginationViewModel Pagination { get; set; } = new PaginationViewModel();

    public string StatusBadgeClass { get; set; }

    public string Status { get; set; }
}
