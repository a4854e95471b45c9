/*
 * Builds the schema of this agent's remote configuration form and returns it as a JSON string. The
 * form has a top tab container with two tabs: a RabbitMQ tab holding a repeatable list of broker
 * entries, and a Settings tab with environment, debug and culture fields. GetSchema is the entry
 * point. Each private helper returns a list of ISchema nodes that its caller nests inside a tab or
 * accordion container, so the JSON follows that nesting. Threshold helpers take a field-name
 * prefix, so one field set serves both a broker's own thresholds and each per-node or per-queue
 * entry. Every call builds new objects, and the only shared member is the constant logo markup.
 */
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.Libraries.Models.Generic.AutoFields.Values;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using Gallerel.MonitoringAgent.RabbitMQ.Models.Settings;
using static Gallerel.Libraries.Models.Generic.AutoFields.Values.AValues;

namespace Gallerel.MonitoringAgent.RabbitMQ.Helpers
{
    /// <summary>
    /// Gets the JSON file that describes the default remote configuration file syntax.
    /// </summary>
    public static class RemoteConfigJsonHelper
    {
        /// <summary>
        /// Inline SVG icon markup that GetSchema joins into the RabbitMQ tab label, so the label
        /// shows an image beside its text without loading a separate file.
        /// </summary>
        private const string rabbitmqLogo = @"<svg xmlns=""http://www.w3.org/2000/svg"" width=""16"" height=""16"" viewBox=""0 0 500 500""><defs><style>.cls-2{fill:#f60;}</style></defs><g><path class=""cls-2"" d=""M417.4,211.4H296.1c-6.1,0-11-4.9-11-11V73.9c0-9.4-7.6-17-17-17h-43.3c-9.4,0-17,7.6-17,17 v125.7c0,6.5-5.3,11.8-11.8,11.8l-39.8,0.2c-6.6,0-11.9-5.3-11.9-11.9L144.7,74c0-9.4-7.6-17-17-17H84.5c-9.4,0-17,7.6-17,17v354c0,8.3,6.7,15.1,15,15.1h334.9c8.3,0,15.1-6.7,15.1-15.1V226.5C432.5,218.1,425.8,211.4,417.4,211.4z M360.6,344.3c0,10.9-8.8,19.7-19.7,19.7h-34.2c-10.9,0-19.7-8.8-19.7-19.7v-34.2c0-10.9,8.8-19.7,19.7-19.7h34.2c10.9,0,19.7,8.8,19.7,19.7V344.3z""/></g></svg>";

        /// <summary>
        /// Builds the whole tree in one pass and serializes it, returning a new string on each call
        /// with nothing cached between calls.
        /// </summary>
        public static string GetSchema()
        {
            // The schema list is created here; AddSchema would also create it on first use.
            var c = new AutoFieldsContainer
            {
                schema = new List<ISchema>(),
                values = new AValues.MQStaticValues()
            };

            // Top-level tabs: each AddSchemaInContainer call below registers one tab with an id,
            // an HTML label and its content schemas.
            var containerTabsSchema = new SchemaContainers(ContainerType.tab);

            // GetRabbitMQConnections returns a single repeat node, passed here as the whole tab
            // content; the span's title attribute gives the icon its hover text.
            containerTabsSchema.AddSchemaInContainer("tabRabbitMQ", "<span title=\"Monitoring RabbitMQ Brokers\">" + @rabbitmqLogo + "</span> RabbitMQ", GetRabbitMQConnections());

            //Settings
            var settingsSchema = new List<ISchema>()
                {
                new SchemaInputAttrMsgs("Environment", FieldType.text, "Environment", "The name for the type of environment (Test/Prod/QA)",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Environment is Required"}),
                new SchemaCheckbox("Debug", "Debug", "When checked, the agent will write detailed debug information to the local log file. This option is disabled by default"),
                new SchemaSelect("CultureInfo", "Culture Information", "Culture information defines the culturally appropriate format of displaying dates and times", "(key) as value for (key,value) in $AutoField.values.CultureInfoList")
                };

            // The label's ng-show is an AngularJS expression bound to the form's own Debug value,
            // so the bug icon shows only while the Debug checkbox is ticked. Option lists in this
            // file, such as CultureInfoList above, are read from collections named under
            // $AutoField.values.
            containerTabsSchema.AddSchemaInContainer("tabSettings", "<span ng-show=\"$AutoField.this.Debug\"><i class=\"far fa-fw fa-bug text-warning\" title=\"Disabled\"></i></span> Settings", settingsSchema);

            // The tab container is the only top-level node, so the serialized schema list has
            // exactly one element, with both tabs inside it.
            c.AddSchema(containerTabsSchema);

            // Serialized with default Json.NET settings; the schema tree and the values object go
            // out together in one string.
            return JsonConvert.SerializeObject(c);
        }

        /// <summary>
        /// Returns one repeat node named Brokers. Its item layout comes from RepeatBrokersSchema,
        /// and its model is a QueueManager with defaults filled in.
        /// </summary>
        private static ISchema GetRabbitMQConnections()
        {
            // Default broker entry: enabled, pointed at a local management API, with empty
            // credentials. The queue time spans are 1 day for warning and 2 days for error, since
            // the TimeSpan constructor here takes days, hours, minutes and seconds. Disk and
            // memory evaluation start at None, yet their limits and quotas are still set in the
            // model. The four empty lists give each nested repeat a non-null collection.
            var instance = new Models.Settings.QueueManager()
            {
                Enabled = true,
                Name = "Name",
                Username = "",
                Password = "",
                APIUri = "http://localhost:15672/api",
                Timeout = 10,
                QueueQuota = new QuotaTimeLimit
                {
                    WarningTimeSpan = new TimeSpan(1, 0, 0, 0),
                    ErrorTimeSpan = new TimeSpan(2, 0, 0, 0),
                    ErrorLimit = 0,
                    WarningLimit = 0,
                },
                FreeDisk = new Limit
                {
                    EvaluationType = EvaluationType.None,
                    WarningLimit = 500,
                    ErrorLimit = 200
                },
                FreeMemory = new QuotaLimit
                {
                    EvaluationType = EvaluationType.None,
                    WarningLimit = 0,
                    ErrorLimit = 0,
                    ErrorQuota = 45,
                    WarningQuota = 50
                },
                SpecificQueues = new List<SpecificQueue>(),
                SpecificFreeDisk = new List<SpecificFreeDisk>(),
                SpecificFreeMemory = new List<SpecificFreeMemory>(),
                ExcludeFilters = new List<ExcludeFilter>()
            };

            // The first argument is the model property the repeat binds to. Headers in
            // RepeatBrokersSchema address entries as $AutoField.this.Brokers[$index], so this name
            // and those expressions must change together.
            return new SchemaRepeat("Brokers", "Broker configurations:", "List of RabbitMQ monitoring configurations", RepeatBrokersSchema(), instance);
        }

        /// <summary>
        /// Layout for one broker entry: an accordion whose single panel holds five tabs, namely
        /// Basic, Disk, Memory, Queue and Authentication.
        /// </summary>
        private static List<ISchema> RepeatBrokersSchema()
        {
            var brokersSchema = new List<ISchema>();

            var containerAccordions = new SchemaContainers(ContainerType.accordion);

            // ** Basic **
            var connectionSchema = new SchemaContainers(ContainerType.tab);

            // Field names inside these tab lists, such as Name or FreeDisk.WarningLimit, are
            // written relative to the current broker entry, because this layout is the repeat's
            // item schema.
            connectionSchema.AddSchemaInContainer("tabConnection", "<span><i class=\"far fa-fw fa-cog\" title=\"Basic settings\"></i></span> Basic", GetConnection());
            connectionSchema.AddSchemaInContainer("tabDisk", "<span><i class=\"far fa-fw fa-hdd\" title=\"Disk settings\"></i></span> Disk", FreeDiskSettings());
            connectionSchema.AddSchemaInContainer("tabMemory", "<span><i class=\"far fa-fw fa-memory\" title=\"Memory settings\"></i></span> Memory", FreeMemorySettings());
            connectionSchema.AddSchemaInContainer("tabQueues", "<span><i class=\"far fa-fw fa-list\" title=\"Queue settings\"></i></span> Queue", GetQueues());
            connectionSchema.AddSchemaInContainer("tabAuthentication", "<span><i class=\"far fa-fw fa-user-secret\" title=\"Authentication settings\"></i></span> Authentication", GetAuthentication());

            // The tab container is wrapped in a list because the accordion call below takes a list
            // of schemas as the panel content.
            brokersSchema.Add(connectionSchema);

            // Dynamic Header / Name of Connection.
            containerAccordions.AddSchemaInContainer("accordionServer", "<span ng-show=\"!$AutoField.this.Brokers[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Broker: {{$AutoField.this.Brokers[$index].Name}}", brokersSchema);

            // The header set above applies ng-show to the negated Enabled flag, so a red ban icon
            // marks disabled brokers, and it interpolates the entry's Name; $index is the broker's
            // position in the repeat.
            return new List<ISchema> { containerAccordions };
        }

        /// <summary>
        /// Both credentials are required, and the password uses FieldType.password rather than
        /// text. The broker defaults are empty strings, so both must be typed in before the
        /// required rule is met.
        /// </summary>
        private static List<ISchema> GetAuthentication()
        {
            return new List<ISchema>
                {
                    new SchemaInputAttrMsgs("Username", FieldType.text,"User name","User name in use to authenticate the API connection", new AttributeRequired()
                    { Required = true },
                    new MessageRequired { Required = "User name is required"}),
                    new SchemaInputAttrMsgs("Password", FieldType.password,"Password","Password for user", new AttributeRequired()
                    { Required = true },
                    new MessageRequired { Required = "Password is required"})
            };
        }

        /// <summary>
        /// Enabled and Description use plain SchemaInput with no validation, while Name, APIUri and
        /// Timeout are required. Timeout is a text field with a range of 0 to 300, so the default
        /// 10 lies inside it and 301 would not.
        /// </summary>
        private static List<ISchema> GetConnection()
        {
            return new List<ISchema>
                {
                    new SchemaInput("Enabled", FieldType.checkbox, "Enable Monitoring","When checked, the resources from this monitoring configuration are actively monitored"),
                    new SchemaInputAttrMsgs("Name", FieldType.text,"Display name", "Display name for this monitoring configuration (Application name)", new AttributeRequired()
                    { Required = true },
                    new MessageRequired { Required = "Broker name is required"}),
                    new SchemaInput("Description", FieldType.textarea,"Description", "User-friendly short description for this monitoring configuration"),
                    new SchemaInputAttrMsgs("APIUri", FieldType.text,"API Uri","Address to the management URI ( http://localhost:15672/api)", new AttributeRequired()
                    { Required = true },
                    new MessageRequired { Required = "API Address is required"}),
                    new SchemaInputAttrMsgs("Timeout", FieldType.text,"Timeout", "Max time to wait on API calls (0-300). Default=10", new AttributeRequiredMaxMin
                    { Required = true, Min=0,Max= 300},
                    new MessageRequired { Required = "Timeout is required"})
                };
        }

        /// <summary>
        /// Queue tab: broker-wide thresholds, then two nested repeats, SpecificQueues and
        /// ExcludeFilters, each with its own item layout and default model.
        /// </summary>
        private static List<ISchema> GetQueues()
        {
            // LimitSettings("QueueQuota.") adds seven fields with dotted names, such as
            // QueueQuota.EvaluationType and QueueQuota.WarningTimeSpan, which bind into the
            // broker's QueueQuota object.
            var queueSchema = new List<ISchema>();

            /// Std Quota values
            queueSchema.AddRange(LimitSettings("QueueQuota."));

            // A new specific queue starts with the virtual host "/", an empty name that the
            // required rule makes the user fill in, zero limits and zero time spans.
            var SpecificQueueModel = new SpecificQueue()
            {
                VirtualHostName = "/",
                Name = String.Empty,
                WarningLimit = 0,
                ErrorLimit = 0,
                WarningTimeSpan = TimeSpan.Zero,
                ErrorTimeSpan = TimeSpan.Zero
            };

            // Specific Queues
            var specificQueuesSchema = new SchemaRepeat("SpecificQueues", "Specific Queue Settings", "", RepeatSpecificQueueSettingsSchema(), SpecificQueueModel);

            queueSchema.Add(specificQueuesSchema);

            // New filter entries start enabled with an empty expression; Filter is required, so a
            // blank one must be filled in.
            var queueFilterModel = new ExcludeFilter
            {
                Filter = String.Empty,
                Enabled = true
            };

            // The description says an expression can also include queues through a negative
            // lookahead. For example, ^(?!orders) matches every name not starting with "orders",
            // so excluding its matches keeps only the orders queues.
            var filtersSchema = new SchemaRepeat("ExcludeFilters", "Queue Filters:", "List of RegEx expressions to either exclude or include (using a negative lookahead)", RepeatExcludeFilterSchema(), queueFilterModel);
            queueSchema.Add(filtersSchema);

            return queueSchema;
        }

        #region Disk ---
        /// <summary>
        /// Disk tab: three broker-wide fields under the FreeDisk. prefix, then a SpecificFreeDisk
        /// repeat whose entries carry the same three fields with no prefix, plus Name and
        /// Description.
        /// </summary>
        private static List<ISchema> FreeDiskSettings()
        {
            var diskSchema = new List<ISchema>();

            /// Std Quota values
            diskSchema.AddRange(FreeDiskLimitSettings("FreeDisk.", "disk space"));

            // Unlike the broker-wide default of EvaluationType.None, a new node entry starts with
            // Fixed evaluation and limits of 500 and 200 MB.
            var FreeDiskModel = FreeDiskSpecificModel();

            // Specific nodes
            var specificDiskSchema = new SchemaRepeat("SpecificFreeDisk", "Specific nodes", "List of specific disk monitoring configurations", RepeatFreeDiskSpecificsSchema(), FreeDiskModel);

            diskSchema.Add(specificDiskSchema);

            return diskSchema;
        }
        #endregion

        #region Memory --
        /// <summary>
        /// Memory tab, shaped like the disk tab. It has five fields under FreeMemory. (the
        /// evaluation type, two MB limits and two percentage quotas), then a SpecificFreeMemory
        /// repeat.
        /// </summary>
        private static List<ISchema> FreeMemorySettings()
        {
            var diskSchema = new List<ISchema>();

            /// Std Quota values
            diskSchema.AddRange(FreeMemoryLimitSettings("FreeMemory.", "memory space"));

            var FreeMemoryModel = FreeMemorySpecificModel();

            // Specific nodes
            var specificDiskSchema = new SchemaRepeat("SpecificFreeMemory", "Specific nodes", "List of specific memory monitoring configurations", RepeatMemorySpecificsSchema(), FreeMemoryModel);

            diskSchema.Add(specificDiskSchema);

            return diskSchema;
        }
        #endregion

        #region *** ShowSchemas
        /// <summary>
        /// Returns three schemas: an evaluation-type select and two MB thresholds. The name is
        /// prepended verbatim, so a non-empty prefix must end with a dot: "FreeDisk." gives
        /// FreeDisk.WarningLimit, while "" gives WarningLimit. The text argument only fills the
        /// select's description. In the options expression, key*1 turns each string key into a
        /// number in the browser before it becomes the bound value.
        /// </summary>
        private static List<ISchema> FreeDiskLimitSettings(string name, string text)
        {
            var queueSchema = new List<ISchema>
                {
                      new SchemaSelect(name + "EvaluationType", "Evaluation Type", "The type of monitoring evaluation to use for the free " + text, "(key*1) as value for (key,value) in $AutoField.values.FreeDiskEvaluationType"),
                };

            // Both thresholds are tied to the sibling EvaluationType field with the option value
            // "1", and each carries a range of 0 to Int32.MaxValue (2147483647).
            queueSchema.Add(new SchemaInputAttrMsgs(name + "WarningLimit", FieldType.number, "Early Warning threshold (MB)", "The minimum amount of free disk space (before the RabbitMQ disk limit is met) to trigger the warning alert (for example, the RabbitMQ disk limit is 50 MB and the warning limit is 500 MB, trigger the warning when less than 550 MB is free)", new AttrShowRequiredMaxMinOnSelect(name + "EvaluationType", (1).ToString())
            { Min = 0L, Max = Int32.MaxValue },
            new MessageRequired { Required = "Early Warning Limit is required (global)" }));
            queueSchema.Add(new SchemaInputAttrMsgs(name + "ErrorLimit", FieldType.number, "Early Error threshold (MB)", "The minimum amount of free disk space (before the RabbitMQ disk limit is met) to trigger the error alert (for example, the RabbitMQ disk limit is 50 MB and the error limit is 200 MB, trigger the warning when less than 250 MB is free)", new AttrShowRequiredMaxMinOnSelect(name + "EvaluationType", (1).ToString())
            { Min = 0L, Max = Int32.MaxValue },
            new MessageRequired { Required = "Early Error Limit is required (global)" }));

            return queueSchema;
        }
        /// <summary>
        /// Returns five schemas: the select, two MB limits tied to option "1" and two percentage
        /// quotas tied to option "2", using the same prefix rule as the disk version.
        /// </summary>
        private static List<ISchema> FreeMemoryLimitSettings(string name, string text)
        {
            var queueSchema = new List<ISchema>
                {
                      new SchemaSelect(name + "EvaluationType", "Evaluation Type", "The type of monitoring evaluation to use for the free " + text, "(key*1) as value for (key,value) in $AutoField.values.FreeMemoryEvaluationType"),
                };

            queueSchema.Add(new SchemaInputAttrMsgs(name + "WarningLimit", FieldType.number, "Early Warning threshold (MB)", "The minimum amount of free memory (before the RabbitMQ memory limit is met) to trigger the warning alert (for example, the RabbitMQ memory limit is 2000 MB and the warning limit is 500 MB, trigger the warning when more than 1500 MB is used)", new AttrShowRequiredMaxMinOnSelect(name + "EvaluationType", (1).ToString())
            { Min = 0L, Max = Int32.MaxValue },
            new MessageRequired { Required = "Warning Limit is required" }));
            queueSchema.Add(new SchemaInputAttrMsgs(name + "ErrorLimit", FieldType.number, "Early Error threshold (MB)", "The minimum amount of free memory (before the RabbitMQ memory limit is met) to trigger the error alert (for example, the RabbitMQ memory limit is 2000 MB and the error limit is 200 MB, trigger the error when more than 1800 MB is used)", new AttrShowRequiredMaxMinOnSelect(name + "EvaluationType", (1).ToString())
            { Min = 0L, Max = Int32.MaxValue },
            new MessageRequired { Required = "Error Limit is required" }));

            /// Percent values
            queueSchema.Add(new SchemaInputAttrMsgs(name + "WarningQuota", FieldType.number, "Early Warning threshold %", "The minimum amount of free memory (before the RabbitMQ memory limit is met) to trigger the warning alert (for example, the RabbitMQ memory limit is 2000 MB and the warning limit is 25%, trigger the warning when more than 1500 MB is used)", new AttrShowRequiredMaxMinOnSelect(name + "EvaluationType", (2).ToString()) { Min = 0L, Max = Int32.MaxValue },
                new MessageRequired { Required = "Warning Limit is required" }));
            // Because the MB pair hangs on option "1" and the percentage pair on "2", the select
            // chooses between them. In the help text's example, 10% of a 2000 MB limit is 200 MB,
            // so the error fires once usage passes 1800 MB.
            queueSchema.Add(new SchemaInputAttrMsgs(name + "ErrorQuota", FieldType.number, "Early Error threshold %", "The minimum amount of free memory (before the RabbitMQ memory limit is met) to trigger the error alert (for example, the RabbitMQ memory limit is 2000 MB and the error limit is 10%, trigger the error when more than 1800 MB is used)", new AttrShowRequiredMaxMinOnSelect(name + "EvaluationType", (2).ToString())
            { Min = 0L, Max = Int32.MaxValue },
            new MessageRequired { Required = "Error Limit is required" }));

            return queueSchema;
        }
        #endregion --

        #region *** Repeats
        /// <summary>
        /// Item layout for SpecificFreeDisk entries: one accordion panel with Name, Description and
        /// the three disk fields.
        /// </summary>
        private static List<ISchema> RepeatFreeDiskSpecificsSchema()
        {
            var containerAccordionSchema = new SchemaContainers(ContainerType.accordion);

            var settingsSchema = new List<ISchema>
                {
                    new SchemaInputAttrMsgs("Name", FieldType.text,"Name","Name of the node for this specific disk configuration ( rabbit@node1)", new AttributeRequired()
                    { Required = true },
                    new MessageRequired { Required = "Node name is required (specific disk)"}),
                    new SchemaInput("Description", FieldType.textarea,"Description", "The user-friendly short description for this specific disk configuration"),
                };

            // The empty prefix binds the disk thresholds directly to each SpecificFreeDisk
            // entry.
            settingsSchema.AddRange(FreeDiskLimitSettings("", "disk space"));

            // $parent.$index is the enclosing broker's index and $index the node entry's index,
            // following AngularJS ng-repeat scopes. For entry 0 of broker 2, the header reads
            // Brokers[2].SpecificFreeDisk[0].Name, for example Node: rabbit@node1.
            containerAccordionSchema.AddSchemaInContainer("accordionFreeDiskSpecifics", "Node: {{$AutoField.this.Brokers[$parent.$index].SpecificFreeDisk[$index].Name}}", settingsSchema);

            return new List<ISchema> { containerAccordionSchema };
        }
        /// <summary>
        /// Item layout for SpecificFreeMemory entries, the same as the disk repeat but with memory
        /// thresholds.
        /// </summary>
        private static List<ISchema> RepeatMemorySpecificsSchema()
        {
            var containerAccordionSchema = new SchemaContainers(ContainerType.accordion);

            var settingsSchema = new List<ISchema>
                {
                    new SchemaInputAttrMsgs("Name", FieldType.text,"Name","Name of the node for this specific memory configuration ( rabbit@node1)", new AttributeRequired()
                    { Required = true },
                    new MessageRequired { Required = "Node name is required (specific memory)"}),
                    new SchemaInput("Description", FieldType.textarea,"Description", "The user-friendly short description for this specific memory configuration"),
                };

            // With the empty prefix, the five memory fields bind directly on each
            // SpecificFreeMemory entry.
            settingsSchema.AddRange(FreeMemoryLimitSettings("", "memory space"));

            containerAccordionSchema.AddSchemaInContainer("accordionFreeMemorySpecifics", "Node: {{$AutoField.this.Brokers[$parent.$index].SpecificFreeMemory[$index].Name}}", settingsSchema);

            return new List<ISchema> { containerAccordionSchema };
        }
        #endregion --

        #region Models
        /// <summary>
        /// Default model for a new SpecificFreeDisk entry, passed to the repeat in
        /// FreeDiskSettings; each call returns a new Limit.
        /// </summary>
        private static Limit FreeDiskSpecificModel()
        {
            return new Limit
            {
                EvaluationType = EvaluationType.Fixed,
                WarningLimit = 500,
                ErrorLimit = 200,

            };
        }
        /// <summary>
        /// Default for a new specific memory entry. It starts as Fixed, which shows the
        /// MB fields rather than the percentage fields.
        /// </summary>
        private static Limit FreeMemorySpecificModel()
        {
            // Per the field help text, the thresholds are minimum free amounts, so the warning at
            // 1024 MB free is reached before the error at 512 MB.
            return new Limit
            {
                EvaluationType = EvaluationType.Fixed,
                WarningLimit = 1024,
                ErrorLimit = 512,

            };
        }
        #endregion

        /// <summary>
        /// Item layout for SpecificQueues: the virtual host and queue name are both required,
        /// followed by the full seven-field LimitSettings set with no prefix.
        /// </summary>
        private static List<ISchema> RepeatSpecificQueueSettingsSchema()
        {
            var containerAccordionSchema = new SchemaContainers(ContainerType.accordion);

            var settingsSchema = new List<ISchema>
                {
                    new SchemaInputAttrMsgs("VirtualHostName", FieldType.text,"Virtual Host Name","Name of the Virtual Host",new AttributeRequired { Required = true },
                        new MessageRequired { Required = "Virtual Host Name is required."}),
                    new SchemaInputAttrMsgs("Name", FieldType.text,"Name","Name of the Queue",new AttributeRequired { Required = true },
                        new MessageRequired { Required = "Name is required."}),
                    new SchemaInput("Description", FieldType.textarea,"Description","A user friendly description for this specific queue Monitoring configuration"),
                };

            settingsSchema.AddRange(LimitSettings(""));

            // The header joins the two names with a slash, so the default virtual host "/" and a
            // queue named orders show as Id: //orders.
            containerAccordionSchema.AddSchemaInContainer("accordionSpecificQueueManagerQueues", "Id: {{$AutoField.this.Brokers[$parent.$index].SpecificQueues[$index].VirtualHostName}}/{{$AutoField.this.Brokers[$parent.$index].SpecificQueues[$index].Name}}", settingsSchema);

            return new List<ISchema> { containerAccordionSchema };
        }

        /// <summary>
        /// Returns seven schemas. They are the EvaluationType select, count limits tied to options
        /// "1" and "3", percentage quotas tied to "2" and "3", and two time spans required whatever
        /// is selected. With "QueueQuota." they bind into the broker's QueueQuota, and with "" into
        /// each specific queue entry.
        /// </summary>
        private static List<ISchema> LimitSettings(string name)
        {
            var queueSchema = new List<ISchema>
                {
                      new SchemaSelect(name + "EvaluationType", "Count Evaluation Type", "The type of monitoring evaluation to use, based on the queue depth", "(key*1) as value for (key,value) in $AutoField.values.EvaluationType"),
                };

            // AttributeShowRequiredOnSelect takes the select's field name followed by option
            // values. Option "3" appears on both the count fields and the quota fields, so all
            // four depend on it. Unlike the disk and memory thresholds, these fields carry no
            // range.
            queueSchema.Add(new SchemaInputAttrMsgs(name + "WarningLimit", FieldType.number, "Warning Count", "The number of messages to go above on the queue to trigger the Warning alert", new AttributeShowRequiredOnSelect(name + "EvaluationType", (1).ToString(), (3).ToString()),
                new MessageRequired { Required = "Warning Limit is required" }));
            queueSchema.Add(new SchemaInputAttrMsgs(name + "ErrorLimit", FieldType.number, "Error Count", "The number of messages to go above on the queue, to trigger the Error alert", new AttributeShowRequiredOnSelect(name + "EvaluationType", (1).ToString(), (3).ToString()),
            new MessageRequired { Required = "Error Limit is required" }));

            queueSchema.Add(new SchemaInputAttrMsgs(name + "WarningQuota", FieldType.number, "Warning Count Limit %", "The percentage of messages to go above on the queue, to trigger the Warning alert", new AttributeShowRequiredOnSelect(name + "EvaluationType", (2).ToString(), (3).ToString()),
                new MessageRequired { Required = "Warning Quota is required" }));
            queueSchema.Add(new SchemaInputAttrMsgs(name + "ErrorQuota", FieldType.number, "Error Count Limit %", "The percentage of messages to go above on the queue, to trigger the Error alert", new AttributeShowRequiredOnSelect(name + "EvaluationType", (2).ToString(), (3).ToString()),
            new MessageRequired { Required = "Error Quota is required" }));

            // Time spans are free text in TimeSpan's days.hours:minutes:seconds form: 7.12:30:59
            // is 7 days, 12 hours, 30 minutes and 59 seconds, and the broker default of one day is
            // 1.00:00:00.
            queueSchema.Add(new SchemaInputAttrMsgs(name + "WarningTimeSpan", FieldType.text, "Warning Time Span", "The longest allowed timespan for the oldest message (days.hours:minutes:seconds e.g 7.12:30:59)", new AttributeRequired { Required = true },
                new MessageRequired { Required = "Warning Time Span" }));
            queueSchema.Add(new SchemaInputAttrMsgs(name + "ErrorTimeSpan", FieldType.text, "Error Time Span", "The longest allowed timespan for the oldest message (days.hours:minutes:seconds e.g 7.12:30:59)", new AttributeRequired { Required = true },
            new MessageRequired { Required = "Error Time Span" }));

            return queueSchema;
        }

        /// <summary>
        /// Item layout for ExcludeFilters: an Enabled checkbox and a required regex, inside an
        /// accordion panel.
        /// </summary>
        private static List<ISchema> RepeatExcludeFilterSchema()
        {
            var containerAccordionSchema = new SchemaContainers(ContainerType.accordion);

            var settingsSchema = new List<ISchema>
                {
                    new SchemaInput("Enabled", FieldType.checkbox, "Enabled", "When checked, this RegEx is in use"),
                    new SchemaInputAttrMsgs("Filter", FieldType.text,"Filter expression","Provide a RegEx filter to exclude queues where there is a match", new AttributeRequired { Required = true }, new MessageRequired { Required = "Filter is required" })};

            // Here ng-hide is applied to Enabled, so the ban icon shows only for disabled filters,
            // the same effect as ng-show on the negated flag in the broker header.
            containerAccordionSchema.AddSchemaInContainer("accordionsExcludeQueues", "<span ng-hide=\"$AutoField.this.Brokers[$parent.$index].ExcludeFilters[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Filter: {{$AutoField.this.Brokers[$parent.$index].ExcludeFilters[$index].Filter}}", settingsSchema);

            return new List<ISchema> { containerAccordionSchema };
        }

        #region Extensions ---
        /// <summary>
        /// Private, so this extension can be used only inside this class. It appends to
        /// container.schema directly, so that list must already exist, which GetSchema ensures by
        /// setting it in the object initializer.
        /// </summary>
        private static void AddSchema(this AutoFieldsContainer container, ISchema schema)
        {
            container.schema.Add(schema);
        }
        #endregion

    }
}
