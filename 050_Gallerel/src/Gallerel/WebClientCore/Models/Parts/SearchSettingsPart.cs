/*
 * Names the scope expressions one search settings panel binds to and which optional sections it
 * shows; the defaults expect search.settings, onSettingsChanged() and kindPicker in scope.
 */
namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>Controls one occurrence of the shared search settings panel.</summary>
    public class SearchSettingsPart
    {
        /// <summary>
        /// Give each occurrence on a page its own prefixes so element ids and test ids stay
        /// distinct.
        /// </summary>
        public string IdPrefix { get; set; } = "search";

        public string TestIdPrefix { get; set; } = "search";

        public string NgSettings { get; set; } = "search.settings";

        public string NgChange { get; set; } = "onSettingsChanged()";

        public string NgPicker { get; set; } = "kindPicker";

        public string NgShow { get; set; } = "search.settings.showPanel";

        public bool ShowArticleContent { get; set; }

        public bool ShowIncludeDeleted { get; set; }

        public bool ShowExcludeDefaults { get; set; }

        public bool ShowSearchIn { get; set; } = true;

        public bool ShowResultParts { get; set; }

        public string KindsLabel { get; set; } = "Kinds of items";
    }
}
