using System.Text.Json.Serialization;
using Gallerel.Agent.Core.AutoFields.Attributes.Interfaces;

namespace Gallerel.Agent.Core.AutoFields.Attributes
{
    /// <summary>
    /// Hides the field while the checkbox is on, requires it while it is off, and also sets numeric bounds.
    /// </summary>
    public class AttributeHideRequiredMaxMinOnCheckbox : IAttribute
    {
        public AttributeHideRequiredMaxMinOnCheckbox(string checkbox, long max, long min)
        {
            // Serialized as an empty ngFocus rather than being left out.
            this.NgFocus = "";
            this.NgRequired = "!$data." + checkbox;
            this.NgHide = "$data." + checkbox;

            // Bounds are stored unchecked; min greater than max is not rejected.
            this.Max = max;
            this.Min = min;
        }

        [JsonPropertyName("ngRequired")]
        public string NgRequired { get; set; }

        [JsonPropertyName("ngHide")]
        public string NgHide { get; set; }

        [JsonPropertyName("ngFocus")]
        public string NgFocus { get; set; }

        [JsonPropertyName("max")]
        public long Max { get; set; }

        [JsonPropertyName("min")]
        public long Min { get; set; }
    }
}
