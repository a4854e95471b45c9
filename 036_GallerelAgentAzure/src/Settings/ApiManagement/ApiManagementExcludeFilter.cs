namespace Gallerel.Agent.Azure.Settings.ApiManagement;

public class ApiManagementExcludeFilter
{
    /// <summary>
    /// Disabled filters are ignored when evaluating components for exclusion.
    /// </summary>
    public bool Enabled { get; set; } = true;
    /// <summary>
    /// Filter text matched against API Management components to exclude them.
    /// </summary>
    public string Filter { get; set; } = string.Empty;
}
