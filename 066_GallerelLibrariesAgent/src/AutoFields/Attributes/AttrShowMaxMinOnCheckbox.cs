using System.Text.Json.Serialization;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;

namespace Gallerel.Libraries.Agent.AutoFields.Attributes
{
    /// <summary>
    /// Make an element show if other checkbox is checked and have min and max values.
    /// ex [AttrShowMaxMinOnCheckbox("chkOwnRouteOnMax",9000000,20)]
    /// </summary>
    public class AttrShowMaxMinOnCheckbox : IAttribute
    {
        /// <summary>
        /// Parameter order is max then min: (…, 9000000, 20) means max 9000000 and min 20.
        /// </summary>
        public AttrShowMaxMinOnCheckbox(string checkbox, double max, double min)
        {
            // Only visibility depends on the checkbox; no required rule is emitted.
            this.NgShow = "$data." + checkbox;
            this.Max = max;
            this.Min = min;
        }

        [JsonPropertyName("ngShow")]
        public string NgShow { get; set; }

        [JsonPropertyName("max")] public double Max { get; set; }
        [JsonPropertyName("min")] public double Min { get; set; }
    }
}
