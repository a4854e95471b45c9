using System.Diagnostics.CodeAnalysis;

namespace Gallerel.Agent.FileFolder.Models.ViewModels
{
    /// <summary>
    /// Result after executing an action. Used by both SaveThresholds and Pause actions.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ExecutedActionResultViewModel
    {
        /// <summary>
        /// Gets or sets a value indicating whether the action completed successfully.
        /// </summary>
        public bool StatusOk { get; set; }

        /// <summary>
        /// Gets or sets the human-readable message describing the action result.
        /// </summary>
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the HTTP-like status code associated with the result (e.g. "200", "500").
        /// </summary>
        public string Code { get; set; } = "200";

        /// <summary>
        /// Gets or sets the title shown in the modal header (e.g. "Success", "Error").
        /// </summary>
        public string Title { get; set; } = "Success";
    }
}
