/*
 * Names the scope objects that the raw-message editor controls bind to for events, encoding and
 * editor settings, and the modal id they use.
 */
using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts
{
    public class ViewRawMessageEditorControlsPart : BasePart
    {
        public string EventJSManager { get; set; } = "";

        public string EncodingJSManager { get; set; } = "";

        public string EditorSettingsJSManager { get; set; } = "";

        public string ModalId { get; set; } = "";
    }
}
