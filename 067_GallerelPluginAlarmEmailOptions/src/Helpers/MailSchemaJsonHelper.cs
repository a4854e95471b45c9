/*
 * Builds the form schema for a repeatable recipient entry: one text field named "Address",
 * labelled "Mail to", with a required e-mail attribute and separate error texts for a missing and
 * a malformed address. The attribute classes below hold validation settings as plain properties,
 * set once in their constructors.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using System.Collections.Generic;

namespace Gallerel.Plugin.Alarm.EmailOptions.Helpers
{
    /// <summary>
    /// Contains hard coded Json Schema definitions to standardize the forms to the client, each definition used in Swagger interface needs a hard coded JSON schema file in this library.
    /// </summary>
    public static class MailSchemaJsonHelper
    {
        /// <summary>
        /// Builds a new list on each call, holding a single field whose name "Address" matches the
        /// property of MailTo.
        /// </summary>
        public static List<ISchema> RepeatMailToSchema()
        {
            // Json Schemas;
            var repeatMailToSchema = new List<ISchema>
            {
                new SchemaInputAttrMsgs(
                    "Address",
                    FieldType.text,
                    "Mail to",
                    "The e-mail address to the recipient; please enter one entry per recipient",
                    new AttributeEmailRequired(),
                    new MessageEmailValidation { Required = "Mail to address is required",Pattern = "Mail to address must be a valid e-mail address"})
            };

            return repeatMailToSchema;
        }
    }

    /// <summary>
    /// Adds a Pattern message next to the inherited Required one, so a failed format check shows
    /// its own text.
    /// </summary>
    public class MessageEmailValidation : Gallerel.Libraries.Models.Generic.AutoFields.Messages.MessageRequired
    {
        public string Pattern { get; set; }
    }
    public class AttributeEmailRequired : IAttribute
    {
        public AttributeEmailRequired()
        {
            required = true;
            pattern = @"^[^\s@]+@[^\s@]+\.[^\s@]+$";
        }

        public bool required { get; set; }
        public string pattern { get; set; }
    }

    public class AttributeEmailShowRequiredOnCheckbox : Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces.IAttribute
    {
        /// <summary>
        /// The required flag is the string "true", and both visibility and disabling follow one
        /// expression. For "x", ngShow becomes "x" and ngDisabled becomes "!(x)", so the field is
        /// disabled whenever it is hidden. The parentheses keep the negation over compound
        /// expressions such as "a &amp;&amp; b".
        /// </summary>
        public AttributeEmailShowRequiredOnCheckbox(string ngShowExpression)
        {
            ngRequired = "true";
            ngShow = ngShowExpression;
            ngDisabled = "!(" + ngShowExpression + ")";
            // This is the same address pattern used by AttributeEmailRequired.
            pattern = @"^[^\s@]+@[^\s@]+\.[^\s@]+$";
        }
        public string ngRequired { get; set; }
        public string ngShow { get; set; }
        public string ngDisabled { get; set; }
        public string pattern { get; set; }
    }
}
