using System;
using System.Collections.Generic;
using System.Globalization;
using Gallerel.Agent.Azure.Models;

namespace Gallerel.Agent.Azure.Models.ViewModels.DataFactory;

/// <summary>
/// View model for Azure Data Factory resources.
/// Inherits from BaseViewModel and provides properties specific to Data Factory monitoring and management.
/// </summary>
public class DataFactoryViewModel : BaseViewModel
{
    /// <summary>
    /// Gets or sets the name of the Data Factory.
    /// This is identical to the Name property but provided for explicit Data Factory context.
    /// </summary>
    /// <example>gallerel-adf</example>
    public string DataFactoryName { get; set; }

    /// <summary>
    /// Gets or sets the provisioning state of the Data Factory.
    /// </summary>
    /// <example>Succeeded</example>
    public string ProvisioningState { get; set; }

    /// <summary>
    /// Gets or sets the version of Data Factory (V1 or V2).
    /// </summary>
    /// <example>V2</example>
    public string Version { get; set; }

    /// <summary>
    /// Gets or sets the number of pipelines in the Data Factory.
    /// </summary>
    /// <example>15</example>
    public int PipelineCount { get; set; }

    /// <summary>
    /// Gets or sets the number of integration runtimes.
    /// </summary>
    /// <example>3</example>
    public int IntegrationRuntimeCount { get; set; }

    /// <summary>
    /// Gets or sets the number of linked services.
    /// </summary>
    /// <example>8</example>
    public int LinkedServiceCount { get; set; }

    /// <summary>
    /// Gets or sets the number of datasets.
    /// </summary>
    /// <example>25</example>
    public int DatasetCount { get; set; }

    /// <summary>
    /// Gets or sets the number of triggers (schedule triggers).
    /// </summary>
    /// <example>5</example>
    public int TriggerCount { get; set; }

    /// <summary>
    /// Gets or sets the number of data flows.
    /// </summary>
    /// <example>3</example>
    public int DataFlowCount { get; set; }

    /// <summary>
    /// Gets or sets the creation time in UTC.
    /// </summary>
    /// <example>2024-01-15T08:30:00Z</example>
    public DateTimeOffset? CreatedAtUtc { get; set; }

    /// <summary>
    /// Gets or sets whether the Data Factory is active and healthy.
    /// </summary>
    /// <example>true</example>
    public bool IsActive { get; set; }

    /// <summary>
    /// Gets or sets whether the Data Factory is degraded or has issues.
    /// </summary>
    /// <example>false</example>
    public bool IsDegraded { get; set; }

    /// <summary>
    /// Gets or sets the status code indicating Data Factory health.
    /// </summary>
    /// <remarks>
    /// Status Codes:
    /// 0 = Healthy/Active (Data Factory is running normally)
    /// 1 = Degraded (Data Factory has issues or limited functionality)
    /// 2 = Failed/Error (Data Factory is failed, canceled, or unable to execute pipelines)
    /// </remarks>
    /// <example>0</example>
    public int StatusCode { get; set; }

    /// <summary>
    /// Gets or sets the managed identity type.
    /// </summary>
    /// <example>SystemAssigned</example>
    public string IdentityType { get; set; }

    /// <summary>
    /// Gets or sets the principal ID of the managed identity.
    /// </summary>
    /// <example>00000000-0000-0000-0000-000000000000</example>
    public string IdentityPrincipalId { get; set; }

    /// <summary>
    /// Gets or sets the tenant ID of the managed identity.
    /// </summary>
    /// <example>00000000-0000-0000-0000-000000000001</example>
    public string IdentityTenantId { get; set; }

    /// <summary>
    /// Gets or sets the repo configuration type (FactoryVSTSConfiguration or FactoryGitHubConfiguration).
    /// </summary>
    /// <example>FactoryVSTSConfiguration</example>
    public string RepoType { get; set; }

    /// <summary>
    /// Gets or sets the repository name (for VSTS/GitHub integration).
    /// </summary>
    /// <example>gallerel-adf</example>
    public string RepoName { get; set; }

    /// <summary>
    /// Gets or sets the collaboration branch name.
    /// </summary>
    /// <example>main</example>
    public string RepoBranch { get; set; }

    /// <summary>
    /// Gets or sets whether Git integration is configured.
    /// </summary>
    /// <example>true</example>
    public bool HasGitIntegration { get; set; }

    /// <summary>
    /// Gets or sets the public network access setting.
    /// </summary>
    /// <example>Enabled</example>
    public string PublicNetworkAccess { get; set; }

    /// <summary>
    /// Gets or sets the encryption status.
    /// </summary>
    /// <example>Enabled</example>
    public string EncryptionStatus { get; set; }

    /// <summary>
    /// Gets or sets the resource summary for UI display.
    /// </summary>
    /// <example>15 pipelines, 8 linked services, 25 datasets</example>
    public string ResourceSummary { get; set; }

    /// <summary>
    /// Creates a DataFactoryViewModel from basic Data Factory properties.
    /// </summary>
    /// <param name="dataFactoryName">The Data Factory name</param>
    /// <param name="resourceGroupName">The resource group name</param>
    /// <param name="subscriptionId">The subscription ID</param>
    /// <param name="provisioningState">The provisioning state</param>
    /// <returns>An initialized DataFactoryViewModel</returns>
    public static DataFactoryViewModel FromFactory(
        string dataFactoryName,
        string resourceGroupName,
        string subscriptionId = null,
        string provisioningState = null)
    {
        // Only Succeeded counts as active; a null or unrecognised provisioning state gives
        // StatusCode 0 with IsActive false.
        var isActive = string.Equals(provisioningState, "Succeeded", StringComparison.OrdinalIgnoreCase);
        // Deleting is degraded here, StatusCode 1, unlike the event hub mapping where it counts as
        // failed.
        var isDegraded = string.Equals(provisioningState, "Creating", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(provisioningState, "Updating", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(provisioningState, "Deleting", StringComparison.OrdinalIgnoreCase);
        // Canceled is spelled with one "l"; a "Cancelled" input matches nothing and falls through
        // to StatusCode 0.
        var isFailed = string.Equals(provisioningState, "Failed", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(provisioningState, "Canceled", StringComparison.OrdinalIgnoreCase);

        // The raw provisioning state is copied into both ProvisioningState and Status unchanged.
        return new DataFactoryViewModel
        {
            DataFactoryName = dataFactoryName,
            Name = dataFactoryName,
            ResourceGroupName = resourceGroupName,
            SubscriptionId = subscriptionId,
            ProvisioningState = provisioningState,
            Status = provisioningState,
            IsActive = isActive,
            IsDegraded = isDegraded,
            StatusCode = isFailed ? 2 : (isDegraded ? 1 : 0),
            LastUpdated = DateTimeOffset.UtcNow,
            ResourceType = "Microsoft.DataFactory/factories"
        };
    }

    /// <summary>
    /// Creates a DataFactoryViewModel with full Data Factory details.
    /// </summary>
    public static DataFactoryViewModel FromFactoryDetails(
        string dataFactoryName,
        string resourceGroupName,
        string subscriptionId = null,
        string provisioningState = null,
        int pipelineCount = 0,
        int integrationRuntimeCount = 0,
        int linkedServiceCount = 0,
        int datasetCount = 0,
        int triggerCount = 0,
        int dataFlowCount = 0,
        DateTimeOffset? createdAtUtc = null,
        string version = null,
        string identityType = null,
        string repoType = null,
        string repoBranch = null,
        string publicNetworkAccess = null)
    {
        // The base factory sets the status fields first, and the counts added afterwards do not
        // affect StatusCode.
        var viewModel = FromFactory(dataFactoryName, resourceGroupName, subscriptionId, provisioningState);
        viewModel.PipelineCount = pipelineCount;
        viewModel.IntegrationRuntimeCount = integrationRuntimeCount;
        viewModel.LinkedServiceCount = linkedServiceCount;
        viewModel.DatasetCount = datasetCount;
        viewModel.TriggerCount = triggerCount;
        viewModel.DataFlowCount = dataFlowCount;
        viewModel.CreatedAtUtc = createdAtUtc;
        viewModel.Version = version;
        viewModel.IdentityType = identityType;
        viewModel.RepoType = repoType;
        viewModel.RepoBranch = repoBranch;
        // Git integration is inferred from a non-empty repository type alone; RepoName is never
        // set by this factory.
        viewModel.HasGitIntegration = !string.IsNullOrEmpty(repoType);
        viewModel.PublicNetworkAccess = publicNetworkAccess;
        // The summary leaves out integration runtimes and data flows even though both are counted.
        viewModel.ResourceSummary = FormatResourceSummary(pipelineCount, linkedServiceCount, datasetCount, triggerCount);

        return viewModel;
    }

    /// <summary>
    /// Creates an empty view model for loading state.
    /// </summary>
    public static DataFactoryViewModel Empty()
    {
        // The placeholder reports StatusCode 0 with Status "OK".
        return new DataFactoryViewModel
        {
            StatusCode = 0,
            Status = "OK"
        };
    }

    /// <summary>
    /// Creates an error view model with the specified error message.
    /// </summary>
    public static DataFactoryViewModel WithError(string dataFactoryName, string errorMessage)
    {
        // An error result is always StatusCode 2, with IsActive and IsDegraded false.
        return new DataFactoryViewModel
        {
            DataFactoryName = dataFactoryName,
            Name = dataFactoryName,
            HasError = true,
            ErrorMessage = errorMessage,
            StatusCode = 2,
            Status = "Error",
            IsActive = false,
            IsDegraded = false,
            LastUpdated = DateTimeOffset.UtcNow,
            ResourceType = "Microsoft.DataFactory/factories"
        };
    }

    /// <summary>
    /// Creates an active Data Factory view model.
    /// </summary>
    public static DataFactoryViewModel Active(string dataFactoryName, string resourceGroupName)
    {
        // "Succeeded" is the only state that sets IsActive.
        return FromFactory(dataFactoryName, resourceGroupName, null, "Succeeded");
    }

    /// <summary>
    /// Creates a failed Data Factory view model.
    /// </summary>
    public static DataFactoryViewModel Failed(string dataFactoryName, string resourceGroupName)
    {
        // "Failed" maps to StatusCode 2.
        return FromFactory(dataFactoryName, resourceGroupName, null, "Failed");
    }

    /// <summary>
    /// Creates a creating Data Factory view model.
    /// </summary>
    public static DataFactoryViewModel Creating(string dataFactoryName, string resourceGroupName)
    {
        // "Creating" maps to StatusCode 1.
        return FromFactory(dataFactoryName, resourceGroupName, null, "Creating");
    }

    /// <summary>
    /// Lists only the positive counts, each pluralised on its own, in a fixed order: pipelines,
    /// linked services, datasets, then triggers.
    /// </summary>
    private static string FormatResourceSummary(int pipelineCount, int linkedServiceCount, int datasetCount, int triggerCount)
    {
        var parts = new List<string>();

        if (pipelineCount > 0)
        {
            // A count of 1 drops the "s", so 1 gives "1 pipeline" and 15 gives "15 pipelines".
            parts.Add(string.Format(CultureInfo.InvariantCulture, "{0} pipeline{1}", pipelineCount, pipelineCount == 1 ? "" : "s"));
        }

        if (linkedServiceCount > 0)
        {
            parts.Add(string.Format(CultureInfo.InvariantCulture, "{0} linked service{1}", linkedServiceCount, linkedServiceCount == 1 ? "" : "s"));
        }

        if (datasetCount > 0)
        {
            parts.Add(string.Format(CultureInfo.InvariantCulture, "{0} dataset{1}", datasetCount, datasetCount == 1 ? "" : "s"));
        }

        if (triggerCount > 0)
        {
            parts.Add(string.Format(CultureInfo.InvariantCulture, "{0} trigger{1}", triggerCount, triggerCount == 1 ? "" : "s"));
        }

        // When every count is zero or negative the result is "No resources". For example, 15, 8,
        // 25 and 0 give "15 pipelines, 8 linked services, 25 datasets".
        return parts.Count > 0 ? string.Join(", ", parts) : "No resources";
    }
}
