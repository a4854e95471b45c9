using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Select2
{
    /// <summary>
    /// Select2 part that can offer inline quick-add of new items.
    /// </summary>
    public class DefaultQuickAddPart : DefaultPart
    {
        /// <summary>Internal unique id of the Select2 component. Conventional value: "tile_messagetype_nuget_packages".</summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>Show the quick-add "+" control for creating a new item inline. Default: false. Example: QuickAdd="true".</summary>
        public bool QuickAdd { get; set; }

        /// <summary>
        /// Create/modify rights that gate the quick-add control.
        /// </summary>
        public PermittedCreateOrModify PermittedCreateOrModify { get; set; }
    }
}
