/*
 * Flow search group-by entry extended with a value string.
 */
using Gallerel.Libraries.Model.Api.v4.FlowSearch;

namespace Gallerel.WebClientCore.Models.FlowSearch
{
    public class FlowSearchGroupByWithValue : FlowSearchGroupBy
    {
        public string Value { get; set; }
    }
}
