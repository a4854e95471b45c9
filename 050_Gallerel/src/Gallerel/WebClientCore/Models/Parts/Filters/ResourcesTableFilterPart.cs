/*
 * Holds the switches a view reads to decide which filters it draws above the resources table.
 * Every switch except the tag filter starts on. The suffix is added to the select director names,
 * so several copies of the filter can share one page without clashing.
 */
using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    /// <summary>
    /// Loads filters for Resources.
    /// </summary>
    public class ResourcesTableFilterPart : BaseFilterPart
    {
        /// <summary>
        /// Select director suffix. Will be appended to all select directors. Useful when having multiple filters on the same page.
        /// </summary>
        public string SelectDirectorSuffix { get; set; } = string.Empty;

        /// <summary>
        /// Show the Text filter.
        /// </summary>
        public bool ShowTextFilter { get; set; } = true;

        /// <summary>
        /// Show the Monitor agent filter.
        /// </summary>
        public bool ShowMonitorAgentFilter { get; set; } = true;

        /// <summary>
        /// Show the Category filter.
        /// </summary>
        public bool ShowCategoryFilter { get; set; } = true;

        /// <summary>
        /// Show the Application filter.
        /// </summary>
        public bool ShowApplicationFilter { get; set; } = true;
        
        /// <summary>
        /// Like the switches around it, this defaults to true, so the status code filter appears
        /// unless a caller turns it off.
        /// </summary>
        public bool ShowStatusCodeFilter { get; set; } = true;
        /// <summary>
        /// Show the Auto-Healing state filter.
        /// </summary>
        public bool ShowAutoHealingStateFilter { get; set; } = true;

        /// <summary>
        /// Defaults to true; a caller sets false to drop the include-deleted filter.
        /// </summary>
        public bool ShowIncludeDeletedFilter { get; set; } = true;
        /// <summary>
        /// Defaults to true; a caller sets false to drop the custom metadata filter.
        /// </summary>
        public bool ShowCustomMetaDataFilter { get; set; } = true;
        /// <summary>
        /// Does no setup of its own; all defaults come from the property initializers.
        /// </summary>
        public ResourcesTableFilterPart()
        {

        }

        /// <summary>
        /// Unlike the other switches this one has no initializer, so the tag filter stays hidden
        /// until a caller sets it to true.
        /// </summary>
        public bool ShowTagFilter { get; set; }
    }
}
