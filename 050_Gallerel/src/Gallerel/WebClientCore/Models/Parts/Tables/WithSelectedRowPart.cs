/*
 * Names the multi-check scope object and the id prefix for row checkboxes, plus the row variable
 * and its id expression, which both start empty.
 */
namespace Gallerel.WebClientCore.Models.Parts.Tables
{
    /// <summary>
    /// Model for the row checkbox column shared by the resource tables.
    /// </summary>
    public class WithSelectedRowPart
    {
        public string MultiCheck { get; set; } = "multiCheck";

        public string IdPrefix { get; set; } = "multiCheck";

        public string Row { get; set; } = string.Empty;

        public string RowId { get; set; } = string.Empty;
    }
}
