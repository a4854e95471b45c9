/*
 * Holds statistics rows for resource groups in two shapes. One is a group listed under a
 * subscription, with a name, a portal link and its workflows. The other extends
 * ResourceGroupViewModelBase with a web site name and an error. Workflow counts and the web-site
 * and error flags are derived on every read, so they always match the current list and fields.
 */
using Gallerel.Contracts.Agent.ApiCollection;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;
/// <summary>
/// ResourceGroup view models
/// </summary>
public class ResourceGroupsInSubscriptionStatisticsViewModel
{
    /// <summary>
    /// Name of resource group
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Link to Azure Portal
    /// </summary>
    public string? LinkToAzure { get; set; }

    /// <summary>
    /// Gets the logic app count.
    /// </summary>
    public int WorkflowCount
    {
        get
        {
            // Counts the current list, which starts empty and so gives 0 until rows are added.
            return Workflows.Count;
        }
    }

    /// <summary>
    /// Gets or sets the logic apps.
    /// </summary>
    /// <value>The logic apps.</value>
    public List<WorkflowStatisticsRowViewModel> Workflows { get; set; } = [];
}


/// <summary>
/// ResourceGroup view model for statistics of messages logged
/// </summary>
public class ResourceGroupStatisticsViewModel : ResourceGroupViewModelBase
{
    /// <summary>
    /// Gets the logic App count.
    /// </summary>
    public int WorkflowCount
    {
        get
        {
            // The same live count as in the subscription-level row model.
            return Workflows.Count;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance has web site iName.
    /// </summary>
    /// <value><c>true</c> if this instance has web site name; otherwise, <c>false</c>.</value>
    public bool HasWebSiteName
    {
        get
        {
            // Any non-null value counts, including an empty string; only null gives false.
            return WebSiteName != null;
        }
    }

    /// <summary>
    /// Gets or sets the name of the web site.
    /// </summary>
    /// <value>The name of the web site.</value>
    public string? WebSiteName { get; set; }

    /// <summary>
    /// Gets or sets the error.
    /// </summary>
    /// <value>The error.</value>
    public ErrorDto? Error { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance has error.
    /// </summary>
    /// <value><c>true</c> if this instance has error; otherwise, <c>false</c>.</value>
    public bool HasError { get => Error != null; }

    /// <summary>
    /// Gets or sets the logic apps.
    /// </summary>
    /// <value>The logic apps.</value>
    public List<WorkflowStatisticsRowViewModel> Workflows { get; set; } = [];
}
