/*
 * Builds the lists of form schemas that describe how each part of the remote monitoring
 * configuration is edited: checkboxes, numbers, text areas, selects, repeated lists and accordion
 * containers. Each schema's first string is a property path into the group's settings model, so
 * renaming a model property also means changing the path here. Labels and help texts carry
 * AngularJS expressions such as {{...}} and ng-show, which the browser evaluates against the
 * edited data under $AutoField.this. FreeLimitSettings and BitsLimitSettings take a path prefix
 * and a noun so one set of fields can serve several settings or a repeated item. No state is
 * shared between calls, and every call returns newly built objects.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.MonitoringAgent.WindowsServer.Models.RemoteConfig;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    /// <summary>
    /// Class RemoteConfigJsonHelper.
    /// </summary>
    public static partial class RemoteConfigJsonHelper
    {
       
        /// <summary>
        /// Returns a single accordion container that wraps the general tab fields of one PowerShell
        /// user action, with a title that reflects that action's Enabled flag and DisplayName.
        /// </summary>
        private static List<ISchema> GetPowerShellScriptsUserActionsSchema()
        {
            // The title is an AngularJS template that is evaluated inside four nested repeats:
            // Groups, PowerShellScriptCollections, PowerShells and UserActions. Each $parent
            // climbs one repeat scope, so $parent.$parent.$parent.$index is the group index and
            // $index is the user action index. If the nesting depth of the rendered form changes,
            // every chain here must change with it or the title will read the wrong item. The ban
            // icon is shown only while that action's Enabled value is falsy.
            var title =
                "<span ng-show=\"!$AutoField.this.Groups[$parent.$parent.$parent.$index].PowerShellScriptCollections[$parent.$parent.$index].PowerShells[$parent.$index].UserActions[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Action: {{$AutoField.this.Groups[$parent.$parent.$parent.$index].PowerShellScriptCollections[$parent.$parent.$index].PowerShells[$parent.$index].UserActions[$index].DisplayName}}";

            // The general tab schemas become the body of the accordion panel below.
            var schemasFirstAccordion = GetPowerShellScriptsGeneralTab();

            // The container is built first and then filled, so the same panel key and title always
            // go together.
            var containerAccordion =
                new SchemaContainers(ContainerType.accordion);
            // The panel key identifies this accordion, the title is the template above, and the
            // fields are the general tab schemas.
            containerAccordion.AddSchemaInContainer("accordionsPowerShellScripts",
                title,
                schemasFirstAccordion);
            // The caller receives a list, even though it holds only the container, so it can be
            // used anywhere a list of schemas is expected.
            return new List<ISchema> { containerAccordion };
        }
        
        /// <summary>
        /// Networks the usage settings.
        /// </summary>
        /// <returns>List&lt;ISchema&gt;.</returns>
        private static List<ISchema> NetworkUsageSettings()
        {
            // The paths are absolute within a group, prefixed with "NetworkUsageLimit.", because
            // these fields sit directly on the group and not inside a repeated item.
            var schemas = new List<ISchema>
            {
                new SchemaInput(
                    "NetworkUsageLimit.Enabled",
                                FieldType.checkbox,
                                "Enabled",
                                "When checked, perform the Monitoring of the Network overall usage of all NICs on all Windows Servers in this group. Otherwise, Monitoring is disabled."),

                new SchemaInput(
                    "NetworkUsageLimit.Description",
                                FieldType.textarea,
                                "Description",
                                "The user-friendly description for this global Monitoring configuration")
            };

            // The duration is bounded by 3600 and 1, which matches the 1-3600 range in its help
            // text, and its rules are tied to the NetworkUsageLimit.Enabled checkbox path. It is
            // added before the threshold fields so it appears above them, and those fields' help
            // texts refer back to this Duration.
            schemas.Add(new SchemaInputAttrMsgs(
                            "NetworkUsageLimit.Duration",
                            FieldType.number,
                            "Threshold overrun duration",
                            "Maximum allowed duration for breached threshold in number of seconds (1-3600)",
                            new AttrShowRequiredMaxMinOnCheckbox("NetworkUsageLimit.Enabled", 3600, 1),
                            new MessageRequired() {Required = "Duration is required"}));

            // BitsLimitSettings appends EvaluationType, WarningLimit, ErrorLimit, WarningQuota and
            // ErrorQuota. With this prefix they bind to paths such as
            // NetworkUsageLimit.WarningLimit, and "network" fills the noun in their help texts.
            schemas.AddRange(BitsLimitSettings("NetworkUsageLimit.", "network"));

            return schemas;
        }

        /// <summary>
        /// CPUs the usage settings.
        /// </summary>
        /// <returns>List&lt;ISchema&gt;.</returns>
        private static List<ISchema> CpuUsageSettings()
        {
            // There are two independent blocks, CpuUsageLimitOverall and CpuUsageLimitCores, and
            // each has its own Enabled checkbox that the attribute of each numeric field names.
            // Thresholds are bounded 100 and 0 as percentages, and durations 3600 and 120 in
            // seconds. The help texts embed {{...Groups[$index]...Duration}}, so they assume these
            // fields render directly in the group repeat scope. For example, with Duration 300 the
            // warning help reads "for more than 300 seconds".
            return new List<ISchema>
            {
                new SchemaInput(
                    "CpuUsageLimitOverall.Enabled",
                                FieldType.checkbox,
                                "Enable CPU monitoring",
                                "When checked, CPU overall usage Monitoring is enabled. Otherwise, Monitoring is disabled"),

                new SchemaInput(
                    "CpuUsageLimitOverall.Description",
                                FieldType.textarea,
                                "Description",
                                "A user-friendly description about this CPU configuration"),

                new SchemaInputAttrMsgs(
                    "CpuUsageLimitOverall.WarningLimit",
                                FieldType.number,
                                "<i class='far fa-fw fa-exclamation-triangle text-warning'></i> CPU Warning Threshold %",
                                "When the CPU usage exceed this threshold for more than {{$AutoField.this.Groups[$index].CpuUsageLimitOverall.Duration}} seconds (CPU Duration), the evaluated state is 'Warning'",
                    new AttrShowRequiredMaxMinOnCheckbox("CpuUsageLimitOverall.Enabled", 100, 0),
                                new MessageRequired() {Required = "CPU Warning Threshold is required"}),

                new SchemaInputAttrMsgs(
                    "CpuUsageLimitOverall.ErrorLimit",
                                FieldType.number,
                                "<i class='far fa-fw fa-times text-danger'></i>  CPU Error Threshold %",
                                "When the CPU usage exceed this threshold for more than {{$AutoField.this.Groups[$index].CpuUsageLimitOverall.Duration}} seconds (CPU Duration), the evaluated state is 'Error'",
                    new AttrShowRequiredMaxMinOnCheckbox("CpuUsageLimitOverall.Enabled", 100, 0),
                                new MessageRequired() { Required = "CPU Error Threshold is required" }),

                new SchemaInputAttrMsgs(
                    "CpuUsageLimitOverall.Duration",
                                FieldType.number,
                                "CPU Threshold overrun duration",
                                "The maximum allowed duration breaching the threshold (seconds)",
                    new AttrShowRequiredMaxMinOnCheckbox("CpuUsageLimitOverall.Enabled", 3600, 120),
                                new MessageRequired() { Required = "Duration is required" }),

                new SchemaInput(
                    "CpuUsageLimitCores.Enabled",
                                FieldType.checkbox,
                                "Enable CPU - Core monitoring",
                                "When checked each Core in the CPU(s) will be monitored individually for this Windows Server. We do NOT recommend enabling this option unless you have a specific need for it as it may generate a lot of data and increase resource consumption on the monitored server."),

                new SchemaInputAttrMsgs(
                    "CpuUsageLimitCores.WarningLimit",
                                FieldType.number,
                                "<i class='far fa-fw fa-exclamation-triangle text-warning'></i> CPU Core Warning Threshold %",
                                "When the CPU Core usage exceed this threshold for more than {{$AutoField.this.Groups[$index].CpuUsageLimitCores.Duration}} seconds (CPU Core Duration), the evaluated state is 'Warning'",
                    new AttrShowRequiredMaxMinOnCheckbox("CpuUsageLimitCores.Enabled", 100, 0),
                                new MessageRequired() {Required = "CPU Warning Threshold is required"}),

                new SchemaInputAttrMsgs(
                    "CpuUsageLimitCores.ErrorLimit",
                                FieldType.number,
                                "<i class='far fa-fw fa-times text-danger'></i>  CPU Core Error Threshold %",
                                "When the CPU Core usage exceed this threshold for more than {{$AutoField.this.Groups[$index].CpuUsageLimitCores.Duration}} seconds (CPU Duration), the evaluated state is 'Error'",
                    new AttrShowRequiredMaxMinOnCheckbox("CpuUsageLimitCores.Enabled", 100, 0),
                                new MessageRequired() {Required = "CPU Error Threshold is required"}),

                new SchemaInputAttrMsgs(
                    "CpuUsageLimitCores.Duration",
                                FieldType.number,
                                "CPU Core overrun duration",
                                "The maximum allowed duration breaching the threshold (seconds)",
                    new AttrShowRequiredMaxMinOnCheckbox("CpuUsageLimitCores.Enabled", 3600, 120),
                                new MessageRequired() { Required = "CPU Core Duration is required" })
            };
        }

        /// <summary>
        /// Frees the disk settings.
        /// </summary>
        /// <returns>List&lt;ISchema&gt;.</returns>
        private static List<ISchema> FreeDiskSettings()
        {
            // The result holds the common free disk fields first, followed by the list of per-disk
            // overrides.
            var schemas = new List<ISchema>();

            // The "FreeDisk." prefix binds the general fields to the group's FreeDisk settings.
            // Because it is not "FreeMemory.", FreeLimitSettings adds no Duration field here.
            schemas.AddRange(FreeLimitSettings("FreeDisk.", "disk space"));

            // This builds a repeated list bound to FreeDiskSpecifics, where each entry is edited
            // with the item schema and a newly added entry starts from the default model.
            var repeat = new SchemaRepeat("FreeDiskSpecifics",
                                          "Specific disks", // Optional title
                                          string.Empty,     // Optional help
                                          RepeatFreeDiskSpecificsSchema(),
                                          FreeDiskSpecificModel()); // Model for an added disk.

            // Appending the repeat last keeps it below the general free disk fields.
            schemas.Add(repeat);

            return schemas;
        }

        /// <summary>
        /// Frees the disk specific model.
        /// </summary>
        /// <returns>SpecificFreeLimit.</returns>
        private static SpecificFreeLimit FreeDiskSpecificModel()
        {
            // This is the starting value of a newly added disk entry: drive C:\ evaluated as a
            // percentage, with a warning at 10 and an error at 5. It leaves WarningLimit and
            // ErrorLimit at their defaults, which matches Percent mode, where only the quota
            // fields are shown.
            return new SpecificFreeLimit
            {
                Name = "C:\\",
                EvaluationType = FreeEvaluationType.Percent,
                WarningQuota = 10,
                ErrorQuota = 5
            };
        }

        /// <summary>
        /// Repeats the free disk specifics schema.
        /// </summary>
        /// <returns>List&lt;ISchema&gt;.</returns>
        private static List<ISchema> RepeatFreeDiskSpecificsSchema()
        {
            // Each disk entry renders as its own accordion panel, so the container holds the whole
            // item form.
            var container = new SchemaContainers(ContainerType.accordion);

            // Within a repeated item the paths are relative to that item, so "Name" binds to
            // FreeDiskSpecifics[i].Name, and it is always required.
            var schemas = new List<ISchema>
            {
                new SchemaInputAttrMsgs(
                    "Name",
                    FieldType.text,
                    "Name",
                    "Name of the disk for this specific i.e. C:\\",
                    new AttributeRequired { Required = true },
                    new MessageRequired {Required = "Name is required"})
            };

            // The empty prefix makes the shared free limit fields bind to the item itself, as
            // EvaluationType, WarningQuota and so on, instead of to FreeDisk.
            schemas.AddRange(FreeLimitSettings(string.Empty, "disk space"));

            // The title reads the disk name through Groups[$parent.$index] and
            // FreeDiskSpecifics[$index], because the repeat is nested one level inside the group
            // repeat.
            container.AddSchemaInContainer("accordionFreeDiskSpecifics",
                                           "Specific disk: {{$AutoField.this.Groups[$parent.$index].FreeDiskSpecifics[$index].Name}}",
                                           schemas);

            // As with the other item schemas, the single container is returned inside a list,
            // which is the form SchemaRepeat takes.
            return new List<ISchema> { container };
        }

        // This is a helper that create a lot of different schemas for Evaluating Free limitations in an DRY way.
        /// <summary>
        /// Frees the limits.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="text">The text.</param>
        /// <returns>List&lt;ISchema&gt;.</returns>
        private static List<ISchema> FreeLimitSettings(string name, string text)
        {
            // The prefix is joined directly to each field name, so it must end in "." for a nested
            // object, or be empty for repeat items. The select's options use AngularJS syntax in
            // which key*1 turns each FreeEvaluationType key into a number. Fixed mode shows the MB
            // limits bounded 0 to int.MaxValue, and Percent mode shows the quotas bounded 0 to
            // 100, each keyed on the enum's integer value as a string.
            var schemas = new List<ISchema>
            {
                new SchemaSelect(
                    name + "EvaluationType",
                                 "Evaluation Type",
                                 "Evaluation Type used for free " + text,
                                 "(key*1) as value for (key,value) in $AutoField.values.FreeEvaluationType"),
                
                new SchemaInputAttrMsgs(
                            name + "WarningLimit",
                            FieldType.number,
                            "Warning Limit (MB)",
                            "The minimum amount of free " + text + " in Megabyte before the Warning alert is triggered",
                            new AttributeMaxMinShowOnSelect(name + "EvaluationType",
                                           ((int)FreeEvaluationType.Fixed).ToString(),
                                           0,
                                           int.MaxValue),
                            new MessageRequired { Required = "Warning Limit is required" }),
                
                new SchemaInputAttrMsgs(
                            name + "ErrorLimit",
                            FieldType.number,
                            "Error Limit (MB)",
                            "The minimum amount of free " + text + " in Megabyte before the Error alert is triggered",
                            new AttributeMaxMinShowOnSelect(name + "EvaluationType",
                                           ((int)FreeEvaluationType.Fixed).ToString(),
                                           0,
                                           int.MaxValue),
                            new MessageRequired { Required = "Error Limit is required" }),
         
                new SchemaInputAttrMsgs(
                            name + "WarningQuota",
                            FieldType.number,
                            "Warning Limit %",
                            "The minimum amount of free " + text + " in percentage before the Warning alert is triggered",
                            new AttributeMaxMinShowOnSelect(name + "EvaluationType",
                                           ((int)FreeEvaluationType.Percent).ToString(),
                                           0,
                                           100),
                            new MessageRequired { Required = "Warning Limit is required" }),

                        new SchemaInputAttrMsgs(
                            name + "ErrorQuota",
                            FieldType.number,
                            "Error Limit %",
                            "The minimum amount of free " + text + " in percentage before the Error alert is triggered",
                            new AttributeMaxMinShowOnSelect(name + "EvaluationType",
                                           ((int)FreeEvaluationType.Percent).ToString(),
                                           0,
                                           100),
                            new MessageRequired { Required = "Error Limit is required" })
            };

            // This is an exact string comparison, so only the "FreeMemory." prefix adds a Duration
            // field. "FreeDisk." and the empty prefix of repeated disks get none. The duration is
            // required and bounded 0 to int.MaxValue.
            if (name == "FreeMemory.")
                schemas.Add(new SchemaInputAttrMsgs(
                                name + "Duration",
                                FieldType.number,
                                "Duration (seconds)",
                                "The " + text + " must be below the threshold for this duration before triggering an alert",
                                new AttributeRequiredMaxMin
                                {
                                    Min = 0,
                                    Max = int.MaxValue,
                                    Required = true
                                },
                                new MessageRequired { Required = "Duration is required" }));

            // The description is added after the optional Duration, so it is always the last field
            // whatever the prefix.
            schemas.Add(new SchemaInput(
                            name + "Description",
                            FieldType.textarea,
                            "Description",
                            "User-friendly short description for this configuration"));

            // The list has six entries, or seven when the prefix is "FreeMemory.".
            return schemas;
        }

        /// <summary>
        /// Bits the limit settings.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="text">The text.</param>
        /// <returns>List&lt;ISchema&gt;.</returns>
        private static List<ISchema> BitsLimitSettings(string name, string text)
        {
            // This builds the same field set as FreeLimitSettings but with Mbit/s labels, and
            // without a Duration or Description field. Callers add those themselves, as
            // NetworkUsageSettings does.
            var schemas = new List<ISchema>
            {
                new SchemaSelect(
                    name + "EvaluationType",
                    "Evaluation Type",
                    "The type of evaluation for monitoring free " + text,
                    "(key*1) as value for (key,value) in $AutoField.values.FreeEvaluationType")
            };

            // The help text points at Groups[$index].NetworkUsageLimit.Duration whatever prefix
            // was passed, so the displayed seconds always come from the group's network usage
            // duration.
            schemas.Add(new SchemaInputAttrMsgs(
                            name + "WarningLimit",
                            FieldType.number,
                            "Warning Threshold (Mbit/s)",
                            "When the " + text + " usage has been over this Mbit/s threshold for more than {{$AutoField.this.Groups[$index].NetworkUsageLimit.Duration}} seconds (Duration) the Warning is triggered",
                            new AttributeMaxMinShowOnSelect(name + "EvaluationType",
                                                   ((int)FreeEvaluationType.Fixed).ToString())
                            {
                                // Here the bounds are set through the attribute's min and max
                                // properties rather than through constructor arguments as in
                                // FreeLimitSettings.
                                min = 0,
                                max = int.MaxValue
                            },
                            new MessageRequired { Required = "Warning Threshold is required" }));

            schemas.Add(new SchemaInputAttrMsgs(
                            name + "ErrorLimit",
                            FieldType.number,
                            "Error Threshold (Mbit/s)",
                            "When the " + text + " usage has been over this Mbit/s threshold for more than {{$AutoField.this.Groups[$index].NetworkUsageLimit.Duration}} seconds (Duration) the Error is triggered",
                            new AttributeMaxMinShowOnSelect(name + "EvaluationType",
                                                   ((int)FreeEvaluationType.Fixed).ToString())
                            {
                                min = 0, 
                                max = int.MaxValue
                            },
                            new MessageRequired { Required = "Error Threshold is required" }));

            // The quota fields are shown when the selected evaluation type equals
            // FreeEvaluationType.Percent. The limit fields above are shown for Fixed instead, so
            // only one pair is visible at a time.
            schemas.Add(new SchemaInputAttrMsgs(
                            name + "WarningQuota",
                            FieldType.number,
                            "Warning Threshold %",
                            "When the " + text + " been over this threshold for more than {{$AutoField.this.Groups[$index].NetworkUsageLimit.Duration}} seconds (Duration) the Warning is triggered",
                            new AttributeMaxMinShowOnSelect(name + "EvaluationType",
                                                   ((int)FreeEvaluationType.Percent).ToString())
                            {
                                min = 0, 
                                max = int.MaxValue
                            },
                            new MessageRequired { Required = "Warning Threshold is required" }));

            schemas.Add(new SchemaInputAttrMsgs(
                            name + "ErrorQuota",
                            FieldType.number,
                            "Error Threshold %",
                            "When the " + text + " been over this threshold for more than {{$AutoField.this.Groups[$index].NetworkUsageLimit.Duration}} seconds (Duration) the Error is triggered", 
                            new AttributeMaxMinShowOnSelect(name + "EvaluationType",
                                                   ((int)FreeEvaluationType.Percent).ToString())
                            {
                                min = 0, 
                                max = int.MaxValue
                            },
                            new MessageRequired { Required = "Error Threshold is required" }));

            return schemas;
        }

        /// <summary>
        /// Certificates the settings.
        /// </summary>
        /// <param name="specific">if set to <c>true</c> [specific].</param>
        /// <returns>List&lt;ISchema&gt;.</returns>
        private static List<ISchema> CertificateSettings(bool specific)
        {
            // These default paths bind the fields to the group's CertificateUsage object.
            var warningTimeSpan = "CertificateUsage.WarningTimeSpan";
            var errorTimeSpan = "CertificateUsage.ErrorTimeSpan";
            var description = "CertificateUsage.Description";

            // When specific is true the paths lose the prefix, so the same fields can bind
            // relative to an item in a repeated list, as the free disk item fields do.
            if (specific)
            {
                warningTimeSpan = "WarningTimeSpan";
                errorTimeSpan = "ErrorTimeSpan";
                description = "Description";
            }

            // Both time spans are required whole days bounded 0 to int.MaxValue. The description
            // is explicitly not required and is passed no message object.
            return new List<ISchema>
            {
                new SchemaInputAttrMsgs(
                    warningTimeSpan,
                    FieldType.number,
                    "<i class='far fa-fw fa-exclamation-triangle text-warning'></i> Warning Time Span (days)",
                    "This indicates the allowed time span in days before a certificate expires. Once the specified value is breached, a Warning alert is triggered",
                    new AttributeRequiredMaxMin
                    {
                        Min = 0,
                        Max = int.MaxValue,
                        Required = true
                    },
                    new MessageRequired { Required = "Warning Time Span" }),

                new SchemaInputAttrMsgs(
                    errorTimeSpan,
                    FieldType.number,
                    "<i class='far fa-fw fa-times text-danger'></i> Error Time Span (days)",
                    "This indicates the allowed time span in days before a certificate expires. Once the specified value is breached, an Error alert is triggered",
                    new AttributeRequiredMaxMin
                    {
                        Min = 0,
                        Max = int.MaxValue,
                        Required = true
                    },
                    new MessageRequired { Required = "Error Time Span" }),

                new SchemaInputAttrMsgs(
                    description,
                    FieldType.textarea,
                    "<i class='far fa-fw fa-pencil-alt'></i> Description",
                    "User-friendly short description for this configuration",
                    new AttributeRequired
                    {
                        Required = false
                    }, null)
            };
        }
    }
}
