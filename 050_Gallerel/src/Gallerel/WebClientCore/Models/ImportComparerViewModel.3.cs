using Gallerel.Libraries.AspNetCore.Controls.Interfaces;

namespace Gallerel.WebClientCore.Models
{
    /// <summary>
    /// Describes one side of a side-by-side import comparison. ThisName names the side being
    /// rendered and OtherName the side it is compared against, so the two values are swapped
    /// between the before and after panels.
    /// </summary>
    public class ImportComparerViewModel : IImportComparerViewModel
    {
        /// <summary>
        /// Whether this form is Edit => true or inherited class is true
        /// </summary>
        public bool IsEdit { get; set; }
        /// <summary>
        /// Whether this form is related to the data after having imported the new data
        /// </summary>
        public bool IsAfterImport { get; set; }

        /// <summary>
        /// Used when Compare to get correct ng-model
        /// </summary>
        public string ThisName { get; set; } = "OldData";
        /// <summary>
        /// Used when Compare to get correct ng-model
        /// </summary>
        public string OtherName { get; set; } = "NewData";

        /// <summary>
        /// Add or Remove or Edit
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Should be locked
        /// </summary>
        public bool Locked { get; set; }
    }
}
