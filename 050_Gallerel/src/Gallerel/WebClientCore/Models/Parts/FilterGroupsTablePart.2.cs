namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// This is a part for the partial CreateOrUpdatePartialForFilterGroups.cshtml
    /// Each part represents one table for the Group BIN no.
    /// </summary>
    public class FilterGroupsTablePart
    {
        /// <summary>Name of the AngularJS manager used by the filter group table.</summary>
        public string? JSManager { get; set; }

        /// <summary>Take this event off the input control when the key has been pressed. Example: OnKeyDown="filterGroupPrevent($event);"</summary>
        public string? OnKeyDown { get; set; }

        /// <summary>Enable or disable the placeholder text for the tables.</summary>
        public bool EditPlaceholder { get; set; }

        /// <summary>Name of the filter group helper in the consumer's JS host.</summary>
        public string? FilterGroupHelper { get; set; }

        /// <summary>Sets if the Create or Update partial for filter groups should be linked to a Posting (<i>true</i>) or Subscription (<i>false</i>).</summary>
        public bool IsPostGroup { get; set; }

        /// <summary>If this filter is attached to a Bootstrap modal dialog, the parent variable is the ID of the modal or popup that the parent attaches to.</summary>
        public string? AppendTo { get; set; }

        /// <summary>Change id naming patterns to be unique across many filter group partials.</summary>
        public string NameIdPrefix { get; set; } = string.Empty;

        /// <summary>
        /// Optional simple-mode setting of the filter group partial; null leaves it unset.
        /// </summary>
        public string? SimpleMode { get; set; }
    }
}
