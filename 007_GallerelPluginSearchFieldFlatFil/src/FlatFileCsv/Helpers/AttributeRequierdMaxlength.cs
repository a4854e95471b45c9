/*
 * Wraps a maximum length as the string property ngMaxlength, so a length of 1 serializes into a
 * schema input as "1".
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;

namespace Gallerel.Plugin.SearchField.FlatFile.FlatFileCsv.Helpers
{
    public class AttributeRequierdMaxlength : IAttribute
    {
        public AttributeRequierdMaxlength(int maxLength) => ngMaxlength =  $"{maxLength}";
        public string ngMaxlength { get; set; }
    }
}
