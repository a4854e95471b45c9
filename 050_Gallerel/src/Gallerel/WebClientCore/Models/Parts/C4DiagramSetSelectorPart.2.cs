namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Model for the shared diagram set selector rendered inside the New C4 Diagram modal.
/// </summary>
public class C4DiagramSetSelectorPart
{
    /// <summary>
    /// Gets or sets title rendered above the set selector controls.
    /// </summary>
    public string SelectorTitle { get; set; } = "Diagram Set";

    /// <summary>
    /// Gets or sets helper text rendered below the set selector title.
    /// </summary>
    public string SelectorHelpText { get; set; } = "Select an existing diagram set or create a new one to organize your C4 diagrams.";

    /// <summary>
    /// Gets or sets whether tag filter UI should be rendered.
    /// </summary>
    public bool ShowSetTagFilter { get; set; }

    /// <summary>
    /// Gets or sets whether the inline new-set mode hint should be rendered.
    /// </summary>
    public bool ShowNewSetModeHint { get; set; }

    /// <summary>
    /// Gets or sets input id for new set name used by submit handlers.
    /// </summary>
    public string NameInputId { get; set; } = "createNewSetNameInput";

    /// <summary>
    /// Gets or sets input id for new set description used by submit handlers.
    /// </summary>
    public string DescriptionInputId { get; set; } = "createNewSetDescInput";

    /// <summary>
    /// Gets or sets whether the grid mode column is rendered.
    /// </summary>
    public bool ShowSetModeColumn { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the grid tag column is rendered.
    /// </summary>
    public bool ShowSetTagColumn { get; set; } = true;

    /// <summary>
    /// Gets or sets whether dynamic name/description filters are rendered.
    /// </summary>
    public bool ShowSetFilters { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the mode filter is rendered.
    /// </summary>
    public bool ShowSetModeFilter { get; set; } = true;

    /// <summary>
    /// Gets or sets the hint text shown for new sets.
    /// </summary>
    public string NewSetModeHintText { get; set; } = "New sets created from this flow use Free Draw mode.";
}
