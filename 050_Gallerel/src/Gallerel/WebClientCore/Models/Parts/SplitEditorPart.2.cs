using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Options for the split editor. CustomMetaDataId keeps -1 when the editor belongs to no custom
    /// meta data.
    /// </summary>
    public class SplitEditorPart : BasePart
    {
        /// <summary>Change events of the editor.</summary>
        public string? JSManager { get; set; }

        /// <summary>Which editor type the editor should be using. Default: "html". Example: EditorType="json".</summary>
        public string EditorType { get; set; } = "html";

        /// <summary>Id of the custom meta data the editor belongs to. Default -1. Example: CustomMetaDataId="5".</summary>
        public int CustomMetaDataId { get; set; } = -1;

        /// <summary>Small, Medium or Large is size of the editor. Default is Medium. Example: EditorSize="medium".</summary>
        public string EditorSize { get; set; } = "medium";

        /// <summary>Inserting a templated value for the Editor textarea.</summary>
        public string? TextareaAttributes { get; set; }

        /// <summary>Renders the editor as read-only. Example: ReadOnly="true".</summary>
        public bool ReadOnly { get; set; } = false;

        /// <summary>Rendering the component Inline with html code, otherwise the editor has to be called with ngInit. Example: Inline="true".</summary>
        public bool Inline { get; set; } = false;

        /// <summary>The inner repeat id expression. Default: "-1".</summary>
        public string NgRepeatIdExpr { get; set; } = "-1";
    }
}
