using System.Text.Json.Serialization;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;

namespace Gallerel.Libraries.Agent.AutoFields.Attributes
{
    /// <summary>
    /// Make an element show and required if other checkbox is checked and have min and max values.
    /// ex [AttrShowRequiredMaxMinOnCheckbox("chkOwnRouteOnMax",9000000,20)]
    /// </summary>
    public class AttrShowRequiredMaxMinOnCheckbox : IAttribute
    {
        public AttrShowRequiredMaxMinOnCheckbox(string checkbox, double max, double min)
        {
            this.NgFocus = "";

            // Both keys carry the same expression, so the field is required exactly when the
            // checkbox shows it.
            this.NgRequired = "$data." + checkbox;
            this.NgShow = "$data." + checkbox;
            // The constructor takes max before min: (…, 9000000, 20) sets Max to 9000000 and Min
            // to 20.
            this.Max = max;
            this.Min = min;
        }


        [JsonPropertyName("ngRequired")]
        public string NgRequired { get; set; }

        [JsonPropertyName("ngShow")]
        public string NgShow { get; set; }

        [JsonPropertyName("ngFocus")]
        public string NgFocus { get; set; }

        [JsonPropertyName("max")] public double Max { get; set; }
        [JsonPropertyName("min")] public double Min { get; set; }
    }
}
