using System.Text.Json.Serialization;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;

namespace Gallerel.Libraries.Agent.AutoFields.Attributes
{
    //Shows if a object parameter have select specific select
    public class AttributeShowOnSelect : IAttribute
    {
        //Shows if a object parameter have select specific select and value
        public AttributeShowOnSelect(string select, string selectValue)
        {
            // ex 
            //  [AttributeShowOnSelect("lastProcessedMethod", "LastX")]  
            NgShow = "$data." + select + " == " + selectValue;
        }

        //Shows if a object parameter have select specific select and value
        public AttributeShowOnSelect(string select, string selectValue1, string selectValue2)
        {
            // Values are inserted verbatim and unquoted: ("Type", "'A'", "'B'") gives "$data.Type
            // == 'A' || $data.Type == 'B'".
            NgShow = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2}";
        }


        //Shows if a object parameter have select specific select and value
        public AttributeShowOnSelect(string select, string selectValue1, string selectValue2, string selectValue3)
        {
            NgShow = $"$data.{select} == {selectValue1} || $data.{select} == {selectValue2} || $data.{select} == {selectValue3}";
        }

        /// <summary>
        /// Only ngShow is emitted, so this attribute adds no required rule.
        /// </summary>
        [JsonPropertyName("ngShow")] public string NgShow { get; set; }
    }
}
