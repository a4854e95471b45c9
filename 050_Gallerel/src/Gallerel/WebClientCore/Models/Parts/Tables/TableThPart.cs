/*
 * Describes one sortable table header cell and renders its optional attributes as ready-made HTML
 * attribute text. Each Output method returns an empty string when its value is empty, so the
 * template can write it out every time without leaving an empty attribute behind.
 */
namespace Gallerel.WebClientCore.Models.Parts.Tables
{
    public class TableThPart
    {
        public bool IsNameWithChangedCreated { get; set; }

        public string Sortable { get; set; } = string.Empty;

        public string Title { get; set; } = string.Empty;

        public string TitleOutput()
        {
            if (string.IsNullOrEmpty(Title))
            {
                return string.Empty;
            }

            // Title "Last run" gives title="Last run".
            return "title=\"" + Title + "\"";
        }

        public string Text { get; set; } = string.Empty;

        public string NgIf { get; set; } = string.Empty;

        public string NgIfOutput()
        {
            if (string.IsNullOrEmpty(NgIf))
            {
                return string.Empty;
            }

            return "ng-if=\"" + NgIf + "\"";
        }

        public string ThStyle { get; set; } = string.Empty;

        /// <summary>
        /// Setting Class to empty removes the class attribute completely through ClassOutput.
        /// </summary>
        public string Class { get; set; } = "text-left sortable align-top";

        public string ClassOutput()
        {
            if (string.IsNullOrEmpty(Class))
            {
                return string.Empty;
            }

            return "class=\"" + Class + "\"";
        }

        public string StyleOutput()
        {
            if (string.IsNullOrEmpty(ThStyle)) //ThStyle is optinal
            {
                return string.Empty;
            }

            return "style=\"" + ThStyle + "\"";
        }

        public string NgTable { get; set; } = "tableParams";
        
        public bool SortableChangedCreated { get; set; } = true;
    }
}
