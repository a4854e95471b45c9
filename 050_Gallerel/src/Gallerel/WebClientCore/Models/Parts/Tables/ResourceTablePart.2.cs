namespace Gallerel.WebClientCore.Models.Parts.Tables
{
    /// <summary>This class is used to generate the ng count messages or to apply the scope where actions are bound to a <i>With Selected</i> view.</summary>
    public class ResourceTablePart : TablePaginationCountPart
    {
        /// <summary>
        /// Public field, not a property. It holds markup or an expression for the With Selected
        /// action button.
        /// </summary>
        public string ActionButton = string.Empty;

        /// <summary>For <i>Composite resources</i>, this number can be an angular expression of the <i>ng-model</i> edit or resource ViewModel. Example: NumberOfItems="numberOfItems".</summary>
        public string NumberOfItems { get; set; } = "numberOfItems";

        /// <summary>Angular expression holding the table data. Example: NgTableData="tableData".</summary>
        public string NgTableData { get; set; } = "tableData";

        /// <summary>
        /// Uses the singular name plus "s" as the plural.
        /// </summary>
        public ResourceTablePart(string singular) : base(singular)
        {
        }
        /// <summary>
        /// For names whose plural is irregular.
        /// </summary>
        public ResourceTablePart(string singular, string plural) : base(singular, plural)
        {
        }
        /// <summary>Is the table inside a card or panel?</summary>
        public bool IsInCard { get; set; }

		/// <summary>Will the list also be combined with the With Selected object?</summary>
		public bool ShowWithSelected { get; set; }
	}
}
