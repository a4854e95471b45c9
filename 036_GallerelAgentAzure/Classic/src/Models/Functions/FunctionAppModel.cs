using Gallerel.Agent.Azure.Models.Base;

namespace Gallerel.Agent.Azure.Models.Functions;

/// <summary>
/// Represents an Azure Function App resource.
/// </summary>
/// <remarks>
/// This model contains information about an Azure Function App's runtime status,
/// configuration, execution statistics, and connected Application Insights instance.
/// Function Apps are serverless compute services that run code in response to events.
/// </remarks>
public class FunctionAppModel : AzureResourceModel
{
    /// <summary>
    /// Gets or sets the actual operational state of the Function App.
    /// </summary>
    /// <value>
    /// The actual state. Common values: "Running", "Stopped", "Failed", etc.
    /// </value>
    public string? State { get; set; }

    /// <summary>
    /// Gets or sets the expected operational state from configuration.
    /// </summary>
    public string? ExpectedState { get; set; }

    /// <summary>
    /// Gets or sets the runtime version.
    /// </summary>
    /// <value>
    /// The runtime version. Common values: "v4", "v3", etc.
    /// </value>
    public string? RuntimeVersion { get; set; }

    /// <summary>
    /// Gets or sets the runtime stack.
    /// </summary>
    /// <value>
    /// The runtime stack. Common values: "dotnet", "dotnet-isolated", "node", "python", "java".
    /// </value>
    public string? RuntimeStack { get; set; }

    /// <summary>
    /// Gets or sets the hosting plan type.
    /// </summary>
    /// <value>
    /// The hosting plan type. Common values: "Consumption", "Premium", "Dedicated".
    /// </value>
    public string? HostingPlanType { get; set; }

    /// <summary>
    /// Gets or sets the App Service Plan name.
    /// </summary>
    /// <value>
    /// The App Service Plan name that hosts this Function App.
    /// </value>
    public string? AppServicePlanName { get; set; }

    /// <summary>
    /// Gets or sets the App Service Plan resource ID.
    /// </summary>
    /// <value>
    /// The full Azure resource ID of the App Service Plan.
    /// </value>
    public string? AppServicePlanId { get; set; }

    /// <summary>
    /// Gets or sets the operating system.
    /// </summary>
    /// <value>
    /// The operating system. Values: "Windows", "Linux".
    /// </value>
    public string? OperatingSystem { get; set; }

    /// <summary>
    /// Gets or sets the default hostname.
    /// </summary>
    public string? DefaultHostName { get; set; }

    /// <summary>
    /// Gets or sets whether HTTPS-only is enabled.
    /// </summary>
    public bool? HttpsOnly { get; set; }

    /// <summary>
    /// Gets or sets whether the Function App is enabled.
    /// </summary>
    public bool? Enabled { get; set; }

    /// <summary>
    /// Gets or sets whether Always On is enabled (Premium/Dedicated only).
    /// </summary>
    public bool? AlwaysOn { get; set; }

    /// <summary>
    /// Gets or sets the number of functions in this Function App.
    /// </summary>
    public int FunctionCount { get; set; }

    /// <summary>
    /// Gets or sets the total number of successful executions.
    /// </summary>
    public int TotalSuccessCount { get; set; }

    /// <summary>
    /// Gets or sets the total number of failed executions.
    /// </summary>
    public int TotalFailureCount { get; set; }

    /// <summary>
    /// Gets or sets the managed identity type.
    /// </summary>
    /// <value>
    /// The identity type. Values: "SystemAssigned", "UserAssigned", "SystemAssigned, UserAssigned", "None".
    /// </value>
    public string? IdentityType { get; set; }

    /// <summary>
    /// Gets or sets the managed identity principal ID.
    /// </summary>
    public string? IdentityPrincipalId { get; set; }

    /// <summary>
    /// Gets or sets the Application Insights instrumentation key.
    /// </summary>
    public string? AppInsightsInstrumentationKey { get; set; }

    /// <summary>
    /// Gets or sets the Application Insights connection string.
    /// </summary>
    public string? AppInsightsConnectionString { get; set; }

    /// <summary>
    /// Gets or sets the storage account name for function app data.
    /// </summary>
    public string? StorageAccountName { get; set; }

    /// <summary>
    /// Gets or sets the current instance count (for scaling).
    /// </summary>
    public int? CurrentInstanceCount { get; set; }

    /// <summary>
    /// Gets or sets the maximum instance count (for scaling).
    /// </summary>
    public int? MaxInstanceCount { get; set; }

    /// <summary>
    /// Gets or sets the minimum TLS version.
    /// </summary>
    public string? MinTlsVersion { get; set; }

    /// <summary>
    /// Gets or sets the list of custom domains.
    /// </summary>
    public List<string> CustomDomains { get; set; } = [];

    /// <summary>
    /// Gets or sets the CORS allowed origins.
    /// </summary>
    public List<string> CorsAllowedOrigins { get; set; } = [];

    /// <summary>
    /// Gets or sets the IP restrictions configuration.
    /// </summary>
    public List<string> IpSecurityRestrictions { get; set; } = [];

    /// <summary>
    /// Gets a value indicating whether the Function App is currently running.
    /// </summary>
    /// <value>
    /// <c>true</c> if State equals "Running" (case-insensitive); otherwise, <c>false</c>.
    /// </value>
    public bool IsRunning => string.Equals(State, "Running", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets a value indicating whether the Function App is currently stopped.
    /// </summary>
    /// <value>
    /// <c>true</c> if State equals "Stopped" (case-insensitive); otherwise, <c>false</c>.
    /// </value>
    public bool IsStopped => string.Equals(State, "Stopped", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets a value indicating whether the Function App is in its expected state.
    /// </summary>
    /// <value>
    /// <c>true</c> if State equals ExpectedState or if ExpectedState is not specified; otherwise, <c>false</c>.
    /// </value>
    public bool IsInExpectedState => string.IsNullOrWhiteSpace(ExpectedState) || string.Equals(State, ExpectedState, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets a value indicating whether this is a consumption plan.
    /// </summary>
    /// <value>
    /// <c>true</c> if HostingPlanType equals "Consumption" or "Dynamic"; otherwise, <c>false</c>.
    /// </value>
    public bool IsConsumptionPlan => string.Equals(HostingPlanType, "Consumption", StringComparison.OrdinalIgnoreCase) ||
                                     string.Equals(HostingPlanType, "Dynamic", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets a value indicating whether this is a premium plan.
    /// </summary>
    /// <value>
    /// <c>true</c> if HostingPlanType contains "Premium" or "ElasticPremium"; otherwise, <c>false</c>.
    /// </value>
    public bool IsPremiumPlan => !string.IsNullOrWhiteSpace(HostingPlanType) &&
                                 (HostingPlanType.Contains("Premium", StringComparison.OrdinalIgnoreCase) ||
                                  HostingPlanType.Contains("ElasticPremium", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Gets a value indicating whether this is a dedicated (App Service Plan) plan.
    /// </summary>
    /// <value>
    /// <c>true</c> if HostingPlanType equals "AppServicePlan" or "Dedicated"; otherwise, <c>false</c>.
    /// </value>
    public bool IsDedicatedPlan => string.Equals(HostingPlanType, "AppServicePlan", StringComparison.OrdinalIgnoreCase) ||
                                   string.Equals(HostingPlanType, "Dedicated", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets a value indicating whether this Function App runs on Linux.
    /// </summary>
    /// <value>
    /// <c>true</c> if OperatingSystem equals "Linux" (case-insensitive); otherwise, <c>false</c>.
    /// </value>
    public bool IsLinux => string.Equals(OperatingSystem, "Linux", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets a value indicating whether this Function App runs on Windows.
    /// </summary>
    /// <value>
    /// <c>true</c> if OperatingSystem equals "Windows" (case-insensitive); otherwise, <c>false</c>.
    /// </value>
    public bool IsWindows => string.Equals(OperatingSystem, "Windows", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets a value indicating whether this uses .NET runtime.
    /// </summary>
    /// <value>
    /// <c>true</c> if RuntimeStack contains "dotnet" (case-insensitive); otherwise, <c>false</c>.
    /// </value>
    public bool IsDotNetRuntime => !string.IsNullOrWhiteSpace(RuntimeStack) &&
                                   RuntimeStack.Contains("dotnet", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets a value indicating whether this uses Node.js runtime.
    /// </summary>
    /// <value>
    /// <c>true</c> if RuntimeStack contains "node" (case-insensitive); otherwise, <c>false</c>.
    /// </value>
    public bool IsNodeRuntime => !string.IsNullOrWhiteSpace(RuntimeStack) &&
                                 RuntimeStack.Contains("node", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets a value indicating whether this uses Python runtime.
    /// </summary>
    /// <value>
    /// <c>true</c> if RuntimeStack contains "python" (case-insensitive); otherwise, <c>false</c>.
    /// </value>
    public bool IsPythonRuntime => !string.IsNullOrWhiteSpace(RuntimeStack) &&
                                   RuntimeStack.Contains("python", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets a value indicating whether this uses Java runtime.
    /// </summary>
    /// <value>
    /// <c>true</c> if RuntimeStack contains "java" (case-insensitive); otherwise, <c>false</c>.
    /// </value>
    public bool IsJavaRuntime => !string.IsNullOrWhiteSpace(RuntimeStack) &&
                                 RuntimeStack.Contains("java", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets a value indicating whether Application Insights is configured.
    /// </summary>
    /// <value>
    /// <c>true</c> if AppInsightsInstrumentationKey or AppInsightsConnectionString is configured; otherwise, <c>false</c>.
    /// </value>
    public bool HasAppInsights => !string.IsNullOrWhiteSpace(AppInsightsInstrumentationKey) ||
                                  !string.IsNullOrWhiteSpace(AppInsightsConnectionString);

    /// <summary>
    /// Gets a value indicating whether this has a system-assigned managed identity.
    /// </summary>
    /// <value>
    /// <c>true</c> if IdentityType contains "SystemAssigned"; otherwise, <c>false</c>.
    /// </value>
    public bool HasSystemAssignedIdentity => !string.IsNullOrWhiteSpace(IdentityType) &&
                                             IdentityType.Contains("SystemAssigned", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets a value indicating whether there are functions in this app.
    /// </summary>
    /// <value>
    /// <c>true</c> if FunctionCount is greater than 0; otherwise, <c>false</c>.
    /// </value>
    public bool HasFunctions => FunctionCount > 0;

    /// <summary>
    /// Gets a value indicating whether there are any executions recorded.
    /// </summary>
    /// <value>
    /// <c>true</c> if TotalSuccessCount or TotalFailureCount is greater than 0; otherwise, <c>false</c>.
    /// </value>
    public bool HasExecutions => TotalSuccessCount > 0 || TotalFailureCount > 0;

    /// <summary>
    /// Gets the total execution count.
    /// </summary>
    public int TotalExecutionCount => TotalSuccessCount + TotalFailureCount;

    /// <summary>
    /// Gets the success rate as a percentage.
    /// </summary>
    /// <value>
    /// The success rate (0-100), or 0 if TotalExecutionCount is 0.
    /// </value>
    public double SuccessRate => TotalExecutionCount > 0
        ? Math.Round((double)TotalSuccessCount / TotalExecutionCount * 100, 2)
        : 0;

    /// <summary>
    /// Gets the failure rate as a percentage.
    /// </summary>
    /// <value>
    /// The failure rate (0-100), or 0 if TotalExecutionCount is 0.
    /// </value>
    public double FailureRate => TotalExecutionCount > 0
        ? Math.Round((double)TotalFailureCount / TotalExecutionCount * 100, 2)
        : 0;

    /// <summary>
    /// Gets a value indicating whether custom domains are configured.
    /// </summary>
    public bool HasCustomDomains => CustomDomains.Count > 0;

    /// <summary>
    /// Gets a value indicating whether CORS is configured.
    /// </summary>
    public bool HasCorsConfiguration => CorsAllowedOrigins.Count > 0;

    /// <summary>
    /// Gets a value indicating whether IP restrictions are configured.
    /// </summary>
    public bool HasIpRestrictions => IpSecurityRestrictions.Count > 0;
}
