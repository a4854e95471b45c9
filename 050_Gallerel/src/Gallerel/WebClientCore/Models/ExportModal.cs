/*
 * Holds the ids, texts and click-action strings an export dialog is rendered from.
 */
namespace Gallerel.WebClientCore.Models
{
    public class ExportModal
    {
        public string ExportModalId { get; set; }

        public string AriaLabelledBy { get; set; }

        public string Title { get; set; }

        public string Text { get; set; }

        public string JSManager { get; set; }

        public string YesClick { get; set; }

        public string NoClick { get; set; }
    }
}
