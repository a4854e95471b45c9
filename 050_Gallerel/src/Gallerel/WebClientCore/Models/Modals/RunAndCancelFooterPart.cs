namespace Gallerel.WebClientCore.Models.Modals
{
    /// <summary>
    /// View part for run and cancel modal footer buttons.
    /// </summary>
    public class RunAndCancelFooterPart
    {
        /// <summary>
        /// Root button label. E.g. Run.
        /// </summary>
        public string Label { get; set; } = string.Empty;

        /// <summary>
        /// Root button icon class.
        /// </summary>
        public string IconClass { get; set; } = "fas fa-fw fa-check";

        /// <summary>
        /// Optional QA marker id for the root button.
        /// </summary>
        public string TestId { get; set; } = string.Empty;

        /// <summary>
        /// Cancel button label.
        /// </summary>
        public string CancelLabel { get; set; } = "Cancel";
    }
}
