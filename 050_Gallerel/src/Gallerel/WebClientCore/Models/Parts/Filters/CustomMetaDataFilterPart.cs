/*
 * Options for a custom metadata filter: which repository types it covers, whether it lists only
 * searchable fields, whether it sits in a header, and the CSS classes of its button.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    public class CustomMetaDataFilterPart : Base.BaseFilterPart
    {
        public CustomMetaDataRepositoryTypes RepositoryTypes { get; set; }

        public bool OnlySearchable { get; set; } = true;

        public bool IsHeader { get; set; }

        public string ButtonClass { get; set; } = "n-filter-item n-filter-auto n-filter-end";

        // Optional overrides for callers that use a different scope or DOM id suffix.
        public string NgManager { get; set; } = "CustomMetaDataFilter";

        public string FilterIdSuffix { get; set; } = string.Empty;
    }
}
