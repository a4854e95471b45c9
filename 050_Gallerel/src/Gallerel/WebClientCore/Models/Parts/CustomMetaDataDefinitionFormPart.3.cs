using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Options for the inline custom meta data definition editor. CanManage is a string, so it can
    /// carry an Angular expression as well as a literal "true" or "false".
    /// </summary>
    public class CustomMetaDataDefinitionFormPart
    {
        /// <summary>
        /// Angular scope expression the inline editor reads/writes itself. Pass
        /// <c>"Data"</c> when rendering inside a <c>ng-repeat</c> iterating the multi-item editor
        /// list so each iteration binds its own <c>Data</c> object.
        /// </summary>
        public string? ManagerExpr { get; set; } = null;

        /// <summary>
        /// When <c>true</c>, suppresses the inline definition editor's own outer container and heading;
        /// the caller is then responsible for providing them.
        /// Defaults to <c>false</c>.
        /// </summary>
        public bool Inline { get; set; } = false;

        /// <summary>
        /// Switch that enables the create / clipboard affordances in this partial.
        /// Defaults to <c>"true"</c>.
        /// </summary>
        public string CanManage { get; set; } = "true";

        /// <summary>
        /// Value interpolated as the <c>id=</c> attribute of the inline editor.
        /// Defaults to <c>"{{$id}}"</c>.
        /// </summary>
        public string Id { get; set; } = "{{$id}}";

        /// <summary>
        /// Optional repository permission bit that gates editing; null leaves it unset.
        /// </summary>
        public string? PermittedRepoBit { get; set; }
    }
}
