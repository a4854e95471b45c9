/*
 * Holds the singular and plural entity words and the scope names a table's pagination count
 * display binds to.
 */
namespace Gallerel.WebClientCore.Models.Parts.Tables
{
    public class TablePaginationCountPart
    {
        public TablePaginationCountPart(string singular)
        {
            Singular = singular;
            // The plural defaults to the singular plus "s", so "alarm" gives "alarms"; use the
            // two-argument constructor for irregular plurals.
            Plural = singular + "s";
        }

        public TablePaginationCountPart(string singular, string plural)
        {
            Singular = singular;
            Plural = plural;
        }

        public string Singular { get; set; }

        public string Plural { get; set; }

        public string NgModel { get; set; } = "pagination";

        public string NgTable { get; set; } = "tableParams";

        public string Margin { get; set; } = "my-2";
    }
}
