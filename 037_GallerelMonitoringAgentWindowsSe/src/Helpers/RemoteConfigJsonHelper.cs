/*
 * Builds a JSON description of the agent's remote configuration form on each call to GetSchema and
 * returns it as a string. GetSchema puts two top-level tabs in a root container, one for a
 * repeatable list of server groups and one for agent-wide settings, then serializes the whole
 * object tree with Json.NET. Each group item is an accordion panel holding an Enabled checkbox and
 * a tab set whose contents come from per-area builder methods. The PowerShell tab nests further
 * repeats for collections, scripts and user actions. Labels embed Angular-style expressions that
 * read the live form model through $AutoField.this, using $index and chains of $parent.$index to
 * pick the item at each nesting level.
 */
using System;
using System.Collections.Generic;

using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    /// <summary>
    /// Json Schema for generating form
    /// </summary>
    public static partial class RemoteConfigJsonHelper
    {
        /// <summary>
        /// Warning texts for fields whose change forces the user to re-enter PowerShell Collection
        /// passwords. They are never shown on their own: each is passed through PsPasswordWarning
        /// and appended to a field's help text. This general one goes on the remote flag, the
        /// remote address and the script body.
        /// </summary>
        private const string PsWarnGeneral = "If the PowerShell script is enabled, editing this field will require you to re-enter the PowerShell Collection password.";
        /// <summary>
        /// Appended to the group-level Enabled checkbox in RepeatWindowsServersSchema, where
        /// re-enabling affects every enabled collection in the group.
        /// </summary>
        private const string PsGroupWarnEnabledCheckbox = "If this group contains any enabled PowerShell scripts, switching this checkbox from disabled -> enabled will require you to re-enter the passwords for all currently enabled PowerShell Collections.";
        /// <summary>
        /// Appended to the collection-level Enabled checkbox in GetPowerShellCollectionGeneralTab.
        /// </summary>
        private const string PsCollectionWarnEnabledCheckbox = "If this Collection contains any enabled PowerShell scripts, switching this checkbox from disabled -> enabled will require you to re-enter the PowerShell Collection password.";
        /// <summary>
        /// Appended to the script-level Enabled checkbox in GetPowerShellScriptsGeneralTab.
        /// </summary>
        private const string PsScriptWarnEnabledCheckbox = "Switching this checkbox from disabled -> enabled will require you to re-enter the PowerShell Collection password.";

        /// <summary>
        /// The leading &lt;br/&gt; puts the warning on its own line below the help text it is
        /// concatenated onto, and the text-danger span with a triangle icon marks it in red. The
        /// message is inserted into the markup as-is, so any characters in it are read as HTML.
        /// </summary>
        private static string PsPasswordWarning(string message)
        {
            return "<br/><span class='text-danger'><i class='far fa-fw fa-exclamation-triangle'></i> " + message + "</span>";
        }

        /// <summary>
        /// Gets the JSON schema used to generate the configuration form.
        /// </summary>
        public static string GetSchema()
        {
            // A new container and schema tree are built from scratch on every call, and nothing is
            // cached between calls.
            AutoFieldsContainer container = new AutoFieldsContainer();
            container.values = new MyStaticValues(); // Assign drop down values
            container.schema = new List<ISchema>();

            // Root tab set. The group list and the agent settings become its two tabs, added in
            // that order.
            SchemaContainers tabsResources = new SchemaContainers(ContainerType.tab);
            // Each entry of the JSON Groups array is edited through the item schema from
            // RepeatWindowsServersSchema. The object from WindowsServerModel is the template that
            // a newly added group starts from, so its values are the defaults a user sees.
            SchemaRepeat repeatResources = new SchemaRepeat("Groups", // JSON field name
                "Groups",   // Friendly Display name
                "Groups contain a list of Windows Servers for monitoring. Each server in a group shares identical monitoring settings. If a specific setting is needed for one server, place it in a separate group!",
                RepeatWindowsServersSchema(), // Create schema for item
                WindowsServerModel() // The model used when creating a new item in the Repeat field
            );

            // The tab id tabGeneral is reused inside each group's tab set. The two tab sets are
            // separate containers at different nesting levels.
            tabsResources.AddSchemaInContainer("tabGeneral",
                "<i class=\"far fa-fw fa-object-group\" title=\"Windows Server Groups\"></i> Windows Server Groups",
                repeatResources);

            // Generate Settings for Agent
            tabsResources.AddSchemaInContainer("tabSettings",
                "<span ng-show=\"$AutoField.this.Debug\"><i class=\"far fa-fw fa-bug text-warning\" title=\"Debug is enabled\"></i></span> Settings",
                GetSettings());

            // The tab container is the only schema added at the root, so every field in the form
            // sits under one of these two tabs.
            container.AddSchema(tabsResources);

            // Serializes the drop-down values, the nested schemas and the template models embedded
            // in each repeat into a single JSON string.
            var xx = JsonConvert.SerializeObject(container);

            return xx;
        }

        /// <summary>
        /// Fields of the agent-wide Settings tab. The Settings tab label in GetSchema reads Debug
        /// through $AutoField.this.Debug to show a bug icon while the box is checked. The dotted
        /// name DiagnosticsOptions.Enabled binds its checkbox to the Enabled property of a nested
        /// object rather than to a top-level field. Environment is the only required field here.
        /// </summary>
        private static List<ISchema> GetSettings()
        {
            return new List<ISchema>()
            {
                new SchemaInputAttrMsgs(
                    "Environment",
                    FieldType.text,
                    "<i class=\"far fa-fw fa-leaf\" title=\"The type of Environment where this Monitoring Agent is installed.\"></i> Environment",
                    "The name for the type of Environment (e.g Test/Prod/QA)",
                    new AttributeRequired()
                    {
                        Required = true
                    },
                    new MessageRequired()
                    {
                        Required = "Environment name is required"
                    }),
                new SchemaCheckbox(
                    "Debug",
                    "Debug",
                    "When checked, the monitor agent writes detailed debug information to the diagnostics file. This option is disabled by default"),
                new SchemaCheckbox(
                    "DiagnosticsOptions.Enabled",
                    "Enable Diagnostics Monitoring",
                    "When checked, diagnostics monitoring is enabled and will check for errors in the diagnostic log files. When unchecked, the diagnostics resource will always show OK status")
            };
        }

        /// <summary>
        /// Template for a new group. It starts enabled, with server restart off and RestartDuration
        /// 60. It has one enabled server entry. Every list-valued option starts empty, so the
        /// Certificate, Disk, Event Log, Ping, PowerShell and Scheduled Task counters in the tab
        /// labels read 0 for a new group.
        /// </summary>
        private static GroupConfiguration WindowsServerModel()
        {
            // Numeric defaults come in warning/error pairs: CPU 90/95 overall and per core,
            // network limits 500/800 and quotas 90/95, free memory and disk quotas 10/5,
            // certificate spans 90/30, and scheduled tasks 25/26 hours. Certificate checks cover
            // the LocalMachine store only, skip revocation checking, and include the My, Root,
            // AuthRoot, CertificateAuthority, TrustedPeople and TrustedPublisher stores.
            var item = new GroupConfiguration()
            {
                Enabled = true,
                Name = "Group Monitoring Configuration Name",
                Description = string.Empty,
                EnabledRestartServer = false,
                RestartDuration = 60,
                Servers = new List<WindowsServerEntry>()
                {
                    new WindowsServerEntry()
                    {
                        // This is the single starting entry, so the Servers tab and the accordion
                        // header both show a count of 1 for a newly added group.
                        Name = "localhost",
                        Address = "127.0.0.1",
                        Enabled = true,
                        Description= string.Empty
                    }
                },
                CertificateUsage = new CertificateUsage()
                {
                    Enabled = true,
                    CertificateExpirationDateRange = 30,
                    SpecificCertificate = new List<SpecificCertificate>(),
                    OtherUsers = new List<User>(),
                    CurrentUserDisplayName = string.Empty,
                    AddressBook = false,
                    AuthRoot = true,
                    CertificateAuthority = true,
                    Disallowed = false,
                    My = true,
                    Root = true,
                    TrustedPeople = true,
                    TrustedPublisher = true,
                    WebHosting = false,
                    RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck,
                    RevocationFlag = System.Security.Cryptography.X509Certificates.X509RevocationFlag.EntireChain,
                    StoreLocationCurrentUser = false,
                    StoreLocationLocalMachine = true,
                    StoreLocationOtherUsers = false,
                    ErrorTimeSpan = 30,
                    WarningTimeSpan = 90,
                    Description = string.Empty,
                    MonitorPrivateKeyHealth = true,
                    AlertOnExportablePrivateKey = true,
                    DetectWeakCryptography = true,
                    AlertOnMD5 = true,
                    AlertOnSHA1 = true,
                    AlertOnWeakRSA = true,
                    EnhancedChainValidation = true,
                    MonitorIISCertificateBindings = true
                },
                FreeDiskSpecifics = new List<SpecificFreeLimit>(),
                FreeMemory = new FreeQuotaLimit()
                {
                    EvaluationType = FreeEvaluationType.Percent,
                    Duration = 120,
                    WarningQuota = 10,
                    ErrorQuota = 5,
                    WarningLimit = 10,
                    ErrorLimit = 5
                },
                FreeDisk = new FreeQuotaLimit()
                {
                    EvaluationType = FreeEvaluationType.Percent,
                    WarningLimit = 10000,
                    ErrorLimit = 5000,
                    WarningQuota = 10,
                    ErrorQuota = 5
                },
                CpuUsageLimitOverall = new CpuUsageLimit()
                {
                    Enabled = true,
                    Duration = 120,
                    WarningLimit = 90,
                    ErrorLimit = 95,
                    Description = string.Empty
                },
                CpuUsageLimitCores = new CpuUsageLimit()
                {
                    Enabled = false,
                    Duration = 120,
                    WarningLimit = 90,
                    ErrorLimit = 95,
                    Description = string.Empty
                },
                NetworkUsageLimit = new NetworkUsageQuotaLimit()
                {
                    Enabled = true,
                    EvaluationType = FreeEvaluationType.Percent,
                    Duration = 120,
                    WarningLimit = 500,
                    ErrorLimit = 800,
                    WarningQuota = 90,
                    ErrorQuota = 95
                },
                WindowsServicesOptions = WindowsServicesOptions.Default(),
                WindowsScheduledTaskOptions = new WindowsScheduledTaskOptions()
                {
                    Enabled = true,
                    IncludeDisabled = false,
                    IncludeMicrosoftWindows = false,
                    PollingInterval = 60,
                    ErrorTimeSpan = new TimeSpan(26, 0, 0),    // 26 Hours - Give some extra time to complete a task in time
                    WarningTimeSpan = new TimeSpan(25, 0, 0),  // 25 Hours - Give some extra time to complete a task in time
                    MaxLookBackTime = TimeSpan.FromDays(7),       // 7 days
                },
                WindowsScheduledTaskFilters = new List<WindowsScheduledTaskFilter>(),
                WindowsScheduledTaskSpecifics = new List<WindowsScheduledTaskSpecific>(),
                EventLogOptions = new List<EventLogOptions>(),
                PingOptions = new List<PingOptions>(),
                PowerShellScriptCollections = new List<PowerShellScriptCollection>(),
                IISOptions = new IISOptions()

            };

            return item;
        }

        /// <summary>
        /// Item schema for one group: an accordion panel whose body holds the group's Enabled
        /// checkbox followed by one tab per monitored area. Inside this repeat, $index is the
        /// group's position in Groups, and every label below uses it to read that group's live
        /// values.
        /// </summary>
        private static List<ISchema> RepeatWindowsServersSchema()
        {
            SchemaContainers mainAccordion = new SchemaContainers(ContainerType.accordion);
            // Tabs are added in the order they are listed. A {{...}} counter in a label reads the
            // length of a list on the current group; for example, a group with two
            // FreeDiskSpecifics entries shows Disk (2).
            SchemaContainers tabsParent = new SchemaContainers(ContainerType.tab);

            tabsParent.AddSchemaInContainer("tabGeneral",
                "<span><i class=\"far fa-fw fa-folder-gear\" title=\"Group with Windows Servers to include in the Monitoring\"></i></span> General",
                GeneralSettings());

            // The server count in this label matches the one in the accordion header, because both
            // read Groups[$index].Servers.length.
            tabsParent.AddSchemaInContainer("tabServers",
                "<span><i class=\"fab fa-fw fa-windows\" title=\"Windows Server to Monitor\"></i></span> Servers ({{$AutoField.this.Groups[$index].Servers.length}})",
                ServerSettings());

            // The ban icon appears while CertificateUsage.Enabled is false. The counter covers
            // only the SpecificCertificate list, not the store settings.
            tabsParent.AddSchemaInContainer("tabCertificate",
                "<span><i class=\"fa fa-fw fa-file-certificate\" title=\"Certificate thresholds\"></i></span> <span ng-show=\"!$AutoField.this.Groups[$index].CertificateUsage.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Certificate ({{$AutoField.this.Groups[$index].CertificateUsage.SpecificCertificate.length}})",
                CertificateLimit());

            tabsParent.AddSchemaInContainer("tabCPU",
                "<span><i class=\"fa fa-fw fa-microchip\" title=\"CPU thresholds\"></i></span> CPU <span ng-show=\"!$AutoField.this.Groups[$index].CpuUsageLimitOverall.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"CPU Monitoring is Disabled\"></i></span><span ng-show=\"$AutoField.this.Groups[$index].CpuUsageLimitCores.Enabled\"><i class=\"far fa-fw fa-grid-5 text-danger\" title=\"CPU Core Monitoring is Disabled\"></i></span>",
                CpuUsageSettings());

            tabsParent.AddSchemaInContainer("tabDisk",
                "<span><i class=\"fa fa-fw fa-hard-drive\" title=\"Disk thresholds\"></i></span> Disk ({{$AutoField.this.Groups[$index].FreeDiskSpecifics.length}})",
                FreeDiskSettings());

            tabsParent.AddSchemaInContainer("tabEventLogs",
                "<span><i class=\"fa fa-fw fa-clipboard-list-check\" title=\"Event Logthresholds\"></i></span> Event Log ({{$AutoField.this.Groups[$index].EventLogOptions.length}})",
                EventLogsSettings());

            tabsParent.AddSchemaInContainer("tabIIS",
                "<span><i class=\"fa fa-fw fa-globe\" title=\"Internet Information Services\"></i></span> <span ng-show=\"!$AutoField.this.Groups[$index].IISOptions.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> IIS",
                IISSettings());

            // The argument FreeMemory. matches the group's FreeMemory property. The template sets
            // it to percent evaluation with warning 10 and error 5.
            tabsParent.AddSchemaInContainer("tabMemory",
                "<span><i class=\"fa fa-fw fa-memory\" title=\"Memory thresholds\"></i></span> Memory",
                FreeLimitSettings("FreeMemory.", "memory"));

            tabsParent.AddSchemaInContainer("tabNetwork",
                "<span><i class=\"fa fa-fw fa-network-wired\" title=\"Network thresholds\"></i></span> <span ng-show=\"!$AutoField.this.Groups[$index].NetworkUsageLimit.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Network",
                NetworkUsageSettings());

            tabsParent.AddSchemaInContainer("tabPings",
                "<span><i class=\"fa fa-fw fa-stopwatch\" title=\"Ping thresholds\"></i></span> Ping ({{$AutoField.this.Groups[$index].PingOptions.length}})",
                PingSettings());

            // The counter shows how many collections the group has. The tab body is the nested
            // collection repeat.
            tabsParent.AddSchemaInContainer("tabPowerShell",
                "<span><i class=\"far fa-fw fa-square-terminal\"></i></span> PowerShell Collections ({{$AutoField.this.Groups[$index].PowerShellScriptCollections.length}})",
                GetPowerShellScriptCollectionsTab());

            tabsParent.AddSchemaInContainer("tabWindowsScheduledTasks",
                "<span><i class=\"fa fa-fw fa-calendar-alt\" title=\"Scheduled tasks thresholds\"></i></span> <span ng-show=\"!$AutoField.this.Groups[$index].WindowsScheduledTaskOptions.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Scheduled Task ({{$AutoField.this.Groups[$index].WindowsScheduledTaskSpecifics.length}})",
                WindowsScheduledTasksSettings());

            tabsParent.AddSchemaInContainer("tabWindowsServices",
                "<span><i class=\"fa fa-fw fa-gear\" title=\"Windows Services settings\"></i></span> <span ng-show=\"!$AutoField.this.Groups[$index].WindowsServicesOptions.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Windows Service ({{$AutoField.this.Groups[$index].EventLogOptions.length}})",
                WindowsServicesSettings());

            // The group's Enabled checkbox comes before the tab set rather than inside any tab.
            // Its help text warns that re-enabling the group requires the passwords of all its
            // enabled collections to be entered again.
            List<ISchema> itemSchema = new List<ISchema>()
            {
                new SchemaInput(
                    "Enabled",
                    FieldType.checkbox,
                    "Enabled",
                    "When checked, enable the Monitoring of this group of Windows servers." + PsPasswordWarning(PsGroupWarnEnabledCheckbox)),
                tabsParent,
            };

            // Header example: for a disabled group named Web with three servers, the header shows
            // the ban icon followed by "Group: Web (3)".
            mainAccordion.AddSchemaInContainer("accordionWindowsServer",
                "<span ng-show=\"!$AutoField.this.Groups[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Group: {{$AutoField.this.Groups[$index].Name}} ({{$AutoField.this.Groups[$index].Servers.length}})",
                itemSchema);

            // The repeat takes a list of schemas for its item, so the single accordion is wrapped
            // in a one-element list.
            return new List<ISchema>()
            {
                mainAccordion
            };
        }

        /// <summary>
        /// Second repeat level: the PowerShellScriptCollections of one group.
        /// PowerShellScriptCollection.DefaultSettings() supplies the template for a newly added
        /// collection.
        /// </summary>
        private static ISchema GetPowerShellScriptCollectionsTab()
        {
            return new SchemaRepeat(
                "PowerShellScriptCollections",
                "PowerShell script collections",
                "List of PowerShell script collections where each collection has shared authentication and nested scripts",
                RepeatPowerShellScriptCollectionsSchema(),
                PowerShellScriptCollection.DefaultSettings());
        }

        /// <summary>
        /// Item schema for one collection: general, authentication and scripts tabs inside an
        /// accordion panel. Here $index is the collection's position and $parent.$index is the
        /// enclosing group's. For the second collection of the first group, the header reads
        /// Groups[0].PowerShellScriptCollections[1].
        /// </summary>
        private static List<ISchema> RepeatPowerShellScriptCollectionsSchema()
        {
            SchemaContainers tabsCollection = new SchemaContainers(ContainerType.tab);

            tabsCollection.AddSchemaInContainer("tabPowerShellCollectionGeneral",
                "<i class=\"far fa-fw fa-folder-open\"></i></span> Collection",
                GetPowerShellCollectionGeneralTab());

            tabsCollection.AddSchemaInContainer("tabPowerShellAuthentication",
                    "<span><i class=\"far fa-fw fa-user-secret\" title=\"Authentication settings\"></i></span> Authentication",
                    GetPowerShellAuthentication());

            tabsCollection.AddSchemaInContainer("tabPowerShellScripts",
                "<i class=\"far fa-fw fa-terminal\"></i></span> Scripts",
                GetPowerShellScriptsTab());

            SchemaContainers accordionCollection = new SchemaContainers(ContainerType.accordion);
            // The ban icon shows while this collection's Enabled is false, regardless of whether
            // the group itself is enabled.
            accordionCollection.AddSchemaInContainer("accordionsPowerShellCollections",
                "<span ng-show=\"!$AutoField.this.Groups[$parent.$index].PowerShellScriptCollections[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Collection: {{$AutoField.this.Groups[$parent.$index].PowerShellScriptCollections[$index].Name}}",
                tabsCollection);

            return new List<ISchema>
            {
                accordionCollection
            };
        }

        /// <summary>
        /// General fields of a collection. The Guid is required, and its help text describes it as
        /// stable across renames, so Name can be edited without changing it. Name is required and
        /// labelled Group Name. Description is optional.
        /// </summary>
        private static List<ISchema> GetPowerShellCollectionGeneralTab()
        {
            return new List<ISchema>
            {
                new SchemaGuid(
                    "Guid",
                    "Internal Id",
                    "Stable internal identifier used to track this collection across renames.",
                    "",
                    true,
                    new AttributeRequired() { Required = true },
                    new MessageRequired() { Required = "Id is required" }),
                new SchemaInput(
                    "Enabled",
                    FieldType.checkbox,
                    "Enabled",
                    "When checked, this PowerShell Script Collection is enabled" + PsPasswordWarning(PsCollectionWarnEnabledCheckbox)),
                new SchemaInputAttrMsgs(
                    "Name",
                    FieldType.text,
                    "Group Name",
                    "Mandatory display name for this PowerShell Script Collection",
                    new AttributeRequired()
                    {
                        Required = true
                    },
                    new MessageRequired()
                    {
                        Required = "Group Name is required"
                    }),
                new SchemaInput(
                    "Description",
                    FieldType.text,
                    "Description",
                    "Optional user-friendly description for this PowerShell Script Collection")
            };
        }

        /// <summary>
        /// Authentication tab. AttributeShowOnCheckbox ties Address to the IsRemote checkbox. The
        /// user name and password attributes use an expression that combines this collection's
        /// Enabled with the enclosing group's Enabled, reaching the group through $parent.$index
        /// because collections sit one repeat level below Groups. Changes to IsRemote and Address
        /// carry the password warning.
        /// </summary>
        private static List<ISchema> GetPowerShellAuthentication()
        {
            return new List<ISchema>
            {
                new SchemaInput(
                    "Authentication.IsRemote",
                    FieldType.checkbox,
                    "Is remote server",
                    "When checked, these PowerShell Scripts run on a remote server." + PsPasswordWarning(PsWarnGeneral)),
                new SchemaInputAttrMsgs(
                    "Authentication.Address",
                    FieldType.text,
                    "Address",
                    "The address for the remote server" + PsPasswordWarning(PsWarnGeneral),
                    new AttributeShowOnCheckbox(
                        "Authentication.IsRemote"),
                    new MessageRequired()
                    {
                        Required = "You must enter a name for the remote server"
                    }),
                new SchemaInputAttrMsgs(
                    "Authentication.UserName",
                    FieldType.text,
                    "Domain User",
                    "The name of the Windows user account. Format: DOMAIN\\User",
                    new AttributeRequiredOnCheckbox("Enabled && $AutoField.this.Groups[$parent.$index].Enabled", false),
                    new MessageRequired()
                    {
                        Required = "DOMAIN\\User is required"
                    }),
                new SchemaInputAttrMsgs(
                    "Authentication.Password",
                    FieldType.password,
                    "Password",
                    "The password for the provided domain user",
                    new AttributeRequiredOnCheckbox("Enabled && $AutoField.this.Groups[$parent.$index].Enabled", false),
                    new MessageRequired()
                    {
                        Required = "Password is required"
                    })
            };
        }

        /// <summary>
        /// Third repeat level: the PowerShells list inside one collection.
        /// PowerShellScript.DefaultSettings() supplies the template for a newly added script.
        /// </summary>
        private static ISchema GetPowerShellScriptsTab()
        {
            return new SchemaRepeat(
                "PowerShells",
                "PowerShell scripts",
                "Nested list of PowerShell scripts using shared collection authentication",
                RepeatPowerShellScriptsSchema(),
                PowerShellScript.DefaultSettings());
        }

        /// <summary>
        /// Item schema for one script: general and user-action tabs inside an accordion panel. At
        /// this depth, $index is the script, $parent.$index is the collection and
        /// $parent.$parent.$index is the group. Script 0 of collection 2 in group 1 therefore reads
        /// Groups[1].PowerShellScriptCollections[2].PowerShells[0].DisplayName.
        /// </summary>
        private static List<ISchema> RepeatPowerShellScriptsSchema()
        {
            SchemaContainers tabsScript = new SchemaContainers(ContainerType.tab);

            tabsScript.AddSchemaInContainer("tabPowerShellGeneral",
                "<i class=\"far fa-fw fa-gear\"></i></span> General",
                GetPowerShellScriptsGeneralTab());

            tabsScript.AddSchemaInContainer("tabPowerShellUserActionScripts",
            "<i class=\"far fa-fw fa-user-ninja\"></i></span> User Action Scripts",
            GetPowerShellScriptsUserActionsTab());

            SchemaContainers accordionScript = new SchemaContainers(ContainerType.accordion);
            accordionScript.AddSchemaInContainer("accordionsPowerShells",
            "<span ng-show=\"!$AutoField.this.Groups[$parent.$parent.$index].PowerShellScriptCollections[$parent.$index].PowerShells[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> PowerShell Script: {{$AutoField.this.Groups[$parent.$parent.$index].PowerShellScriptCollections[$parent.$index].PowerShells[$index].DisplayName}}",
            tabsScript);

            return new List<ISchema>
            {
                accordionScript
            };
        }

        /// <summary>
        /// Script fields. Enabled carries the script-level password warning, and the Script body,
        /// edited in a CodeMirror field with the PowerShell mode string, carries the general one.
        /// The Guid and DisplayName are required, while Description is optional.
        /// </summary>
        private static List<ISchema> GetPowerShellScriptsGeneralTab()
        {
            return new List<ISchema>
            {
                new SchemaGuid(
                    "Guid",
                    "Internal Id",
                    "Stable internal identifier used to track this entry across renames.",
                    "",
                    true,
                    new AttributeRequired() { Required = true },
                    new MessageRequired() { Required = "Id is required" }),
                new SchemaInput(
                    "Enabled",
                    FieldType.checkbox,
                    "Enabled",
                    "When checked, this PowerShell Script is in use" + PsPasswordWarning(PsScriptWarnEnabledCheckbox)),
                new SchemaInputAttrMsgs(
                    "DisplayName",
                    FieldType.text,
                    "Display Name",
                    "The user-friendly name of this entry",
                    new AttributeRequired()
                    {
                        Required = true
                    },
                    new MessageRequired()
                    {
                        Required = "Display Name is required"
                    }),
                new SchemaInput(
                    "Description",
                    FieldType.text,
                    "Description",
                    "Specify a user-friendly short description about this configuration entry."),
                new SchemaCodemirror(
                    "Script",
                    "PowerShell Script",
                    "The PowerShell Script to execute" + PsPasswordWarning(PsWarnGeneral),
                    "PowerShell")
            };
        }

        /// <summary>
        /// Fourth repeat level: the UserActions of one script. Each action uses the item schema
        /// from GetPowerShellScriptsUserActionsSchema and starts from
        /// PowerShellScriptAction.DefaultSettings() when added.
        /// </summary>
        private static List<ISchema> GetPowerShellScriptsUserActionsTab()
        {
            return new List<ISchema>()
            {
                new SchemaRepeat(
                    "UserActions",
                    "PowerShell Action Scripts",
                    "List of handy PowerShell Scripts that end-users can execute from this Resource in a Monitor view",
                     GetPowerShellScriptsUserActionsSchema(),
                     PowerShellScriptAction.DefaultSettings())
            };
        }
    }
}
