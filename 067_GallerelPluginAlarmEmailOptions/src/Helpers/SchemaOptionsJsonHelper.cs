/*
 * Builds the JSON form schema for this plugin's settings and returns it as a string. A root
 * container with no values gets one tab container holding two tabs: mail options and monitoring
 * state options. The field lists for those tabs come from the two private builders. Several fields
 * are shown or hidden by NgShow expressions that name a checkbox property in the same tab, so
 * those property names and expressions must change together.
 */
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;

using Newtonsoft.Json;

namespace Gallerel.Plugin.Alarm.EmailOptions.Helpers
{
    public static class SchemaOptionsJsonHelper
    {
        public static string GetSettingsSchema()
        {
            var autoFieldsContainer = new AutoFieldsContainer
            {
                values = null,
                schema = []
            };

            // Each AddSchemaInContainer call below adds one tab, given a key, an HTML label made
            // of an icon span and text, and the tab's field list.
            var mainTabsContainer = new SchemaContainers(ContainerType.tab);

            // General
            mainTabsContainer.AddSchemaInContainer("emailWithOptionsRecipientsTab", "<span><i class=\"far fa-fw fa-envelopes-bulk\" title=\"Manage e-mail send options\"></i></span> Mail options", GetMailOptionsTab());

            // Advanced 
            mainTabsContainer.AddSchemaInContainer("emailWithOptionsSpecificMonitoringStateOptions", "<span><i class=\"far fa-fw fa-traffic-light\" title=\"Monitoring state options\"></i></span> Monitoring state options", GetAdvancedOptionsTab());

            // The filled tab container becomes the only entry in the root schema list, which
            // started empty.
            autoFieldsContainer.AddSchema(mainTabsContainer);

            // Serialized with Newtonsoft.Json; the values field is null, so the output describes
            // the form layout only.
            return JsonConvert.SerializeObject(autoFieldsContainer);
        }



        private static List<ISchema> GetMailOptionsTab()
        {
            // The OverrideDefaultSubject checkbox leads the tab; the two subject inputs below show
            // only while it is checked, through an NgShow expression naming that property.
            var schemas = new List<ISchema>
            {
                new SchemaCheckbox("OverrideDefaultSubject", "Override default subject", "Override the default subject for e-mails sent using this Monitor View configuration")
            };

            // Each subject field gets its own attribute instance and a required message; the
            // description lists the macros users may type.
            schemas.Add(new SchemaInputAttrMsgs("Subject", FieldType.text, "Subject",
                "The subject for e-mails sent using this Monitor View configuration. You can use macros like: {Customer}, {Environment}, {Version}, {Status}, {DateTime}, {StatusAndCount} and {Alarm.JsonPath:...}.",
                new AttributeShowOnCheckbox(string.Empty) { NgShow = $"$AutoField.this.OverrideDefaultSubject" },
                new Gallerel.Libraries.Models.Generic.AutoFields.Messages.MessageRequired())
            );


            schemas.Add(new SchemaInputAttrMsgs("RecurrenceSubject", FieldType.text, "Recurrence Subject",
                "The recurrence subject for e-mails sent using this Monitor View configuration. You can use macros like: {Customer}, {Environment}, {Version}, {Status}, {DateTime}, {StatusAndCount} and {Alarm.JsonPath:...}.",
                new AttributeShowOnCheckbox(string.Empty) { NgShow = $"$AutoField.this.OverrideDefaultSubject" },
                new Libraries.Models.Generic.AutoFields.Messages.MessageRequired()));

            // Recipients
            schemas.Add(new SchemaCheckbox("OverrideDefaultMailTo", "Override default recipient list", "When checked, use a non-default list of e-mail recipients"));

            // The MailTo repeat shows only while OverrideDefaultMailTo is checked. Each row uses
            // the schema from MailSchemaJsonHelper.RepeatMailToSchema, and the MailTo with an
            // empty Address is passed as the model template for rows.
            SchemaRepeat repeatField = new SchemaRepeatAttr("MailTo", "Mail To", "Override the default mail to recipients by providing a new set of mail to recipients to use for this specific Monitor View. The default settings apply for an empty list.",
                MailSchemaJsonHelper.RepeatMailToSchema(),
                new Models.MailTo()
                {
                    Address = string.Empty
                },
                new AttributeShowOnCheckbox(string.Empty) { NgShow = $"$AutoField.this.OverrideDefaultMailTo" });

            // Added as an ISchema; SchemaRepeatAttr is used instead of SchemaRepeat so the
            // show-on-checkbox attribute travels with the repeat.
            schemas.Add(repeatField);

            return schemas;
        }


        private static List<ISchema> GetAdvancedOptionsTab()
        {
            var schemas = new List<ISchema>
            {
                new SchemaCheckbox("UseDefaultSendOn", "Use default Monitoring state options", "When checked, use the default Monitoring state options")
            };

            // The leading ! inverts the condition: these fields show only while UseDefaultSendOn
            // is unchecked. This one instance is shared by all five fields below, so editing it
            // affects them all.
            var showOnOverrideIsChecked = new AttributeShowOnCheckbox(string.Empty) {NgShow = $"!$AutoField.this.UseDefaultSendOn" };

            // Five checkbox fields follow, one per monitoring state: OK, Warning, Error,
            // Unavailable and connection error, each with a required message and an icon label.
            schemas.Add(new SchemaInputAttrMsgs("SendOnOK", FieldType.checkbox, "<span><i class=\"far fa-fw fa-check text-success\" title=\"OK\"></i></span> Send Alarm on OK", "When checked, send alarms to the e-mail recipients for Monitor Views changing its state to the 'OK' state",
                showOnOverrideIsChecked,
                new Gallerel.Libraries.Models.Generic.AutoFields.Messages.MessageRequired()));

            schemas.Add(new SchemaInputAttrMsgs("SendOnWarning", FieldType.checkbox, "<span><i class=\"far fa-fw fa-triangle-exclamation text-warning\" title=\"Warning\"></i></span> Send Alarm on Warning", "When checked, send alarms to the e-mail recipients for Monitor Views changing its state to the 'Warning' state",
                showOnOverrideIsChecked,
                new Gallerel.Libraries.Models.Generic.AutoFields.Messages.MessageRequired()));

            schemas.Add(new SchemaInputAttrMsgs("SendOnError", FieldType.checkbox, "<span><i class=\"far fa-fw fa-circle-xmark text-danger\" title=\"Error\"></i></span> Send Alarm on Error", "When checked, send alarms to the e-mail recipients for Monitor Views changing its state to the 'Error' state",
                showOnOverrideIsChecked,
                new Gallerel.Libraries.Models.Generic.AutoFields.Messages.MessageRequired()));

            schemas.Add(new SchemaInputAttrMsgs("SendOnUnavailable", FieldType.checkbox, "<span><i class=\"far fa-fw fa-octagon-xmark text-secondary\" title=\"Unvailable\"></i></span> Send Alarm on Unavailable", "When checked, send alarms to the e-mail recipients for Monitor Views changing its state to the 'Unavailable' state",
                showOnOverrideIsChecked,
                new Gallerel.Libraries.Models.Generic.AutoFields.Messages.MessageRequired()));

            // The connection error state is stored under the property name SendOnSourceError.
            schemas.Add(new SchemaInputAttrMsgs("SendOnSourceError", FieldType.checkbox, "<span><i class=\"far fa-fw fa-hexagon-xmark text-dark\" title=\"Connection Error\"></i></span> Send Alarm on Connection Error", "When checked, send alarms to the e-mail recipients for Monitor Views changing its state to the 'Connection Error' state",
                showOnOverrideIsChecked,
                new Gallerel.Libraries.Models.Generic.AutoFields.Messages.MessageRequired()));

            return schemas;
        }
    }
}
