namespace Gallerel.WebClientCore.Models.Parts.Tables
{
    /// <summary>Row checkbox of the With Selected action bar. Pair with WithSelectedPart.</summary>
    public class WithSelectedRowPart
    {
        /// <summary>Angular scope member holding the multi-select state. Default: "multiCheck".</summary>
        public string MultiCheck { get; set; } = "multiCheck";

        /// <summary>Prefix of the checkbox id. Default: "multiCheck".</summary>
        public string IdPrefix { get; set; } = "multiCheck";

        /// <summary>Angular expression of the row item.</summary>
        public string Row { get; set; } = string.Empty;

        /// <summary>Angular expression of the row item's id.</summary>
        public string RowId { get; set; } = string.Empty;
    }
}
