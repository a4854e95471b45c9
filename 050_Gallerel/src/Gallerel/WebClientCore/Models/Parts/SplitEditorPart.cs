/*
 * Settings for one occurrence of the split editor markup, which defaults to an editable editor of
 * type html and size medium.
 */
using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Controls one occurrence of the shared split editor markup. JSManager is the controller scope holding the editor state.
    /// </summary>
    public class SplitEditorPart : BasePart
    {
        public string JSManager { get; set; }

        public string TextareaAttributes { get; set; }

        public string EditorType { get; set; } = "html";

        public bool ReadOnly { get; set; }

        public string ReadOnlyExpression { get; set; }      // dynamic form of ReadOnly

        /// <summary>
        /// Defaults to -1 when no custom metadata entry is given.
        /// </summary>
        public int CustomMetaDataId { get; set; } = -1;

        public string EditorSize { get; set; } = "medium";

        /// <summary>
        /// An Angular expression kept as text, so "-1" reaches the template as a literal, not a
        /// number.
        /// </summary>
        public string NgRepeatIdExpr { get; set; } = "-1";

        public bool Inline { get; set; }
    }
}
