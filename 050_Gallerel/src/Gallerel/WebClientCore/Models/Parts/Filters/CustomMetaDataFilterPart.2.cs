using Gallerel.Libraries.Model.Config;
using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    /// <summary>
    /// Filter over custom meta data entries. By default it searches only entries marked searchable,
    /// limited to RepositoryTypes. Give each filter on a page its own FilterIdSuffix so their ids
    /// do not collide.
    /// </summary>
    public class CustomMetaDataFilterPart : BaseFilterPart
    {
        /// <summary>To append related <i>FilterGroups</i> filtering components to the title bar. Default: false.</summary>
        public bool IsHeader { get; set; } = false;

        /// <summary>Appends the filter button class representing the scope of the filtering. Default: <i>n-filter-item n-filter-auto n-filter-end</i></summary>
        public string ButtonClass { get; set; } = "n-filter-item n-filter-auto n-filter-end";

        /// <summary>The repository types this filter is searching in.</summary>
        public CustomMetaDataRepositoryTypes RepositoryTypes { get; set; }

        /// <summary>The default Angular manager name for the component. Default: <i>CustomMetaDataFilter</i>. Example: NgManager="LogSearchManager".</summary>
        public string NgManager { get; set; } = "CustomMetaDataFilter";

        /// <summary>Default <b>true</b>. Set to false if you want to filter all possible meta data entries, not just SEARCHABLE entries. Example: OnlySearchable="false"</summary>
        public bool OnlySearchable { get; set; } = true;

        /// <summary>Suffix of the filter component's id.</summary>
        public string FilterIdSuffix { get; set; } = string.Empty;
    }
}
