namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// State for the C₄ domain scope picker partial.
    /// </summary>
    public class C4ScopePickerPart
    {
        /// <summary>
        /// Picker directive attribute name. Use one of: <c>namespace-picker</c>,
        /// <c>popup-namespace-picker</c>, <c>filter-namespace</c>.
        /// </summary>
        public required string Picker { get; set; }

        /// <summary>
        /// HTML element id of the scope input that this picker controls. Used as
        /// <c>"#" + InputId</c> for Select2 <c>change</c>/<c>select2closing</c> events.
        /// </summary>
        public required string InputId { get; set; }

        /// <summary>Optional: Select2 <c>append-to-parent</c> value (e.g. modal id).</summary>
        public string? AppendToParent { get; set; }

        /// <summary>Disable expression to render as <c>n-disabled</c> (inverted state expression).</summary>
        public string? Disabled { get; set; }

        /// <summary>Optional CSS class override; defaults to <c>iconset iconset-register dof-namespaces</c>.</summary>
        public string? CssClass { get; set; }

        /// <summary>testId stem for both the picker root and the clear-selection button. Default value <c>"scope"</c> yields a derived testId of <c>"{TestIdBase}-picker"</c> for the root element and <c>"{TestIdBase}-clear"</c> for the clear button.</summary>
        public string TestIdBase { get; set; } = "scope";
    }
}
