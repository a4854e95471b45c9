using System.Text.Json.Serialization;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;

namespace Gallerel.Libraries.Agent.AutoFields.Attributes
{
    /// <summary>
    /// Make an element show and required (when checked) if other checkbox is checked and have min and max values.
    /// ex [AttrShowRequiredConditionalMaxMinOnCheckbox("chkOwnRouteOnMax",9000000,20)]
    /// </summary>
    public class AttrShowRequiredConditionalMaxMinOnCheckbox : IAttribute
    {
        public AttrShowRequiredConditionalMaxMinOnCheckbox(string checkbox, double max, double min)
        {
            this.NgFocus = "";

            // The required rule and the ngIf condition share the checkbox expression, so the field
            // is required only while the box is checked.
            this.NgRequired = "$data." + checkbox;
            // This emits an ngIf key instead of ngShow. Max and min keep the max-then-min order of
            // the other checkbox variants.
            this.NgIf = "$data." + checkbox;
            this.Min = min;
            this.Max = max;
        }

        [JsonPropertyName("ngRequired")]
        public string NgRequired { get; set; }

        [JsonPropertyName("ngIf")]
        public string NgIf { get; set; }

        [JsonPropertyName("ngFocus")]
        public string NgFocus { get; set; }

        [JsonPropertyName("max")]
        public double Max { get; set; }

        [JsonPropertyName("min")]
        public double Min { get; set; }
    }
}
