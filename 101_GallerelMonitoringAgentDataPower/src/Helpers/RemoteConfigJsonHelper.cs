/*
 * Builds the JSON that describes the DataPower agent's remote configuration form, using AutoFields
 * schema objects. GetSchema is the only public entry point. It builds a tab container with a
 * repeat of DataPower SNMP entries and a Settings tab, then serializes the whole
 * AutoFieldsContainer with Newtonsoft.Json. The private helpers build each repeated entry as an
 * accordion of tabs: connection, disk, CPU, memory, services and notification rules. Specific
 * services and notification rules are nested repeats inside it. The nested attribute classes take
 * a field name and accepted values and build condition strings that show or require a field based
 * on other fields in the same row.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;

using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.MonitoringAgent.DataPower.Models;
using Gallerel.MonitoringAgent.DataPower.Models.Data;
using Gallerel.MonitoringAgent.DataPower.Models.Settings;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.DataPower.Helpers
{
	/// <summary>
	/// Has no fields, so each GetSchema call builds a fresh object tree and nothing carries over
	/// between calls.
	/// </summary>
	public static class RemoteConfigJsonHelper
	{
		/// <summary>
		/// Newtonsoft.Json with default settings writes public properties under their C# names.
		/// That is why the attribute classes below use names such as ngShow and ngRequired: they
		/// appear in the output exactly as written.
		/// </summary>
		public static string GetSchema()
		{
			// The select option expressions in this file refer to lists under $AutoField.values,
			// such as SnmpVersionCode, Severity and FreeEvaluationType. values is the member
			// filled here with an MQStaticValues instance.
			var container = new AutoFieldsContainer
			{
				schema = new List<ISchema>(),
				values = new MQStaticValues(),
			};

			var containers = new SchemaContainers(ContainerType.tab);

			// The SNMP tab holds one schema, the repeat returned by GetDataPowerSnmps, so every
			// DataPower entry is edited inside this tab.
			containers.AddSchemaInContainer("tabDataPowerSnmp","Data Power SNMP",GetDataPowerSnmps());
			

            // These keys are plain top-level names, not dotted paths. CultureInfo stores its key
            // as-is ("(key)"), while the numeric selects use "(key*1)". DaysToKeepNotifications is
            // limited to 1 through 10000.
            var schemaList = new List<ISchema>
			{
				new SchemaInputAttrMsgs("Environment", FieldType.text, "Environment", "The Environment (Test/Prod/QA)", new AttributeRequired { Required = true }, new MessageRequired { Required = "Environment is required" }),
				new SchemaCheckbox("Debug", "Debug",
					"When enabled, the agent will write detailed debug information to the local log file. This option is disabled by default"),
				new SchemaSelect("CultureInfo", "Culture Information", "Gets or sets the culture information that defines the culturally appropriate format of displaying dates and times", "(key) as value for (key,value) in $AutoField.values.CultureInfoList"),
				new SchemaInputAttrMsgs("DaysToKeepNotifications", FieldType.number, "Days To Keep Notifications", "The number of days before cleanup data used for Notification Rules", new AttributeRequiredMaxMin { Required = true, Max = 10000, Min = 1 }, new MessageRequired { Required = "Number of days is required" }),
					new SchemaCheckbox("SkipObjectStatus", "SkipObjectStatus", "SkipObjectStatus ONLY For debug")
			};

			containers.AddSchemaInContainer("tabSettings", "Settings", schemaList);

			container.AddSchema(containers);



			// Serialization comes last, after both tabs have been added to the container.
			return JsonConvert.SerializeObject(container);
		}

		/// <summary>
		/// Returns the repeat of DataPower entries. Each entry's form is built by
		/// DataPowerRulesSchema, and defaultDp supplies the entry's values.
		/// </summary>
		private static ISchema GetDataPowerSnmps()
		{
		    // Property names here match the row field keys, including dotted ones:
		    // "HealthCheck.FreeSpaceInternal.ErrorLimit" lines up with
		    // HealthCheck.FreeSpaceInternal.ErrorLimit = 5. SecurityLevel is 0, and the
		    // authentication and privacy fields require level 1 or 2, so those conditions are
		    // false for these values.
		    var defaultDp = new DataPowerSnmp
		    {
		        Name = "default",
		        TrapPort = 162,
		        Server = "0.0.0.0",
		        Port = 161,
		        SnmpVersion = Lextm.SharpSnmpLib.VersionCode.V3,
		        ReadCommunity = "public",
		        WriteCommunity = "private",
		        SecurityName = "",
		        SecurityLevel = 0,
		        AuthenticationProtocol = 2,
		        AuthenticationPassword = "",
		        PrivacyProtocol = 1,
		        PrivacyPassword = "",
		        ContextName = "",
		        ContextEngineID = "00",
		        Service = new DataPowerServiceRule
		        {
		            IncludeConfigStateDeleted = false
		        },
		        SpecificServices = new List<DataPowerServiceRuleSpecific>(),
		        NotificationRules = new List<DataPowerNotificationRule>(),
		        HealthCheck = new DataPowerHealthCheck
		        {
		            SystemUsageLimit = new Limit
		            {
		                ErrorLimit   = 90,
		                WarningLimit = 80
		            },
		            FreeSpaceEncrypted = new FreeLimit
		            {
		                EvaluationType = FreeEvaluationType.Percent,
		                ErrorLimit     = 5,
		                WarningLimit   = 10
		            },
		            FreeSpaceInternal = new FreeLimit
		            {
		                EvaluationType = FreeEvaluationType.Percent,
		                ErrorLimit     = 5,
		                WarningLimit   = 10
		            },
		            FreeSpaceTemporary = new FreeLimit
		            {
		                EvaluationType = FreeEvaluationType.Percent,
		                ErrorLimit     = 5,
		                WarningLimit   = 10
		            },
		        },
		    };

		    // The key "DataPowerSnmps" is also the array name in the accordion header templates in
		    // DataPowerRulesSchema, RepeatServiceRulesSchema and RepeatNotificationRulesSchema.
		    // Renaming it means editing those strings too.
		    var snmpTraps = new SchemaRepeat(
				"DataPowerSnmps",
				"Data Power SNMP Traps",
				"",
                DataPowerRulesSchema(),
				defaultDp);

		    return snmpTraps;
		}

        /// <summary>
        /// Builds one entry's layout: a tab container with six tabs, wrapped in an accordion
        /// section whose header shows the entry's Name. The result is a list with just that
        /// accordion.
        /// </summary>
        private static List<ISchema> DataPowerRulesSchema()
        {
            var schemaList = new List<ISchema>();

            var containersRules = new SchemaContainers(ContainerType.tab);
            containersRules.AddSchemaInContainer("tabConnection", "Connection", GetConnection());
            containersRules.AddSchemaInContainer("tabDisk", "Disk", FreeDiskSettings());
            containersRules.AddSchemaInContainer("tabCPU", "CPU", CpuUsageSettings());
            // Memory reuses FreeLimitSettings with the prefix "HealthCheck.FreeMemory." and an
            // empty title, so its labels carry only the fixed suffix text.
            containersRules.AddSchemaInContainer("tabMemory", "Memory", FreeLimitSettings("HealthCheck.FreeMemory.", "memory", ""));
            containersRules.AddSchemaInContainer("tabServices", "Services", GetServices());
            containersRules.AddSchemaInContainer("tabNotificationRules", "Notification Rules", GetNotificationRules());

            schemaList.Add(containersRules);

            // The variable is typed ISchema, so the cast is needed to reach AddSchemaInContainer.
            // The header template reads the Name field of the entry at $index, which is the first
            // input in GetConnection.
            ISchema containersAccordionRules = new SchemaContainers(ContainerType.accordion);
            ((SchemaContainers)containersAccordionRules).AddSchemaInContainer("accordionSnmpTrap", "Data Power: {{$AutoField.this.DataPowerSnmps[$index].Name}}", schemaList);

            var schemaListAccordion = new List<ISchema>
            {
                containersAccordionRules,
            };

            return schemaListAccordion;
        }

        /// <summary>
        /// Calls FreeLimitSettings once per storage area, in the order encrypted, temporary,
        /// internal. Each call adds one select and four inputs, 15 fields in all.
        /// </summary>
        private static List<ISchema> FreeDiskSettings()
        {
			var list = new List<ISchema>();
			
			list.AddRange(FreeLimitSettings(
				"HealthCheck.FreeSpaceEncrypted.", 
				"encrypted space", 
				"Encrypted space"));
			
			list.AddRange(FreeLimitSettings(
				"HealthCheck.FreeSpaceTemporary.", 
				"temporary space", 
				"Temporary space"));
			
			list.AddRange(FreeLimitSettings(
				"HealthCheck.FreeSpaceInternal.", 
				"internal space",
				"Internal space"));

			return list;
        }
        
		/// <summary>
		/// Keys point at HealthCheck.SystemUsageLimit, whose defaults in GetDataPowerSnmps are
		/// warning 80 and error 90. Both inputs accept 0 to 100 because they are percentages.
		/// Required is not set on either AttributeRequiredMaxMin.
		/// </summary>
		private static List<ISchema> CpuUsageSettings()
		{
			var list = new List<ISchema>
			{
				new SchemaInputAttrMsgs(
                        "HealthCheck.SystemUsageLimit.WarningLimit",
						FieldType.number,
						"Load Warning Threshold %",
						"When the load been over this threshold a Warning will be raised",
						new AttributeRequiredMaxMin {Max = 100, Min = 0 },
						new MessageRequired {Required = "Load Warning Threshold is required"}),
					new SchemaInputAttrMsgs(
                        "HealthCheck.SystemUsageLimit.ErrorLimit",
						FieldType.number,
						"Load Error Threshold %",
						"When the load been over this threshold a Error will be raised",
						new AttributeRequiredMaxMin {Max = 100, Min = 0 },
						new MessageRequired {Required = "Load Error Threshold is required"})

			};
			return list;
		}

		/// <summary>
		/// Builds the connection tab. Keys are top-level properties of the entry. Community fields
		/// and SNMP security fields are mutually exclusive: the first show only for SnmpVersion 0,
		/// 1 or 2, the second only for 3.
		/// </summary>
		private static List<ISchema> GetConnection()
		{
			// Example with SnmpVersion 3 and SecurityLevel 1: Security Name, Security Level,
			// Context Name, Context Engine ID, Authentication Protocol and Authentication Password
			// show, while the privacy pair needs level 2. With version 1, only Read and Write
			// Community show beyond the always-visible fields.
			var listRule = new List<ISchema>
			{
				new SchemaInputAttrMsgs(
						"Name",
						FieldType.text,
						"Display name",
						"Display name of the Data Power",
						new AttributeRequired {Required = true},
						new MessageRequired {Required = "SNMP Trap name is required"}),
					new SchemaInputAttrMsgs(
						"TrapPort",
						FieldType.number,
						"SNMP Trap Port",
						"Local port for the monitor agent to receive traps on, port default (162)",
						new AttributeRequired {Required = true},
						new MessageRequired {Required = "Trap Port is required"}),
					new SchemaInputAttrMsgs(
						"Server",
						FieldType.text,
						"Server",
						"Address to the Data Power",
						new AttributeRequired {Required = true},
						new MessageRequired {Required = "Address is required"}),
					new SchemaInputAttrMsgs(
						"Port",
						FieldType.number,
						"Port",
						"Port default (161)",
						new AttributeRequired {Required = true},
						new MessageRequired {Required = "Port is required"}),
					new SchemaSelect("SnmpVersion", "SNMP Version", "The version of used to connect to data power", "(key*1) as value for (key,value) in $AutoField.values.SnmpVersionCode"),
					new SchemaInputAttrMsgs(
						"ReadCommunity",
						FieldType.text,
						"Read Community",
						"",
						new AttributeShowOnSelect("SnmpVersion", "0", "1","2"),
						new MessageRequired {Required = "Read Community is required"}),
					new SchemaInputAttrMsgs(
						"WriteCommunity",
						FieldType.text,
						"Write Community",
						"",
						new AttributeShowOnSelect("SnmpVersion", "0", "1", "2"),
						new MessageRequired {Required = "Write Community is required"}),
					new SchemaInputAttrMsgs(
						"SecurityName",
						FieldType.text,
						"Security Name",
						"",
						new AttributeShowOnSelect("SnmpVersion", "3"),
						new MessageRequired {Required = "Security Name is required"}),
					new SchemaSelect("SecurityLevel", "Security Level", "The security level used to connect to data power", "(key*1) as value for (key,value) in $AutoField.values.SnmpSecurityLevel")
					{
						attr = new AttributeShowOnSelect("SnmpVersion", "3"),
						msgs = new MessageRequired {Required = "Security Level is required"}
					},
					new SchemaSelect("AuthenticationProtocol", "Authentication Protocol", "The security level used to connect to data power", "(key*1) as value for (key,value) in $AutoField.values.SnmpAuthenticationProtocol")
					{
						attr = new AttributeShowOnSelectBoth("SnmpVersion", "3", "SecurityLevel", "1", "2"),
						msgs = new MessageRequired {Required = "Authentication Protocol is required"}
					},
					new SchemaInputAttrMsgs(
						"AuthenticationPassword",
						FieldType.password,
						"Authentication Password",
						"",
						new AttributeShowOnSelectBoth("SnmpVersion", "3", "SecurityLevel", "1", "2"),
						new MessageRequired {Required = "Authentication Password is required"}),
					new SchemaSelect("PrivacyProtocol", "Privacy Protocol", "The security level used to connect to data power", "(key*1) as value for (key,value) in $AutoField.values.SnmpPrivacyProtocol")
					{
						attr = new AttributeShowOnSelectBoth("SnmpVersion", "3", "SecurityLevel", "2"),
						msgs = new MessageRequired {Required = "Privacy Protocol is required"}
					},
					new SchemaInputAttrMsgs(
						"PrivacyPassword",
						FieldType.password,
						"Privacy Password",
						"",
						new AttributeShowOnSelectBoth("SnmpVersion", "3", "SecurityLevel", "2"),
						new MessageRequired {Required = "Privacy Password is required"}),
					new SchemaInputAttrMsgs(
						"ContextName",
						FieldType.text,
						"Context Name",
						"",
						new AttributeShowOnSelect("SnmpVersion", "3"),
						new MessageRequired {Required = "Context Name is required"}),
					new SchemaInputAttrMsgs(
						"ContextEngineID",
						FieldType.text,
						"Context Engine ID",
						"",
						new AttributeShowOnSelect("SnmpVersion", "3"),
						new MessageRequired {Required = "Context Engine ID is required"}),
			};

			return listRule;
		}

        /// <summary>
        /// Services tab: an always-visible checkbox bound to Service.IncludeConfigStateDeleted,
        /// followed by the SpecificServices repeat.
        /// </summary>
        private static List<ISchema> GetServices()
        {
            var list = new List<ISchema>
            {
                new SchemaCheckbox(
                    "Service.IncludeConfigStateDeleted",
                    "Include Deleted",
                    "Include deleted services"),
            };

            // AddRange keeps the checkbox first and the repeat after it.
            list.AddRange(GetServiceRules());

            return list;
        }

        private static List<ISchema> GetServiceRules()
        {
			var list = new List<ISchema>();

			// Values for a new specific service rule: empty Name and EventCode, and None for all
			// three state enums.
			var defaultName = new DataPowerServiceRuleSpecific
			{
				Name = "",
				AdminState = DpStatusObjectStatusAdminState.None,
				ConfigState = DpObjectStatusConfigState.None,
				OpState = DpStatusObjectStatusOpState.None,
				EventCode = ""
			};

			// "SpecificServices" must match the array name in the header template in
			// RepeatServiceRulesSchema.
			var specificsService = new SchemaRepeat(
				"SpecificServices",
				"Specific Services",
				"",
				RepeatServiceRulesSchema(),
				defaultName);

			list.Add(specificsService);

			return list;
        }

		private static List<ISchema> RepeatServiceRulesSchema()
		{
		    // The inner braces only limit the scope of mainInfo. The accordion is filled inside
		    // them and returned after.
		    var containers = new SchemaContainers(ContainerType.accordion);
			{
			    // Fields of one service rule. The state selects and the three operator selects
			    // store numeric keys via "(key*1)". Only Name is required.
			    var mainInfo= new List<ISchema>
			    {
			        new SchemaInputAttrMsgs(
			            "Name",
			            FieldType.text,
			            "Display Name",
			            "Name of the Rule",
			            new AttributeRequired {Required = true},
			            new MessageRequired {Required = "Name is required"}),
			        new SchemaSelect("OpState", "Op State", "The operational stat to match", "(key*1) as value for (key,value) in $AutoField.values.OpState"),
			        new SchemaSelect("AdminState", "Admin State", "The administrative stat to match", "(key*1) as value for (key,value) in $AutoField.values.AdminState"),
			        new SchemaSelect("ConfigState", "Config State", "The config stat to match", "(key*1) as value for (key,value) in $AutoField.values.ConfigState"),
			        new SchemaSelect("ConfigStateOperator", "Config State Operator", "The operator used to evaluate configuration state to match", "(key*1) as value for (key,value) in $AutoField.values.Operator"),
			        new SchemaInput("EventCode", FieldType.text, "Event Code", "Event Code to match"),
			        new SchemaSelect("EventCodeOperator", "Event Code Operator", "The operator used to evaluate event code to match", "(key*1) as value for (key,value) in $AutoField.values.Operator"),
					new SchemaInput("Domain", FieldType.text, "Domain", "Domain to match"),
					new SchemaSelect("DomainOperator", "Domain Operator", "The operator used to evaluate domain to match", "(key*1) as value for (key,value) in $AutoField.values.Operator"),
                };

			    // $parent.$index is the enclosing DataPower entry and $index is this rule. The
			    // template therefore depends on the rules repeat being nested directly inside a
			    // DataPowerSnmps row.
			    containers.AddSchemaInContainer("accordionServiceRules", "Name: {{$AutoField.this.DataPowerSnmps[$parent.$index].SpecificServices[$index].Name}}", mainInfo); 
            }

            var schemaList = new List<ISchema>
            {
                containers,
            };

            return schemaList;
		}

		/// <summary>
		/// Notification rules tab: a single repeat with defaultNotificationRule as the values of a
		/// new rule.
		/// </summary>
		private static List<ISchema> GetNotificationRules()
        {
		    var list = new List<ISchema>();

            // TimeSpan(0, 0, 15, 0) is days, hours, minutes, seconds, so warning is 15 minutes and
            // error 30 minutes. Newtonsoft writes these as "00:15:00" and "00:30:00", the same
            // days.hours:minutes:seconds text the time span fields describe. Warning and error
            // counts default to 1 and 5.
            var defaultNotificationRule = new DataPowerNotificationRule
		    {
		        WarningTimeSpan = new TimeSpan(0, 0, 15, 0),
                ErrorTimeSpan = new TimeSpan(0, 0, 30, 0),
                ErrorLimit = 5,
                WarningLimit = 1,
            };

		    // "NotificationRules" must match the array name in the header template in
		    // RepeatNotificationRulesSchema.
		    var notificationSchema = new SchemaRepeat(
		        "NotificationRules",
		        "Notification Rules",
		        "",
		        RepeatNotificationRulesSchema(),
		        defaultNotificationRule);

            list.Add(notificationSchema);

            return list;

        }

		/// <summary>
		/// One notification rule: a required DisplayName followed by the filter and threshold
		/// fields from LimitSettings, all in one accordion section.
		/// </summary>
		private static List<ISchema> RepeatNotificationRulesSchema()
		{
			var containers = new SchemaContainers(ContainerType.accordion);
			{
				var mainInfo = new List<ISchema>
				{
					new SchemaInputAttrMsgs(
						"DisplayName",
						FieldType.text,
						"Display Name",
						"Name of the Rule",
						new AttributeRequired {Required = true},
						new MessageRequired {Required = "Name is required"}),
				};
                // The argument does not affect the result; LimitSettings builds its keys from
                // fixed strings.
                mainInfo.AddRange(LimitSettings(""));
                
				// The header shows the rule's DisplayName, which is why DisplayName is the first
				// field rather than Name as in service rules.
				containers.AddSchemaInContainer("accordionNotificationRules", "Name: {{$AutoField.this.DataPowerSnmps[$parent.$index].NotificationRules[$index].DisplayName}}", mainInfo);
			}

			var schemaList = new List<ISchema>
			{
				containers,
			};

			return schemaList;
		}

        /// <summary>
        /// Fields that select messages (minimum severity, domain, event code, a like-style text
        /// filter) and set the warning and error thresholds. Time spans are text inputs, so entries
        /// follow the days.hours:minutes:seconds pattern in their hints, for example 7.12:30:59.
        /// Both counts and both time spans are required; the log texts are optional.
        /// </summary>
        private static List<ISchema> LimitSettings(string name)
        {
            var listRule = new List<ISchema>
            {
				new SchemaSelect("Severity", "Minimum severity", "The minimum severity to include", "(key*1) as value for (key,value) in $AutoField.values.Severity"),
				new SchemaInput("Domain", FieldType.text, "Domain", "Domain to match"),
				new SchemaSelect("DomainOperator", "Domain Operator", "The operator used to evaluate domain to match", "(key*1) as value for (key,value) in $AutoField.values.Operator"),
				new SchemaInput("EventCode", FieldType.text, "Event Code", "Event Code to match"),
				new SchemaSelect("EventCodeOperator", "Event Code Operator", "The operator used to evaluate event code to match", "(key*1) as value for (key,value) in $AutoField.values.Operator"),
				new SchemaInput("Text", FieldType.text, "Text", "Like filter on text to match. Use '%expired%' to match any text that contains expired"),
				new SchemaInputAttrMsgs(
						"WarningTimeSpan",
						FieldType.text,
						"Warning Time Span",
						"The longest allowed timespan since last run (days.hours:minutes:seconds e.g 7.12:30:59)",
						new AttributeRequired {Required = true},
						new MessageRequired {Required = "Warning Time Span"}),
					new SchemaInputAttrMsgs(
						"WarningLimit",
						FieldType.number,
						"Warning Count",
						"The number of messages to go above on the queue to trigger Warning alert.",
						new AttributeRequired {Required = true},
						new MessageRequired {Required = "Warning Count is required."}),
				new SchemaInput("WarningLogText", FieldType.text, "Warning Log Text", "Log Text To Display on warning (optional)"),
                new SchemaInputAttrMsgs(
						"ErrorTimeSpan",
						FieldType.text,
						"Error Time Span",
						"The longest allowed timespan since last run (days.hours:minutes:seconds e.g 7.12:30:59)",
						new AttributeRequired {Required = true},
						new MessageRequired {Required = "Error Time Span"}),
					new SchemaInputAttrMsgs(
						"ErrorLimit",
						FieldType.number,
						"Error Count",
						"The number of messages to go above on the queue to trigger Error alert.",
						new AttributeRequired {Required = true},
						new MessageRequired {Required = "Error Count is required."}),
				new SchemaInput("ErrorLogText", FieldType.text, "Error Log Text", "Log Text To Display on error (optional)"),
		    };
            return listRule;
        }

		/// <summary>
		/// Example: prefix "HealthCheck.FreeSpaceEncrypted." gives the select key
		/// "HealthCheck.FreeSpaceEncrypted.EvaluationType" with label "Encrypted space Evaluation
		/// Type". The four inputs after it reference that key in their conditions.
		/// </summary>
		private static List<ISchema> FreeLimitSettings(string name, string text, string title)
		{
			var list = new List<ISchema>
			{
				new SchemaSelect(
					$"{name}EvaluationType",
					$"{title} Evaluation Type",
					$"The type of Evaluation for the free {text}",
					"(key*1) as value for (key,value) in $AutoField.values.FreeEvaluationType")
			};

			// The Fixed pair (MB) and the Percent pair below share the keys {name}WarningLimit and
			// {name}ErrorLimit. Each pair's AttributeIfOnSelect compares EvaluationType with a
			// different enum value, so at most one input per key meets its condition at a time.
			list.Add(
				new SchemaInputAttrMsgs(
					$"{name}WarningLimit",
					FieldType.number,
					$"{title} Warning Limit (MB)",
					$"The minimum of free {text} in Megabyte before an Warning alert is triggered",
					new AttributeIfOnSelect($"{name}EvaluationType", ((int)FreeEvaluationType.Fixed).ToString()),
					new MessageRequired {Required = "Warning Limit is required"}));
			list.Add(
				new SchemaInputAttrMsgs(
					$"{name}ErrorLimit",
					FieldType.number,
					$"{title} Error Limit (MB)",
					$"The minimum of free {text} in Megabyte before an Error alert is triggered",
					new AttributeIfOnSelect($"{name}EvaluationType", ((int)FreeEvaluationType.Fixed).ToString()),
					new MessageRequired {Required = "Error Limit is required"}));
			
			// Same keys as the MB inputs above, but the condition tests for Percent, the
			// evaluation type set in the disk defaults in GetDataPowerSnmps.
			list.Add(
				new SchemaInputAttrMsgs(
					$"{name}WarningLimit",
					FieldType.number,
					$"{title} Warning Limit %",
					$"The minimum of free {text} in percent before an Warning alert is triggered",
					new AttributeIfOnSelect($"{name}EvaluationType", ((int)FreeEvaluationType.Percent).ToString()),
					new MessageRequired {Required = "Warning Limit is required"}));

			list.Add(
				new SchemaInputAttrMsgs(
					$"{name}ErrorLimit",
					FieldType.number,
					$"{title} Error Limit %",
					$"The minimum of free {text} in percent before an Error alert is triggered",
					new AttributeIfOnSelect($"{name}EvaluationType", ((int)FreeEvaluationType.Percent).ToString()),
					new MessageRequired {Required = "Error Limit is required"}));

			return list;
		}

		/// <summary>
		/// A list with a single required Filter input, described as a regular expression matched
		/// against queue names to exclude them.
		/// </summary>
		private static List<ISchema> RepeatExcludeFilterSchema()
		{
			var schemaList = new List<ISchema>
			{
				new SchemaInputAttrMsgs(
					"Filter",
					FieldType.text,
					"Filter expression",
					"RegEx filter to exclude will remove all with a matched queue name",
					new AttributeRequired {Required = true},
					new MessageRequired {Required = "Filter is required"})
			};

			return schemaList;

		}

		/// <summary>
		/// Holds a condition on two fields joined by &amp;&amp;. ngRequired copies ngShow, so the
		/// field is required only while both parts hold.
		/// </summary>
		public class AttributeShowOnSelectBoth : IAttribute
		{
			public AttributeShowOnSelectBoth(string select, string selectValue, string select2, string selectValue2)
			{
				// Example: ("SnmpVersion", "3", "SecurityLevel", "2") gives "$data.SnmpVersion ==
				// 3 && $data.SecurityLevel == 2". Values are inserted unquoted, and the numeric
				// selects store "(key*1)" values to match.
				ngShow = $"$data.{select} == {selectValue} && $data.{select2} == {selectValue2}";
				ngRequired = ngShow;
			}
			
			public AttributeShowOnSelectBoth(string select, string selectValue, string select2, string selectValue2, string selectValue3)
			{
				// The parentheses keep the OR inside the second field's test. With "3", "1", "2"
				// the condition holds for version 3 with level 1 or 2, but not for level 1 with
				// another version.
				ngShow = $"$data.{select} == {selectValue} && ($data.{select2} == {selectValue2} || $data.{select2} == {selectValue3})";
				// ngRequired repeats the show condition, as in the other attribute classes, so the
				// field is required only while it is shown.
				ngRequired = ngShow;
			}

            public string ngShow { get; set; }
			public string ngRequired { get; set; }
		}

		/// <summary>
		/// Builds the same OR conditions as AttributeShowOnSelect but stores them under ngIf
		/// instead of ngShow. FreeLimitSettings uses it for the input pairs that share a key.
		/// </summary>
		public class AttributeIfOnSelect : IAttribute
		{
			public AttributeIfOnSelect(string select, string selectValue)
			{
				// One accepted value: "$data.{select} == {selectValue}". ngRequired takes the same
				// string, so the field is required exactly when the condition holds.
				ngIf = $"$data.{select} == {selectValue}";
				ngRequired = ngIf;
			}
			public AttributeIfOnSelect(string select, string selectValue, string selectValue2)
			{
				// Two accepted values joined by ||; any match meets the condition.
				ngIf = $"$data.{select} == {selectValue} || $data.{select} == {selectValue2}";
				ngRequired = ngIf;
			}
			public AttributeIfOnSelect(string select, string selectValue, string selectValue2, string selectValue3)
			{
				// Three accepted values joined by ||, the same pattern extended by one term.
				ngIf = $"$data.{select} == {selectValue} || $data.{select} == {selectValue2} || $data.{select} == {selectValue3}";
				ngRequired = ngIf;
			}

			public string ngIf { get; set; }
			public string ngRequired { get; set; }
		}

		/// <summary>
		/// Shows a field while a select holds one of up to three values. ngRequired mirrors ngShow
		/// in every constructor.
		/// </summary>
		public class AttributeShowOnSelect : IAttribute
		{
			public AttributeShowOnSelect(string select, string selectValue)
			{
				ngShow = $"$data.{select} == {selectValue}";
				ngRequired = ngShow;
			}
			public AttributeShowOnSelect(string select, string selectValue, string selectValue2)
			{
				ngShow = $"$data.{select} == {selectValue} || $data.{select} == {selectValue2}";
				ngRequired = ngShow;
			}
			public AttributeShowOnSelect(string select, string selectValue, string selectValue2, string selectValue3)
			{
				// Example: ("SnmpVersion", "0", "1", "2") gives "$data.SnmpVersion == 0 ||
				// $data.SnmpVersion == 1 || $data.SnmpVersion == 2", the condition on the Read and
				// Write Community fields.
				ngShow = $"$data.{select} == {selectValue} || $data.{select} == {selectValue2} || $data.{select} == {selectValue3}";
				ngRequired = ngShow;
			}

            public string ngShow { get; set; }
			public string ngRequired { get; set; }
		}

		/// <summary>
		/// Unlike the other attribute classes, required is a fixed true rather than a copy of the
		/// show condition. max and min stay 0 unless the caller sets them after construction.
		/// </summary>
		public class AttributeMaxMinShowOnSelect : IAttribute
		{
			public AttributeMaxMinShowOnSelect(string select, string selectValue)
			{
				// Single-value condition built the same way as AttributeShowOnSelect's first
				// constructor.
				ngShow = $"$data.{select} == {selectValue}";
				required = true;
			}

			public string ngShow { get; set; }
			public bool required { get; set; }
			public int max { get; set; }
			public int min { get; set; }
		}
	}
}
