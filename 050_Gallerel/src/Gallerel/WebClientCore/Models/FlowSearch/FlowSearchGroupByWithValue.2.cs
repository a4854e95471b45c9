using Gallerel.Libraries.Model.Api.v4.FlowSearch;

namespace Gallerel.WebClientCore.Models.FlowSearch;

/// <summary>
///     Flow search group by with value
/// </summary>
/// <seealso cref="Gallerel.Libraries.Model.Api.v4.FlowSearch.FlowSearchGroupBy" />
public class FlowSearchGroupByWithValue : FlowSearchGroupBy
{

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    /// <value>
    /// The value.
    /// </value>
    public string Value { get; set; }
}
