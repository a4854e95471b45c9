/*
 * Builds the JSON schema for the agent's remote configuration form and returns it as a string from
 * GetSchema. GetSchema creates an AutoFieldsContainer that holds two things: a StaticValues
 * instance, which supplies the option lists that select fields look up through $AutoField.values,
 * and one root tab container. The private builders below each return lists of schema nodes, which
 * are nested into tabs, accordions and repeats, and the finished tree is serialized with
 * Newtonsoft.Json. The builders keep no state between calls, so each GetSchema call builds a new
 * tree. The nested WithTestId subclasses only add a testId value to the serialized node.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Agent.AutoFields;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Serilog.Events;

namespace Gallerel.Agent.LogFileParser.Services;

/// <summary>
/// - Service for handling remote configuration JSON serialization.
/// - Is using Gallerel.Libraries.Agent.AutoFields to define the schema for remote configuration.
/// - The key property for each attribute MUST be in format "Parent.PropertyName.ChildPropertyName"
///   to match the .NET configuration structure, i.e. "Settings.Json.Callback.ApiKey" and must be unique.
/// </summary>
public class RemoteConfigJsonService : Libraries.Agent.Abstractions.IRemoteConfigJsonService
{
    /// <summary>
    /// Matches the "lfp-" text that every testId literal in this class starts with, for example
    /// "lfp-tabs-root" and "lfp-general-name".
    /// </summary>
    private const string TestIdPrefix = "lfp-";

    /// <summary>
    /// - Retrieves the schema for the remote configuration.
    /// - Returns a JSON string representing the schema.
    /// </summary>
    /// <returns>JSON string containing the schema</returns>
    public string GetSchema()
    {
        // The container has two parts. values holds the lookup dictionaries that select fields
        // read by name; for example, "$AutoField.values.LogLevels" resolves to
        // StaticValues.LogLevels. schema holds the field tree. Because the lookup goes by member
        // name in the serialized JSON, renaming a StaticValues member breaks every select
        // expression that refers to it.
        var container = new AutoFieldsContainer
        {
            values = new StaticValues(),
            schema = new List<ISchema>()
        };

        #region Tabs

        // Root tab strip, with its three tabs added in display order: Monitoring, Settings, AI
        // Diagnostics. The AI Diagnostics tab takes both its label and its content from
        // AiDiagnosticsSchemaBuilder, so this class defines the content of only the first two
        // tabs.
        var schemaContainers = new SchemaContainersWithTestId(Libraries.Agent.AutoFields.Types.ContainerType.Tabs, "lfp-tabs-root");

        //Monitoring
        schemaContainers.AddSchemaInContainer("tabMonitoring", "<i class=\"fas fa-eye\"></i> Monitoring", GetLogFileParserTab());

        //Global settings
        schemaContainers.AddSchemaInContainer("tabSettings", "<i class=\"fas fa-gear\"></i> Settings", GetGlobalSettings());

        //AI Diagnostics
        schemaContainers.AddSchemaInContainer("tabAIDiagnostics",
            Libraries.Agent.AutoFields.AiDiagnosticsSchemaBuilder.GetTabLabel(),
            Libraries.Agent.AutoFields.AiDiagnosticsSchemaBuilder.GetSchema());

        // The top-level schema list gets just this one node; every other field in the form sits
        // somewhere below this tab container.
        container.schema.Add(schemaContainers);

        #endregion

        // JsonConvert with default settings writes public properties and public fields of the
        // runtime types. That is why the testId properties of the WithTestId subclasses and the
        // AiProviders field of StaticValues both appear in the output, even though the declared
        // types are ISchema and IValues.
        string containerToReturnAsJson = JsonConvert.SerializeObject(container);

        return containerToReturnAsJson;
    }

    /// <summary>
    /// - Retrieves the global settings schema for the remote configuration.
    /// - Returns a list of schema objects.
    /// </summary>
    /// <returns>List of ISchema</returns>
    private List<ISchema> GetGlobalSettings()
    {
        // The Settings tab is itself a nested tab strip, so this area shows two levels of tabs.
        // Basic holds global values such as the polling interval, and Secret Management holds the
        // encryption selects plus a further tab strip.
        var schemaContainersGeneral = new SchemaContainersWithTestId(Libraries.Agent.AutoFields.Types.ContainerType.Tabs, "lfp-tabs-settings");

        schemaContainersGeneral.AddSchemaInContainer("tabBasic", "<i class=\"fas fa-cog\"></i> Basic", GetGeneralFileds());
        schemaContainersGeneral.AddSchemaInContainer("tabSecretManagement", "<i class=\"fas fa-shield-alt\"></i> Secret Management", GetSectetManagementFields());

        // The collection expression builds a one-element List<ISchema>, which GetSchema passes to
        // AddSchemaInContainer as the Settings tab content.
        return [schemaContainersGeneral];
    }

    /// <summary>
    /// - Retrieves the secret management fields.
    /// - Provides fields for encryption and security settings for subscribers.
    /// - Returns a list of schema objects.
    /// </summary>
    /// <returns>List of ISchema</returns>
    public List<ISchema> GetSectetManagementFields()
    {
        // Field at same level as tabs - appears above tabs in HTML
        var defaultAlgorithmField = new Libraries.Agent.AutoFields.Schemas.SchemaSelectAttrMsgs(
            "SecretManagement.DefaultAlgorithmId",
            "Encryption Algorithm",
            "Select the encryption algorithm used to protect secrets. This defines how the data is encrypted (symmetric) and how the encryption key is secured (asymmetric).",
            "key as value for (key,value) in $AutoField.values.EncryptionAlgorithmList",
            new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = true },
            new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Please select a default encryption algorithm" });

        // Field at same level as tabs - appears above tabs in HTML
        var defaultCertificateStoreField = new Libraries.Agent.AutoFields.Schemas.SchemaSelectAttrMsgs(
            "SecretManagement.DefaultCertificateStoreId",
            "Certificate Store Location",
            "Choose where the app should store or look for certificates. On Windows, the certificate is saved under the Personal store of the service account running the app.",
            "key as value for (key,value) in $AutoField.values.CertificateStoreList",
            new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = true },
            new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Please select a default certificate store" });

        // Create tabs for encryption configuration
        var schemaContainers = new SchemaContainersWithTestId(Libraries.Agent.AutoFields.Types.ContainerType.Tabs, "lfp-tabs-secretmanagement");

        // Add the Windows Certificate Store tab (currently the only option)
        schemaContainers.AddSchemaInContainer("tabWindowsCertificateStore", "<i class=\"fab fa-fw fa-windows\"></i> Windows Certificate Store", GetWindowsCertificateStoreFields());

        // Return the schemas - defaultAlgorithmField and defaultCertificateStoreField appear before tabs
        return [defaultAlgorithmField, defaultCertificateStoreField, schemaContainers];
    }

    /// <summary>
    /// Fields for the Windows certificate store tab. The keys are absolute paths under
    /// SecretManagement because this tab does not sit inside a repeat. Four of the five fields name
    /// "SecretManagement.AutoGenerateCertificate" in their visibility attribute, so that key string
    /// must stay identical to the checkbox key in all places.
    /// </summary>
    private List<ISchema> GetWindowsCertificateStoreFields()
    {
        // The checkbox the other four fields depend on. It is listed first so it renders above
        // them, and its test id follows the lfp-<area>-<property> pattern used throughout.
        var autoGenerateCertificateField = new SchemaCheckboxOverrideWithTestId(
            "SecretManagement.AutoGenerateCertificate",
            "Automatically Manage Certificate",
            "When enabled, the app will generate and manage the certificate lifecycle automatically. No manual certificate creation or import is needed.",
            "lfp-checkbox-windowscertificatestore-autogeneratecertificate");

        // The subject field is tied to the checkbox with showOn: true, while key size, validity
        // and threshold use showOn: false. The subject therefore reacts to the same checkbox state
        // in the opposite way from the other three.
        var certificateSubjectField = new SchemaInputAttrMsgsWithTestId(
            "SecretManagement.CertificateProvider.WindowsCertificateStore.Subject",
            Libraries.Agent.AutoFields.Types.FieldType.Text,
            "Subject Name (CN)",
            "The subject name for the generated certificate. It should be unique to avoid conflicts. Must start with CN=",
            new Libraries.Agent.AutoFields.Attributes.AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", showOn: true),
            new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Certificate subject is required" },
            "lfp-input-windowscertificatestore-subject");

        // The option expression multiplies each key by 1. CertificateKeySizeList has int keys, but
        // JSON object keys are always strings, so 2048 arrives as "2048"; key*1 turns it back into
        // the number 2048 for the stored value. Without the multiplication the setting would
        // receive text instead of a number.
        var keySizeField = new Libraries.Agent.AutoFields.Schemas.SchemaSelectAttrMsgs(
            "SecretManagement.CertificateProvider.WindowsCertificateStore.KeySize",
            "Key Size",
            "Select the size of the key used in certificate generation. Larger keys offer more security but may affect performance.",
            "(key*1) as value for (key,value) in $AutoField.values.CertificateKeySizeList",
            new Libraries.Agent.AutoFields.Attributes.AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", showOn: false),
            new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Please select the certificate key size" });

        // Integer input whose MessageRequired is left empty, unlike the subject field above, which
        // supplies its own required text.
        var validityDaysField = new SchemaInputAttrMsgsWithTestId(
            "SecretManagement.CertificateProvider.WindowsCertificateStore.CertificateValidityDays",
            Libraries.Agent.AutoFields.Types.FieldType.Integer,
            "Validity (Days)",
            "Number of days the generated certificate will be valid before expiration.",
            new Libraries.Agent.AutoFields.Attributes.AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", showOn: false),
            new Libraries.Agent.AutoFields.Messages.MessageRequired(),
            "lfp-input-windowscertificatestore-certificatevaliditydays");

        // Works together with the validity field. Per the descriptions, with a validity of 365
        // days and a threshold of 30, the certificate counts as about to expire from day 335
        // onward.
        var expirationThresholdField = new SchemaInputAttrMsgsWithTestId(
            "SecretManagement.CertificateProvider.WindowsCertificateStore.ExpirationThresholdDays",
            Libraries.Agent.AutoFields.Types.FieldType.Integer,
            "Expiration Warning Threshold (Days)",
            "When the certificate is this many days from expiration, the app will consider it \"about to expire\" and may trigger automatic renewal (if enabled).",
            new Libraries.Agent.AutoFields.Attributes.AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", showOn: false),
            new Libraries.Agent.AutoFields.Messages.MessageRequired(),
            "lfp-input-windowscertificatestore-expirationthresholddays");

        // The order of this list is the order of the fields in the tab, so the controlling
        // checkbox renders before the fields that depend on it.
        return
        [
            autoGenerateCertificateField,
            certificateSubjectField,
            keySizeField,
            validityDaysField,
            expirationThresholdField
        ];
    }

    /// <summary>
    /// Static because it builds everything from literals and touches no instance member; the keys
    /// are absolute configuration paths because the Basic tab is not inside a repeat.
    /// </summary>
    private static List<ISchema> GetGeneralFileds()
    {
        // The polling interval is declared with Min 60 and Max int.MaxValue: an entry of 30 falls
        // below the range, and 60 is the smallest value inside it. The Log Level select reads
        // StaticValues.LogLevels, whose keys are LogEventLevel names such as Information, and
        // stores the chosen name under the Serilog minimum-level override key.
        return new List<ISchema>
        {
            new SchemaInputAttrMsgs("Settings.Monitoring.IntervalInSeconds",
                Libraries.Agent.AutoFields.Types.FieldType.Integer,
                "Global polling interval",
                "Set the polling interval in seconds",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequiredMaxMin { Required = true, Max = int.MaxValue, Min = 60 },
                new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Polling interval is mandatory" }),

            new SchemaInputAttrMsgsWithTestId("Environment",
                Libraries.Agent.AutoFields.Types.FieldType.Text,
                "Environment",
                "Environment",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = true },
                new Libraries.Agent.AutoFields.Messages.MessageRequired(),
                "lfp-settings-environment"),

            new SchemaInputAttrMsgsWithTestId("AllowedHosts",
                Libraries.Agent.AutoFields.Types.FieldType.Text,
                "Allowed Hosts",
                "Specifies which host headers are accepted by the application. Use '*' to allow all hosts, or provide a semicolon-separated list of allowed hostnames (e.g., 'example.com;*.example.com'). This is a security feature to prevent host header attacks.",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = true },
                new Libraries.Agent.AutoFields.Messages.MessageRequired(),
                "lfp-settings-allowedhosts"),

            new Libraries.Agent.AutoFields.Schemas.SchemaSelectAttrMsgs("Serilog.LogLevel.MinimumLevel.Override.Gallerel",
                "Log Level",
                "Log Level used for diagnostics logs",
                "key as value for (key,value) in $AutoField.values.LogLevels",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = true },
                new Libraries.Agent.AutoFields.Messages.MessageRequired()),

        };
    }

    /// <summary>
    /// Monitoring tab content: a nested tab strip with three tabs. Each tab holds one repeat bound
    /// to one configuration array under Settings.Monitoring.
    /// </summary>
    private List<ISchema> GetLogFileParserTab()
    {
        var tabs = new SchemaContainersWithTestId(
            Libraries.Agent.AutoFields.Types.ContainerType.Tabs,
            "lfp-tabs-monitoring");

        #region Tabs
        // Both repeats are built before the tabs are added. Each builder creates its own accordion
        // and inner tabs, so the two repeats share no schema objects.
        var repeatLogFileEvents = GetLogFileEventsSchemaRepeat();

        var repeatLogFiles = GetContentLogFileSchemaRepeat();

        // The tab label is markup with a {{...}} binding to
        // Settings.Monitoring.LogFileEvents.length, so the title shows the current number of event
        // configurations, for example "Correlated Events (3)". The path in the binding must match
        // the repeat property set in GetLogFileEventsSchemaRepeat, or the count would come from a
        // different array.
        tabs.AddSchemaInContainer("tabLogFileEvents", "<i class=\"far fa-fw fa-list-check\" title=\"Use this configuration to Monitor Log Files with a correlation set\"></i>Correlated Events ({{$AutoField.this.Settings.Monitoring.LogFileEvents.length}})",
            [repeatLogFileEvents]);

        // Same counting pattern for content files. It is bound to
        // Settings.Monitoring.LogFiles.length, which is the repeat property used by
        // GetContentLogFileSchemaRepeat.
        tabs.AddSchemaInContainer("tabLogFile", "<i class=\"far fa-fw fa-file-lines\" title=\"Use this configuration to perform content-based Monitoring of Log Files\"></i>Content File ({{$AutoField.this.Settings.Monitoring.LogFiles.length}})",
            [repeatLogFiles]);

        // RepeatApplications already returns a List<ISchema>, so it is passed directly rather than
        // wrapped in a collection expression like the two repeats above.
        tabs.AddSchemaInContainer("tabApplication", "<i class=\"far fa-fw fa-box-open\" title=\"Manage the set of Applications\"></i>Applications ({{$AutoField.this.Settings.Monitoring.Applications.length}})",
            RepeatApplications());
        #endregion

        // Return the schemas
        return
        [
            tabs
        ];
    }

    /// <summary>
    /// Builds the repeat for content-file configurations: each array element gets one accordion
    /// panel containing the tabs from GetLogFileTabs. Child keys such as Name and
    /// Match.LineContains are written relative to one element, while the labels reach the same
    /// values through the full path with $index.
    /// </summary>
    private SchemaRepeat GetContentLogFileSchemaRepeat()
    {
        // The accordion is the only child of the repeat, so the repeat produces one panel per
        // array element.
        var accordion = new SchemaContainersWithTestId(
            containerType: Libraries.Agent.AutoFields.Types.ContainerType.Accordion,
            testId: "lfp-monitoring-accordion-logfile");
        // The panel header shows the element's Name. Its ng-show span displays a disabled icon
        // only while that same element's Enabled flag is false; $index is the position of the
        // current element in the repeat.
        accordion.AddSchemaInContainer("accordion-logfile",
            "<span ng-show=\"!$AutoField.this.Settings.Monitoring.LogFiles[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span>{{$AutoField.this.Settings.Monitoring.LogFiles[$index].Name}}", [GetLogFileTabs()]);

        // defaultValue is the template for a newly added element. ConfigurationId starts as
        // Guid.Empty and ApplicationId as 0, which matches no application because the Applications
        // repeat declares a minimum ID of 1, so the required Application select has to be set. The
        // time spans use the d.hh:mm:ss form: "1.00:00:00" is one day and "0.00:00:00" is zero.
        return new SchemaRepeatWithTestId("Settings.Monitoring.LogFiles", "Content File Configurations", "List of configurations in use to Monitor text-based files on content",
            [accordion],
            defaultValue: new Agent.LogFileParser.Models.Settings.LogFileParser.LogFile()
            {
                Enabled = true,
                ConfigurationId = Guid.Empty,
                ApplicationId = 0,
                Name = "Name (change me)",
                Description = string.Empty,
                WarningTimeSpan = "0.00:00:00",
                ErrorTimeSpan = "0.00:00:00",
                Folder = @"C:\temp",
                IncludeChildFolder = false,
                Filter = string.Empty,
                IncludeFileByTime = Agent.LogFileParser.Models.Settings.LogFileParser.IncludeFileByTime.Modified,
                IncludeFileTimeSpan = "1.00:00:00",
                IsDateMatch = false,
                Match = new Agent.LogFileParser.Models.Settings.LogFileParser.RegexMatch()
                {
                    LineContains = "Match to",
                    MatchDate = @"([0-9]{4}-[0-9]{2}-[0-9]{2}[T\s]?[0-9]{2}:[0-9]{2}:[0-9]{2}\.[0-9]{3}(\+[0-9]{2}:[0-9]{2})?)",
                    MatchDateGroups = "1",
                    MatchValue = @"#([0-9]{1,})",
                    MatchValueGroups = "1",
                    ErrorIfOnLine = string.Empty,
                    DateTimeFormat = string.Empty,
                    UseAgentTimeZone = false
                }
            },
            testId: "lfp-repeat-logfiles");
    }

    /// <summary>
    /// Tab set shown inside each content-file accordion panel. The ng-show path in the General
    /// label must point at LogFiles[$index] so it tests the Enabled flag of the element the panel
    /// belongs to.
    /// </summary>
    private SchemaContainers GetLogFileTabs()
    {
        var tabs = new SchemaContainersWithTestId(
            Libraries.Agent.AutoFields.Types.ContainerType.Tabs,
            testId: "lfp-monitoring-tabs-logfile");

        // The General tab reuses GetGeneralTabDefaultSchema, the same builder used for events.
        // This works because its keys are relative and both element types carry Enabled, Name,
        // Description and ApplicationId.
        tabs.AddSchemaInContainer("tabGeneral", "<span ng-show=\"!$AutoField.this.Settings.Monitoring.LogFiles[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span>" +
            "<span><i class=\"far fa-fw fa-gear \" title=\"General settings\"></i></span> General", GetGeneralTabDefaultSchema());

        // Passing false selects the content-file path fields, which include the child-folder
        // options.
        tabs.AddSchemaInContainer("tabFiles", "<span><i class=\"far fa-fw fa-folder-open \" title=\"Folder and file settings\"></i></span> Path", GetPathTabDefaultSchema(false));

        // Passing "Match" produces the key Match.LineContains, matching the Match property of the
        // default value. Only LineContains is placed on this tab; the date-related Match fields
        // are added by GetTimeOptionsTabContent when isLogFileEvent is false.
        tabs.AddSchemaInContainer("tabMatch", "<span><i class=\"far fa-fw fa-arrow-from-left \" title=\"Match options\"></i></span> Match", GetLogFileSchemaMatch("Match"));

        // Passing false adds the IsDateMatch checkbox and the Match date fields to the time
        // options.
        tabs.AddSchemaInContainer("tabTimeOptions", "<span><i class=\"far fa-fw fa-calendar-circle-minus \" title=\"Options related to the time in use including files and/or content\"></i></span> Time options"
            , GetTimeOptionsTabContent(false));

        // The declared return type is the base SchemaContainers, but the object is the WithTestId
        // subclass, so its testId is still serialized.
        return tabs;
    }

    /// <summary>
    /// Builds the repeat for correlated-event configurations. It is laid out like the content-file
    /// repeat, but it targets Settings.Monitoring.LogFileEvents and has separate StartMatch and
    /// EndMatch tabs.
    /// </summary>
    private SchemaRepeat GetLogFileEventsSchemaRepeat()
    {

        // A separate accordion with its own test id, so tests can tell event panels apart from
        // content-file panels.
        var accordion = new SchemaContainersWithTestId(
            containerType: Libraries.Agent.AutoFields.Types.ContainerType.Accordion,
            testId: "lfp-monitoring-accordion-logfileevent");
        // The header markup reads from LogFileEvents[$index]. It must name the same array as the
        // repeat property below, or the disabled icon and name would come from another list.
        accordion.AddSchemaInContainer("accordion-logfileevent",
            "<span ng-show=\"!$AutoField.this.Settings.Monitoring.LogFileEvents[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span>{{$AutoField.this.Settings.Monitoring.LogFileEvents[$index].Name}}", [GetLogFileEventTabs()]);

        // These defaults differ from content files: the warning span "0.00:10:00" is ten minutes
        // and the error span "0.00:20:00" is twenty, so per the field descriptions a missing end
        // match warns first and errors later. StartMatch and EndMatch share the same regexes.
        // MatchDate captures a timestamp such as 2019-05-17T13:37:00.123+02:00 in group 1, and
        // MatchValue "#([0-9]{1,})" captures 42 from "#42", which is why both group settings
        // default to "1".
        return new SchemaRepeatWithTestId("Settings.Monitoring.LogFileEvents", "Correlated Events Configurations", "List of configurations in use to Monitor text-based files for correlated events",
            [accordion],
            defaultValue: new Agent.LogFileParser.Models.Settings.LogFileParser.LogFileEvent()
            {
                Enabled = true,
                ConfigurationId = Guid.Empty,
                ApplicationId = 0,
                Name = "Name (change me)",
                Description = string.Empty,
                WarningTimeSpan = "0.00:10:00",
                ErrorTimeSpan = "0.00:20:00",
                Folder = "C:\\temp",
                Filter = string.Empty,
                IncludeFileByTime = Agent.LogFileParser.Models.Settings.LogFileParser.IncludeFileByTime.Modified,
                IncludeFileTimeSpan = "1.00:00:00",
                StartMatch = new Agent.LogFileParser.Models.Settings.LogFileParser.RegexMatch()
                {
                    LineContains = "Start to",
                    MatchDate = @"([0-9]{4}-[0-9]{2}-[0-9]{2}[T\s]?[0-9]{2}:[0-9]{2}:[0-9]{2}\.[0-9]{3}(\+[0-9]{2}:[0-9]{2})?)",
                    MatchDateGroups = "1",
                    MatchValue = @"#([0-9]{1,})",
                    MatchValueGroups = "1",
                    ErrorIfOnLine = string.Empty,
                    DateTimeFormat = string.Empty,
                    UseAgentTimeZone = false
                },
                EndMatch = new Agent.LogFileParser.Models.Settings.LogFileParser.RegexMatch()
                {
                    LineContains = "End of",
                    MatchDate = @"([0-9]{4}-[0-9]{2}-[0-9]{2}[T\s]?[0-9]{2}:[0-9]{2}:[0-9]{2}\.[0-9]{3}(\+[0-9]{2}:[0-9]{2})?)",
                    MatchDateGroups = "1",
                    MatchValue = @"#([0-9]{1,})",
                    MatchValueGroups = "1",
                    ErrorIfOnLine = string.Empty,
                    DateTimeFormat = string.Empty,
                    UseAgentTimeZone = false
                }
            },
            testId: "lfp-repeat-logfileevents");
    }

    /// <summary>
    /// - Generate properties for Log File Event tabs
    /// </summary>
    /// <returns></returns>
    private SchemaContainers GetLogFileEventTabs()
    {
        // Five tabs per event element, in the order General, Path, Start Match, End Match, Time
        // options.
        var tabs = new SchemaContainersWithTestId(
            Libraries.Agent.AutoFields.Types.ContainerType.Tabs,
            testId: "lfp-monitoring-tabs-logfileevent");

        // Same General builder as content files, but the ng-show path points at
        // LogFileEvents[$index], the array this tab set is repeated over.
        tabs.AddSchemaInContainer("tabGeneral", "<span ng-show=\"!$AutoField.this.Settings.Monitoring.LogFileEvents[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span>" +
            "<span><i class=\"far fa-fw fa-gear \" title=\"General settings\"></i></span> General", GetGeneralTabDefaultSchema());

        // Passing true limits the Path tab to Folder and Filter.
        tabs.AddSchemaInContainer("tabFiles", "<span><i class=\"far fa-fw fa-folder-open \" title=\"Folder and file settings\"></i></span> Path", GetPathTabDefaultSchema(true));

        // The argument becomes the prefix of every key, for example StartMatch.MatchDate, and must
        // equal the StartMatch property name in the default value.
        tabs.AddSchemaInContainer("tabStartMatch", "<span><i class=\"far fa-fw fa-arrow-from-left \" title=\"Start match options\"></i></span> Start Match", GetStartSchemaMatch("StartMatch"));

        // GetEndSchemaMatch also adds the element's WarningTimeSpan and ErrorTimeSpan, so both
        // thresholds appear on the End Match tab rather than on General.
        tabs.AddSchemaInContainer("tabEndMatch", "<span><i class=\"far fa-fw fa-arrow-to-right \" title=\"End match options\"></i></span> End Match", GetEndSchemaMatch("EndMatch"));

        // Passing true leaves out IsDateMatch and the Match fields. An event element has
        // StartMatch and EndMatch instead of Match, and gets its date fields on those two tabs.
        tabs.AddSchemaInContainer("tabTimeOptions", "<span><i class=\"far fa-fw fa-calendar-circle-minus \" title=\"Options related to the time in use including files and/or content\"></i></span> Time options"
            , GetTimeOptionsTabContent(true));

        return tabs;
    }

    /// <summary>
    /// - Create schema for repeating 'Applications'
    /// </summary>
    /// <returns></returns>
    private List<ISchema> RepeatApplications()
    {
        // Fields of one application element. ApplicationId is declared with Min 1 and Max
        // int.MaxValue, so 0 and negative numbers fall outside the range; monitoring
        // configurations refer to an application through this number in their Application select.
        var defaultScheme = new List<ISchema>
        {
            new SchemaInputAttrMsgsWithTestId("ApplicationId", Libraries.Agent.AutoFields.Types.FieldType.Integer,
                "Application ID", "A positive unique ID, this number must be greater than 0 (zero)",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequiredMaxMin { Min = 1, Max = int.MaxValue, Required = true },
                new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Unique positive id (integer) for the Application" },
                "lfp-applications-applicationid"),

            new SchemaInputAttrMsgsWithTestId("Name", Libraries.Agent.AutoFields.Types.FieldType.Text,
                "Name", "Name of the Application",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = true },
                new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Enter a unique name for the Application" },
                "lfp-applications-name"),

            new SchemaInputAttrMsgsWithTestId("Description", Libraries.Agent.AutoFields.Types.FieldType.TextArea,
                "Description", "A short user-friendly description about the Application",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = false },
                new Libraries.Agent.AutoFields.Messages.MessageRequired { },
                "lfp-applications-description")
        };

        // Each application gets an accordion panel. Unlike the monitoring repeats, the panel
        // content is a flat field list with no inner tabs.
        var container = new SchemaContainersWithTestId(
            containerType: Libraries.Agent.AutoFields.Types.ContainerType.Accordion,
            testId: "lfp-monitoring-accordion-applications");
        // The header reads "ID: Name"; for example, ApplicationId 5 named Billing shows as "5:
        // Billing".
        container.AddSchemaInContainer("accordion-application", "{{$AutoField.this.Settings.Monitoring.Applications[$index].ApplicationId}}: {{$AutoField.this.Settings.Monitoring.Applications[$index].Name}}",
            defaultScheme);

        // New applications start with ApplicationId -1, below the declared minimum of 1, so a real
        // ID has to be entered before the element meets the schema's range.
        // Settings.Monitoring.Applications is also the list from which the Application select in
        // GetGeneralTabDefaultSchema takes its options.
        var repeat = new SchemaRepeatWithTestId("Settings.Monitoring.Applications", "Applications", "The Application concept provides a way to group related configurations", [container],
            defaultValue: new Agent.LogFileParser.Settings.Application()
            {
                ApplicationId = -1,
                Name = string.Empty,
                Description = string.Empty
            },
            testId: "lfp-repeat-applications");

        // Wrapped in a one-element list so it can be used directly as tab content.
        return [repeat];
    }

    /// <summary>
    /// - Get an array of schema objects representing the tab content for TimeOptions
    /// </summary>
    /// <returns></returns>
    private List<ISchema> GetTimeOptionsTabContent(bool isLogFileEvent)
    {
        // The three fields common to both configuration kinds come first, and content-file-only
        // fields are appended below them. IncludeFileTimeSpan is tied to the IncludeFileByTime
        // select: each of the three enum members is cast to int and then to text, because the
        // select stores the numeric key (the (key*1) expression) while AttributeIfOnSelect takes
        // its values as strings.
        var listAsReturn =
        new List<ISchema>
        {
            new SchemaInputAttrMsgsWithTestId("ClearDateTime",
                Libraries.Agent.AutoFields.Types.FieldType.Text,
                "Clear Date Time",  "Ignore issues that occurred before this time. Exclude files with an older created/modified time according to the 'File time option' " +
                "setting and whether the files should include a date time. in ISO 8601 format (UTC or with date time offset) (yyyy-mm-ddThh:MM:ss.ms+/-timezoneoffset, for example '2019-05-17T13:37:00.123+02:00')",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = false },
                new Libraries.Agent.AutoFields.Messages.MessageRequired { },
                "lfp-timeoptions-cleardatetime"),

            new Libraries.Agent.AutoFields.Schemas.SchemaSelect("IncludeFileByTime", "File time option",
                    "Select the time option for files to be included for evaluation (using the time from the file system)", "(key*1) as value for (key,value) in $AutoField.values.IncludeFileByTimeOptions"),

            new SchemaInputAttrMsgs("IncludeFileTimeSpan",
                Libraries.Agent.AutoFields.Types.FieldType.Text,
                "File time span", "Time span subtracted from 'Clear Date Time' to include older files that otherwise would have been excluded",
                new Agent.LogFileParser.Models.RemoteConfiguration.AttributeIfOnSelect("IncludeFileByTime",
                        ((int) Agent.LogFileParser.Models.Settings.LogFileParser.IncludeFileByTime.TimeCreated).ToString(),
                        ((int) Agent.LogFileParser.Models.Settings.LogFileParser.IncludeFileByTime.Modified).ToString(),
                        ((int) Agent.LogFileParser.Models.Settings.LogFileParser.IncludeFileByTime.RowDateTime).ToString()),
                new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "File time span is required" }),
        };

        // Only content files have a single Match object and an IsDateMatch flag, so these four
        // fields are added only when isLogFileEvent is false.
        if (!isLogFileEvent)
        {
            // IsDateMatch is the checkbox the next four fields depend on. Their conditions are
            // written as the text "IsDateMatch==false" or "IsDateMatch==true", so renaming this
            // key means editing those strings too.
            listAsReturn.Add(
                new SchemaInputAttrMsgsWithTestId("IsDateMatch",
                    Libraries.Agent.AutoFields.Types.FieldType.Checkbox,
                    "Lines have a DateTime",  "When checked, you can use the Clear operation to ignore previous errors on a line by line basis. Otherwise, the Clear operation applies to each file",
                    new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = false },
                    new Libraries.Agent.AutoFields.Messages.MessageRequired { },
                    "lfp-timeoptions-isdatematch"));

            // Uses the condition "IsDateMatch==false" with the hide-style attribute, while the
            // last two fields use "IsDateMatch==true" with the show-style one, so all four follow
            // the same checkbox. The "Match." prefix is written out here and must stay in step
            // with the "Match" argument passed to GetLogFileSchemaMatch in GetLogFileTabs.
            listAsReturn.Add(
                new SchemaInputAttrMsgs("Match.MatchDate",
                    Libraries.Agent.AutoFields.Types.FieldType.Text,
                    "Match date", "Enter the RegEx to extract the date and time (according to the format in the log file)",
                    new Agent.LogFileParser.Models.RemoteConfiguration.AttrHideRequiredOnCheckbox("IsDateMatch==false"),
                    new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Match Date, is required" }));

            // The example regex in the description has an outer capture group around the whole
            // timestamp and an inner optional offset group, so group 1 yields the full timestamp
            // including any offset.
            listAsReturn.Add(
                new SchemaInputAttrMsgs("Match.MatchDateGroups", Libraries.Agent.AutoFields.Types.FieldType.Text,
                    "Matched date groups", "The RegEx match group numbers, or named groups (comma separated list). E.g. '^([0-9]{4}-[0-9]{2}-[0-9]{2}[T\\s]?[0-9]{2}:[0-9]{2}:[0-9]{2}\\.[0-9]{3}(\\+[0-9]{2}:[0-9]{2})?)', use number 1",
                    new Agent.LogFileParser.Models.RemoteConfiguration.AttrHideRequiredOnCheckbox("IsDateMatch==false"),
                    new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Matched group is required" }));

            // The MessageRequired carries an empty string. The format example yyyy-MM-dd
            // HH:mm:ss.fffZ is a .NET custom date and time format string.
            listAsReturn.Add(
                new SchemaInputAttrMsgs("Match.DateTimeFormat", Libraries.Agent.AutoFields.Types.FieldType.Text, "Date Time Format (Optional)",
                    "Enter the Date Time format to use in the conversion to a DateTime, i.e yyyy-MM-dd HH:mm:ss.fffZ",
                     new Libraries.Agent.AutoFields.Attributes.AttributeShowOnCheckbox("IsDateMatch==true"),
                     new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = string.Empty }));

            // Matters only for timestamps without Z or an offset. Per its description, for
            // "2019-05-17 13:37:00" a checked box means agent local time and an unchecked one
            // means UTC.
            listAsReturn.Add(
                new SchemaInputAttrMsgs("Match.UseAgentTimeZone", Libraries.Agent.AutoFields.Types.FieldType.Checkbox, "Use Agent time zone",
                    "Use this setting when the date and time lack the UTC 'Z' indicator or offset. When checked, assume the date-time is in the same time zone as the agent. Otherwise, assume the date-time is UTC",
                     new Libraries.Agent.AutoFields.Attributes.AttributeShowOnCheckbox("IsDateMatch==true"),
                     new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = string.Empty }));
        }

        // The result holds three fields for event configurations and seven for content files.
        return listAsReturn;
    }

    /// <summary>
    /// - Get an array of schema objects representing the tab content for Folder
    /// </summary>
    /// <returns></returns>
    private List<ISchema> GetPathTabDefaultSchema(bool isLogFileEvent)
    {
        // Two fixed field sets: content files get Folder, Filter, IncludeChildFolder and
        // ChildFolderRegexFilter, while events get Folder and Filter. Both branches give Filter
        // the test id "lfp-path-filter", so that id can occur once per repeat element on the page.
        if (!isLogFileEvent)
        {
            // ChildFolderRegexFilter depends on AttributeShowOnCheckbox("IncludeChildFolder"),
            // which names the checkbox without an ==true or ==false comparison, unlike the
            // IsDateMatch conditions in the time options tab.
            return
            [
                new SchemaInputAttrMsgs("Folder",
                    Libraries.Agent.AutoFields.Types.FieldType.Text,
                    "Folder", "The folder where to look for log files to monitor. Provide a valid path that the agent can reach",
                    new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = true },
                    new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Folder is required" }),

                new SchemaInputAttrMsgsWithTestId("Filter", Libraries.Agent.AutoFields.Types.FieldType.Text,
                    "Filter", "To get a specific type of files, enter a matching RegEx-based expression",
                    new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = false },
                    new Libraries.Agent.AutoFields.Messages.MessageRequired { },
                    "lfp-path-filter"),

                new SchemaInputAttrMsgsWithTestId("IncludeChildFolder", Libraries.Agent.AutoFields.Types.FieldType.Checkbox,
                    "Include child folders", "When checked, include content in child folders",
                    new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = false },
                    new Libraries.Agent.AutoFields.Messages.MessageRequired { },
                    "lfp-path-includechildfolder"),

                new SchemaInputAttrMsgsWithTestId("ChildFolderRegexFilter", Libraries.Agent.AutoFields.Types.FieldType.Text,
                    "Child folder filter", "To get specific child folders, enter a matching RegEx-based expression",
                    new Libraries.Agent.AutoFields.Attributes.AttributeShowOnCheckbox("IncludeChildFolder"),
                    new Libraries.Agent.AutoFields.Messages.MessageRequired { },
                    "lfp-path-childfolderregexfilter")
            ];
        }
        else
        {
            // No child folders/includes for LogFileEvents
            return
            [
                new SchemaInputAttrMsgs("Folder",
                    Libraries.Agent.AutoFields.Types.FieldType.Text,
                    "Folder", "The folder where to look for log files to monitor. Provide a valid path that the agent can reach",
                    new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = true },
                    new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Folder is required" }),

                new SchemaInputAttrMsgsWithTestId("Filter", Libraries.Agent.AutoFields.Types.FieldType.Text,
                    "Filter", "To get a specific type of file, enter a matching RegEx-based expression",
                    new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = false },
                    new Libraries.Agent.AutoFields.Messages.MessageRequired { },
                    "lfp-path-filter"),
            ];
        }
    }

    /// <summary>
    /// - Get an array of schema objects representing the tab content for general settings tab
    /// </summary>
    /// <returns></returns>
    private List<ISchema> GetGeneralTabDefaultSchema()
    {
        // Shared by both repeat types. All keys are relative to the current array element, so the
        // same list works under LogFiles and LogFileEvents.
        List<ISchema> defaultSchema =
        [
            new SchemaInputAttrMsgsWithTestId("Enabled", Libraries.Agent.AutoFields.Types.FieldType.Checkbox,
                "Enabled", "When checked, this Monitoring configuration is active",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = false },
                new Libraries.Agent.AutoFields.Messages.MessageRequired { },
                "lfp-general-enabled"),

            new SchemaInputAttrMsgsWithTestId("Name", Libraries.Agent.AutoFields.Types.FieldType.Text,
                "Display name", "A user-friendly name for this Monitoring configuration",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = true },
                new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Display name is required" },
                "lfp-general-name"),

            new SchemaInputAttrMsgsWithTestId("Description", Libraries.Agent.AutoFields.Types.FieldType.TextArea,
                "Description", "The user-friendly short description for this Monitoring configuration",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = false },
                new Libraries.Agent.AutoFields.Messages.MessageRequired { },
                "lfp-general-description")
        ];

        // The options come from live form data, not from StaticValues: each entry of
        // Settings.Monitoring.Applications supplies its ApplicationId as the value and its Name as
        // the label. With no applications defined, this required select has nothing to choose
        // from.
        defaultSchema.Add(
                new Libraries.Agent.AutoFields.Schemas.SchemaSelectAttrMsgs("ApplicationId", "Application",
                    "Application to associate this configuration with",
                    "item.ApplicationId as item.Name for item in $AutoField.this.Settings.Monitoring.Applications",
                     new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = true },
                     new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Application is required" }));

        return defaultSchema;
    }

    /// <summary>
    /// - Get an array of schema objects representing the tab content for the start match
    /// </summary>
    /// <param name="propertyName"></param>
    /// <returns></returns>
    private List<ISchema> GetStartSchemaMatch(string propertyName)
    {
        // Eight fields under the given prefix, which GetLogFileEventTabs passes as "StartMatch".
        // The two test ids are fixed literals containing "startmatch" rather than values built
        // from propertyName. Per the descriptions, MatchValue links a start line to its end line:
        // with the default "#([0-9]{1,})", a start line containing "#42" pairs with an end line
        // whose value also yields 42.
        return new List<ISchema>
        {
            new SchemaInputAttrMsgs(propertyName + ".LineContains", Libraries.Agent.AutoFields.Types.FieldType.Text,
                "Line contains", "Enter the RegEx to check if the line contains a match, 'X' start to check for date, value and error(s)",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = true },
                new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Line Contains, is required" }),

            new SchemaInputAttrMsgs(propertyName + ".MatchDate", Libraries.Agent.AutoFields.Types.FieldType.Text,
                "Match date", "Enter the RegEx to extract the date and time (according to the format in the log file)",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = true },
                new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Match Date, is required" }),

            new SchemaInputAttrMsgs(propertyName + ".DateTimeFormat", Libraries.Agent.AutoFields.Types.FieldType.Text, "Date Time Format (Optional)",
                "Enter the Date Time format to use in the conversion to a DateTime, i.e yyyy-MM-dd HH:mm:ss.fffZ",
                    new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = false },
                    new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = string.Empty } ),

            new SchemaInputAttrMsgs(propertyName + ".MatchDateGroups", Libraries.Agent.AutoFields.Types.FieldType.Text,
                "Matched date groups", "The RegEx match group numbers, or named groups (comma-separated list). E.g. '^([0-9]{4}-[0-9]{2}-[0-9]{2}[T\\s]?[0-9]{2}:[0-9]{2}:[0-9]{2}\\.[0-9]{3}(\\+[0-9]{2}:[0-9]{2})?)', use number 1",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = true },
                new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Matched group is required" }),

            new SchemaInputAttrMsgsWithTestId(propertyName + ".UseAgentTimeZone", Libraries.Agent.AutoFields.Types.FieldType.Checkbox, "Use Agent time zone",
                "Use this setting when the date and time lack the UTC 'Z' indicator or offset. When checked, assume the date-time is in the same time zone as the agent. Otherwise, assume the date-time is UTC",
                    new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = false },
                    new Libraries.Agent.AutoFields.Messages.MessageRequired { },
                    "lfp-startmatch-useagenttimezone"),

            new SchemaInputAttrMsgs(propertyName + ".MatchValue", Libraries.Agent.AutoFields.Types.FieldType.Text,
                "Match value", "Enter the RegEx to extract the value to be used to compare with the 'End Match'",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = true },
                new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Match Value, is required" }),

            new SchemaInputAttrMsgs(propertyName + ".MatchValueGroups", Libraries.Agent.AutoFields.Types.FieldType.Text,
                "Matched value groups", "The RegEx match should group the specified numbers, or named groups (comma-separated list). E.g. 'Loading value '([0-9A-Z]{1,})', use number 1",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = true },
                new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Matched value groups, is required" }),

            new SchemaInputAttrMsgsWithTestId(propertyName + ".ErrorIfOnLine", Libraries.Agent.AutoFields.Types.FieldType.Text,
                "Error, if found on line", "If the line contains a RegEx match 'X' issue the error alert",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = false },
                new Libraries.Agent.AutoFields.Messages.MessageRequired { },
                "lfp-startmatch-errorifonline")
        };
    }

    /// <summary>
    /// - Get an array of schema objects representing the tab content for the log file schema match
    /// </summary>
    /// <param name="propertyName"></param>
    /// <returns></returns>
    private List<ISchema> GetLogFileSchemaMatch(string propertyName)
    {
        // Returns only LineContains for the content-file Match object. The other Match fields
        // (date regex, groups, format and time zone) are placed on the Time options tab instead.
        return new List<ISchema>
        {
            new SchemaInputAttrMsgs(propertyName + ".LineContains", Libraries.Agent.AutoFields.Types.FieldType.Text,
                "Line contains", "Enter the RegEx, to check if the line contains a match, 'X' start to check for date, value and error(s)",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = true },
                new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Line Contains, is required" })
        };
    }

    /// <summary>
    /// - Get an array of schema objects representing the tab content for the end match
    /// </summary>
    /// <param name="propertyName"></param>
    /// <returns></returns>
    private List<ISchema> GetEndSchemaMatch(string propertyName)
    {
        // The same eight match fields as GetStartSchemaMatch, with their own texts and "endmatch"
        // test ids, followed by two element-level fields. WarningTimeSpan and ErrorTimeSpan carry
        // no propertyName prefix, so they bind to the event element itself, for example
        // LogFileEvents[i].WarningTimeSpan rather than EndMatch.WarningTimeSpan.
        return new List<ISchema>
        {
            new SchemaInputAttrMsgs(propertyName + ".LineContains", Libraries.Agent.AutoFields.Types.FieldType.Text,
                "Line contains", "Enter the RegEx to check if the line contains a match, 'X' start to check for date, value and error(s)",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = true },
                new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Line Contains is required" }),

            new SchemaInputAttrMsgs(propertyName + ".MatchDate", Libraries.Agent.AutoFields.Types.FieldType.Text,
                "Match date", "Enter the RegEx to extract the date and time (according to the format in the log file)",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = true },
                new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Match Date is required" }),

            new SchemaInputAttrMsgs(propertyName + ".DateTimeFormat", Libraries.Agent.AutoFields.Types.FieldType.Text, "Date Time Format (Optional)",
                "Enter the Date Time format to use in the conversion to a DateTime, i.e yyyy-MM-dd HH:mm:ss.fffZ",
                    new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = false },
                     new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = string.Empty }),

            new SchemaInputAttrMsgs(propertyName + ".MatchDateGroups", Libraries.Agent.AutoFields.Types.FieldType.Text,
                "Matched date groups", "The RegEx match group numbers, or named groups (comma separated list). E.g. '^([0-9]{4}-[0-9]{2}-[0-9]{2}[T\\s]?[0-9]{2}:[0-9]{2}:[0-9]{2}\\.[0-9]{3}(\\+[0-9]{2}:[0-9]{2})?)', use number 1",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = true },
                new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Matched group is required" }),

            new SchemaInputAttrMsgsWithTestId(propertyName + ".UseAgentTimeZone", Libraries.Agent.AutoFields.Types.FieldType.Checkbox, "Use Agent time zone",
                "Use this setting when the date and time lack the UTC 'Z' indicator or offset. When checked, assume the date-time is in the same time zone as the agent. Otherwise, assume the date-time is UTC",
                    new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = false },
                    new Libraries.Agent.AutoFields.Messages.MessageRequired { },
                    "lfp-endmatch-useagenttimezone"),

            new SchemaInputAttrMsgs(propertyName + ".MatchValue", Libraries.Agent.AutoFields.Types.FieldType.Text,
                "Match value", "Enter the RegEx to extract the value to be used to compare 'Start Match' value with the 'End Match' value",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = true },
                new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Match Value is required" }),

            new SchemaInputAttrMsgs(propertyName + ".MatchValueGroups", Libraries.Agent.AutoFields.Types.FieldType.Text,
                "Matched value groups", "The RegEx match should group the specified numbers, or named groups (comma separated list). E.g. 'Loading value '([0-9A-Z]{1,})', use number 1",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = true },
                new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "Matched group is required" }),

            new SchemaInputAttrMsgsWithTestId(propertyName + ".ErrorIfOnLine", Libraries.Agent.AutoFields.Types.FieldType.Text,
                "Error, if found on line", "If the line contains a RegEx match 'X' issue the error alert",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = false },
                new Libraries.Agent.AutoFields.Messages.MessageRequired { },
                "lfp-endmatch-errorifonline"),

            new SchemaInputAttrMsgs("WarningTimeSpan",
                Libraries.Agent.AutoFields.Types.FieldType.Text,
                "Warning Time Span", "Issue the warning alert, if the matching event (Match End) did not happen within this threshold",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = true },
                new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = string.Empty }),

            new SchemaInputAttrMsgs("ErrorTimeSpan",
                Libraries.Agent.AutoFields.Types.FieldType.Text,
                "Error Time Span", "Issue the error alert, if the matching event (Match End) did not happen within this threshold",
                new Libraries.Agent.AutoFields.Attributes.AttributeRequired { Required = true },
                new Libraries.Agent.AutoFields.Messages.MessageRequired { Required = string.Empty })
        };
    }

    #region Schemas with test id's

    /// <summary>
    /// Repeat node that also serializes a testId. The three monitoring repeats use it.
    /// </summary>
    public class SchemaRepeatWithTestId : Gallerel.Libraries.Agent.AutoFields.Schemas.SchemaRepeat
    {
        /// <summary>
        /// Newtonsoft writes the property name as declared, so the emitted JSON key is the
        /// lower-case testId.
        /// </summary>
        public string testId { get; set; }

        /// <summary>
        /// Forwards everything else to SchemaRepeat unchanged; testId is optional and stays null
        /// when omitted.
        /// </summary>
        public SchemaRepeatWithTestId(string repeatProperty, string label, string description, List<ISchema> children,
            object defaultValue,
            string testId = null) : base(repeatProperty, label, description, children, defaultValue)
        {
            this.testId = testId;
        }
    }

    /// <summary>
    /// Tab or accordion container with a testId. Every container created in this class uses this
    /// subclass.
    /// </summary>
    public class SchemaContainersWithTestId : Gallerel.Libraries.Agent.AutoFields.Schemas.SchemaContainers
    {
        public string testId { get; set; }

        /// <summary>
        /// The container type is the only base-constructor argument; content is added afterwards
        /// through AddSchemaInContainer.
        /// </summary>
        public SchemaContainersWithTestId(Gallerel.Libraries.Agent.AutoFields.Types.ContainerType containerType, string testId = null) : base(containerType)
        {
            this.testId = testId;
        }
    }

    /// <summary>
    /// Input field with a testId. Unlike the other two subclasses, testId is a required positional
    /// parameter here, so every caller must pass one.
    /// </summary>
    public class SchemaInputAttrMsgsWithTestId : Gallerel.Libraries.Agent.AutoFields.Schemas.SchemaInputAttrMsgs
    {
        public string testId { get; set; }

        public SchemaInputAttrMsgsWithTestId(string property, Gallerel.Libraries.Agent.AutoFields.Types.FieldType fieldType,
            string label, string description,
            Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces.IAttribute attr,
            Gallerel.Libraries.Agent.AutoFields.Messages.Interfaces.IMessage msgs, string testId) : base(property, fieldType, label, description, attr, msgs)
        {
            this.testId = testId;
        }
    }

    #endregion

    #region StaticValues

    /// <summary>
    /// Supplies the option lists that are serialized under values in the container. Select
    /// expressions refer to these members by name, for example
    /// $AutoField.values.EncryptionAlgorithmList, so the member names are part of the contract with
    /// the schema.
    /// </summary>
    private class StaticValues : IValues
    {
        /// <summary>
        /// Left empty by the constructor, so any select bound to CultureInfoList would offer no
        /// options.
        /// </summary>
        public Dictionary<string, string> CultureInfoList { get; }
        public Dictionary<string, string> LogLevels { get; }

        /// <summary>
        /// A public field rather than a property, initialized at its declaration. Newtonsoft.Json
        /// serializes public fields by default, so it still reaches the values object.
        /// </summary>
        public Dictionary<string, string> AiProviders = new();

        /// <summary>
        /// A single entry whose key and label are the same text. The algorithm select in
        /// GetSectetManagementFields stores the key.
        /// </summary>
        public Dictionary<string, string> EncryptionAlgorithmList { get; }
        /// <summary>
        /// Read by the certificate store select through "key as value", so
        /// "WindowsCertificateStore" is the stored value.
        /// </summary>
        public Dictionary<string, string> CertificateStoreList { get; set; }
        /// <summary>
        /// Two locations keyed by CurrentUser and LocalMachine, the same names as the members of
        /// the .NET StoreLocation enum.
        /// </summary>
        public Dictionary<string, string> CertificateStoreLocationList { get; set; }

        /// <summary>
        /// The int keys become strings in the JSON object, which is why the key-size select uses
        /// (key*1).
        /// </summary>
        public Dictionary<int, string> CertificateKeySizeList { get; set; }

        /// <summary>
        /// Also int-keyed, and read through (key*1) by the File time option select.
        /// </summary>
        public Dictionary<int, string> IncludeFileByTimeOptions { get; set; }

        public StaticValues()
        {
            CultureInfoList = new Dictionary<string, string>();

            LogLevels = new Dictionary<string, string>();
            // Enum.GetValues yields each LogEventLevel member boxed, and ToString gives its name,
            // such as Information. Enum names are unique, so Add never meets a duplicate key here.
            foreach (var type in Enum.GetValues(typeof(LogEventLevel)))
            {
                LogLevels.Add(type.ToString(), type.ToString());
            }

            // Dictionary.Add throws on a repeated key, so each provider key added here must be
            // distinct.
            AiProviders.Add("Azure", "Azure OpenAI");
            AiProviders.Add("OpenAI", "OpenAI.com");
            AiProviders.Add("Ollama", "Ollama (Local)");

            EncryptionAlgorithmList = new Dictionary<string, string>
            {
                { "AES256-RSA-OAEP", "AES256-RSA-OAEP" },
            };

            CertificateStoreList = new Dictionary<string, string>
            {
                { "WindowsCertificateStore", "Windows Certificate Store"},
            };

            CertificateStoreLocationList = new Dictionary<string, string>
            {
                { "CurrentUser", "Current User" },
                { "LocalMachine", "Local Machine" }
            };

            // The keys are RSA key sizes in bits. The label after each number is what the user
            // sees, and the number is what is stored.
            CertificateKeySizeList = new Dictionary<int, string>
            {
                { 2048, "2048 - Minimum recommended" },
                { 3072, "3072 - Good balance of security/performance" },
                { 4096, "4096 - High security" },
                { 7680, "7680 - Very high security (uncommon)" },
                { 8192, "8192 - Maximum practical size" },
                { 15360, "15360 - Extremely rare, mostly theoretical" }
            };

            // This option set is built outside this class. GetTimeOptionsTabContent compares
            // against values obtained by casting IncludeFileByTime members to int, so the keys
            // returned here must agree with those enum values.
            IncludeFileByTimeOptions = Agent.LogFileParser.Models.Settings.LogFileParser.TimeOptions.GetTimeOptions;
        }
    }
    #endregion
}
