/*
 * Base for filter parts that render a select directive. It keeps a singular and a plural name and
 * picks between them by IsMultiple. It also turns the multiple flag and an optional disable
 * expression into attribute markup the view can write directly. Subclasses pass their names
 * through a constructor; the parameterless one leaves both names unset.
 */
using Microsoft.AspNetCore.Html;

namespace Gallerel.WebClientCore.Models.Parts.Filters.Base
{
    /// <summary>
    /// Base for all Select Directive demanding parts.
    /// </summary>
    public class SelectDirectorPart : BaseFilterPart
    {
        /// <summary>
        /// Leaves Singular and Plural null, so PropertyName carries no name for such parts.
        /// </summary>
        public SelectDirectorPart() : base()
        {
        }

        /// <summary>
        /// Only singular => plural by adding an "s".
        /// </summary>
        public SelectDirectorPart(string singular) : base()
        {
            this.Singular = singular;
            // Example: "statusCode" gives "statusCodes". Irregular plurals need the two-argument
            // constructor.
            this.Plural = singular + "s";
        }

        /// <summary>
        /// Singular / Plural in string form coupled to the select directive.
        /// </summary>
        public SelectDirectorPart(string singular, string plural) : base()
        {
            this.Singular = singular;
            this.Plural = plural;
        }
        /// <summary>
        /// The singular form of the part.
        /// </summary>
        /// <remarks>Results in {{singular}}</remarks>
        private string Singular { get; set; }
        /// <summary>
        /// The plural form of the part.
        /// </summary>
        /// <remarks>Results in {{plural}}</remarks>
        private string Plural { get; set; }

        /// <summary>
        /// Gets/sets if part should be a multiple directive, Placing it inside the ng-model as an array.
        /// </summary>
        public bool IsMultiple { get; set; }

        /// <summary>
        /// The name of the javascript storing the directive.
        /// </summary>
        /// <remarks>typeof string in format "selectDirector{{name}}Options".</remarks>
        public string SelectDirector { get; set; }

        /// <summary>
        /// Ng-disabled expression in string form.
        /// </summary>
        /// <remarks>If not provided "ng-disabled" will not be included.</remarks>
        public string DisabledParameter { get; set; }

        /// <summary>
        /// Same result as NgDisabledParameter, exposed as a property for the view.
        /// </summary>
        public HtmlString NgDisabled {
            get {
                return NgDisabledParameter();
            }
        }

        /// <summary>
        /// Writes the bare HTML multiple attribute when IsMultiple is true and nothing otherwise.
        /// </summary>
        public HtmlString Multiple {
            get {
                return new HtmlString(IsMultiple ? "multiple" : "");
            }
        }

        /// <summary>
        /// Picks the name by mode. Example: a "service" part gives "services" when multiple and
        /// "service" when single, matching the array or single value kept in the ng-model.
        /// </summary>
        public HtmlString PropertyName {
            get {
                return new HtmlString(IsMultiple ? Plural : Singular);
            }
        }

        public HtmlString NgDisabledParameter()
        {
            // Null, empty or whitespace-only input counts as absent, so no empty ng-disabled
            // attribute is ever written.
            if (!string.IsNullOrWhiteSpace(this.DisabledParameter))
            {
                // The expression goes in unencoded between double quotes. Example: "isBusy" gives
                // ng-disabled="isBusy".
                return new HtmlString(@"ng-disabled="""+ this.DisabledParameter +@"""");
            }
            return new HtmlString(string.Empty);
        }
    }
}
