/*
 * Derives the form name and field ids of a time-interval form from one base id, so several such
 * forms on one page stay distinct.
 */
namespace Gallerel.WebClientCore.Models.Parts
{
    public class TimeIntervalFormPart
    {
        public string BaseId { get; set; } = string.Empty;

        public string NgModel { get; set; } = "timeInterval";

        public string Helper { get; set; } = "timeIntervalEditor";

        public string NgValidated { get; set; } = "!pristine";

        /// <summary>
        /// With BaseId "retry": retryTimeIntervalForm, retryQuantity, retryUnit and
        /// retryDescription.
        /// </summary>
        public string FormName => BaseId + "TimeIntervalForm";

        public string QuantityId => BaseId + "Quantity";

        public string UnitId => BaseId + "Unit";

        public string DescriptionId => BaseId + "Description";
    }
}
