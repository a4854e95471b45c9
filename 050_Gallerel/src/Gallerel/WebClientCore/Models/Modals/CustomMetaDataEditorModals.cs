/*
 * Holds only the id prefix for the custom metadata modals, which is empty by default.
 */
namespace Gallerel.WebClientCore.Models.Modals
{
    public class CustomMetaDataEditorModals
    {
        /// <summary>
        /// Enter a prefix to be given to all ids displayed in the modals. Useful when embedding this into another page
        /// </summary>
        public string IdPrefix { get; set; } = string.Empty;
    }
}
