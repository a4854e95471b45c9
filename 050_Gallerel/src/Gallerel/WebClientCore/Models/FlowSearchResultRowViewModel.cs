/*
 * Carries what a view needs to render one event row of a flow search result: the event, its index
 * and group number, the display columns and log view, the group-by values, and switches for print
 * mode, collapsed display and lazy group loading.
 */
using Gallerel.Libraries.Model.Api.v4;
using FlowSearchResult = Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.WebClientCore.Extensions;

using System.Collections.Generic;

namespace Gallerel.WebClientCore.Models
{
    public class FlowSearchResultRowViewModel
    {
        public int Index { get; set; }
        public LogView LogView { get; set; }
        public List<DisplayField> Columns { get; set; }
        public FlowSearchResult.FlowSearchResultEvent Event { get; set; }
        public long FlowSearchGroup { get; set; }
        public bool IsPrintMode { get; set; }
        public bool? DisplayCollapsed { get; set; }
        public bool? GroupByLazyLoading { get; set; }
        public List<FlowSearch.FlowSearchGroupByWithValue> GroupByValues { get; set; }
        public FlowSearchResultVisualizationViewModel Visualization { get; set; }
    }
}
