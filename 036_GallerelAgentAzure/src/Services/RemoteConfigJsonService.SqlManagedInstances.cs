/*
 * Builds, on every call, a fresh tree of form schemas for the SQL Managed Instance part of a
 * subscription's monitoring settings and returns it as a one-element list. A single tab container
 * holds four tabs. Two of them, General and Thresholds, hold fields bound by paths under
 * SqlManagedInstances. The other two hold repeat lists whose items are drawn by list-item
 * accordions built just before them. Inside an accordion the field keys are bare names such as
 * Enabled or Filter, because they resolve against the current list item rather than the settings
 * root. Nothing is cached or shared between calls.
 */
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Services;

public partial class RemoteConfigJsonService : IRemoteConfigJsonService
{
    /// <summary>
    /// Static and private, so it uses no instance state. Every schema object is created with new
    /// inside the call, so callers can change the returned tree without affecting later calls.
    /// </summary>
    private static List<ISchema> SettingsSqlManagedInstancesUI()
    {
        // The root container for every tab. Its test id and the ids of all fields below share the
        // Gallerel.Agent.Azure-sqlmanagedinstances- prefix. Each id must stay unique, so a new
        // field needs a new suffix rather than a copied one.
        var tabs = new SchemaContainersWithTestId(ContainerType.tab, "Gallerel.Agent.Azure-sqlmanagedinstances-tabs");

        // The General tab holds the four checkboxes and the description. Their keys start with
        // SqlManagedInstances. because these fields sit directly in a tab, not inside a repeat
        // item. The help texts describe how the agent maps instance, database and resource-health
        // states to Warning and Error, but that mapping is carried out elsewhere; this schema only
        // stores the switches.
        tabs.AddSchemaInContainer(
                        "tabGeneral",
                        "<i class=\"far fa-fw fa-gear\"></i> General",
                        [
                            new SchemaCheckboxOverrideWithTestId(
                                "SqlManagedInstances.Enabled",
                                "Enable monitoring of SQL Managed Instances",
                                "When checked, Monitoring of Azure SQL Managed Instances is enabled, otherwise it is not.",
                                "Gallerel.Agent.Azure-sqlmanagedinstances-enabled"),
                            new SchemaCheckboxOverrideWithTestId(
                                "SqlManagedInstances.MonitorInstanceState",
                                "Monitor instance state",
                                "When checked, an instance that is not Ready (starting, stopping, updating) gets the Warning state and a failed provisioning the Error state. A stopped instance is always in the Error state.",
                                "Gallerel.Agent.Azure-sqlmanagedinstances-monitorinstancestate"),
                            new SchemaCheckboxOverrideWithTestId(
                                "SqlManagedInstances.MonitorDatabaseStatus",
                                "Monitor database status",
                                "When checked, a database that is Offline, Inaccessible or Shutdown puts its instance in the Error state, and a database in another status that is not Online in the Warning state.",
                                "Gallerel.Agent.Azure-sqlmanagedinstances-monitordatabasestatus"),
                            new SchemaCheckboxOverrideWithTestId(
                                "SqlManagedInstances.MonitorResourceHealth",
                                "Monitor Azure resource health",
                                "When checked, the availability status Azure Resource Health reports for the instance is evaluated: Unavailable is Error, Degraded is Warning. Requires the Microsoft.ResourceHealth resource provider to be registered on the subscription.",
                                "Gallerel.Agent.Azure-sqlmanagedinstances-monitorresourcehealth"),
                            new SchemaInputAttrMsgsWithTestId(
                                "SqlManagedInstances.Description",
                                FieldType.textarea,
                                "Description",
                                "The user-friendly description for this SQL Managed Instance configuration",
                                new AttributeRequired { Required = false },
                                new MessageRequired { },
                                "Gallerel.Agent.Azure-sqlmanagedinstances-description")
                        ]);

        // The Thresholds tab uses AttributeRequiredMaxMin, which bounds each number field only
        // against its own Min and Max. The orderings stated in the help texts (Warning below Error
        // for percents, Warning above Error for days until full) involve two fields, so no
        // attribute here checks them. Storage limits have Min 1, so they cannot be set to 0. The
        // CPU, worker-thread and days-until-full limits have Min 0, which their help texts and
        // messages define as off.
        tabs.AddSchemaInContainer(
                        "tabThresholds",
                        "<i class=\"far fa-fw fa-square-sliders\"></i> Thresholds",
                        [
                            new SchemaInputAttrMsgsWithTestId(
                                "SqlManagedInstances.WarningLimit",
                                FieldType.number,
                                "Storage used Warning (%)",
                                "The percent of the allocated storage of an instance that must be used to raise the warning alert. Must be lower than the Error limit.",
                                new AttributeRequiredMaxMin { Max = 100, Min = 1 },
                                new MessageRequired { Required = "SQL Managed Instance Warning limit must be set" },
                                "Gallerel.Agent.Azure-sqlmanagedinstances-warninglimit"),
                            new SchemaInputAttrMsgsWithTestId(
                                "SqlManagedInstances.ErrorLimit",
                                FieldType.number,
                                "Storage used Error (%)",
                                "The percent of the allocated storage of an instance that must be used to raise the error alert",
                                new AttributeRequiredMaxMin { Max = 100, Min = 1 },
                                new MessageRequired { Required = "SQL Managed Instance Error limit must be set" },
                                "Gallerel.Agent.Azure-sqlmanagedinstances-errorlimit"),
                            new SchemaInputAttrMsgsWithTestId(
                                "SqlManagedInstances.GrowthLookbackDays",
                                FieldType.number,
                                "Storage growth period (days)",
                                "The number of days the storage growth is measured over to calculate in how many days the storage is full",
                                new AttributeRequiredMaxMin { Max = 90, Min = 1 },
                                new MessageRequired { Required = "Storage growth period must be set" },
                                "Gallerel.Agent.Azure-sqlmanagedinstances-growthlookbackdays"),
                            new SchemaInputAttrMsgsWithTestId(
                                "SqlManagedInstances.DaysUntilFullWarningLimit",
                                FieldType.number,
                                "Days until full Warning",
                                "Raise the warning alert when, at the measured growth, the storage is full within this number of days. 0 switches it off. Must be higher than the Error limit.",
                                new AttributeRequiredMaxMin { Max = 3650, Min = 0 },
                                new MessageRequired { Required = "Days until full Warning limit must be set (0 = off)" },
                                "Gallerel.Agent.Azure-sqlmanagedinstances-daysuntilfullwarninglimit"),
                            new SchemaInputAttrMsgsWithTestId(
                                "SqlManagedInstances.DaysUntilFullErrorLimit",
                                FieldType.number,
                                "Days until full Error",
                                "Raise the error alert when, at the measured growth, the storage is full within this number of days. 0 switches it off.",
                                new AttributeRequiredMaxMin { Max = 3650, Min = 0 },
                                new MessageRequired { Required = "Days until full Error limit must be set (0 = off)" },
                                "Gallerel.Agent.Azure-sqlmanagedinstances-daysuntilfullerrorlimit"),
                            new SchemaInputAttrMsgsWithTestId(
                                "SqlManagedInstances.MetricTimeWindowMinutes",
                                FieldType.number,
                                "CPU and worker threads time window (minutes)",
                                "The number of minutes the CPU and the worker threads are averaged over before they are compared with their limits",
                                new AttributeRequiredMaxMin { Max = 1440, Min = 5 },
                                new MessageRequired { Required = "Time window must be set" },
                                "Gallerel.Agent.Azure-sqlmanagedinstances-metrictimewindowminutes"),
                            new SchemaInputAttrMsgsWithTestId(
                                "SqlManagedInstances.CpuWarningLimit",
                                FieldType.number,
                                "CPU Warning (%)",
                                "Raise the warning alert when the average CPU percent over the time window is at or above this value. 0 switches it off. Must be lower than the Error limit.",
                                new AttributeRequiredMaxMin { Max = 100, Min = 0 },
                                new MessageRequired { Required = "CPU Warning limit must be set (0 = off)" },
                                "Gallerel.Agent.Azure-sqlmanagedinstances-cpuwarninglimit"),
                            new SchemaInputAttrMsgsWithTestId(
                                "SqlManagedInstances.CpuErrorLimit",
                                FieldType.number,
                                "CPU Error (%)",
                                "Raise the error alert when the average CPU percent over the time window is at or above this value. 0 switches it off.",
                                new AttributeRequiredMaxMin { Max = 100, Min = 0 },
                                new MessageRequired { Required = "CPU Error limit must be set (0 = off)" },
                                "Gallerel.Agent.Azure-sqlmanagedinstances-cpuerrorlimit"),
                            new SchemaInputAttrMsgsWithTestId(
                                "SqlManagedInstances.WorkersWarningLimit",
                                FieldType.number,
                                "Worker threads Warning (%)",
                                "Raise the warning alert when the average percent of worker threads in use over the time window is at or above this value. 0 switches it off. Only evaluated on instances that offer this metric.",
                                new AttributeRequiredMaxMin { Max = 100, Min = 0 },
                                new MessageRequired { Required = "Worker threads Warning limit must be set (0 = off)" },
                                "Gallerel.Agent.Azure-sqlmanagedinstances-workerswarninglimit"),
                            new SchemaInputAttrMsgsWithTestId(
                                "SqlManagedInstances.WorkersErrorLimit",
                                FieldType.number,
                                "Worker threads Error (%)",
                                "Raise the error alert when the average percent of worker threads in use over the time window is at or above this value. 0 switches it off. Only evaluated on instances that offer this metric.",
                                new AttributeRequiredMaxMin { Max = 100, Min = 0 },
                                new MessageRequired { Required = "Worker threads Error limit must be set (0 = off)" },
                                "Gallerel.Agent.Azure-sqlmanagedinstances-workerserrorlimit")
                        ]);

        // Describes one exclude-filter item. It is a ListItem container rather than a tab
        // container, and it is filled before the Exclude Filters tab places it inside the repeat
        // below.
        var excludeFilterAccordion = new SchemaContainersWithTestId(ContainerType.accordion, "Gallerel.Agent.Azure-sqlmanagedinstances-excludefilters-accordion");

        // The header template reads the Filter of the current item. $parent.$index selects the
        // enclosing entry in Subscriptions and $index selects the entry in ExcludeFilters, so the
        // path must keep matching where this form is mounted. If the
        // Settings.Monitoring.Subscriptions path or the ExcludeFilters key changes, the header no
        // longer shows the filter text.
        excludeFilterAccordion.AddSchemaInContainer(
                    "accordion-excludefilter",
                    "<span><i class=\"far fa-fw fa-filter\" title=\"Exclude Filter\"></i></span> Filter: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].SqlManagedInstances.ExcludeFilters[$index].Filter}}",
                    [
                            new SchemaCheckboxOverrideWithTestId(
                                "Enabled",
                                "Enabled",
                                "When checked, this RegEx is in use",
                                "Gallerel.Agent.Azure-sqlmanagedinstances-excludefilter-enabled"),
                            new SchemaInputAttrMsgsWithTestId(
                                "Filter",
                                FieldType.text,
                                "Filter expression",
                                "RegEx filter used to match SQL Managed Instance names (case-insensitive)",
                                new AttributeRequired { Required = true },
                                new MessageRequired { },
                                "Gallerel.Agent.Azure-sqlmanagedinstances-excludefilter-filter")
                    ]);

        // The tab holds a single repeat over SqlManagedInstances.ExcludeFilters, and each item is
        // drawn with the accordion defined above. Along with the item schemas, the repeat gets a
        // new SqlManagedInstanceExcludeFilter, which is the type of one list entry. Its keys
        // Enabled and Filter must match the names used in the accordion.
        tabs.AddSchemaInContainer(
                        "tabExcludeFilters",
                        "<i class=\"far fa-filter\"></i> Exclude Filters",
                        [
                            new SchemaRepeatWithTestId(
                                "SqlManagedInstances.ExcludeFilters",
                                "SQL Managed Instances exclusion filter",
                                "Whether the agent should exclude SQL Managed Instances that have a matching name with RegEx. An excluded instance is not monitored and, if it was monitored before, is removed after the usual three cycles. The Edit action of an instance can add its filter here.",
                                [
                                    excludeFilterAccordion
                                ],
                                new Gallerel.Agent.Azure.Settings.SqlManagedInstance.SqlManagedInstanceExcludeFilter(),
                                "Gallerel.Agent.Azure-sqlmanagedinstances-repeat-excludefilters"
                                ),
                        ]);

        // Describes one per-instance override item and is built the same way as the exclude-filter
        // accordion. It gets its own test id so tests can tell the two repeats apart.
        var specificInstanceAccordion = new SchemaContainersWithTestId(ContainerType.accordion, "Gallerel.Agent.Azure-sqlmanagedinstances-specificinstances-accordion");

        // The header shows the Name of the current SpecificInstances entry under the same
        // subscription-index rule as the filter header. The item holds only the two
        // storage-percent limits, so growth, CPU and worker-thread limits cannot be overridden per
        // instance and always come from the Thresholds tab.
        specificInstanceAccordion.AddSchemaInContainer(
                    "accordion-specificinstance",
                    "<span><i class=\"far fa-fw fa-database\" title=\"SQL Managed Instance\"></i></span> Instance: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].SqlManagedInstances.SpecificInstances[$index].Name}}",
                    [
                            new SchemaCheckboxOverrideWithTestId(
                                "Enabled",
                                "Enabled",
                                "When checked, these thresholds are used for the instance, otherwise the global thresholds apply",
                                "Gallerel.Agent.Azure-sqlmanagedinstances-specificinstance-enabled"),
                            new SchemaInputAttrMsgsWithTestId(
                                "Name",
                                FieldType.text,
                                "Name",
                                "The name of the SQL Managed Instance",
                                new AttributeRequired { Required = true },
                                new MessageRequired { Required = "The name of the SQL Managed Instance must be set" },
                                "Gallerel.Agent.Azure-sqlmanagedinstances-specificinstance-name"),
                            new SchemaInputAttrMsgsWithTestId(
                                "ResourceGroupName",
                                FieldType.text,
                                "Resource group",
                                "The name of the resource group of the SQL Managed Instance",
                                new AttributeRequired { Required = true },
                                new MessageRequired { Required = "The resource group of the SQL Managed Instance must be set" },
                                "Gallerel.Agent.Azure-sqlmanagedinstances-specificinstance-resourcegroupname"),
                            new SchemaInputAttrMsgsWithTestId(
                                "Description",
                                FieldType.textarea,
                                "Description",
                                "The user-friendly description for this specific configuration",
                                new AttributeRequired { Required = false },
                                new MessageRequired { },
                                "Gallerel.Agent.Azure-sqlmanagedinstances-specificinstance-description"),
                            new SchemaInputAttrMsgsWithTestId(
                                "WarningLimit",
                                FieldType.number,
                                "Storage used Warning (%)",
                                "The percent of the allocated storage of this instance that must be used to raise the warning alert. Must be lower than the Error limit.",
                                new AttributeRequiredMaxMin { Max = 100, Min = 1 },
                                new MessageRequired { Required = "Warning limit must be set" },
                                "Gallerel.Agent.Azure-sqlmanagedinstances-specificinstance-warninglimit"),
                            new SchemaInputAttrMsgsWithTestId(
                                "ErrorLimit",
                                FieldType.number,
                                "Storage used Error (%)",
                                "The percent of the allocated storage of this instance that must be used to raise the error alert",
                                new AttributeRequiredMaxMin { Max = 100, Min = 1 },
                                new MessageRequired { Required = "Error limit must be set" },
                                "Gallerel.Agent.Azure-sqlmanagedinstances-specificinstance-errorlimit")
                    ]);

        // The last tab holds a repeat over SqlManagedInstances.SpecificInstances. A new
        // SpecificSqlManagedInstanceSettings, the type of one list entry, is passed with the item
        // schema. Its member names must match the keys in the accordion: Enabled, Name,
        // ResourceGroupName, Description, WarningLimit and ErrorLimit.
        tabs.AddSchemaInContainer(
                        "tabSpecificInstances",
                        "<i class=\"far fa-fw fa-database\"></i> Specific Instances",
                        [
                            new SchemaRepeatWithTestId(
                                "SqlManagedInstances.SpecificInstances",
                                "Specific SQL Managed Instances",
                                "SQL Managed Instances that are evaluated with their own thresholds instead of the global ones. The Edit action of an instance adds or updates its entry here.",
                                [
                                    specificInstanceAccordion
                                ],
                                new Gallerel.Agent.Azure.Settings.SqlManagedInstance.SpecificSqlManagedInstanceSettings(),
                                "Gallerel.Agent.Azure-sqlmanagedinstances-repeat-specificinstances"
                                ),
                        ]);

        // Only the tab container is returned, because every field, accordion and repeat is nested
        // inside it. The caller therefore receives one schema that holds the whole form.
        return [tabs];
    }
}
