namespace Gallerel.WebClientCore.Models.Parts.Tables
{
    /// <summary>Renders the standard &lt;th&gt; element for an ng-table header row.</summary>
    public class TableThPart
    {
        /// <summary>
        /// Renders the combined Name/Changed/Created header cell instead of a plain text column.
        /// </summary>
        public bool IsNameWithChangedCreated { get; set; }

        /// <summary>Optional native tooltip text. Renders as title="..." on the &lt;th&gt;.</summary>
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// Each *Output method emits nothing for an empty value, so the view never writes empty
        /// attributes such as title="". Values are inserted without HTML encoding.
        /// </summary>
        public string TitleOutput()
        {
            if (string.IsNullOrEmpty(Title)) { return string.Empty; }
            return "title=\"" + Title + "\"";
        }

        /// <summary>Column header text.</summary>
        public string Text { get; set; } = string.Empty;

        /// <summary>Sort key of the column. Empty for non-sortable columns.</summary>
        public string Sortable { get; set; } = string.Empty;

        /// <summary>Angular expression that gates rendering.</summary>
        public string NgIf { get; set; } = string.Empty;

        /// <summary>Inline style attribute.</summary>
        public string ThStyle { get; set; } = string.Empty;

        /// <summary>
        /// An empty NgIf emits no attribute, so the column is always rendered.
        /// </summary>
        public string NgIfOutput()
        {
            if (string.IsNullOrEmpty(NgIf)) { return string.Empty; }
            return "ng-if=\"" + NgIf + "\"";
        }

        /// <summary>
        /// An empty ThStyle emits no style attribute.
        /// </summary>
        public string StyleOutput()
        {
            if (string.IsNullOrEmpty(ThStyle)) { return string.Empty; }
            return "style=\"" + ThStyle + "\"";
        }

        /// <summary>When <c>true</c>, the column is rendered as a sortable ChangedCreated cell. Default <c>true</c>.</summary>
        public bool SortableChangedCreated { get; set; } = true;

        /// <summary>Angular scope member containing the table parameters used for sorting. Default: "tableParams".</summary>
        public string NgTable { get; set; } = "tableParams";

        /// <summary>Class attribute on the &lt;th&gt;.</summary>
        public string Class { get; set; } = "text-left sortable align-top";

        /// <summary>
        /// Setting Class to empty removes the class attribute entirely, including the default
        /// sortable styling.
        /// </summary>
        public string ClassOutput()
        {
            if (string.IsNullOrEmpty(Class)) { return string.Empty; }
            return "class=\"" + Class + "\"";
        }
    }
}
