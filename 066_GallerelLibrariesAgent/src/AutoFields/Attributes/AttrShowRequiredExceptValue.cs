using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;

namespace Gallerel.Libraries.Agent.AutoFields.Attributes
{
    /// <summary>
    /// Make a field required when checkbox is checked UNLESS another field has a specific value.
    /// Example: "Description" is required when "chkCopyRemark" is checked, UNLESS "Remark" has value "No comment"
    /// </summary>
    public class AttrShowRequiredExceptValue : IAttribute
    {
        /// <summary>
        /// Shows the field and makes it required when checkbox is checked and excludeField doesn't have excludeValue
        /// </summary>
        /// <param name="checkbox">Checkbox field name that controls visibility</param>
        /// <param name="excludeField">Name of the field to check for exclusion</param>
        /// <param name="excludeValue">Value of excludeField that will prevent the field from being required</param>
        public AttrShowRequiredExceptValue(string checkbox, string excludeField, string excludeValue)
        {
            this.ngShow = "$data." + checkbox;
            // excludeValue is wrapped in single quotes, so it is compared as a string and must not
            // contain a quote. ("chkCopyRemark", "Remark", "No comment") gives
            // "$data.chkCopyRemark && $data.Remark !== 'No comment'".
            this.ngRequired = $"$data.{checkbox} && $data.{excludeField} !== '{excludeValue}'";
        }

        public string ngShow { get; set; }
        public string ngRequired { get; set; }
    }
}
