/*
 * Panel model for the display field sets of a view. It extends the artifact renaming panel with a
 * modal id, labels, a view name, an icon, help text and a model name.
 */
using Gallerel.WebClientCore.Models.Panels.Contracts;

namespace Gallerel.WebClientCore.Models.Panels
{
    public class DisplayFieldsPanel : EditWithArtifactRenaming
    {
        /// <summary>
        /// ng-click direct.
        /// </summary>
        public string DisplayFieldsModalId { get; set; }

        /// <summary>
        /// Plural string of custom text.
        /// </summary>
        public string DisplayFields { get; set; }

        public bool DefaultDisplayFields { get; set; }

        /// <summary>
        /// If view name e.g. "Trading partners" this is string "Trading partners". Given Unique Key naming suffix.
        /// </summary>
        public string ViewName { get; set; }

        /// <summary>
        /// Raw icon markup, a bookmark icon unless a caller replaces it.
        /// </summary>
        public string Icon { get; set; } = @"<i class=""far fa-fw fa-bookmark""></i>";

        public string DefaultColumnsHelp { get; set; }

        public string Model { get; set; }
    }
}
