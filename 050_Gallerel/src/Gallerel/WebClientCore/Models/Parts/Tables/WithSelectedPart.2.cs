using System.Collections.Generic;

namespace Gallerel.WebClientCore.Models.Parts.Tables
{
    /// <summary>Optional multi-select action bar for ng-table pages. Pair with WithSelectedRowPart on each row &lt;td&gt;.</summary>
    public class WithSelectedPart
    {
        /// <summary>Per-action rows. Each WithSelectedAction renders one dropdown item.</summary>
        public List<WithSelectedAction> Actions { get; set; } = new List<WithSelectedAction>();

        /// <summary>Angular scope member holding the multi-select state. Default: "multiCheck".</summary>
        public string MultiCheck { get; set; } = "multiCheck";

        /// <summary>id of the master "select all" checkbox. Default: "multiCheckAll".</summary>
        public string AllCheckboxId { get; set; } = "multiCheckAll";
    }
}
