/*
 * Carries display settings for a two-column card row. Each column has the same set of id, label,
 * value, description, icon, title and input attributes. By default each column is a disabled,
 * required text field with empty min and max.
 */
namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.SharedModel
{
    public class CardRowDetailsView
    {
        public string FirstColAttrId { get; set; }

        public string FirstColAttrLabel { get; set; }

        public string FirstColAttrValue { get; set; }

        public string FirstColAttrDescriprion { get; set; }

        public string FirstColIconClass { get; set; }

        /// <summary>
        /// Holds string text rather than a boolean, with 'Disabled' as the default.
        /// </summary>
        public string FirstColDisabled { get; set; } = "Disabled";

        public string FirstColTitle { get; set; }

        public string FirstColType { get; set; } = "text";

        public string FirstColMin { get; set; } = "";

        public string FirstColMax { get; set; } = "";

        public string FirstColRequired { get; set; } = "required";

        /// <summary>
        /// The second column repeats the first column's members and defaults one for one.
        /// </summary>
        public string SecondColAttrId { get; set; }

        public string SecondColAttrLabel { get; set; }

        public string SecondColAttrValue { get; set; }

        public string SecondColAttrDescriprion { get; set; }

        public string SecondColIconClass { get; set; }

        public string SecondColDisabled { get; set; } = "Disabled";

        public string SecondColTitle { get; set; }

        public string SecondColType { get; set; } = "text";

        public string SecondColMin { get; set; } = "";

        public string SecondColMax { get; set; } = "";

        public string SecondColRequired { get; set; } = "required";
    }
}
