using Gallerel.Agent.Boomi.Models.Boomi;

namespace Gallerel.Agent.Boomi.Models.ViewModels;

/// <summary>
/// View model for cluster node information in molecule cluster status
/// </summary>
public class ClusterNodeViewModel
{
    /// <summary>
    /// Gets or sets the node ID
    /// </summary>
    public string NodeId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the host name
    /// </summary>
    public string HostName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the status
    /// </summary>
    public string Status { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the cluster problem message
    /// </summary>
    public string ClusterProblem { get; set; } = string.Empty;

    /// <summary>
    /// Gets the status icon class
    /// </summary>
    public string StatusIcon { get; set; } = string.Empty;

    /// <summary>
    /// Gets the status description
    /// </summary>
    public string StatusDescription { get; set; } = string.Empty;

    /// <summary>
    /// Creates a ClusterNodeViewModel from a Boomi Node
    /// </summary>
    public static ClusterNodeViewModel FromNode(Node node)
    {
        // Status falls back to "Unknown" while the icon and description switch on the raw value,
        // so a null status and an unrecognised one both get the question-circle icon and "Unknown
        // status". Matching is case-insensitive via ToLower.
        var viewModel = new ClusterNodeViewModel
        {
            NodeId = node.NodeId ?? string.Empty,
            HostName = node.HostName ?? string.Empty,
            Status = node.Status ?? "Unknown",
            ClusterProblem = node.ClusterProblem ?? string.Empty,
            StatusIcon = node.Status?.ToLower() switch
            {
                "online" => "fa-check-circle text-success",
                "offline" => "fa-times-circle text-danger",
                _ => "fa-question-circle text-warning"
            },
            StatusDescription = node.Status?.ToLower() switch
            {
                "online" => "Node is online",
                "offline" => "Node is offline",
                _ => "Unknown status"
            }
        };

        return viewModel;
    }
}
