using System.Text.Json.Serialization;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;

namespace Gallerel.Libraries.Agent.AutoFields.Attributes
{
    /// <summary>
    /// Make an element show and required if a object parameter have select specific select are required and have min and max values.
    /// </summary>
    public class AttrShowRequiredMaxMinOnSelect : IAttribute
    {
        //Shows if a object parameter have select specific select and value
        public AttrShowRequiredMaxMinOnSelect(string select, string selectValue)
        {
            // ex 
            //  [AttrShowRequiredMaxMinOnSelect("lastProcessedMethod", "LastX")]  
            this.NgShow = "$data." + select + " == " + selectValue;
            // Required mirrors visibility. Select values are inserted unquoted, as in
            // AttributeShowRequiredOnSelect.
            this.NgRequired = this.NgShow;
        }


        //Shows if a object parameter have select specific select and value1 or value2
        public AttrShowRequiredMaxMinOnSelect(string select, string selectValue1, string selectValue2)
        {
            this.NgShow = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2}";
            this.NgRequired = this.NgShow;
        }


        //Shows if a object parameter have select specific select and value
        public AttrShowRequiredMaxMinOnSelect(string select, string selectValue1, string selectValue2, string selectValue3)
        {

            this.NgShow = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2} || $data.{select} == {selectValue3}";
            this.NgRequired = this.NgShow;
        }

        [JsonPropertyName("ngRequired")]
        public string NgRequired { get; set; }

        [JsonPropertyName("ngShow")]
        public string NgShow { get; set; }

        [JsonPropertyName("ngFocus")]
        public string NgFocus { get; set; }


        /// <summary>
        /// Max and Min are long here, while the checkbox variants use double, so fractional limits
        /// cannot be expressed.
        /// </summary>
        [JsonPropertyName("max")] public long Max { get; set; }
        [JsonPropertyName("min")] public long Min { get; set; }

    }
}
