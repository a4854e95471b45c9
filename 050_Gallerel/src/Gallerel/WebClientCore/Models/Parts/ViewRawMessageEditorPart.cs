/*
 * Names the scope object and modal id for a raw-message editor, with a switch for resolving the
 * message encoding.
 */
using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Part for rendering a raw-message editor.
    /// </summary>
    public class ViewRawMessageEditorPart : BasePart
    {
        public string JSManager { get; set; } = "";

        public string ModalId { get; set; } = "";

        public bool ResolveEncoding { get; set; }
    }
}
