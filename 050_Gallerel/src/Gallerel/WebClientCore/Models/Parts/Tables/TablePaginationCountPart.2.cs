namespace Gallerel.WebClientCore.Models.Parts.Tables
{
    /// <summary>This class is used to generate the ng count messages of tables with pagination.</summary>
    public class TablePaginationCountPart
    {
        /// <summary>
        /// Users of this constructor must check the derived plural.
        /// </summary>
        public TablePaginationCountPart(string singular)
        {
            // Consumers must provide the singular name of the items in the table, e.g. "User", "Log", "Device Type".
            // The Plural name can also be overridden but is by default singular + "s". e.g.: "Users", "Logs", "Device Types"
            Singular = singular;
            // For "Category" this gives "Categorys"; irregular names need the two-argument
            // constructor.
            Plural = singular + "s";
        }
		/// <summary>
		/// Use this when singular + "s" is wrong, for example "Entry" and "Entries".
		/// </summary>
		public TablePaginationCountPart(string singular, string plural)
		{
			// Consumers must provide both the singular and the plural name of the items in the table.
			Singular = singular;
			// Stored exactly as given; nothing is derived or checked.
			Plural = plural;
		}

		/// <summary>A string with the <i>singular</i> name of the items in the table.</summary>
		public string Singular { get; set; }

		/// <summary>A string with the <i>plural</i> name of the items in the table.</summary>
		public string Plural { get; set; }

        /// <summary>Angular scope member containing the object with pagination entries. Default: "pagination".</summary>
        public string NgModel { get; set; } = "pagination";

        /// <summary>Member name holding the NgTable object used inside the Angular controller. Default: "tableParams".</summary>
        public string NgTable { get; set; } = "tableParams";

        /// <summary>Margin class for the control. Default: "my-2".</summary>
        public string Margin { get; set; } = "my-2";
    }
}
