/*
 * Builds the JSON form schema that a remote configuration UI renders to edit the IBM MQ agent's
 * settings. GetSchema is the only public entry point. It nests containers (tabs and accordions),
 * repeats and input fields produced by the private builders, then serializes the whole tree with
 * Newtonsoft.Json. Field keys match properties of QueueManager, SpecificQueue and ExcludeFilter,
 * because each repeat supplies one of those objects as the template for a new entry. Label and
 * select expressions address data through paths such as $AutoField.this.QueueManagers[$index] and
 * $AutoField.values, so repeat keys and field names must stay in step with those strings.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.MonitoringAgent.IBMMQ.Models.Settings;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.IBMMQ.Helpers
{
    /// <summary>
    /// Stateless, so every call builds a fresh schema tree and no objects are shared between calls.
    /// </summary>
    public static class RemoteConfigJsonHelper
    {
        /// <summary>
        /// Produces the complete schema string with two top-level tabs: the repeatable queue
        /// manager list and the global settings. Each call rebuilds everything from the helper
        /// methods below.
        /// </summary>
        public static string GetSchema()
        {
            // Select fields read their option lists from this values object through expressions
            // such as $AutoField.values.CultureInfoList, $AutoField.values.SSHSSLCipherSpecs and
            // $AutoField.values.EvaluationType. The serialized values object is therefore expected
            // to carry those keys.
            var container = new AutoFieldsContainer()
            {
                // Auto Fields Schema - to be rendered
                schema = new List<ISchema>(),
                // As any Agent can use any available types - always use the static values objects to provide pre-defined enumerations.
                // All models must be qualified names to determine if we should deserialize into actual objects or not
                values = new MQStaticValues()
            };

            // The main tab container holds exactly two tabs, and both are added before the
            // container is attached to the root schema.
            var tabMain = new SchemaContainers(ContainerType.tab);
            tabMain.AddSchemaInContainer("tabIBMMQ", "IBM MQ", GetIBMMQConnections());
            // The ng-show expression reads the root-level Debug field defined in GetSettings. The
            // bug icon appears in the tab title only while Debug is checked, so renaming that
            // field would silently break this indicator.
            tabMain.AddSchemaInContainer("tabSettings", @"<span ng-show=""$AutoField.this.Debug""><i class=""far fa-fw fa-bug text-warning"" title=""Disabled""></i></span> Settings", GetSettings());

            // AddSchema places the tab container into container.schema, which is the list
            // initialised empty above.
            container.AddSchema(tabMain);

            // Serialized with default Newtonsoft settings, so property names appear exactly as
            // declared on the schema classes.
            return JsonConvert.SerializeObject(container);

        }

        /// <summary>
        /// Root-level fields that sit outside the queue manager repeat: a required Environment text
        /// field, the Debug checkbox and a CultureInfo select fed from the static values list.
        /// </summary>
        private static List<ISchema> GetSettings()
        {
            return new List<ISchema>
            {
                new SchemaInputAttrMsgs("Environment", FieldType.text, "Environment",
                    "The name for the type of Environment (i.e. Test/Prod/QA)",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Environment is required" }),
                new SchemaCheckbox("Debug", "Debug",
                    "When enabled, the agent writes detailed debug information to the local log file. This option is disabled by default"),
                new SchemaSelect("CultureInfo", "Culture Information",
                    "Culture information defines the culturally appropriate format of displaying dates and times",
                    "(key) as value for (key,value) in $AutoField.values.CultureInfoList")
            };
        }

        /// <summary>
        /// Repeat of IBM Websphere MQ Queue Managers each with a sub Tab (array) of different configuration options.
        /// </summary>
        /// <returns>The repeat schema for the queue managers.</returns>
        private static ISchema GetIBMMQConnections()
        {
            // Template copied for each newly added queue manager. Port 1414 matches the default
            // quoted in the Port field's help text, and PollTimeout 110 lies inside the 5–600
            // range enforced on the Advanced tab. TimeSpan(1,0,0,0) means one day and
            // TimeSpan(2,0,0,0) two days, so the error threshold starts later than the warning
            // threshold. The SSL fields start as null and both filter lists start empty.
            var defaultObject = new QueueManager
            {
                Name = "Name",
                Enabled = true,
                Username = string.Empty,
                FilterSystemEnabled = true,
                PollTimeout = 110,
                Password = string.Empty,
                WarningTimeSpan = new TimeSpan(1, 0, 0, 0),
                ErrorTimeSpan = new TimeSpan(2, 0, 0, 0),
                Port = 1414,
                Manager = string.Empty,
                Channel = string.Empty,
                UseSSL = false,
                SSLCipherSpec = null,
                SSLKeyRepository = null,
                SSLCertificateLabel = null,
                SSLPeerNameProperty = null,
                ErrorLimit = 0,
                WarningLimit = 0,
                Server = string.Empty,
                SpecificQueues = new List<SpecificQueue>(),
                ExcludeFilters = new List<ExcludeFilter>()
            };

            // "QueueManagers" is the key that the label expressions in RepeatQueueManagersSchema
            // index with $index, so both must stay identical.
            return new SchemaRepeat("QueueManagers", "Queue Managers", "IBM MQ queue managers, where the agent is searching for resources to monitor", RepeatQueueManagersSchema(), defaultObject);
        }

        /// <summary>
        /// The schema to be repeated each time a new Queue Manager is added to the list.
        /// </summary>
        /// <returns>A list of schemas.</returns>
        private static List<ISchema> RepeatQueueManagersSchema()
        {
            // The result nests as accordion → tab container → five tabs. The tab container is
            // first placed in this list, and the same list then becomes the accordion's content.
            List<ISchema> repeatQueueManagers = new List<ISchema>();

            /*
                CONTAINER
            */

            var tabContainer = new SchemaContainers(ContainerType.tab);

            // Put in a list so that the Repeat add container end up inside of the schema with Name (SchemaRepeat) instead of outside.
            repeatQueueManagers.Add(tabContainer);

            /*
                TAB CONNECTION
            */

            tabContainer.AddSchemaInContainer("tabConnection", @"<span><i class=""far fa-fw fa-gear"" title=""Basic settings""></i></span> Basic", GetConnection());

            /*
                TAB FILTER
            */

            tabContainer.AddSchemaInContainer("tabFilters", @"<span ng-show=""!$AutoField.this.QueueManagers[$index].FilterSystemEnabled""><i class=""far fa-fw fa-minus-square text-danger"" title=""SYSTEM.* entries are not included in the Monitoring""></i></span> <span><i class=""far fa-fw fa-filter"" title=""Advanced filter settings""></i></span> Filter ({{$AutoField.this.QueueManagers[$index].ExcludeFilters.length}})", GetFilterTab());

            /*
                TAB THRESHOLD
            */

            tabContainer.AddSchemaInContainer("tabThresholds", @"<span><i class=""far fa-fw fa-sliders-h"" title=""Thresholds""></i></span> Thresholds", GetQueues());

            /*
                TAB ADVANCED
            */

            tabContainer.AddSchemaInContainer("tabAdvanced", @"<span><i class=""far fa-fw fa-gear"" title=""Advanced settings""></i></span> Advanced", GetAdvancedTab());

            /*
                TABS AUTHENTICATION
            */

            tabContainer.AddSchemaInContainer("tabAuthentication", @"<span><i class=""far fa-fw fa-user-secret"" title=""Authentication settings""></i></span>  Authentication {{$AutoField.this.QueueManagers[$index].AuthenticationEnabled?'(*)':''}}", GetAuthenticationTab());

            /*
                ACCORDION QUEUE MANAGER: {NAME}
            */

            var accordionContainer = new SchemaContainers(ContainerType.accordion);
            // The accordion header binds to the current entry's Enabled and Name. A ban icon
            // appears when Enabled is false, and the title tracks the Name typed on the Basic tab.
            accordionContainer.AddSchemaInContainer("accordionServer", @"<span ng-show=""!$AutoField.this.QueueManagers[$index].Enabled""><i class=""far fa-fw fa-ban text-danger"" title=""Disabled""></i></span> Queue Manager: {{$AutoField.this.QueueManagers[$index].Name}}", repeatQueueManagers);
            // A single accordion is returned. SchemaRepeat repeats it once per queue manager.
            return new List<ISchema> { accordionContainer };
        }
        /// <summary>
        /// Username and Password are shown and required only while the AuthenticationEnabled
        /// checkbox is ticked. The tab title shows '(*)' when that same flag is true.
        /// </summary>
        private static List<ISchema> GetAuthenticationTab()
        {
            return new List<ISchema>
            {
                new SchemaInput("AuthenticationEnabled", FieldType.checkbox, "Use authentication", "When checked, authenticate connection using the provided credentials"),
                new SchemaInputAttrMsgs("Username", FieldType.text, "User name", "The name of the 'User' account with proper access rights",
                    new AttrShowRequiredOnCheckbox("AuthenticationEnabled"),
                    new MessageRequired { Required = "User name is required" }),
                new SchemaInputAttrMsgs("Password", FieldType.password, "Password","The password for the user",
                    new AttrShowRequiredOnCheckbox("AuthenticationEnabled"),
                    new MessageRequired { Required = "Password is required" }),
            };
        }

        /// <summary>
        /// Connection fields for one queue manager. Server, Manager, Port, Channel and Name are
        /// always required, while Description is optional and carries an empty message. The SSL
        /// fields depend on the UseSSL checkbox in different ways. The cipher select gets
        /// AttrShowRequiredOnCheckbox through its attr initializer, and the key repository uses
        /// AttributeShowRequiredOnCheckbox with a false argument. Peer name and certificate label
        /// use only AttributeShowOnCheckbox, so no required message is attached to them.
        /// </summary>
        private static List<ISchema> GetConnection()
        {
            return new List<ISchema>
            {
                new SchemaInput("Enabled", FieldType.checkbox, "Enable IBM MQ monitoring",
                    "When checked, monitor the specified IBM MQ queue manager"),
                new SchemaInputAttrMsgs("Name", FieldType.text, "Display name",
                    "Display name for the configuration of the specified Queue Manager",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Queue Manager Display name is required" }),
                 new SchemaInputAttrMsgs("Description", FieldType.textarea, "Description",
                    "Description for this configuration",
                    new AttributeRequired { Required = false },
                    new MessageRequired { Required = string.Empty }),
                new SchemaInputAttrMsgs("Server", FieldType.text, "Server", "Address of the Queue Manager",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Address is required" }),
                new SchemaInputAttrMsgs("Manager", FieldType.text, "Manager", "Name of the Queue Manager",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Queue Manager name is required" }),
                new SchemaInputAttrMsgs("Port", FieldType.number, "Port",
                    "Set the Port number to use, the default is 1414", new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Port is required" }),
                new SchemaInputAttrMsgs("Channel", FieldType.text, "Channel", "Channel",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Channel is required" }),
                new SchemaInput("UseSSL", FieldType.checkbox, "Use SSL",
                    "When checked, the active channel requires a TLS/SSL connection. You might also need to specify the cipher to use, along with the full path to the key file"),
                new SchemaSelect("SSLCipherSpec", "SSL CipherSpec",
                        "Select the CipherSpec to use in the SSL conversation with the broker",
                        "(key) as value for (key,value) in $AutoField.values.SSHSSLCipherSpecs")
                    {attr = new AttrShowRequiredOnCheckbox("UseSSL")},
                new SchemaInputAttrMsgs("SSLKeyRepository", FieldType.text, "SSL Key Repository Path",
                    @"Specify the full path to the folder with the key file, i.e. 'c:\MQ\KeyDB\key'",
                    new AttributeShowRequiredOnCheckbox("UseSSL", false),
                    new MessageRequired { Required = "SSL Key Path is required" }),
                new SchemaInputAttr("SSLPeerNameProperty", FieldType.textarea, "SSL Peer Name Property", @"Accept only certificates with Distinguished Names matching these values", new AttributeShowOnCheckbox("UseSSL")),
                new SchemaInputAttr("SSLCertificateLabel", FieldType.text, "SSL Certificate Label",
                    "The label name of the SSL Certificate (usually in lowercase)",
                    new AttributeShowOnCheckbox("UseSSL"))
            };
        }
        /// <summary>
        /// PollTimeout is required and bounded to 5–600 seconds. The template value of 110
        /// satisfies these bounds when a queue manager is first added.
        /// </summary>
        private static List<ISchema> GetAdvancedTab()
        {
            return new List<ISchema>
            {
                new SchemaInputAttrMsgs("PollTimeout", FieldType.number, "Poll Timeout",
                    "The number of seconds to wait before timing out on this Queue Manager",
                    new AttributeRequiredMaxMin { Required = true, Max = 600, Min = 5 },
                    new MessageRequired { Required = "Poll Timeout is required" })
            };
        }

        /// <summary>
        /// The Filter tab holds the SYSTEM.* exclusion checkbox followed by a nested repeat of
        /// user-defined regex filters. The tab title counts these filters through
        /// ExcludeFilters.length.
        /// </summary>
        private static List<ISchema>GetFilterTab()
        {
            var filterSchemas = new List<ISchema>
            {
                new SchemaInput("FilterSystemEnabled", FieldType.checkbox,
                    "Filter System Queues, Topics, Listeners and Channels",
                    @"When checked, exclude Queues, Topics, Listeners and Channels starting with the name 'SYSTEM.'. Usually, the 'SYSTEM.' are for internal use only. NOTE: The agent inquires using '*'; if the account is not allowed access to the SYSTEM namespace, information with access errors may yield in the logs on the broker")
            };

            // New filter entries start with an empty Filter string. The entry schema marks Filter
            // as required, so a freshly added filter stays invalid until the user types an
            // expression.
            var schemaRepeat = new SchemaRepeat("ExcludeFilters", "Filters",
                "List of RegEx expressions to either exclude or include (using a negative lookahead)",
                RepeatExcludeFilterSchema(), new ExcludeFilter
                {
                    Filter = string.Empty
                });

            // The repeat is appended after the checkbox, so the checkbox comes first in the tab's
            // field list.
            filterSchemas.Add(schemaRepeat);

            return filterSchemas;
        }

        /// <summary>
        /// The Thresholds tab: the queue manager's default limit fields followed by a repeat of
        /// per-queue overrides. Both parts are built by the same LimitSettings method, so they
        /// expose identical limit keys.
        /// </summary>
        private static List<ISchema> GetQueues()
        {
            // The empty prefix passed to LimitSettings below keeps the keys unprefixed
            // (WarningLimit, EvaluationType, …). They therefore bind directly to the queue manager
            // entry.
            List<ISchema> generalSchemas = new List<ISchema>();

            /*
                THRESHOLDS DEFAULT BLOCK
            */

            generalSchemas.AddRange(LimitSettings(string.Empty));

            /*
                SPECIFIC QUEUE OVERRIDING SETTINGS
            */

            var defaultSpecificQueue = new SpecificQueue
            {
                Name = string.Empty,
                WarningLimit = 0,
                ErrorLimit = 0,
                WarningTimeSpan = TimeSpan.Zero,
                ErrorTimeSpan = TimeSpan.Zero
            };

            // Each new SpecificQueue starts with a blank name, zero counts and TimeSpan.Zero
            // thresholds. The nested schema comes from RepeatSpecificQueueSettingsSchema.
            var schemaRepeat = new SchemaRepeat("SpecificQueues", "Specific Queue Settings",
                "Options for overriding global/default values on specific queues", RepeatSpecificQueueSettingsSchema(), defaultSpecificQueue);
            // The repeat follows the default limit fields, so per-queue overrides appear below the
            // defaults.
            generalSchemas.Add(schemaRepeat);

            return generalSchemas;
        }


        /// <summary>
        /// One accordion per exclude filter. It holds an Enabled checkbox and the required regex
        /// field.
        /// </summary>
        private static List<ISchema> RepeatExcludeFilterSchema()
        {
             /*
                CONTAINER
            */

            List<ISchema> repeatFilters = new List<ISchema>();
            // Wrapping the accordion in a list gives the same nesting pattern as the queue manager
            // repeat, with the repeat content being a single container.
            var accordionContainer = new SchemaContainers(ContainerType.accordion);

            /*
                ACCORDION ENTRIES
            */

            List<ISchema> entries = new List<ISchema>
            {
                new SchemaCheckbox("Enabled", "Enabled", "When checked, this filter entry is active."),
                new SchemaInputAttrMsgs("Filter",FieldType.text,"Filter expression", @"The RegEx filter to use matching names (for example remove all entries that starts with TEST; use '^TEST'. The filter is case insensitive)",
                    new AttributeRequired { Required = true }, new MessageRequired
                    {
                        Required = @"Filter is required"
                    })
            };

            // The header path uses $parent.$index for the enclosing queue manager and $index for
            // the filter. This is because the filter repeat sits inside the queue manager repeat.
            // For example, the third filter of the second manager resolves to
            // QueueManagers[1].ExcludeFilters[2].Filter.
            accordionContainer.AddSchemaInContainer("accordionExcludeFilters",
                @"Filter: {{$AutoField.this.QueueManagers[$parent.$index].ExcludeFilters[$index].Filter}}",
                entries);

            // Only the accordion goes into the returned list, with the entries placed inside it.
            repeatFilters.Add(accordionContainer);

            return repeatFilters;

        }

        /// <summary>
        /// Schema to be repeated inside the Specific Queue Settings repeat
        /// </summary>
        /// <returns>A list of schemas.</returns>
        private static List<ISchema> RepeatSpecificQueueSettingsSchema()
        {
            /*
                CONTAINER
            */

            List<ISchema> repeat = new List<ISchema>();
            // Each specific queue gets its own accordion containing a required queue name, an
            // optional description and the full set of limit fields.
            var accordionContainerDb = new SchemaContainers(ContainerType.accordion);

            /*
                ACCORDION ENTRIES
            */

            List<ISchema> entries = new List<ISchema>
            {
                new SchemaInputAttrMsgs("Name", FieldType.text, "Queue Name", "Name of the Queue",
                    new AttributeRequired { Required = true }, new MessageRequired
                    {
                        Required = @"Queue Name is required."
                    }),
                new SchemaInput("Description", FieldType.textarea, "Description",
                                "User friendly short description for this configuration.")
            };

            // The same unprefixed limit keys as the queue manager level are used here. Within a
            // SpecificQueue entry they therefore bind to that queue's own WarningLimit,
            // EvaluationType and related properties.
            entries.AddRange(LimitSettings(string.Empty));

            // As with filters, $parent.$index selects the queue manager and $index selects the
            // queue within SpecificQueues.
            accordionContainerDb.AddSchemaInContainer("accordionSpecificQueueManagerQueues",
                @"Name: {{$AutoField.this.QueueManagers[$parent.$index].SpecificQueues[$index].Name}}",
                entries);

            // A single accordion is returned for SchemaRepeat to duplicate per queue.
            repeat.Add(accordionContainerDb);
            return repeat;
        }

        /// <summary>
        /// The prefix is applied only to the evaluation type, count and quota keys; WarningTimeSpan
        /// and ErrorTimeSpan are never prefixed. With "Q" the keys become QEvaluationType,
        /// QWarningLimit and so on, and every current caller passes an empty string. The select
        /// uses (key*1) to turn the option key into a number. Count fields appear when
        /// EvaluationType matches "1" or "3", and quota fields when it matches "2" or "3". For
        /// example, choosing 3 shows both pairs, while choosing 2 shows only WarningQuota and
        /// ErrorQuota.
        /// </summary>
        private static List<ISchema> LimitSettings(string name)
        {
             List<ISchema> schemaLimitSettings = new List<ISchema>
            {
                new SchemaInputAttrMsgs("WarningTimeSpan",FieldType.text,"Warning Time Span","The longest allowed timespan for first message on queue (days.hours:minutes:seconds e.g 7.12:30:59)",
                    new AttributeRequired { Required = true }, new MessageRequired { Required = "Warning Time Span" }),
                 new SchemaInputAttrMsgs("ErrorTimeSpan",FieldType.text, "Error Time Span", "The longest allowed timespan for first message on queue (days.hours:minutes:seconds e.g 7.12:30:59)",
                     new AttributeRequired { Required = true }, new MessageRequired { Required = "Error Time Span" }),
                 new SchemaSelect($"{name}EvaluationType","Queue depth evaluation type", "Select option for how to perform queue depth evaluation "
                     ,"(key*1) as value for (key,value) in $AutoField.values.EvaluationType"),
                 new SchemaInputAttrMsgs($"{name}WarningLimit", FieldType.number, "Warning Count", "Set the threshold for maximum number of messages (if the value is set to less than zero will the evaluation be disabled)",
                     new AttributeShowRequiredOnSelect($"{name}EvaluationType", 1.ToString(), 3.ToString()), new MessageRequired { Required = "Warning Limit is required" }),
                 new SchemaInputAttrMsgs($"{name}ErrorLimit", FieldType.number, "Error Count", "Set the threshold for maximum number of messages (if the value is set to less than zero will the evaluation be disabled)",
                     new AttributeShowRequiredOnSelect($"{name}EvaluationType", 1.ToString(), 3.ToString()), new MessageRequired { Required = "Error Limit is required" }),
                 new SchemaInputAttrMsgs($"{name}WarningQuota", FieldType.number, "Warning Limit %", "Set the threshold quota value in percentage (0-100)",
                     new AttributeShowRequiredOnSelect($"{name}EvaluationType", 2.ToString(), 3.ToString()),
                     new MessageRequired { Required = "Warning Quota is required" }),
                  new SchemaInputAttrMsgs($"{name}ErrorQuota", FieldType.number, "Error Limit %", "Set the threshold quota value in percentage (0-100)",
                      new AttributeShowRequiredOnSelect($"{name}EvaluationType", 2.ToString(), 3.ToString()), new MessageRequired { Required = "Error Quota is required" })
            };

             // A new list is returned on every call, so callers can AddRange or append to it
             // without affecting other callers.
             return schemaLimitSettings;
        }
    }
}
