namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Settings for the Component Type select2 picker partial. Most string members are Angular
    /// scope expressions or member names evaluated on the client, so they must match names that
    /// exist in the hosting controller's scope.
    /// </summary>
    public class ComponentTypePickerPart
    {
        /// <summary>
        /// testId for the picker root and all three buttons (with interaction-specific suffixes).
        /// Conventional value: <c>componentType-picker</c>.
        /// </summary>
        public string? TestId { get; set; }

        /// <summary>
        /// testId for the edit-selected button. Default: <c>ct-picker-edit</c>.
        /// Ignored when <see cref="TestId"/> is set.
        /// Conventional inline usage: <c>inline-ct-picker-edit</c>.
        /// </summary>
        public string? EditTestId { get; set; }

        /// <summary>
        /// testId for the new-component button. Default: <c>ct-picker-new</c>.
        /// Ignored when <see cref="TestId"/> is set.
        /// Conventional inline usage: <c>inline-ct-picker-new</c>.
        /// </summary>
        public string? NewTestId { get; set; }

        /// <summary>Optional HTML element id for the search input. Overrides the <c>#CustomMetaDataTypePicker_search</c> default so a second inline picker on the same page can pick a unique search id.</summary>
        public string? ElementId { get; set; }

        /// <summary>Optional help text displayed below the label.</summary>
        public string? HelpText { get; set; }

        /// <summary>When <c>true</c>, renders the SVG preview. Default <c>false</c>.</summary>
        public bool ShowPreview { get; set; }

        /// <summary>When <c>true</c>, includes the category in the select2 dropdown match.</summary>
        public bool ShowCategoryInMatch { get; set; }

        /// <summary>
        /// Create/modify rights that decide whether the new and edit buttons are offered.
        /// </summary>
        public PermittedCreateOrModify PermittedCreateOrModify { get; set; }

        /// <summary>Optional <c>$scope</c> member callback called when the user selects from the search dropdown. Receives the ComponentType object.</summary>
        public string? OnSelect { get; set; }

        /// <summary>Optional <c>$scope</c> bool member that disables the dropdown (e.g. when its scope already has a Component Type assigned). Becomes <c>NgDisabled</c> in custommetadatatypepicker.</summary>
        public string? NgDisabled { get; set; }

        /// <summary>Scope function that loads the component types.</summary>
        public string LoadFunction { get; set; } = "refreshComponentTypes";

        /// <summary>When <c>true</c>, includes the numeric Id in the select2 dropdown match. Strongly recommended for inline pickers inside popups so the operator can disambiguate otherwise-identical labels. Passes <c>ShowIdInMatch</c> to the component, which forwards it as <c>show-id-in-match</c> to <c>selectcustommetadatatype</c>.</summary>
        public bool ShowIdInMatch { get; set; }

        /// <summary>When <c>true</c>, shows a "Select None" row at the top of the search dropdown and forwards <c>show-no-choice</c> to the component, enabling the existing select2 clear path. Use on rare clear-opt-in pickers; default <c>false</c> preserves the strict-required posture.</summary>
        public bool ShowNoChoice { get; set; }

        /// <summary>When <c>true</c>, calls <c>event.stopPropagation()</c> on <c>keydown</c> (capturing phase) for the picker search input. Use when the picker is rendered inside a host element that has its own <c>keydown</c> handler so keyboard presses inside the select2 dropdown do not bubble into the host handler. Default <c>false</c>.</summary>
        public bool StopKeydownPropagation { get; set; }

        /// <summary>Expression evaluated when the new-component button is clicked.</summary>
        public string NewClick { get; set; } = $"openNewComponentType($event)";

        /// <summary>
        /// Label text shown above the picker.
        /// </summary>
        public string Label { get; set; } = "Component Type";

        /// <summary>CSS class for the outer div. Default: <c>form-group</c>.</summary>
        public string CssClass { get; set; } = "form-group";

        /// <summary>Placeholder text of the dropdown.</summary>
        public string Placeholder { get; set; } = "Select Component Type...";

        /// <summary>Member expression for the selected ComponentType</summary>
        public string NgModel { get; set; } = $"ctModel.selected";

        /// <summary>
        /// Optional grouping expression for the dropdown entries; null leaves the entries
        /// ungrouped.
        /// </summary>
        public string? GroupBy { get; set; }

        /// <summary>
        /// Optional filter expression applied to the groups; null applies no group filter.
        /// </summary>
        public string? GroupFilter { get; set; }

        /// <summary>Scope member holding the select director.</summary>
        public string Director { get; set; } = $"ctDirector";

        /// <summary>Expression evaluated when the edit-selected button is clicked.</summary>
        public string EditClick { get; set; } = $"openEditComponentType($event)";

        /// <summary>By default the dropdown is rendered inline so it sits in document flow. Inline dropdowns can be clipped by Bootstrap modal <c>overflow:hidden</c> on the modal-body. Set <c>AppendToBody</c> to render the dropdown into <c>&lt;body&gt;</c>, which is what callers do when this picker is hosted inside a modal body.</summary>
        public bool AppendToBody { get; set; }
    }
}
