using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Api.v4.FlowSearch;

/// <summary>
/// Polyfill class for Search <see cref="Search"/><see cref="GroupBy"/>
/// Properties for group by
/// </summary>
public partial class FlowSearchGroupBy
{
    /// <summary>
    /// Group By row identifer.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// <see cref="FilterType"/>
    /// </summary>
    public FilterType Type { get; set; }
}
