/*
 * Builds the form schema for a repeatable list of HTTP header entries, shown as an accordion
 * container. Each entry has an Enabled checkbox and Key and Value text inputs, both marked
 * required with their own error messages. The accordion's header template binds to
 * HTTPHeaders[$index], the same name as the settings property that stores these entries.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;

namespace Gallerel.Plugin.Alarm.Webhook.Helpers
{
    public static class BaseSchemaJsonHelper
    {
        /// <summary>
        /// Returns a new one-item list on each call, holding only the accordion container.
        /// </summary>
        public static List<ISchema> RepeatHTTPHeadersSchema()
        {
            SchemaContainers accordionContainerSchema = new SchemaContainers(ContainerType.accordion);

            List<ISchema> accordionContainerSchemaContainers =
            [
                new SchemaInput("Enabled", FieldType.checkbox, "Enabled", "When checked, this entry is added to the HTTP request"),

                new SchemaInputAttrMsgs("Key", FieldType.text, "Key", "The name of the HTTP header", new AttributeRequired { Required = true }, new MessageRequired { Required = "Key name is required" }),

                new SchemaInputAttrMsgs("Value", FieldType.text, "Value", "Value for HTTP header", new AttributeRequired { Required = true }, new MessageRequired { Required = "Value for Key is required" }),
            ];

            // The header hides the red ban icon when the entry's Enabled is true, so only disabled
            // entries show it, followed by the entry's Key.
            accordionContainerSchema.AddSchemaInContainer("accordionRepeatHTTPHeadersSchema", @"<span ng-hide=""$AutoField.this.HTTPHeaders[$index].Enabled""><i class=""far fa-fw fa-ban text-danger"" title=""Disabled""></i></span> Key: {{$AutoField.this.HTTPHeaders[$index].Key}}", accordionContainerSchemaContainers);

            return [
                accordionContainerSchema
            ];
        }
    }
}
