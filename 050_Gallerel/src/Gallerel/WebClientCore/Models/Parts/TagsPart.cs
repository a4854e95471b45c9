/*
 * Options for one tag selector: the create/modify permission, an element id, and Angular
 * expressions for disabling the control, attaching it to a parent and reacting to select and
 * remove.
 */
using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Controls one occurrence of the shared tag selector markup. JSManager names the object holding the tags.
    /// </summary>
    public class TagsPart : BasePart
    {
        public PermittedCreateOrModify PermittedCreateOrModify { get; set; }

        public string Id { get; set; } = "";

        public string JSManager { get; set; } = "";

        public string NgDisabled { get; set; }

        public string AppendToParent { get; set; }

        public string OnSelect { get; set; }

        public string OnRemove { get; set; }
    }
}
