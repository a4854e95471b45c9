namespace Gallerel.Agent.Boomi.Models.ViewModels;

/// <summary>
/// View model for molecule cluster status display
/// </summary>
public class MoleculeClusterStatusViewModel
{
    /// <summary>
    /// Gets or sets the molecule ID
    /// </summary>
    public string MoleculeId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the molecule name
    /// </summary>
    public string MoleculeName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the overall molecule status
    /// </summary>
    public string Status { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the status badge CSS class
    /// </summary>
    public string StatusBadgeClass { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the list of cluster nodes
    /// </summary>
    public List<ClusterNodeViewModel> MoleculeClusterNodes { get; set; } = new();

    /// <summary>
    /// Gets or sets the pagination information
    /// </summary>
    public PaginationViewModel Pagination { get; set; } = new();
}
