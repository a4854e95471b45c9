/*
 * Single-column form of CardRowDetailsView. It has the same FirstCol members and defaults
 * (disabled, required, text type, empty min and max) but no title.
 */
namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.SharedModel
{
    public class CardSingleColRowDetailsView
    {
        public string FirstColAttrId { get; set; }

        public string FirstColAttrLabel { get; set; }

        public string FirstColAttrValue { get; set; }

        public string FirstColAttrDescriprion { get; set; }

        public string FirstColIconClass { get; set; }

        public string FirstColDisabled { get; set; } = "Disabled";

        public string FirstColRequired { get; set; } = "required";

        public string FirstColType { get; set; } = "text";

        public string FirstColMin { get; set; } = "";

        public string FirstColMax { get; set; } = "";
    }
}
