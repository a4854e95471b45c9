/*
 * Holds a snapshot of a Container Apps environment's network, monitoring and scaling settings, on
 * top of fields such as ProvisioningState inherited from AzureResourceModel. Every flag is
 * recomputed from these values each time it is read. A nullable boolean is compared against true,
 * so an unknown value reads as false for the positive flag. The list of WorkloadProfileModel
 * entries drives the profile flags, and each entry also carries its own consumption check.
 */
using Gallerel.Agent.Azure.Models.Base;

namespace Gallerel.Agent.Azure.Models.Data;

public class ContainerAppEnvironmentModel : AzureResourceModel
{
    public string? DefaultDomain { get; set; }
    public string? StaticIp { get; set; }
    public string? InfrastructureSubnetId { get; set; }
    public bool? InternalOnly { get; set; }
    public bool? ZoneRedundant { get; set; }
    public string? LogAnalyticsWorkspaceId { get; set; }
    public string? AppInsightsInstrumentationKey { get; set; }
    public int ContainerAppCount { get; set; }
    public string? VnetName { get; set; }
    public string? PlatformReservedCidr { get; set; }
    public string? PlatformReservedDnsIp { get; set; }
    public string? DockerBridgeCidr { get; set; }
    public string? CustomDomainSuffix { get; set; }

    public bool IsActive => string.Equals(ProvisioningState, "Succeeded", StringComparison.OrdinalIgnoreCase);
    public bool IsVnetIntegrated => !string.IsNullOrWhiteSpace(InfrastructureSubnetId);
    public bool IsInternalEnvironment => InternalOnly == true;
    /// <summary>
    /// True whenever InternalOnly is not explicitly true, so a null value counts as public; this
    /// and IsInternalEnvironment are always opposites.
    /// </summary>
    public bool IsPublicEnvironment => InternalOnly != true;
    public bool HasZoneRedundancy => ZoneRedundant == true;
    public bool HasLogAnalytics => !string.IsNullOrWhiteSpace(LogAnalyticsWorkspaceId);
    public bool HasAppInsights => !string.IsNullOrWhiteSpace(AppInsightsInstrumentationKey);
    public bool HasContainerApps => ContainerAppCount > 0;
    public bool HasWorkloadProfiles => WorkloadProfiles.Count > 0;
    /// <summary>
    /// True with no profiles, or with exactly one profile whose type contains Consumption in any
    /// casing. This is a substring match, while WorkloadProfileModel.IsConsumption needs the whole
    /// value. Two or more profiles of any type give false.
    /// </summary>
    public bool IsConsumptionOnly => WorkloadProfiles.Count == 0 || (WorkloadProfiles.Count == 1 && WorkloadProfiles[0].WorkloadProfileType?.Contains("Consumption", StringComparison.OrdinalIgnoreCase) == true);
    public bool HasCustomDomainSuffix => !string.IsNullOrWhiteSpace(CustomDomainSuffix);

    /// <summary>
    /// Starts as an empty list, so the Count checks above only fail if a caller assigns null.
    /// </summary>
    public List<WorkloadProfileModel> WorkloadProfiles { get; set; } = new();

    /// <summary>
    /// Example: 3 apps, a subnet id set and ZoneRedundant null give "3 apps, VNet integrated,
    /// single zone".
    /// </summary>
    public string ConfigurationSummary => $"{ContainerAppCount} apps, {(IsVnetIntegrated ? "VNet integrated" : "no VNet")}, {(HasZoneRedundancy ? "zone redundant" : "single zone")}";
}

public class WorkloadProfileModel
{
    public required string Name { get; set; }
    public string? WorkloadProfileType { get; set; }
    public int? MinimumCount { get; set; }
    public int? MaximumCount { get; set; }

    /// <summary>
    /// Exact case-insensitive match; a null type is not consumption, so IsDedicated is true for it.
    /// </summary>
    public bool IsConsumption => string.Equals(WorkloadProfileType, "Consumption", StringComparison.OrdinalIgnoreCase);
    public bool IsDedicated => !IsConsumption;
}
