namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Select2 character-encoding picker bound to an Angular model.
    /// </summary>
    public class MessageEncodingSelectPart
    {
        /// <summary>The HTML element id for the select element. Used as the underlying element id and as the label's for attribute. Example: ElementId="repair-character-encoding".</summary>
        public string ElementId { get; set; }

        /// <summary>AngularJS two-way binding expression for the encoding value. Example: NgModel="RepairArticleCiModel.Item.CharacterEncoding".</summary>
        public string NgModel { get; set; }

        /// <summary>Comma-separated string of encoding values to populate the dropdown. Example: Values="@EditableEncodingsForClient".</summary>
        public string Values { get; set; }

        /// <summary>Optional help text displayed below the select element.</summary>
        public string? HelpText { get; set; }

        /// <summary>Set to true to allow clearing the selection. Example: AllowClear="true".</summary>
        public bool AllowClear { get; set; } = false;

        /// <summary>Label text. Defaults to "Character encoding".</summary>
        public string Label { get; set; } = "Character encoding";

        /// <summary>Placeholder text. Defaults to "Select Character encoding".</summary>
        public string Placeholder { get; set; } = "Select Character encoding";

        /// <summary>CSS class for the div element. Defaults to "form-group". Example: CssClass="form-group".</summary>
        public string CssClass { get; set; } = "form-group";

        /// <summary>Angular expression evaluated when the picked encoding changes. Example: NgChange="CreateOrModifyEncoding_OnChange()".</summary>
        public string? NgChange { get; set; }

        /// <summary>
        /// Create/modify rights that decide whether the select can be edited.
        /// </summary>
        public PermittedCreateOrModify PermittedCreateOrModify { get; set; }
    }
}
