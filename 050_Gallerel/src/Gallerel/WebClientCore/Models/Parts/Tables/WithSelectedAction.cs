namespace Gallerel.WebClientCore.Models.Parts.Tables
{
    /// <summary>One dropdown row in the With Selected action bar. Forwarded as a list entry on WithSelectedPart.Actions.</summary>
    public class WithSelectedAction
    {
        /// <summary>Visible text on the dropdown row.</summary>
        public string Label { get; set; } = string.Empty;

        /// <summary>Additional CSS class on the &lt;a&gt;. Optional.</summary>
        public string CssClass { get; set; } = string.Empty;

        /// <summary>Angular expression evaluated on click. Example: ng-click="OpenDescriptionActionDialog()".</summary>
        public string NgClick { get; set; } = string.Empty;

        /// <summary>Angular ng-show expression that hides the row when falsy. Empty for always-visible actions.</summary>
        public string NgShow { get; set; } = string.Empty;

        /// <summary>FA class for a leading icon. Empty for label-only actions.</summary>
        public string IconClass { get; set; } = string.Empty;
    }
}
