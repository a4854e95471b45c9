using Gallerel.Agent.Core;

namespace Gallerel.Agent.Azure.Templates.AdditionalParameters;

/// <summary>
/// Additional pagination parameters for history and message listing operations.
/// </summary>
[AdditionalParameters(("Function_History"))]
[AdditionalParameters(("Data Factory Pipeline_History"))]
[AdditionalParameters(("Storage Queue_ListMessages"))]
[AdditionalParameters(("Web Job - Triggered_History"))]
[AdditionalParameters(("Web Job - Continuous_History"))]
public class PaginationParameters : PaginationParametersBase
{
    // 1-initial page
    public int Page { get; set; } = 1;
}
