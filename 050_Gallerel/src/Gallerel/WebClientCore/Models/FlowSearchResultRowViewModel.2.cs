/*
 * Carries what a view needs to render one event row of a flow search result: the event and its
 * index, the log view and display columns, the group number and that group's values, print-mode,
 * collapsed and lazy group-by flags, and a visualization holder. The nullable flags keep unset
 * distinct from false.
 */
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebClientCore.Models.FlowSearch;
using System.Collections.Generic;
using static Gallerel.Libraries.Model.Api.v4.FlowSearchResult.FlowSearchResult;

namespace Gallerel.WebClientCore.Models
{
    public class FlowSearchResultRowViewModel
    {
        public int Index { get; set; }
        
        public LogView LogView { get; set; }
        public List<DisplayField> Columns { get; set; }
        public FlowSearchResultEvent Event { get; set; }
        public long FlowSearchGroup { get; set; }
        public bool IsPrintMode { get; set; }
        public bool? DisplayCollapsed { get; set; }
        public bool? GroupByLazyLoading { get; set; }
        public List<FlowSearchGroupByWithValue> GroupByValues { get; set; }
        public FlowSearchResultVisualizationViewModel Visualization { get; set; }
    }
}
