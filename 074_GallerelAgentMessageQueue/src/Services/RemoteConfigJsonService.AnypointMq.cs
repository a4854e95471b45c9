/*
 * Supplies the default records and form schemas that the remote configuration UI uses for
 * message-queue monitors; all of the schema builders target Anypoint MQ. Static templates give the
 * starting values of a new ActiveMQ broker, Anypoint MQ broker, MSMQ computer and each of their
 * per-queue entries. Three builders return the Anypoint MQ configuration, authentication and
 * thresholds tabs as lists of ISchema. The thresholds builder also returns two repeat schemas: one
 * for specific queues, whose rows come from GetAnypointMqSpecificQueuesSchema, and one for regex
 * queue filters, whose rows come from GetAnypointMqExcludeFilterSchema. The specific-queue
 * repeat's model template is then rewritten so that new queues take their age thresholds from the
 * parent broker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

namespace Gallerel.Agent.MessageQueue.Services;

public partial class RemoteConfigJsonService : IRemoteConfigJsonService
{
    /// <summary>
    /// Lowercased once at type initialisation, so every test id built below starts with
    /// "gallerel-agent-messagequeue-" followed by a lowercase suffix, for example
    /// "gallerel-agent-messagequeue-anypointmq-broker-clientid".
    /// </summary>
    private static readonly string TestIdPrefix = "Gallerel-Agent-MessageQueue-".ToLower();

    /// <summary>
    /// Matches an ISO 8601 style date-time: a four-digit year and two-digit month, day, hour,
    /// minute and second separated by '-', 'T' and ':'. These may be followed by a fractional
    /// second of any length, then either 'Z' or a signed offset whose hours run 00–23 and minutes
    /// 00–59. Only the offset ranges are checked; month and day accept any two digits. A value with
    /// no zone, or with offset "+24:00", fails. The field is public, static and not readonly, so it
    /// can be reassigned at runtime.
    /// </summary>
    public static string IgnoreDateValidationPattern =
        @"^\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2}(?:\.\d+)?(?:Z|[+-](?:0[0-9]|1[0-9]|2[0-3]):[0-5][0-9])$";

    /// <summary>
    /// Starting values for a new ActiveMQ broker: an empty Guid and blank texts, a local default
    /// endpoint, and age thresholds of one day (warning) and two days (error) built from
    /// TimeSpan(days, h, m, s). Count thresholds are 100 and 500 messages, the queue and filter
    /// lists start empty, and monitoring is enabled.
    /// </summary>
    private static readonly ActiveMqBroker ActiveMqModelTemplate = new()
    {
        BrokerId = Guid.Empty,
        Name = string.Empty,
        Description = string.Empty,
        User = string.Empty,
        Password = string.Empty,
        EvaluationType = ActiveMqEvaluationType.None,
        ConnectionString = "tcp://127.0.0.1:61616",
        WarningTimeSpan = new TimeSpan(1, 0, 0, 0),
        ErrorTimeSpan = new TimeSpan(2, 0, 0, 0),
        ExcludedQueues = new List<ExcludeName>(),
        SpecificQueues = new List<ActiveMqSpecificQueue>(),
        ExcludeFilters = new List<ExcludeFilter>(),
        Enabled = true,
        ErrorLimit = 500,
        WarningLimit = 100
    };

    /// <summary>
    /// Per-queue ActiveMQ defaults use Fixed evaluation and zero for every limit and age, unlike
    /// the broker template.
    /// </summary>
    private static readonly ActiveMqSpecificQueue ActiveMqSpecificQueueModelTemplate = new()
    {
        ConfigurationId = Guid.Empty,
        EvaluationType = ActiveMqEvaluationType.Fixed,
        WarningLimit = 0,
        ErrorLimit = 0,
        WarningTimeSpan = TimeSpan.Zero,
        ErrorTimeSpan = TimeSpan.Zero
    };

    /// <summary>
    /// Anypoint MQ broker defaults keep the one-day and two-day age thresholds but set both count
    /// limits to 0. They start with the Connected Apps checkbox off and the EU panel off.
    /// </summary>
    private static readonly AnypointMqBroker AnypointMqModelTemplate = new()
    {
        BrokerId = Guid.Empty,
        Name = string.Empty,
        Description = string.Empty,
        Username = string.Empty,
        Password = string.Empty,
        UseConnectedAppsAuth = false,
        IsEuPanel = false,
        WarningTimeSpan = new TimeSpan(1, 0, 0, 0),
        ErrorTimeSpan = new TimeSpan(2, 0, 0, 0),
        ExcludedQueues = new List<ExcludeName>(),
        SpecificQueues = new List<AnypointMqSpecificQueue>(),
        ExcludeFilters = new List<ExcludeFilter>(),
        Enabled = true,
        ErrorLimit = 0,
        WarningLimit = 0
    };

    /// <summary>
    /// These zero TimeSpans are not what a new queue row receives. GetAnypointMqThresholdsTab
    /// rewrites both age entries in the serialized template to point at the parent broker's values.
    /// </summary>
    private static readonly AnypointMqSpecificQueue AnypointMqSpecificQueueModelTemplate = new()
    {
        ConfigurationId = Guid.Empty,
        WarningLimit = 0,
        ErrorLimit = 0,
        WarningTimeSpan = TimeSpan.Zero,
        ErrorTimeSpan = TimeSpan.Zero
    };

    /// <summary>
    /// MSMQ defaults list only private queues and use the same 100/500 counts and one/two-day ages
    /// as ActiveMQ. Journal thresholds are set to Percent, with warning at 70 and error at 90.
    /// </summary>
    private static readonly MsmqComputer MsmqModelTemplate = new()
    {
        ComputerId = Guid.Empty,
        Name = string.Empty,
        Description = string.Empty,
        ConnectionString = string.Empty,
        ListPrivateQueues = true,
        ListPublicQueues = false,
        ListSystemQueues = false,
        Enabled = true,
        WarningLimit = 100,
        ErrorLimit = 500,
        WarningTimeSpan = new TimeSpan(1, 0, 0, 0),
        ErrorTimeSpan = new TimeSpan(2, 0, 0, 0),
        Journal = new MsmqJournalThreshold
        {
            EvaluationType = MsmqEvaluationType.Percent,
            WarningQuota = 70,
            ErrorQuota = 90
        }
    };

    /// <summary>
    /// Per-queue MSMQ defaults are Fixed, with every count, quota and age at zero, while the
    /// journal keeps the same 70/90 percent thresholds as the computer template.
    /// </summary>
    private static readonly MsmqSpecificQueue MsmqSpecificQueueModelTemplate = new()
    {
        ConfigurationId = Guid.Empty,
        EvaluationType = MsmqEvaluationType.Fixed,
        WarningLimit = 0,
        ErrorLimit = 0,
        WarningQuota = 0,
        ErrorQuota = 0,
        WarningTimeSpan = TimeSpan.Zero,
        ErrorTimeSpan = TimeSpan.Zero,
        Journal = new MsmqJournalThreshold
        {
            EvaluationType = MsmqEvaluationType.Percent,
            WarningQuota = 70,
            ErrorQuota = 90
        }
    };

    /// <summary>
    /// Builds the general tab: Enabled and IsEuPanel are checkboxes, and the other fields are
    /// required text except Description. OrganizationId, Environment, EnvironmentId and RegionId
    /// are given as string literals rather than nameof, so the compiler does not tie them to a
    /// model property and any rename must be mirrored here by hand.
    /// </summary>
    private static List<ISchema> GetAnypointMqConfigurationTab()
    {
        return [
            new SchemaInput(
                property: nameof(AnypointMqBroker.Enabled),
                fieldType: FieldType.Checkbox,
                label: "Enable AnypointMQ Monitoring",
                description: "Enable monitoring for the AnypointMQ broker."),

            new SchemaInput(
                property: nameof(AnypointMqBroker.IsEuPanel),
                fieldType: FieldType.Checkbox,
                label: "Use EU Anypoint Platform Panel",
                description: "Enable monitoring for the EU Anypoint Platform."),

            new SchemaInputAttrMsgs(
                property: nameof(AnypointMqBroker.Name),
                fieldType: FieldType.text,
                label: "Configuration Name",
                description:
                "Provide a user-friendly name for this configuration. This is also the application name for resources.",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Configuration Name is mandatory." }),

            new SchemaInput(
                property: nameof(AnypointMqBroker.Description),
                fieldType: FieldType.TextArea,
                label: "Description",
                description: "Provide a short description for this configuration."),

            new SchemaInputAttrMsgs(
                property: "OrganizationId",
                fieldType: FieldType.text,
                label: "Organization ID",
                description: "Provide the GUID for the Organization.",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Organization ID is mandatory." }),

            new SchemaInputAttrMsgs(
                property: "Environment",
                fieldType: FieldType.text,
                label: "Environment",
                description: "Provide the name of the Environment (e.g., Prod, Test, QA).",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Environment is mandatory." }),

            new SchemaInputAttrMsgs(
                property: "EnvironmentId",
                fieldType: FieldType.text,
                label: "Environment ID",
                description: "Provide the GUID for the Environment.",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Environment ID is mandatory." }),

            new SchemaInputAttrMsgs(
                property: "RegionId",
                fieldType: FieldType.text,
                label: "Region ID",
                description: "The Region ID (for example, us-east-1, eu-west-1).",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Region ID is mandatory." })
        ];
    }

    /// <summary>
    /// Builds the credential fields around the UseConnectedAppsAuth checkbox. There are four inputs
    /// but only two model properties: Client ID and Username both bind Username, while Client
    /// Secret and Password both bind Password. The first pair carries
    /// AttributeShowRequiredOnCheckbox and the second AttributeHideOnCheckbox on that same
    /// checkbox, so the checkbox decides which labels are offered while the values land in the same
    /// two properties. Changing the property in one pair without the other would split the
    /// credential across properties.
    /// </summary>
    private static List<ISchema> GetAnypointMqAuthenticationTab()
    {
        return [
            new SchemaCheckboxOverrideWithTestId(
                property: "UseConnectedAppsAuth",
                label: "Use Connected Apps",
                description: "Enable 'Client credentials' for authentication and authorization",
                testId: TestIdPrefix + "anypointmq-broker-useconnectedapps"),

            new SchemaInputAttrMsgsWithTestId(
                property: nameof(AnypointMqBroker.Username),
                fieldType: FieldType.text,
                label: "Client ID",
                description: "Provide the Client ID for Anypoint Platform",
                new AttributeShowRequiredOnCheckbox("UseConnectedAppsAuth"),
                new MessageRequired { Required = "Client ID is mandatory." },
                testId: TestIdPrefix + "anypointmq-broker-clientid"),

            new SchemaInputAttrMsgsWithTestId(
                property: nameof(AnypointMqBroker.Password),
                fieldType: FieldType.password,
                label: "Client Secret",
                description: "Provide the Client Secret for Anypoint Platform",
                new AttributeShowRequiredOnCheckbox("UseConnectedAppsAuth"),
                new MessageRequired { Required = "Client Secret is mandatory." },
                testId: TestIdPrefix + "anypointmq-broker-clientsecret"),

            new SchemaInputAttrMsgsWithTestId(
                property: nameof(AnypointMqBroker.Username),
                fieldType: FieldType.text,
                label: "Username",
                description: "Provide the username with proper access rights to the Cloudhub AnypointMQ APIs",
                new AttributeHideOnCheckbox("UseConnectedAppsAuth"),
                new MessageRequired { Required = "Username is mandatory." },
                testId: TestIdPrefix + "anypointmq-broker-username"),

            new SchemaInputAttrMsgsWithTestId(
                property: nameof(AnypointMqBroker.Password),
                fieldType: FieldType.password,
                label: "Password",
                description: "Provide the password for the user",
                new AttributeHideOnCheckbox("UseConnectedAppsAuth"),
                new MessageRequired { Required = "Password is mandatory." },
                testId: TestIdPrefix + "anypointmq-broker-password")
        ];
    }

    /// <summary>
    /// Returns three parts rather than one list, so the caller can place the two repeat schemas
    /// separately from the four broker-wide threshold fields. The tuple order is thresholds,
    /// specific queues, then filters.
    /// </summary>
    private static (List<ISchema> thresholds, SchemaRepeatWithTestId specificQueuesSchema, SchemaRepeatWithTestId
        excludeFiltersSchema) GetAnypointMqThresholdsTab()
    {
        // Each specific queue is shown as one accordion panel that holds the fields from
        // GetAnypointMqSpecificQueuesSchema.
        var specificQueuesAccordions = new SchemaContainersWithTestId(
            containerType: ContainerType.Accordion,
            testId: TestIdPrefix + "monitoring-accordion-anypointmq-specificqueue");
        // The panel title is an interpolation expression in which $parent.$index selects the
        // broker in AnypointMQs and $index selects the queue inside it. For example, the second
        // queue of the first broker reads SpecificQueues[1] of AnypointMQs[0].
        specificQueuesAccordions.AddSchemaInContainer("accordion-anypointmq-specificqueue",
            "Queue: {{$AutoField.this.Settings.Monitoring.AnypointMQs[$parent.$index].SpecificQueues[$index].Name}}",
            GetAnypointMqSpecificQueuesSchema());

        // The repeat binds the SpecificQueues list and passes the per-queue template as the value
        // for each newly added row.
        var repeatSchema = new SchemaRepeatWithTestId(
            "SpecificQueues",
            "Specific Queue Settings",
            "Settings for specific queues.",
            [specificQueuesAccordions],
            AnypointMqSpecificQueueModelTemplate,
            testId: TestIdPrefix + "anypointmq-repeat-specificqueues");

        // Operates on the modelTemplate string the repeat schema holds once it is constructed.
        // Replacing the literal age defaults there makes a new queue start with its broker's
        // Warning and Error TimeSpans instead of zero.
        repeatSchema.modelTemplate = RewriteSpecificQueueTimeSpanDefaultsToBroker(repeatSchema.modelTemplate);

        // Queue Filter RegEx Schemas
        var vhSchema = new SchemaRepeatWithTestId(
            repeatProperty: "ExcludeFilters",
            label: "Queue Filters",
            description:
            "RegEx pattern for filtering queues. Prefix with '!' to INCLUDE only matching names, otherwise EXCLUDE matching names. Examples: '^SYSTEM\\.' excludes items starting with SYSTEM. '^(?!PROD)' includes only items starting with PROD. Case insensitive.",
            children: GetAnypointMqExcludeFilterSchema(),
            defaultValue: new ExcludeFilter { Filter = string.Empty },
            testId: TestIdPrefix + "anypointmq-repeat-excludefilters");

        // Defines the four broker-wide fields. The counts are required and accept integers from 0
        // to int.MaxValue, while the ages are required text checked against a time-span pattern.
        return ([
            // Global Thresholds with TestId attributes
            new SchemaInputAttrMsgsWithTestId(
                property: nameof(AnypointMqBroker.WarningLimit),
                fieldType: FieldType.number,
                label: "Warning Count",
                description:
                "Set the maximum number of allowed messages (>0) to trigger a Warning alert.",
                new AttributeRequiredMaxMin { Required = true, Max = int.MaxValue, Min = 0 },
                new MessageRequired { Required = "Warning Count is mandatory." },
                testId: TestIdPrefix + "anypointmq-broker-warningdepth"),

            new SchemaInputAttrMsgsWithTestId(
                property: nameof(AnypointMqBroker.ErrorLimit),
                fieldType: FieldType.number,
                label: "Error Count",
                description:
                "Set the maximum number of allowed messages (>0) to trigger an Error alert.",
                new AttributeRequiredMaxMin { Required = true, Max = int.MaxValue, Min = 0 },
                new MessageRequired { Required = "Error Count is mandatory." },
                testId: TestIdPrefix + "anypointmq-broker-errordepth"),

            new SchemaInputAttrMsgsWithTestId(
                property: nameof(AnypointMqBroker.WarningTimeSpan),
                fieldType: FieldType.text,
                label: "Warning TimeSpan",
                description:
                $"Specify the age of the first message on the queue to trigger a Warning alert.",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Warning TimeSpan is mandatory." },
                testId: TestIdPrefix + "anypointmq-broker-warningage")
            {
                // Accepts an optional single-digit day count and dot, then hours 0–23 in one or
                // two digits, then two-digit minutes and seconds. So "1.00:00:00" and "5:30:00"
                // pass, while "10.00:00:00" (two-digit days) and "24:00:00" fail. A one-day
                // TimeSpan in the standard .NET form, 1.00:00:00, fits, but ages of ten days or
                // more cannot be entered.
                ValidationPattern = @"^(\d\.)?([0-1]?[0-9]|2[0-3]):[0-5][0-9]:[0-5][0-9]$",
                ValidationMessage = "The value must be a valid timestamp in the format: HH:mm:ss"
            },

            new SchemaInputAttrMsgsWithTestId(
                property: nameof(AnypointMqBroker.ErrorTimeSpan),
                fieldType: FieldType.text,
                label: "Error TimeSpan",
                description:
                $"Specify the age of the first message on the queue to trigger an Error alert.",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Error TimeSpan is mandatory." },
                testId: TestIdPrefix + "anypointmq-broker-errorage")
            {
                ValidationPattern = @"^(\d\.)?([0-1]?[0-9]|2[0-3]):[0-5][0-9]:[0-5][0-9]$",
                ValidationMessage = "The value must be a valid timestamp in the format: HH:mm:ss"
            }
        ], repeatSchema, vhSchema);
    }

    /// <summary>
    /// Rewrites the serialized default row so that each age key holds an expression instead of a
    /// quoted literal. A single-quoted pair such as 'WarningTimeSpan':'00:00:00' becomes
    /// 'WarningTimeSpan':$AutoField.this.Settings.Monitoring.AnypointMQs[$index].WarningTimeSpan,
    /// with no quotes on the right-hand side. If the template uses double quotes or spaces around
    /// the colon, the patterns do not match and the string comes back unchanged.
    /// </summary>
    private static string RewriteSpecificQueueTimeSpanDefaultsToBroker(string modelTemplate)
    {
        // Local helper that builds the replacement for one property; the key is quoted and the
        // broker path is left bare.
        static string aid(string property) => $"'{property}':$AutoField.this.Settings.Monitoring.AnypointMQs[$index].{property}";

        // [^']* matches any value up to the next quote, including an empty one, and every
        // occurrence of the key is replaced, not only the first. A lambda evaluator is used, so
        // the '$' characters in the replacement ($AutoField, $index) are taken literally instead
        // of as substitution tokens.
        modelTemplate = Regex.Replace(
                modelTemplate,
                @"'WarningTimeSpan':'[^']*'",
                _ => aid(nameof(AnypointMqBroker.WarningTimeSpan)));

        // Applies the same rewrite to the error age. The two calls touch different keys, so their
        // order does not matter.
        modelTemplate = Regex.Replace(
            modelTemplate,
            @"'ErrorTimeSpan':'[^']*'",
            _ => aid(nameof(AnypointMqBroker.ErrorTimeSpan)));

        return modelTemplate;
    }

    /// <summary>
    /// A SchemaRepeat that carries an optional test id. The id is a public settable property
    /// initialised from the primary-constructor parameter and is null when omitted.
    /// </summary>
    public class SchemaRepeatWithTestId(
        string repeatProperty,
        string label,
        string description,
        List<ISchema> children,
        object defaultValue,
        string? testId = null
    ) : SchemaRepeat(repeatProperty, label, description, children, defaultValue)
    {
        public string? testId { get; set; } = testId;
    }

    /// <summary>
    /// Adds the same optional test id to a container schema; it is used for the specific-queue
    /// accordions.
    /// </summary>
    public class SchemaContainersWithTestId(ContainerType containerType, string? testId = null)
        : SchemaContainers(containerType)
    {
        public string? testId { get; set; } = testId;
    }

    /// <summary>
    /// Defines the fields inside each specific-queue panel: a required name, an optional
    /// description, and the same count and age rules as the broker-wide thresholds. Their test ids
    /// use "specificqueue" in place of "broker".
    /// </summary>
    private static List<ISchema> GetAnypointMqSpecificQueuesSchema()
    {
        return [
            new SchemaInputAttrMsgsWithTestId(
                property: nameof(AnypointMqSpecificQueue.Name),
                fieldType: FieldType.text,
                label: "Queue Name",
                description:
                "Provide the exact name of the queue. If the queue name changes, update this configuration to match.",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Queue Name is mandatory." },
                testId: TestIdPrefix + "anypointmq-specificqueue-name"),

            new SchemaInputAttrMsgsWithTestId(
                property: nameof(AnypointMqSpecificQueue.Description),
                fieldType: FieldType.TextArea,
                label: "Description",
                description: "Provide a user-friendly short description for this configuration.",
                new AttributeRequired { Required = false },
                new MessageRequired(),
                testId: TestIdPrefix + "anypointmq-specificqueue-description"),

            new SchemaInputAttrMsgsWithTestId(
                property: nameof(AnypointMqSpecificQueue.WarningLimit),
                fieldType: FieldType.number,
                label: "Warning Count",
                description:
                "Set the maximum number of allowed messages (>0) to trigger a Warning alert.",
                new AttributeRequiredMaxMin { Required = true, Max = int.MaxValue, Min = 0 },
                new MessageRequired { Required = "Warning Count is mandatory." },
                testId: TestIdPrefix + "anypointmq-specificqueue-warningdepth"),

            new SchemaInputAttrMsgsWithTestId(
                property: nameof(AnypointMqSpecificQueue.ErrorLimit),
                fieldType: FieldType.number,
                label: "Error Count",
                description:
                "Set the maximum number of allowed messages (>0) to trigger an Error alert.",
                new AttributeRequiredMaxMin { Required = true, Max = int.MaxValue, Min = 0 },
                new MessageRequired { Required = "Error Count is mandatory." },
                testId: TestIdPrefix + "anypointmq-specificqueue-errordepth"),

            new SchemaInputAttrMsgsWithTestId(
                property: nameof(AnypointMqSpecificQueue.WarningTimeSpan),
                fieldType: FieldType.text,
                label: "Warning TimeSpan",
                description:
                $"Specify the age of the first message on the queue to trigger a Warning alert.",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Warning TimeSpan is mandatory." },
                testId: TestIdPrefix + "anypointmq-specificqueue-warningage")
            {
                // Uses the same time-span pattern as the broker fields, so a queue's ages are also
                // limited to under ten days.
                ValidationPattern = @"^(\d\.)?([0-1]?[0-9]|2[0-3]):[0-5][0-9]:[0-5][0-9]$",
                ValidationMessage = "The value must be a valid timestamp in the format: HH:mm:ss"
            },

            new SchemaInputAttrMsgsWithTestId(
                property: nameof(AnypointMqSpecificQueue.ErrorTimeSpan),
                fieldType: FieldType.text,
                label: "Error TimeSpan",
                description:
                $"Specify the age of the first message on the queue to trigger an Error alert.",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Error TimeSpan is mandatory." },
                testId: TestIdPrefix + "anypointmq-specificqueue-errorage")
            {
                ValidationPattern = @"^(\d\.)?([0-1]?[0-9]|2[0-3]):[0-5][0-9]:[0-5][0-9]$",
                ValidationMessage = "The value must be a valid timestamp in the format: HH:mm:ss"
            }
        ];
    }

    /// <summary>
    /// Builds the content of each regex filter row for a broker: an Enabled checkbox and a required
    /// filter expression. Both are wrapped in one accordion container, which is returned as a
    /// single-item list.
    /// </summary>
    private static List<ISchema> GetAnypointMqExcludeFilterSchema()
    {
        var containersSchema = new SchemaContainers(ContainerType.Accordion);

        List<ISchema> columns = [
            new SchemaCheckboxOverrideWithTestId(
                property: "Enabled",
                label: "Enabled",
                description: "When checked, this filter is active and will be applied.",
                testId: TestIdPrefix + "anypointmq-excludefilter-enabled"),
            new SchemaInputAttrMsgs(
                property: nameof(ExcludeFilter.Filter),
                fieldType: FieldType.text,
                label: "Filter Expression",
                description:
                "RegEx pattern for filtering. Prefix with '!' to INCLUDE only matching names, otherwise EXCLUDE matching names. Case insensitive.",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Filter Expression is mandatory." })
        ];
        // The panel title combines AngularJS markup and interpolation. ng-show displays a red ban
        // icon only when the filter's Enabled is false, and the filter text follows it.
        // $parent.$index and $index select the broker and the filter, as in the specific-queue
        // header.
        containersSchema.AddSchemaInContainer("accordionAnypointMQExclusions",
            @"<span ng-show=""!$AutoField.this.Settings.Monitoring.AnypointMQs[$parent.$index].ExcludeFilters[$index].Enabled""><i class=""far fa-fw fa-ban text-danger"" title=""Disabled""></i></span>" +
            " Filter: {{$AutoField.this.Settings.Monitoring.AnypointMQs[$parent.$index].ExcludeFilters[$index].Filter}}",
            columns);

        // The filter repeat built in GetAnypointMqThresholdsTab takes this list as its children,
        // so each filter row holds exactly one accordion.
        return [containersSchema];
    }
}
