using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Options for the default custom meta data table layout.
    /// </summary>
    public class CustomMetaDataDefaultTableLayoutPart : BasePart
    {
        /// <summary>Buttons will be visible on the end of row. Defaults to true.</summary>
        public bool ShowButtons { get; set; } = true;

        /// <summary>Angular scope member holding the active <c>ICustomMetaDataManager</c> instance. Defaults to <c>"customMetaDataManager"</c>.</summary>
        public string NgManager { get; set; } = "customMetaDataManager";
    }
}
