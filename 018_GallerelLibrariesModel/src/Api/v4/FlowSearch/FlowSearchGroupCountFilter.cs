using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;

namespace Gallerel.Libraries.Model.Api.v4.FlowSearch;

/// <summary>
/// Retuns a filter for group count
/// </summary>
public partial class FlowSearchGroupCountFilter : GroupCountFilter
{
}
