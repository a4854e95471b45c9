using System.Text.Json.Serialization;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;

namespace Gallerel.Libraries.Agent.AutoFields.Attributes
{
    //Shows if a object parameter have select specific select are required
    public class AttributeShowRequiredOnSelect : IAttribute
    {
        //Shows if a object parameter have select specific select and value
        public AttributeShowRequiredOnSelect(string select, string selectValue)
        {
            // ex 
            //  [AttributeShowRequiredOnSelect("lastProcessedMethod", "LastX")]  
            this.NgShow = "$data." + select + " == " + selectValue;
            // Required follows visibility exactly. Values are inserted unquoted, so
            // ("lastProcessedMethod", "LastX") yields "$data.lastProcessedMethod == LastX".
            this.NgRequired = this.NgShow;
        }


        //Shows if a object parameter have select specific select and value1 or value2
        public AttributeShowRequiredOnSelect(string select, string selectValue1, string selectValue2)
        {
            // Loose == applies, so a value of 1 also matches the string "1".
            this.NgShow = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2}";
            this.NgRequired = this.NgShow;
        }


        //Shows if a object parameter have select specific select and value
        public AttributeShowRequiredOnSelect(string select, string selectValue1, string selectValue2, string selectValue3)
        {

            this.NgShow = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2} || $data.{select} == {selectValue3}";
            this.NgRequired = this.NgShow;
        }

        [JsonPropertyName("ngShow")] public string NgShow { get; set; }


        [JsonPropertyName("ngRequired")] public string NgRequired { get; set; }
    }
}
