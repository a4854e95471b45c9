namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Defines an exclude filter for Azure resource evaluation.
/// Filters are regular expressions that are matched against resource names (function names, storage queue names, etc.).
/// Pure domain object — no dependency on Gallerel WebApis models.
/// </summary>
public class ExcludeFilter
{
    /// <summary>
    /// Indicates whether this exclusion filter is enabled.
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// The filter pattern as a regular expression.
    /// Example: "^test.*" to exclude resources starting with "test".
    /// </summary>
    public string Filter { get; set; } = string.Empty;
}
