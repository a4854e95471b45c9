/*
 * Builds the configuration form schema for a group of monitored Windows servers as lists of
 * ISchema entries, each keyed by a dotted property path such as WindowsServicesOptions.Enabled.
 * Each method returns one section: group identity and restart options, the repeated server list,
 * duplicate-certificate checks, IIS, Windows services and scheduled tasks. The larger sections
 * nest smaller lists inside accordion or tab containers. Many fields are shown, required and
 * range-limited only while a named checkbox is on, through the AttrShow... attributes. Container
 * titles carry Angular markup whose $index and $parent.$index expressions address the current
 * group and server, so those expressions must use the same keys as the fields.
 */
using System.Collections.Generic;

using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers;

public static partial class RemoteConfigJsonHelper
{
    /// <summary>
    /// Returns four CertificateUsage fields: a master checkbox, then three settings whose
    /// show-on-checkbox attributes name that checkbox. Renaming DetectDuplicateCertificates
    /// therefore means changing all three of those references as well.
    /// </summary>
    private static List<ISchema> DuplicateCertificates()
    {
        // The threshold field passes 10 and 1 to AttrShowRequiredMaxMinOnCheckbox, in the
        // max-then-min order its name gives, so it accepts 1 through 10. At 2, an old and a
        // renewed certificate for the same Subject+SAN stay within the limit, and a third one
        // exceeds it.
        List<ISchema> returnValue =
        [
            new SchemaInput("CertificateUsage.DetectDuplicateCertificates", FieldType.checkbox, "Detect Duplicate Certificates", "When checked, detects multiple certificates with identical Subject + SAN combination (different thumbprints). Helps identify renewal confusion or misconfigurations."),
            new SchemaInputAttrMsgs("CertificateUsage.AlertOnDuplicatesWithPrivateKey", FieldType.checkbox, "Alert on Duplicates with Private Keys (Higher Severity)", "Generate ERROR alert when multiple certificates with the same Subject+SAN both have private keys. This is more serious as it creates ambiguous certificate selection for applications.",
                new AttributeShowOnCheckbox("CertificateUsage.DetectDuplicateCertificates"),
                new MessageRequired { Required = "" }),
            new SchemaInputAttrMsgs("CertificateUsage.AlertOnDuplicatesAcrossStores", FieldType.checkbox, "Alert on Duplicates Across Different Stores", "Generate WARNING alert when duplicate certificates are found in different certificate stores (e.g., LocalMachine\\My and CurrentUser\\My). This can cause confusion about which certificate is being used.",
                new AttributeShowOnCheckbox("CertificateUsage.DetectDuplicateCertificates"),
                new MessageRequired { Required = "" }),
            new SchemaInputAttrMsgs("CertificateUsage.MaxAllowedDuplicates", FieldType.number, "Maximum Allowed Duplicates", "Alert when the number of certificates with the same Subject+SAN exceeds this threshold. Default: 1 (alert when more than 1 certificate exists). Set to 2 to allow old+new during renewal overlap.",
                new AttrShowRequiredMaxMinOnCheckbox("CertificateUsage.DetectDuplicateCertificates", 10, 1),
                new MessageRequired { Required = "Maximum allowed duplicates is required" })
        ];

        return returnValue;
    }

    /// <summary>
    /// Returns the group's identity fields followed by one accordion that holds the restart, uptime
    /// and reboot-check options. The container is added last, so it comes after Guid, Name and
    /// Description in the list.
    /// </summary>
    private static List<ISchema> GeneralSettings()
    {
        SchemaContainers container = new(ContainerType.accordion);
        // The Guid is required so a group keeps one identifier across renames. Name is also
        // required, while Description is optional and has no message.
        List<ISchema> returnValue =
        [
            new SchemaGuid("Guid", "Internal Id", "Stable internal identifier used to track this group across renames.", "", true, new AttributeRequired { Required = true }, new MessageRequired { Required = "Id is required" }),
            new SchemaInputAttrMsgs("Name", FieldType.text, "Group Name", "The name of this Group configuration.", new AttributeRequired { Required = true }, new MessageRequired { Required = "Group Name is required" }),
            new SchemaInputAttrMsgs("Description", FieldType.textarea, "Group description", "Provide a brief and user-friendly description of this group configuration.", new AttributeRequired { Required = false }, null)
        ];
        // RestartDuration accepts 0 through 3600 seconds and is shown and required only while
        // EnabledRestartServer is checked. The uptime limits are plain text in
        // days.hours:minutes:seconds form, so 365.00:00:00 means 365 days of uptime.
        List<ISchema> tab =
        [
            new SchemaInput("EnabledRestartServer", FieldType.checkbox, "Allow restart server", "When checked, the feature to restart the Windows Server is Enabled / Allowed."),
            new SchemaInputAttrMsgs("RestartDuration", FieldType.number, "Restart server duration", "Duration in seconds until restart of the Windows Server",
                new AttrShowRequiredMaxMinOnCheckbox("EnabledRestartServer", 3600, 0),
                new MessageRequired { Required = "Duration is required" }),
            new SchemaInput("UptimeWarningTimeSpan", FieldType.text, "Uptime Warning TimeSpan", "Trigger an alert with a Warning when the server uptime exceeds the specified duration (days.hours:minutes:seconds, e.g., 365.00:00:00)"),
            new SchemaInput("UptimeErrorTimeSpan", FieldType.text, "Uptime Error TimeSpan", "Trigger an alert with an Error when the server uptime exceeds the specified duration (days.hours:minutes:seconds, e.g., 365.00:00:00)"),
            new SchemaInput("RebootCheckPendingFileRenames", FieldType.checkbox, "Include 'PendingFileRenameOperations' in reboot check", "When checked, the registry value 'PendingFileRenameOperations' is included in the reboot pending check. This is disabled by default because print spooler drivers, antivirus, and installers commonly leave stale entries that do not indicate a real reboot requirement.")
        ];
        // The accordion title shows a restart icon through ng-show only when the current group's
        // EnabledRestartServer is true. Here $index is the group's position in Groups, so this
        // section is rendered inside the repeat over groups.
        container.AddSchemaInContainer("advancedAccordion", "Advanced <span ng-show=\"$AutoField.this.Groups[$index].EnabledRestartServer\" title=\"Restart of the Windows Server is Enabled\"><i class=\"fas fa-fw fa-undo-alt text-success\"></i></span>", tab);

        returnValue.Add(container);
        return returnValue;
    }

    private static List<ISchema> ServerSettings()
    {
        List<ISchema> servers =
        [
            new SchemaRepeat("Servers", "Servers", "List of Windows Servers for this group to include in the Monitoring.", RepeatServersSchema(),
                new WindowsServerEntry { Name = "localhost", Address = "127.0.0.1", Enabled = true })
        ];
        return servers;
    }

    /// <summary>
    /// Defines the fields of one server entry and places them in an accordion. Its title shows the
    /// server's Name and Address, plus a disabled icon when Enabled is false.
    /// </summary>
    private static List<ISchema> RepeatServersSchema()
    {
        // UserName and Password are shown when UseAuthentication is checked. Their NgRequired
        // expression is true only when UseAuthentication, the server's Enabled flag and the parent
        // group's Enabled flag are all true. As a result, a disabled server, or a server in a
        // disabled group, can be saved without credentials.
        List<ISchema> fields =
        [
            new SchemaInput("Enabled", FieldType.checkbox, "Enabled", "When checked, Include this Windows Server in the Monitoring."),
            new SchemaInputAttrMsgs("Name", FieldType.text, "Display Name", "Provided Name is used as the user-friendly Application name (parent for the collection of Resources). Changing the name may require reconfiguration of affected Monitor Views.", new AttributeRequired { Required = true }, new MessageRequired { Required = "Name is required" }),
            new SchemaInputAttrMsgs("Description", FieldType.textarea, "Description", "Specify a User-friendly short description about this Windows Server.", new AttributeRequired { Required = false }, null),
            new SchemaInputAttrMsgs("Address", FieldType.text, "Host name or IP-address", "The host name or IP-address of the Windows Server to monitor.", new AttributeRequired { Required = true }, new MessageRequired { Required = "Address is required" }),
            new SchemaInput("UseAuthentication", FieldType.checkbox, "Use explicit credentials (for Task Scheduler)", "When checked, use the username and password below for remote connections. Required for Task Scheduler folder enumeration on domain controllers and some remote servers, even when running as Domain Admin."),
            new SchemaInputAttrMsgs("UserName", FieldType.text, "Domain User", "The Windows user account for remote access. Format: DOMAIN\\User", new AttributeShowRequiredOnCheckbox("UseAuthentication", false) { NgRequired = "$data.UseAuthentication && $data.Enabled && $AutoField.this.Groups[$parent.$index].Enabled" }, new MessageRequired { Required = "DOMAIN\\User is required (Account in use for Task Scheduler)" }),
            new SchemaInputAttrMsgs("Password", FieldType.password, "Password", "The password for the provided domain user", new AttributeShowRequiredOnCheckbox("UseAuthentication", false) { NgRequired = "$data.UseAuthentication && $data.Enabled && $AutoField.this.Groups[$parent.$index].Enabled" }, new MessageRequired { Required = "Password is required (Account in use for Task Scheduler)" })
        ];

        SchemaContainers container = new(ContainerType.accordion);
        // The title uses $parent.$index for the group and $index for the server, because the
        // accordion renders inside the server repeat, which sits inside the group repeat. For the
        // second server of the first group it reads Groups[0].Servers[1].
        container.AddSchemaInContainer("accordionServers", "<span ng-show=\"!$AutoField.this.Groups[$parent.$index].Servers[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Server: [{{$AutoField.this.Groups[$parent.$index].Servers[$index].Name}}] : [{{$AutoField.this.Groups[$parent.$index].Servers[$index].Address}}]", fields);

        List<ISchema> returnValue = [container];
        return returnValue;
    }

    /// <summary>
    /// Returns a list holding only one tab container. The container has a Basic tab filled by
    /// IISBasic and a Log files tab filled by IISLogFiles.
    /// </summary>
    private static List<ISchema> IISSettings()
    {
        SchemaContainers container = new(ContainerType.tab);
        List<ISchema> schema = [container];

        container.AddSchemaInContainer("tabBasic", "<span><i class=\"fa fa-fw fa-gear\" title=\"Basic settings\"></i></span> Basic", IISBasic());
        container.AddSchemaInContainer("tabLogFiles", "<span><i class=\"fa fa-fw fa-file-waveform\" title=\"Log Files Monitoring thresholds\"></i></span> Log files", IISLogFiles());

        return schema;
    }

    /// <summary>
    /// Holds the IIS master switch and an optional description. Neither field carries a
    /// show-on-checkbox attribute.
    /// </summary>
    private static List<ISchema> IISBasic()
    {
        List<ISchema> iisBasic =
        [
            new SchemaInput("IISOptions.Enabled", FieldType.checkbox, "Enable IIS Monitoring", "When checked, Monitor the state of the IIS, Web Sites and Application Pools"),
            new SchemaInputAttrMsgs("IISOptions.Description", FieldType.textarea, "Description", "User-friendly short description for this configuration", new AttributeRequired { Required = false }, null)
        ];
        return iisBasic;
    }

    private static List<ISchema> IISLogFiles()
    {
        // Both size thresholds are in megabytes and accept 0 through 10,000,000. Each is shown and
        // required only while IISOptions.LogFiles.Enabled is checked.
        List<ISchema> iisLogFiles =
        [
            new SchemaInput("IISOptions.LogFiles.Enabled", FieldType.checkbox, "Monitor IIS Log Files Size", "Track IIS log file growth and enable log cleanup management. When disabled, log monitoring and cleanup features are unavailable"),
            new SchemaInputAttrMsgs("IISOptions.LogFiles.Description", FieldType.textarea, "Description", "User-friendly short description for this configuration", new AttributeRequired { Required = false }, null),
            new SchemaInputAttrMsgs("IISOptions.LogFiles.WarningLimit", FieldType.number, "Total size (MB) - Warning", "When the total size exceed this threshold, a Warning is triggered", new AttrShowRequiredMaxMinOnCheckbox("IISOptions.LogFiles.Enabled", 10000000, 0), new MessageRequired { Required = "IIS Log File Warning threshold is required" }),
            new SchemaInputAttrMsgs("IISOptions.LogFiles.ErrorLimit", FieldType.number, "Total size (MB) - Error", "When the total size exceed this threshold, an Error is triggered", new AttrShowRequiredMaxMinOnCheckbox("IISOptions.LogFiles.Enabled", 10000000, 0), new MessageRequired { Required = "IIS Log File Error threshold is required" })
        ];

        return iisLogFiles;
    }

    /// <summary>
    /// Places the Enabled checkbox ahead of a tab container with General, Source and Options tabs,
    /// so the switch sits outside the tabs.
    /// </summary>
    private static List<ISchema> WindowsServicesSettings()
    {
        SchemaContainers container = new(ContainerType.tab);

        List<ISchema> tab = [];
        // ServicesGeneralTab ties its polling field to this same WindowsServicesOptions.Enabled
        // key.
        tab.Add(new SchemaCheckbox("WindowsServicesOptions.Enabled", "Enabled", "When checked, Windows Services are included in the Monitoring for Windows Servers in this group."));
        tab.Add(container);

        container.AddSchemaInContainer("servicesGeneralTab", "<span><i class=\"fa fa-fw fa-gear\" title=\"Basic settings\"></i></span> General", ServicesGeneralTab());
        container.AddSchemaInContainer("servicesInclude", "<span><i class=\"fa fa-fw fa-layer-plus\" title=\"Add Windows Services\"></i></span> Source", ServicesIncludeTab());
        // The Options tab title interpolates the length of the current group's
        // WindowsServiceFilters array. With two exclusion filters, for example, it reads Options
        // (2).
        container.AddSchemaInContainer("servicesExclude", "<span><i class=\"fa fa-fw fa-layer-minus\" title=\"Exclude Windows Services\"></i></span> Options ({{$AutoField.this.Groups[$index].WindowsServicesOptions.WindowsServiceFilters.length}})", OptionsTab());

        return tab;
    }

    /// <summary>
    /// The polling interval accepts 30 through 3600 seconds and is shown and required only while
    /// WindowsServicesOptions.Enabled is checked.
    /// </summary>
    private static List<ISchema> ServicesGeneralTab()
    {
        List<ISchema> tab =
        [
            new SchemaInputAttrMsgs("WindowsServicesOptions.PollingInterval", FieldType.number, "Min polling interval", "Specify the minimum polling interval in seconds between attempts to Monitor Windows Services.", new AttrShowRequiredMaxMinOnCheckbox("WindowsServicesOptions.Enabled", 3600, 30), new MessageRequired { Required = "Windows Service Polling Interval is required" })
        ];
        return tab;
    }

    /// <summary>
    /// Offers a checkbox for the pattern named in its description, followed by a repeat over
    /// WindowsServiceFilters. The repeat's item fields come from
    /// RepeatServicesExclusionsFilterSchema, and its entry object has ServiceNameFilter and
    /// DisplayNameFilter set to string.Empty.
    /// </summary>
    private static List<ISchema> OptionsTab()
    {
        List<ISchema> tab =
        [
            new SchemaCheckbox("WindowsServicesOptions.ExcludeCommonWindowsServices", "Exclude Common Windows Services", "When checked, Windows services with display names matching (Sync\\Host|CDPUserSvc)_([0-9a-fA-F]*) Regex will be excluded"),
            new SchemaRepeat("WindowsServicesOptions.WindowsServiceFilters", "Exclusion filter(s)", string.Empty,
                RepeatServicesExclusionsFilterSchema("Exclude Windows service(s) matching the provided RegEx expression"),
                new WindowsServiceFilter { ServiceNameFilter = string.Empty, DisplayNameFilter = string.Empty })
        ];
        return tab;
    }

    /// <summary>
    /// Two checkboxes that add services whose startup type is disabled or manual to the monitored
    /// set.
    /// </summary>
    private static List<ISchema> ServicesIncludeTab()
    {
        List<ISchema> tab =
        [
            new SchemaCheckbox("WindowsServicesOptions.IncludeDisabled", "Include Disabled", "When checked, Windows services that have a startup type set to 'disabled' are included in the monitoring."),
            new SchemaCheckbox("WindowsServicesOptions.IncludeManual", "Include Manual", "When checked, Windows services that have a startup type set to 'manual' are included in the monitoring.")
        ];
        return tab;
    }

    /// <summary>
    /// Uses the same layout as WindowsServicesSettings: an Enabled checkbox, then a tab container.
    /// Its General, Source and Options tabs come from ScheduledTasksGeneralTab,
    /// ScheduledTasksIncludeTab and ScheduledTasksExclude.
    /// </summary>
    private static List<ISchema> WindowsScheduledTasksSettings()
    {
        SchemaContainers container = new(ContainerType.tab);

        List<ISchema> tab = [];
        tab.Add(new SchemaCheckbox("WindowsScheduledTaskOptions.Enabled", "Enable Windows Scheduled Tasks monitoring", "When checked, include Windows Scheduled Tasks in the Monitoring"));
        tab.Add(container);

        container.AddSchemaInContainer("scheduledTasksGeneralTab", "<span><i class=\"fa fa-fw fa-gear\" title=\"Basic settings\"></i></span> General", ScheduledTasksGeneralTab());
        container.AddSchemaInContainer("scheduledTasksInclude", "<span><i class=\"fa fa-fw fa-layer-plus\" title=\"Add Scheduled Tasks\"></i></span> Source", ScheduledTasksIncludeTab());
        // The Options title shows the number of entries in the group's WindowsScheduledTaskFilters
        // array through Angular interpolation.
        container.AddSchemaInContainer("scheduledTasksExclude", "<span><i class=\"fa fa-fw fa-layer-minus\" title=\"Exclude Scheduled Tasks\"></i></span> Options({{$AutoField.this.Groups[$index].WindowsScheduledTaskFilters.length}})", ScheduledTasksExclude());

        return tab;
    }
}
