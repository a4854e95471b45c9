/*
 * Builds the JSON form schema that describes the webhook plugin's four settings fields, each with
 * a key, field type, label, help text, required flag and validation message. The fields are added
 * in a fixed order to an AutoFieldsContainer, which Newtonsoft then serializes. The keys match the
 * JSON property names that HttpAlarm.LoadHttpSettings reads, so renaming one here without renaming
 * it there means that setting is no longer picked up.
 */
using VALRITO.Models.Generic.AutoFields;
using VALRITO.Models.Generic.AutoFields.Schemas;
using VALRITO.Models.Generic.AutoFields.Types;
using VALRITO.Models.Generic.AutoFields.Schemas.Interfaces;
using VALRITO.Models.Generic.AutoFields.Attributes;
using VALRITO.Models.Generic.AutoFields.Messages;
using System.Collections.Generic;
using VALRITO.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace IM.Plugin.Alarm.Webhook.Helpers
{
  /// <summary>
  /// Used for configuration management.
  /// </summary>
  public static class SchemaJsonHelper
  {
    public static string GetSettingsSchema()
    {
      var container = new AutoFieldsContainer();
      // Only the form layout is produced here, so no field values are supplied.
      container.values = null;
      // The list must exist before any AddSchema call, because AddSchema appends to it directly.
      container.schema = new List<ISchema>();

      container.AddSchema(new SchemaInputAttrMsgs(
              "WebClientURL",
              FieldType.Text,
              "Web Client URL",
              "The URL to Gallerel, use a DNS name or IP-address of the server to allow links in JSON to work correctly.",
              new AttributeRequired { Required = true },
              new MessageRequired { Required = "Web Client URL is required" }
          ));

      container.AddSchema(new SchemaInputAttrMsgs(
              "URL",
              FieldType.Text,
              "URL",
              "The URL to which the alert will be sent.",
              new AttributeRequired { Required = true },
              new MessageRequired { Required = "URL is required" }
          ));

      // The checkbox value is later read back with bool.Parse, so it has to arrive as a true or
      // false value.
      container.AddSchema(new SchemaInputAttrMsgs(
              "Compress",
              FieldType.Checkbox,
              "Compress Body",
              "Whether the body of the alert should be compressed.",
              new AttributeRequired { Required = false },
              new MessageRequired { Required = string.Empty }
          ));

      container.AddSchema(new SchemaInputAttrMsgs(
              "TestURL",
              FieldType.Text,
              "Test URL",
              "The URL to which test alerts will be sent.",
              new AttributeRequired { Required = false },
              new MessageRequired { Required = "Test URL is required" }
          ));

      // The fields are serialized in the order they were added.
      return JsonConvert.SerializeObject(container);
    }

    /// <summary>
    /// Private extension helper, so it can only be called from inside this class.
    /// </summary>
    private static void AddSchema(this AutoFieldsContainer container, ISchema schema)
    {
      container.schema.Add(schema);
    }
  }
}
