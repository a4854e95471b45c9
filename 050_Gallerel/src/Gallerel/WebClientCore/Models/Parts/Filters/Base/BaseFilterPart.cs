/*
 * Root of the filter parts. It holds the Angular ng-model name a filter binds to and falls back to
 * "filters" when none is set.
 */
namespace Gallerel.WebClientCore.Models.Parts.Filters.Base
{
    /// <summary>
    /// Based for all filters.
    /// </summary>
    public class BaseFilterPart
    {
        /// <summary>
        /// The ng-model to hold the value for the part.
        /// </summary>
        /// <value>Uses "filters" as default..</value>
        public virtual string NgModel
        {
            get
            {
                // Only null triggers the fallback; an empty or whitespace string is returned
                // unchanged. Example: unset gives "filters", while "" gives "".
                return ngModel != null ? ngModel : "filters";
            }
            set
            {
                ngModel = value;
            }
        }

        /// <summary>
        /// Backing field that stays null until the setter runs.
        /// </summary>
        private string ngModel;
    }
}
