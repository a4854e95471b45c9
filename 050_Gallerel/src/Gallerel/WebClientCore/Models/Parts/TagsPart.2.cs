using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Select2 tag picker. With an empty JSManager, the controller is found through Id.
    /// </summary>
    public class TagsPart : BasePart
    {
        /// <summary>Identifies the controller to get data from, if no JSManager is provided it will use Id to get the default controller to work with. Default: "". Example: JSManager="articleTags".</summary>
        public string JSManager { get; set; } = "";

        /// <summary>Setting part id. Default "". Example: Id="tags-id".</summary>
        public string Id { get; set; } = "";

        /// <summary>Append the select component to a parent other than <i>body</i> root HTML element. Example: AppendToParent="ModalId".</summary>
        public string? AppendToParent { get; set; }

        /// <summary>Angular expression evaluated after a tag is selected. Example: OnSelect="saved()".</summary>
        public string? OnSelect { get; set; }

        /// <summary>Angular expression evaluated after a tag is removed. Example: OnRemove="saved()".</summary>
        public string? OnRemove { get; set; }
    }
}
