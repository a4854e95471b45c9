/*
 * Builds the form schema that the remote configuration screen renders for this agent, along with
 * the lookup lists its dropdowns read. GetSchema assembles a root tab group with four tabs:
 * Non-Event views, ACK/NAK views, global settings and AI diagnostics. The private builders and the
 * nested RemoteConfigJsonHelper fill those tabs, and the whole container is serialized with
 * Newtonsoft.Json. Each field's property string is a path into the edited configuration, either
 * absolute under $AutoField.this or relative to the current repeat row, and many labels and
 * show/required rules are AngularJS expressions over those same paths. The nested schema and
 * attribute classes add members such as testId, ngShow or a fixed type so they reach the JSON, and
 * StaticValues supplies the option lists that expressions address as $AutoField.values.
 */
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Libraries.Agent.AutoFields;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Containers;
using Gallerel.Libraries.Agent.AutoFields.Containers.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;
using SecretManagementSettings = Gallerel.Libraries.SecretManagement.Configuration.SecretManagementModel;
using System.Globalization;
using System.Linq;

using IGallerelRemoteConfigJsonService = Gallerel.Libraries.Agent.Abstractions.IRemoteConfigJsonService;
using DataSource = Gallerel.Agent.NonEvents.Models.Settings.BaseView;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Gallerel Agent (.NET) -> Remote Configuration tab in Gallerel -> Remote Configuration -> Json Schema service
/// </summary>
public class RemoteConfigJsonService : IGallerelRemoteConfigJsonService
{
    // Prefix for generated data-testid attributes.
    private const string TestIdPrefix = "Gallerel.Agent.NonEvents-";

    // The log level lives outside Settings in its own top-level AutoFields.this.Serilog.LogLevel.*
    // object. Reading its value here lets us show the diagnostic-log icon on the root tab — making
    // it visible regardless of which nested tab the operator is viewing.
    private const string GallerelLogLevelPath = "$AutoField.this.Serilog.LogLevel.MinimumLevel.Override.Gallerel";

    // Shown next to "Settings" to warn operators that detailed logging is currently on, instead of
    // only exposing the warning buried on the Basic tab. The icon disappears as soon as log level
    // returns to a non-debug value.
    private const string DiagnosticLogLevelIcon =
        "<span ng-show=\"$AutoField.this.Serilog.LogLevel.MinimumLevel.Override.Gallerel == 'Debug' || " +
        "$AutoField.this.Serilog.LogLevel.MinimumLevel.Override.Gallerel == 'Verbose'\">" +
        "<i class=\"far fa-fw fa-bug text-warning\" title=\"Debug or Verbose logging is enabled\"></i></span>";

    // True when the slow-query warning is NOT enabled — i.e. the feature is switched off. Used to show a
    // "Disabled" sign on the Log API monitoring tab header, so operators can see at a glance it is off
    // without opening the tab (or scrolling past its description paragraph).
    private const string SlowQueryWarningCheckbox = "Settings.Monitoring.AgentPerformance.LongRunningQueryWarningEnabled";
    /// <summary>
    /// Rendered as the header of the Settings &gt; Log API monitoring tab. The ng-show negates the
    /// same flag that SlowQueryWarningCheckbox binds, so the red ban icon appears whenever
    /// LongRunningQueryWarningEnabled is false or not yet set. The stopwatch icon and the text are
    /// always shown. If that property is renamed, this string and the constant must change
    /// together.
    /// </summary>
    private const string LogApiMonitoringTabLabel =
        "<span ng-show=\"!$AutoField.this.Settings.Monitoring.AgentPerformance.LongRunningQueryWarningEnabled\">" +
        "<i class=\"far fa-ban text-danger\" title=\"Disabled\"></i></span>" +
        "<i class=\"far fa-stopwatch\"></i> Log Api Monitoring";

    #region Public Methods

    /// <summary>
    /// Returns the complete schema as one JSON string. Nothing is cached, so each call rebuilds
    /// every container and a new StaticValues. The partial-interval day accordions embed a fresh
    /// Guid in their keys, so two calls never return identical text. Tabs are appended in the order
    /// of the calls below. In the interpolated labels, "{{{{" and "}}}}" are brace escapes that
    /// become the "{{ }}" of an Angular binding. For example, the Non-Events header renders
    /// "Non-Events (2)" when two views exist.
    /// </summary>
    public string GetSchema()
    {
        // Pairs the lookup lists with the schema list. Newtonsoft writes the lookup lists under
        // the "values" key, where option expressions read them as $AutoField.values.*. The schema
        // list starts empty and receives only the root tab group.
        var schemaAppConfigContainer = new AutoFieldsContainer()
        {
            values = new StaticValues(),
            schema = []
        };

        //Root - Tab control
        var tabs = new SchemaContainersWithTestId(ContainerType.tab, TestIdPrefix + "tabs-root");

        // Non-Event views
        tabs.AddSchemaInContainer("tabNonEventViews",
           $"Non-Events ({{{{$AutoField.this.Settings.Monitoring.NonEventViews.length}}}})", RemoteConfigJsonHelper.GetNonEventViews());

        // ACK/NAK views
        tabs.AddSchemaInContainer("tabAckNakViews",
            $"ACK/NAK ({{{{$AutoField.this.Settings.Monitoring.AckNackViews.length}}}})", RemoteConfigJsonHelper.GetAckNakViews());

        // Settings (root tab)
        // The icon visualises whether detailed logging is currently on
        tabs.AddSchemaInContainer("tabSettings", $"{DiagnosticLogLevelIcon} <i class=\"far fa-gear\"></i> Settings", GetGlobalSettings());

        // AI Diagnostics (root tab)
        tabs.AddSchemaInContainer("tabAIDiagnostics", AiDiagnosticsSchemaBuilder.GetTabLabel(), AiDiagnosticsSchemaBuilder.GetSchema());

        // Add the tabs to the schema
        schemaAppConfigContainer.schema.Add(tabs);

        // Serialize the schema
        var content = Newtonsoft.Json.JsonConvert.SerializeObject(schemaAppConfigContainer);

        // The serialized text holds the single root tab group under "schema" and the StaticValues
        // lists under "values".
        return content;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Nested tabs in the 'Settings' tab
    /// </summary>
    /// <returns></returns>
    private List<ISchema> GetGlobalSettings()
    {
        // The testId is TestIdPrefix plus a suffix, giving
        // "Gallerel.Agent.NonEvents-tabs-settings". This keeps the nested group distinguishable
        // from the root group's "tabs-root".
        var settingsTabs = new SchemaContainersWithTestId(ContainerType.tab, TestIdPrefix + "tabs-settings");

        // Log API monitoring
        settingsTabs.AddSchemaInContainer("tabLogApiMonitoring", LogApiMonitoringTabLabel, GetLogApiMonitoringFields());

        // Basic configuration
        settingsTabs.AddSchemaInContainer("tabBasic", "<i class=\"far fa-cog\"></i> Basic", GetGeneralFileds());

        // Secret Management
        settingsTabs.AddSchemaInContainer("tabSecretManagement", "<i class=\"far fa-shield-alt\"></i> Secret Management", GetSectetManagementFields());

        // The Settings root tab receives a one-element list, so this nested tab group is its
        // entire content. The group holds, in sequence, Log API monitoring, Basic and Secret
        // Management.
        return [settingsTabs];
    }

    /// <summary>
    /// Builds the Secret Management tab: two required dropdowns followed by a nested tab group. Its
    /// paths start at SecretManagement rather than Settings, so they address a separate top-level
    /// section of the edited configuration. The last segment comes from nameof on
    /// SecretManagementSettings, which keeps it in step with that model's property names, for
    /// example "SecretManagement.DefaultAlgorithmId". Unlike the other builders in this class, this
    /// method is public.
    /// </summary>
    public List<ISchema> GetSectetManagementFields()
    {
        // The options use "key as value", so the stored value is the dictionary key string itself.
        // EncryptionAlgorithmList in StaticValues has one entry whose key and label are the same
        // text.
        var schemaEncryptionSetting = new SchemaSelectAttrMsgs(
                                property: $"SecretManagement.{nameof(SecretManagementSettings.DefaultAlgorithmId)}",
                                label: "Encryption Algorithm",
                                description: "Select the encryption algorithm used to protect secrets. This defines how the data is encrypted (symmetric) and how the encryption key is secured (asymmetric).",
                                options: $"key as value for (key,value) in $AutoField.values.EncryptionAlgorithmList",
                                attr: new AttributeRequired() { Required = true },
                                msgs: new MessageRequired() { Required = "Please select a default encryption algorithm" });

        // Stores one of the CertificateStoreList keys, "WindowsCertificateStore" or
        // "FileCertificateStore", while the dropdown shows the matching label. The field is
        // required and shows its own message when left empty.
        var schemaCertificateStoreList = new SchemaSelectAttrMsgs(
                        property: $"SecretManagement.{nameof(SecretManagementSettings.DefaultCertificateStoreId)}",
                        label: "Certificate Store Location",
                        description: "Choose where the app should store or look for certificates. On Windows, the certificate is saved under the Personal store of the service account running the app.",
                        options: $"key as value for (key,value) in $AutoField.values.CertificateStoreList",
                        attr: new AttributeRequired() { Required = true },
                        msgs: new MessageRequired() { Required = "Please select a default certificate store" });

        // The group's testId is the prefix plus "tabs-secretmanagement". Only one tab, Windows
        // Certificate Store, is added to it.
        var schemaWindowsCertificateStoreFields = new SchemaContainersWithTestId(ContainerType.tab, TestIdPrefix + "tabs-secretmanagement");

        schemaWindowsCertificateStoreFields.AddSchemaInContainer("tabWindowsCertificateStore", "<i class=\"fab fa-fw fa-windows\"></i> Windows Certificate Store", GetWindowsCertificateStoreFields());

        return [schemaEncryptionSetting, schemaCertificateStoreList, schemaWindowsCertificateStoreFields];
    }

    /// <summary>
    /// The Windows Certificate Store fields (tab inside Secret Management)
    /// </summary>
    private List<ISchema> GetWindowsCertificateStoreFields()
    {
        // The AutoGenerateCertificate checkbox drives the other four fields through
        // AttributeShowRequiredOnCheckbox. Subject passes true as the second argument, while
        // KeySize, validity and threshold pass false, so changing that flag moves a field to the
        // other group. KeySize uses "(key*1)" because the int keys of CertificateKeySizeList
        // become strings as JSON object keys; multiplying by 1 turns "2048" back into the number
        // 2048. The validity and threshold inputs use a bare MessageRequired().
        return
        [
            new SchemaCheckboxOverrideWithTestId(
                                property: "SecretManagement.AutoGenerateCertificate",
                                label: "Automatically Manage Certificate",
                                description: "When enabled, the app will generate and manage the certificate lifecycle automatically. No manual certificate creation or import is needed.",
                                testId: $"{TestIdPrefix}checkbox-windowscertificatestore-autogeneratecertificate"),
            new SchemaInputAttrMsgsWithTestId(
                property: "SecretManagement.CertificateProvider.WindowsCertificateStore.Subject",
                fieldType: FieldType.text,
                label: "Subject Name (CN)",
                description: "The subject name for the generated certificate. It should be unique to avoid conflicts. Must start with CN=",
                attr: new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", true),
                msgs: new MessageRequired() { Required = "Certificate subject is required" },
                testId: $"{TestIdPrefix}input-windowscertificatestore-subject"),
            new SchemaSelectAttrMsgs(
                property: "SecretManagement.CertificateProvider.WindowsCertificateStore.KeySize",
                label: "Key Size",
                description: "Select the size of the key used in certificate generation. Larger keys offer more security but may affect performance.",
                options: $"(key*1) as value for (key,value) in $AutoField.values.CertificateKeySizeList",
                attr: new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false),
                msgs: new MessageRequired() { Required = "Please select the certificate key size" }),
            new SchemaInputAttrMsgsWithTestId(
                property: "SecretManagement.CertificateProvider.WindowsCertificateStore.CertificateValidityDays",
                fieldType: FieldType.number,
                label: "Validity (Days)",
                description: "Number of days the generated certificate will be valid before expiration.",
                attr: new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false),
                msgs: new MessageRequired(),
                testId: $"{TestIdPrefix}input-windowscertificatestore-certificatevaliditydays"),
            new SchemaInputAttrMsgsWithTestId(
                property: "SecretManagement.CertificateProvider.WindowsCertificateStore.ExpirationThresholdDays",
                fieldType: FieldType.number,
                label: "Expiration Warning Threshold (Days)",
                description: "When the certificate is this many days from expiration, the app will consider it \"about to expire\" and may trigger automatic renewal (if enabled).",
                attr: new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false),
                msgs: new MessageRequired(),
                testId: $"{TestIdPrefix}input-windowscertificatestore-expirationthresholddays"),
        ];
    }

    /// <summary>
    /// Log API monitoring fields (tab inside Settings)
    /// </summary>
    private static List<ISchema> GetLogApiMonitoringFields()
    {
        // Two fields under Settings.Monitoring.AgentPerformance: a checkbox, and a duration in
        // seconds tied to that checkbox. AttrShowRequiredConditionalMaxMinOnCheckbox receives
        // SlowQueryWarningCheckbox with a maximum of int.MaxValue and a minimum of 1. Reusing the
        // constant keeps the checkbox path and the dependency on it identical.
        // LogApiMonitoringTabLabel reads the same flag for the tab header.
        return
        [
            new SchemaCheckboxOverrideWithTestId(
                        property: SlowQueryWarningCheckbox,
                        label: "Warn if slow queries exist",
                        description: "Check to alert if one or more queries based on the Log Views perform poorly. This option is enabled by default",
                        testId: $"{TestIdPrefix}settings-longrunningquerywarningenabled"),
            new SchemaInputAttrMsgsWithTestId(
                        property: "Settings.Monitoring.AgentPerformance.LongRunningQueryDurationWarning",
                        fieldType: FieldType.number,
                        label: "Longest allowed duration to yield the warning state (seconds)",
                        description: "Enter the maximum allowed time in seconds for a single query (min = 1, default = 60)",
                        attr: new AttrShowRequiredConditionalMaxMinOnCheckbox(SlowQueryWarningCheckbox, int.MaxValue, 1),
                        msgs: new MessageRequired() { Required = "Enter a minimum value for the longest allowed execution time to warn" },
                        testId: $"{TestIdPrefix}settings-longrunningquerydurationwarning"),
        ];
    }

    /// <summary>
    /// Basic tab fields drawn from several roots: "Environment" (from nameof),
    /// "Settings.Monitoring.IntervalInSeconds", "AllowedHosts",
    /// "Serilog.LogLevel.MinimumLevel.Override.Gallerel" and "UseLazyLoading". The global polling
    /// interval must be between 60 and int.MaxValue. The per-source interval field in each
    /// Scheduling tab quotes this value in its description.
    /// </summary>
    private static List<ISchema> GetGeneralFileds()
    {
        // The Log Level select writes exactly the path that DiagnosticLogLevelIcon watches. Its
        // options are the Serilog level names from StaticValues.LogLevels, so choosing Debug or
        // Verbose here makes the bug icon appear on the root Settings tab header, which shows from
        // any tab.
        return
        [
            new SchemaInputAttrMsgsWithTestId(
                property: $"{nameof(Gallerel.Libraries.SettingsProtection.SettingsRoot.Environment)}",
                fieldType: FieldType.text,
                label: "Environment",
                description: "Environment",
                attr: new AttributeRequired() { Required = true },
                msgs: new MessageRequired(),
                testId: $"{TestIdPrefix}settings-environment"),
            new SchemaInputAttrMsgs(
                        property: "Settings.Monitoring.IntervalInSeconds",
                        fieldType: FieldType.number,
                        label: "Global polling interval",
                        description: "Set the polling interval in seconds",
                        attr: new AttributeRequiredMaxMin() { Required = true, Max = int.MaxValue, Min = 60 },
                        msgs: new MessageRequired() { Required = "Polling interval is mandatory" }),
            new SchemaInputAttrMsgsWithTestId(
                        property: $"AllowedHosts",
                        fieldType: FieldType.text,
                        label: "Allowed Hosts",
                        description: "Specifies which host headers are accepted by the application. Use '*' to allow all hosts, or provide a semicolon-separated list of allowed hostnames (e.g., 'example.com;*.example.com'). This is a security feature to prevent host header attacks.",
                        attr: new AttributeRequired() { Required = true },
                        msgs: new MessageRequired(),
                        testId: $"{TestIdPrefix}settings-allowedhosts"),
            new SchemaSelectAttrMsgs(
                        property: "Serilog.LogLevel.MinimumLevel.Override.Gallerel",
                        label: "Log Level",
                        description: "Select the logging level for the agent",
                        options: $"key as value for (key,value) in $AutoField.values.LogLevels",
                        attr: new AttributeRequired() { Required = true },
                        msgs: new MessageRequired() { Required = "Please select a logging level" }),
            new SchemaCheckboxOverrideWithTestId(
                        property: "UseLazyLoading",
                        label: "Enable Lazy Loading",
                        description: "When checked, enables lazy loading and pagination for better performance with large configurations. Recommended for agents with many brokers or queues.",
                        testId: $"{TestIdPrefix}settings-uselazyloading"),
        ];
    }
    #endregion

    #region Private Classes

    /// <summary>
    /// Schema element that carries a column count and a list of child fields instead of a single
    /// property. It serializes with an empty property and description and a type that is always
    /// "multiple". TimeSpans uses it with six columns for the warning and error time spans.
    /// </summary>
    public class SchemaMultiple : Schema
    {
        /// <summary>
        /// Member names are lower-case because Newtonsoft writes them unchanged as JSON keys, so
        /// renaming them changes the keys in the output.
        /// </summary>
        public int columns { get; set; }
        public List<ISchema> fields { get; set; }

        public SchemaMultiple(int columns, List<ISchema> fields) : base()
        {
            this.columns = columns;
            this.fields = fields;
            // The constructor sets property and description to empty strings rather than leaving
            // them null. The overrides below give this class its own implementation of both
            // members.
            this.property = string.Empty;
            this.description = string.Empty;
        }

        public override string property { get; set; }
        public override string description { get; set; }

        /// <summary>
        /// The getter returns a constant and the setter discards whatever is assigned. This way
        /// neither the base Schema nor any caller can change the type that reaches the JSON.
        /// </summary>
        public override string type
        {
            get
            {
                return "multiple";
            }
            set
            {
            }
        }
    }

    // Schema elements that carry a data-testid attribute. The added field is optional with a null default.
    public class SchemaRepeatWithTestId : SchemaRepeat
    {
        public string? testId { get; set; }

        /// <summary>
        /// Passes every argument to SchemaRepeat unchanged and only records testId. testId defaults
        /// to null when the caller omits it.
        /// </summary>
        public SchemaRepeatWithTestId(string repeatProperty, string label, string description, List<ISchema> children, object defaultValue, string? testId = null) : base(repeatProperty, label, description, children, defaultValue)
        {
            this.testId = testId;
        }
    }

    /// <summary>
    /// Tab or accordion container with an extra testId. It is used for the root, settings and
    /// secret-management tab groups, each with TestIdPrefix plus a suffix. Omitting the id leaves
    /// testId null.
    /// </summary>
    public class SchemaContainersWithTestId : SchemaContainers
    {
        public string? testId { get; set; }

        public SchemaContainersWithTestId(ContainerType containerType, string? testId = null) : base(containerType)
        {
            this.testId = testId;
        }
    }

    /// <summary>
    /// Unlike the two classes above, testId has no default here and must be passed explicitly, even
    /// if as null. Used for Environment, AllowedHosts, the certificate inputs, the slow-query
    /// duration and the per-source polling interval.
    /// </summary>
    public class SchemaInputAttrMsgsWithTestId : SchemaInputAttrMsgs
    {
        public string? testId { get; set; }

        public SchemaInputAttrMsgsWithTestId(string property, FieldType fieldType, string label, string description, IAttribute attr, IMessage msgs, string? testId)
            : base(property, fieldType, label, description, attr, msgs)
        {
            this.testId = testId;
        }
    }

    /// <summary>
    /// Accordion whose visibility follows a select. The constructor builds an AttributeShowOnSelect
    /// from the select property and value, and the attr property carries it into the JSON. The
    /// partial-interval day accordions use this class. SchemaAcordionAttributeShowOnSelect inside
    /// RemoteConfigJsonHelper has the same body and serves the schedule day accordions.
    /// </summary>
    public class SchemaAccordionAttrIfOnSelect : SchemaAcordion
    {
        public SchemaAccordionAttrIfOnSelect(string property, string name, string select, string selectValue) : base(property, name)
        {
            this.attr = new AttributeShowOnSelect(
                select,
                selectValue);
        }

        public IAttribute attr { get; set; }
    }

    /// <summary>
    /// Required attribute with a free-form ng-show expression. The constructor always sets Required
    /// to true and emits showOn verbatim. For example, TimeSpans passes "$index&gt;0" so the time
    /// spans are hidden on the first matching event.
    /// </summary>
    public class AttrShowRequiredOnIndex : AttributeRequired
    {
        public AttrShowRequiredOnIndex(string showOn)
        {
            this.ngShow = showOn;
            this.Required = true;
        }

        public string ngShow { get; set; }
    }

    /// <summary>
    /// Attribute that always serializes ngDisabled as true. It has no parameters, so a field using
    /// it cannot be toggled by an expression.
    /// </summary>
    public class AttributeDisabled : IAttribute
    {
        public AttributeDisabled()
        {
            this.ngDisabled = true;
        }

        public bool ngDisabled { get; set; }
    }

    /// <summary>
    /// Show-and-require attribute for a select. Each constructor compares $data.&lt;select&gt; with
    /// one, two or three values joined by "||" and copies the result to ngRequired, so the field is
    /// required exactly when it is shown. Values are inserted without quotes: ("Type", "1", "2")
    /// gives "$data.Type == 1 || $data.Type == 2", which compares with the numbers that "(key*1)"
    /// selects store.
    /// </summary>
    public class AttributeIfOnSelect : IAttribute
    {
        public AttributeIfOnSelect(string select, string selectValue)
        {
            // Uses concatenation but produces the same shape as the interpolated overloads. For
            // example, ("AuthenticationType", "1") yields "$data.AuthenticationType == 1".
            this.ngShow = $"$data." + select + " == " + selectValue;
            this.ngRequired = this.ngShow;
        }

        public AttributeIfOnSelect(string select, string selectValue, string selectValue2)
        {
            this.ngShow = $"$data.{select} == {selectValue} || $data.{select} == {selectValue2}";
            this.ngRequired = this.ngShow;
        }

        public AttributeIfOnSelect(string select, string selectValue, string selectValue2, string selectValue3)
        {
            this.ngShow = $"$data.{select} == {selectValue} || $data.{select} == {selectValue2} || $data.{select} == {selectValue3}";
            this.ngRequired = this.ngShow;
        }

        /// <summary>
        /// Both properties serialize under these exact names and always hold the same expression
        /// string.
        /// </summary>
        public string ngShow { get; set; }
        public string ngRequired { get; set; }
    }

    /// <summary>
    /// Builds the Non-Event and ACK/NAK repeatables and all their nested tabs. Paths inside a
    /// repeat are relative to the current row. Labels and show rules that must reach outside the
    /// row use absolute $AutoField.this paths, combined with $index, $parent.$index or the
    /// ViewIndex fallback. The view, partial-interval and monthly-interval repeats each start with
    /// the hidden ConfigurationIdField.
    /// </summary>
    public static class RemoteConfigJsonHelper
    {
        /// <summary>
        /// Chooses the view's row index from the grandparent scope when that scope has one, and
        /// otherwise from the parent scope. This lets one expression serve rows nested at two
        /// depths. DaysLabel embeds it in an array subscript, and MatchingEvent and
        /// EndPointMatchingEnabled spell out the same expression inline.
        /// </summary>
        private const string ViewIndex = "($parent.$parent.$index != null ? $parent.$parent.$index : $parent.$index)";

        /// <summary>
        /// Absolute path to the current matching event. The view row is chosen with the ViewIndex
        /// fallback and the event row with $index. MessageTypesLabel and MatchingEventAccordionName
        /// append ".MessageTypes" or ".EndPointId" to it.
        /// </summary>
        private const string MatchingEvent = "$AutoField.this.Settings.Monitoring.AckNackViews[($parent.$parent.$index != null ? $parent.$parent.$index : $parent.$index)].MatchingEvents[$index]";

        /// <summary>
        /// Absolute path to the owning ACK/NAK view's EndPointMatching flag. It serves as the
        /// ng-show and ng-required expression on EndPointIdField and as a condition in the
        /// matching-event accordion title.
        /// </summary>
        private const string EndPointMatchingEnabled = "$AutoField.this.Settings.Monitoring.AckNackViews[($parent.$parent.$index != null ? $parent.$parent.$index : $parent.$index)].EndPointMatching";

        // Hidden configuration identifier included at the top of every repeatable schema, used internally
        // to track which configuration entry produced which Resource.
        private static SchemaGuid ConfigurationIdField() =>
            new(
                property: nameof(NonEventView.ConfigurationId),
                label: "Configuration ID",
                description: "Unique identifier for this configuration entry. Used internally to track which configuration produced which Resource.",
                placeholder: string.Empty,
                hidden: true,
                attr: new AttributeRequired() { Required = false },
                msgs: new MessageRequired());

        /// <summary>
        /// "Days: Monday, Tuesday, ..." summary for a repeatable Days of Week flags row. Works for both the
        /// whole-time-span (SchedulingIntervals) and the partial-interval (TimeConfiguration.Intervals)
        /// repeatables, which live on different containers.
        /// </summary>
        private static string DaysLabel(string viewsProperty, string rowsProperty)
        {
            // Absolute path to the current row's DaysOfWeek flags. For example,
            // ("Settings.Monitoring.NonEventViews", "TimeConfiguration.Intervals") reads
            // $AutoField.this.Settings.Monitoring.NonEventViews[<ViewIndex>].TimeConfiguration.Intervals[$index].DaysOfWeek.
            var daysOfWeek = $"$AutoField.this.{viewsProperty}[{ViewIndex}].{rowsProperty}[$index].DaysOfWeek";
            // nameof yields DaysOfWeek's member names, so the expressions match its properties.
            // The order here is Monday to Sunday whatever the culture, unlike
            // StaticValues.DayOfWeek.
            var days = new[] { nameof(DaysOfWeek.Monday), nameof(DaysOfWeek.Tuesday), nameof(DaysOfWeek.Wednesday), nameof(DaysOfWeek.Thursday), nameof(DaysOfWeek.Friday), nameof(DaysOfWeek.Saturday), nameof(DaysOfWeek.Sunday) };
            // Each day becomes a ternary that yields the day name when its flag is truthy and an
            // empty string otherwise. Every day except the last (index 6, Sunday) has ", "
            // appended to its name, for example "(<path>.Monday?'Monday, ':'')".
            var abbreviated = days.Select((day, index) => $"({daysOfWeek}.{day}?'{day}{(index < days.Length - 1 ? ", " : string.Empty)}':'')");
            // Joins the seven ternaries with " + " into one Angular interpolation. In the
            // interpolated string, "{{{{{" emits "{{" and opens the hole, and "}}}}}" closes the
            // hole and emits "}}". With only Monday and Sunday checked, the label renders "Days:
            // Monday, Sunday".
            return $"Days: {{{{{string.Join(" + ", abbreviated)}}}}}";
        }

        /// <summary>
        /// Returns the top-level Non-Event repeatable bound to Settings.Monitoring.NonEventViews.
        /// RepeatNonEventViewsSchema supplies the row children, and a fully initialised
        /// NonEventView is handed over as the default value.
        /// </summary>
        internal static ISchema GetNonEventViews()
        {
            // The default uses empty strings and empty lists rather than nulls, with Enabled true,
            // ServiceAccount authentication and -1 for every Min and Max. According to the field
            // descriptions, Max -1 disables evaluation and Min needs 1 or more to enable it, so by
            // those descriptions neither the warning nor the error threshold is active here.
            var nonEventView = new NonEventView()
            {
                ConfigurationId = Guid.Empty,
                Enabled = true,
                Name = string.Empty,
                Description = string.Empty,
                Impersonation = new Impersonation()
                {
                    Enabled = false,
                    DomainUser = string.Empty,
                    Password = string.Empty
                },
                OAuthSettings = new Models.Settings.OAuthSettings()
                {
                    TokenUrl = string.Empty,
                    ClientId = string.Empty,
                    ClientSecret = string.Empty,
                    Scope = string.Empty
                },
                AuthenticationType = AuthenticationType.ServiceAccount,
                URI = string.Empty,
                TimeConfiguration = new NonEventTimeConfiguration
                {
                    Warning = new MinMax()
                    {
                        Min = -1,
                        Max = -1,
                        LogText = string.Empty
                    },
                    Error = new MinMax()
                    {
                        Min = -1,
                        Max = -1,
                        LogText = string.Empty
                    },
                    IgnoreDates = [],
                    Intervals = []
                }
            };

            // These three are assigned after the initializer instead of inside it. The default
            // therefore carries an empty string for the Basic tab's search time span and empty
            // lists for the Monthly and Scheduling repeats.
            nonEventView.TimeConfiguration.TimeSpan = string.Empty;
            nonEventView.MonthlyIntervals = [];
            nonEventView.SchedulingIntervals = [];

            return new SchemaRepeat(
                "Settings.Monitoring.NonEventViews", //Repeat the settings in Settings.Monitoring.NonEventViews
                "Non-Event configurations",
                "Evaluate the count from the number of logged events. Use one custom-defined Log View per Non-Event configuration",
                RepeatNonEventViewsSchema(),
                nonEventView);
        }

        /// <summary>
        /// Schema collection for the Non-Event repeater
        /// Created for easier testing service
        /// </summary>
        private static List<ISchema> RepeatNonEventViewsSchema()
        {
            // containerRoot is the per-view tab group and accordionNonEventsView wraps it. Each
            // view row therefore appears as one accordion panel, titled with its name, that holds
            // every tab appended below.
            var containerRoot = new SchemaContainers(ContainerType.tab);
            var accordionNonEventsView = new SchemaContainers(ContainerType.accordion);

            // The Basic tab comes first and contains the Enabled flag, name, description, Log View
            // URI and search time span.
            containerRoot.AddSchemaInContainer("NonEventsBasicConfigTab",
                "<span><i class=\"far fa-fw fa-gear\" title=\"Basic settings\"></i></span> Basic",
                GetNonEventsBasicSettingsTab());

            // In the Full Interval header, the ban icon shows while the row's
            // FullIntervalEvaluationEnabled is falsy. Tab headers at this level address the view
            // row with a plain $index.
            containerRoot.AddSchemaInContainer("NonEventsFullIntervalTab",
                "<span ng-show=\"!$AutoField.this.Settings.Monitoring.NonEventViews[$index].FullIntervalEvaluationEnabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span><span><i class=\"far fa-fw fa-arrows-left-right\" title=\"Full interval\"></i></span> Full Interval",
                GetNonEventsFullIntervalTab());

            // Partial intervals repeat under TimeConfiguration.Intervals, relative to the view
            // row. The default row runs from Monday 00:00:00 to Monday 23:59:59, with thresholds
            // of -1 and an empty DaysOfWeek. Type is not set in the initializer, so it keeps
            // PartialInterval's own default.
            var schemaPartialIntervals = new SchemaRepeat(
                propertyRepeatInTs: "TimeConfiguration.Intervals",
                labelRenderUi: "Partial interval configurations",
                description: "List of partial interval configurations using a sub-set of the data included in the whole time-span (Basic tab).",
                children: RepeatPartialIntervalsSchema(),
                defaultValue: new PartialInterval
                {
                    ConfigurationId = Guid.Empty,
                    Warning = new MinMax()
                    {
                        Min = -1,
                        Max = -1,
                        LogText = string.Empty
                    },
                    Error = new MinMax()
                    {
                        Min = -1,
                        Max = -1,
                        LogText = string.Empty
                    },
                    Start = new DayTime()
                    {
                        DayOfWeek = DayOfWeek.Monday,
                        Time = "00:00:00"
                    },
                    End = new DayTime()
                    {
                        DayOfWeek = DayOfWeek.Monday,
                        Time = "23:59:59"
                    },
                    DaysOfWeek = new DaysOfWeek()
                });

            // The header shows the number of partial intervals in this view; for example, three
            // rows give "Partial Intervals (3)".
            containerRoot.AddSchemaInContainer("tabPartialIntervals",
                $"<span><i class=\"far fa-fw fa-sliders-v\" title=\"Partial interval configurations\"></i></span> Partial Intervals ({{{{$AutoField.this.Settings.Monitoring.NonEventViews[$index].TimeConfiguration.Intervals.length}}}})",
                schemaPartialIntervals);

            // Monthly intervals repeat under MonthlyIntervals with an enabled default that runs
            // from day 10 to day 25 and has thresholds of -1.
            var schemaMonthlyIntervals = new SchemaRepeat(
                propertyRepeatInTs: "MonthlyIntervals",
                labelRenderUi: "Monthly interval configurations",
                description: "List of monthly interval configurations using a sub-set of the data included in the whole time-span (Basic tab).",
                children: RepeatMonthlyIntervalsSchema(),
                defaultValue: new MonthlyInterval
                {
                    ConfigurationId = Guid.Empty,
                    Enabled = true,
                    Warning = new MinMax()
                    {
                        Min = -1,
                        Max = -1,
                        LogText = string.Empty
                    },
                    Error = new MinMax()
                    {
                        Min = -1,
                        Max = -1,
                        LogText = string.Empty
                    },
                    StartDay = 10,
                    EndDay = 25
                });

            containerRoot.AddSchemaInContainer("tabMonthlyIntervals",
                $"<span><i class=\"far fa-fw fa-calendar\" title=\"Monthly Intervals\"></i></span> Monthly Intervals ({{{{$AutoField.this.Settings.Monitoring.NonEventViews[$index].MonthlyIntervals.length}}}})",
                schemaMonthlyIntervals);

            // For Non-Event views, ignore dates live under TimeConfiguration.IgnoreDates, while
            // ACK/NAK views keep them directly on the view as IgnoreDates. Both use
            // RepeatIgnoreDatesSchema. The default "YYYY-12-24" uses the YYYY token that the field
            // description explains.
            var schemaIgnoreDates = new SchemaRepeat(
                propertyRepeatInTs: "TimeConfiguration.IgnoreDates",
                labelRenderUi: "Ignore dates",
                description: "Configuration of dates to exclude from monitoring. NOTE: Does not apply to Monthly Intervals",
                children: RepeatIgnoreDatesSchema(),
                defaultValue: new IgnoreDate()
                {
                    Date = "YYYY-12-24"
                });

            containerRoot.AddSchemaInContainer("tabNonEventsIgnoreDates",
                $"<span><i class=\"far fa-fw fa-eye-slash\" title=\"Ignore dates\"></i></span> Ignore dates ({{{{$AutoField.this.Settings.Monitoring.NonEventViews[$index].TimeConfiguration.IgnoreDates.length}}}})",
                schemaIgnoreDates);

            // Scheduling tab
            AddSchedulingTab(containerRoot, "Settings.Monitoring.NonEventViews", "nonevent-view");

            // The header suffix compares the stored AuthenticationType with the literals 2 and 1,
            // showing "(OAuth)" and "(*)" respectively and nothing for any other value. These
            // literals are not derived from the enum, so they must be kept in step with its
            // integer values by hand. The ACK/NAK header repeats the same expression.
            containerRoot.AddSchemaInContainer("tabNonEventsAuthentication",
                "<span><i class=\"far fa-fw fa-user-secret\" title=\"Authentication settings\"></i></span> Authentication {{$AutoField.this.Settings.Monitoring.NonEventViews[$index].AuthenticationType==2?'(OAuth)':($AutoField.this.Settings.Monitoring.NonEventViews[$index].AuthenticationType==1?'(*)':'')}}",
                GetAuthentication());

            // The accordion title shows a red ban icon while the view's Enabled is falsy, followed
            // by "Non-Event: " and the view's Name.
            accordionNonEventsView.AddSchemaInContainer("accordionNonEventsView",
                "<span ng-show=\"!$AutoField.this.Settings.Monitoring.NonEventViews[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Non-Event: {{$AutoField.this.Settings.Monitoring.NonEventViews[$index].Name}}",
                containerRoot);

            return
                [
                    // Do not show ConfigurationId to user; hidden field
                    ConfigurationIdField(),
                    accordionNonEventsView
                ];
        }

        /// <summary>
        /// Shared by both view types: one select and six inputs. Each input is shown and required
        /// only for its authentication type through AttributeIfOnSelect, which compares with the
        /// enum cast to int, for example $"{(int)AuthenticationType.WindowsImpersonation}". Scope
        /// instead uses AttributeShowOnSelect with an empty required message, matching the
        /// "Optional" note in its description.
        /// </summary>
        private static List<ISchema> GetAuthentication()
        {
            // The select stores "(key*1)": the int keys of StaticValues.AuthenticationType become
            // strings as JSON object keys. Multiplying by 1 turns them back into numbers, so the
            // stored value equals the unquoted numbers in the AttributeIfOnSelect expressions.
            return
            [
                new SchemaSelect(
                    property: $"{nameof(NonEventView.AuthenticationType)}",
                    label: "Authentication Method",
                    description: "Select the authentication method to use for API requests",
                    options: "(key*1) as value for (key,value) in $AutoField.values.AuthenticationType"),
                new SchemaInputAttrMsgs(
                    property: $"{nameof(NonEventView.Impersonation)}.{nameof(Impersonation.DomainUser)}",
                    fieldType: FieldType.text,
                    label: "Domain User",
                    description: "Format DOMAIN\\User",
                    attr: new AttributeIfOnSelect(nameof(NonEventView.AuthenticationType), $"{(int)AuthenticationType.WindowsImpersonation}"),
                    new MessageRequired { Required = "Domain User is required" }),
                new SchemaInputAttrMsgs(
                    property: $"{nameof(NonEventView.Impersonation)}.{nameof(Impersonation.Password)}",
                    fieldType: FieldType.password,
                    label: "Password",
                    description: "Enter the password for the account",
                    attr: new AttributeIfOnSelect(nameof(NonEventView.AuthenticationType), $"{(int)AuthenticationType.WindowsImpersonation}"),
                    new MessageRequired { Required = "Password is required" }),
                new SchemaInputAttrMsgs(
                    property: $"{nameof(NonEventView.OAuthSettings)}.{nameof(OAuthSettings.TokenUrl)}",
                    fieldType: FieldType.text,
                    label: "Token URL",
                    description: "The OAuth 2.0 token endpoint URL (e.g. https://login.microsoftonline.com/{tenant}/oauth2/v2.0/token)",
                    attr: new AttributeIfOnSelect(nameof(NonEventView.AuthenticationType), $"{(int)AuthenticationType.OAuth2ClientCredentials}"),
                    new MessageRequired { Required = "Token URL is required" }),
                new SchemaInputAttrMsgs(
                    property: $"{nameof(NonEventView.OAuthSettings)}.{nameof(OAuthSettings.ClientId)}",
                    fieldType: FieldType.text,
                    label: "Client ID",
                    description: "The application/client ID registered with the identity provider",
                    attr: new AttributeIfOnSelect(nameof(NonEventView.AuthenticationType), $"{(int)AuthenticationType.OAuth2ClientCredentials}"),
                    new MessageRequired { Required = "Client ID is required" }),
                new SchemaInputAttrMsgs(
                    property: $"{nameof(NonEventView.OAuthSettings)}.{nameof(OAuthSettings.ClientSecret)}",
                    fieldType: FieldType.password,
                    label: "Client Secret",
                    description: "The client secret for the registered application",
                    attr: new AttributeIfOnSelect(nameof(NonEventView.AuthenticationType), $"{(int)AuthenticationType.OAuth2ClientCredentials}"),
                    new MessageRequired { Required = "Client Secret is required" }),
                new SchemaInputAttrMsgs(
                    property: $"{nameof(NonEventView.OAuthSettings)}.{nameof(OAuthSettings.Scope)}",
                    fieldType: FieldType.text,
                    label: "Scope",
                    description: "Optional. The OAuth scope to request (e.g. api://your-app/.default)",
                    attr: new AttributeShowOnSelect(nameof(NonEventView.AuthenticationType), $"{(int)AuthenticationType.OAuth2ClientCredentials}"),
                    new MessageRequired { Required = "" })
            ];
        }

        /// <summary>
        /// Basic tab of a Non-Event view: Enabled, Name (required) and Description (optional). URI
        /// and the search time span are tied to the row's "Enabled" checkbox through
        /// AttrShowRequiredOnCheckbox. The time span is text in days.hours:minutes:seconds form,
        /// for example 7.12:30:59.
        /// </summary>
        private static List<ISchema> GetNonEventsBasicSettingsTab()
        {
            return
            [
                new SchemaInput(
                    property: $"{nameof(NonEventView.Enabled)}",
                    fieldType: FieldType.checkbox,
                    label: "Enabled",
                    description: "Check to enable monitoring for this Non-Event configuration"),
                new SchemaInputAttrMsgs(
                    property: $"{nameof(NonEventView.Name)}",
                    fieldType: FieldType.text,
                    label: "Name",
                    description: "Enter a user-friendly display name for this Non-Event configuration",
                    attr: new AttributeRequired() { Required = true },
                    new MessageRequired { Required = "Name is required" }),
                new SchemaInputAttrMsgs(
                    property: $"{nameof(NonEventView.Description)}",
                    fieldType: FieldType.textarea,
                    label: "Description",
                    description: "Describe this Non-Event configuration",
                    attr: new AttributeRequired() { Required = false },
                    msgs: new MessageRequired() { Required = string.Empty }),
                new SchemaInputAttrMsgs(
                    property: $"{nameof(NonEventView.URI)}",
                    fieldType: FieldType.text,
                    label: "Log View API URI",
                    description: "Paste the URI from the 'Copy API URI' dialog in the Log View to select which 'Log View' to use",
                    attr: new AttrShowRequiredOnCheckbox("Enabled"),
                    new MessageRequired { Required = "URI is required" }),
                new SchemaInputAttrMsgs(
                    property: $"{nameof(NonEventView.TimeConfiguration)}.{nameof(NonEventTimeConfiguration.TimeSpan)}",
                    fieldType: FieldType.text,
                    label: "Search time span",
                    description: "Defines the data window for all monitoring evaluations. This determines how far back in time to query for logged events. All 'Full interval' and 'Partial interval' configurations must be WITHIN this timeframe, as the search query only returns data from this time range. Use format days.hours:minutes:seconds (e.g. 7.12:30:59)",
                    attr: new AttrShowRequiredOnCheckbox("Enabled"),
                    new MessageRequired { Required = "Time span is required" })
            ];
        }

        /// <summary>
        /// Full Interval tab. The FullIntervalEvaluationEnabled checkbox gates every threshold
        /// field: warning and error Min and Max use the show-and-require attribute, while the two
        /// log texts use only AttributeShowOnCheckbox. ClearDate is plain text with no attribute.
        /// </summary>
        private static List<ISchema> GetNonEventsFullIntervalTab()
        {
            return
            [
                new SchemaInput(
                    property: nameof(NonEventView.FullIntervalEvaluationEnabled),
                    fieldType: FieldType.checkbox,
                    label: "Enabled",
                    description: "Check to enable monitoring of the 'Full Interval' configuration"),
                new SchemaInput(
                    property: nameof(NonEventView.ClearDate),
                    fieldType: FieldType.text,
                    label: "Clear Date",
                    description: "Set to disable monitoring for events older than the clear date. Update this field using a 'Clear the alert' Remote Action."),
                new SchemaInputAttrMsgs(
                    property: $"{nameof(NonEventView.TimeConfiguration)}.{nameof(NonEventTimeConfiguration.Warning)}.{nameof(MinMax.Min)}",
                    fieldType: FieldType.number,
                    label: "Min (Warning)",
                    description: "Set the minimum number of expected events. Enter a value >= 1 to enable warning evaluation",
                    attr: new AttrShowRequiredOnCheckbox(nameof(NonEventView.FullIntervalEvaluationEnabled)),
                    new MessageRequired { Required = "Enter a value for the minimum number of events warning threshold" }),
                new SchemaInputAttrMsgs(
                    property: $"{nameof(NonEventView.TimeConfiguration)}.{nameof(NonEventTimeConfiguration.Warning)}.{nameof(MinMax.Max)}",
                    fieldType: FieldType.number,
                    label: "Max (Warning)",
                    description: "Set the maximum number of expected events. Enter -1 to disable warning evaluation",
                    attr: new AttrShowRequiredOnCheckbox(nameof(NonEventView.FullIntervalEvaluationEnabled)),
                    new MessageRequired { Required = "Enter a value for the maximum number of events warning threshold" }),
                new SchemaInputAttrMsgs(
                    property: $"{nameof(NonEventView.TimeConfiguration)}.{nameof(NonEventTimeConfiguration.Warning)}.{nameof(MinMax.LogText)}",
                    fieldType: FieldType.text,
                    label: "Log Text (Warning)",
                    description: "Override the default Log Text with your own text",
                    attr: new AttributeShowOnCheckbox(nameof(NonEventView.FullIntervalEvaluationEnabled)),
                    new MessageRequired { Required = "Enter warning log text" }),
                new SchemaInputAttrMsgs(
                    property: $"{nameof(NonEventView.TimeConfiguration)}.{nameof(NonEventTimeConfiguration.Error)}.{nameof(MinMax.Min)}",
                    fieldType: FieldType.number,
                    label: "Min (Error)",
                    description: "Set the minimum number of expected events. Enter a value >= 1 to enable error evaluation",
                    attr: new AttrShowRequiredOnCheckbox(nameof(NonEventView.FullIntervalEvaluationEnabled)),
                    new MessageRequired { Required = "Enter a value for the minimum number of events error threshold" }),
                new SchemaInputAttrMsgs(
                    property: $"{nameof(NonEventView.TimeConfiguration)}.{nameof(NonEventTimeConfiguration.Error)}.{nameof(MinMax.Max)}",
                    fieldType: FieldType.number,
                    label: "Max (Error)",
                    description: "Set the maximum number of expected events. Enter -1 to disable error evaluation",
                    attr: new AttrShowRequiredOnCheckbox(nameof(NonEventView.FullIntervalEvaluationEnabled)),
                    new MessageRequired { Required = "Enter a value for the maximum number of events error threshold" }),
                new SchemaInputAttrMsgs(
                    property: $"{nameof(NonEventView.TimeConfiguration)}.{nameof(NonEventTimeConfiguration.Error)}.{nameof(MinMax.LogText)}",
                    fieldType: FieldType.text,
                    label: "Log Text (Error)",
                    description: "Override the default Log Text with your own text",
                    attr: new AttributeShowOnCheckbox(nameof(NonEventView.FullIntervalEvaluationEnabled)),
                    new MessageRequired { Required = "Enter error log text" })
            ];
        }

        #region Partial intervals

        /// <summary>
        /// Interval tab of a partial interval; the visible fields depend on the selected Type.
        /// FloatingTimeSpan appears for the two sliding-window types, and a day-of-week accordion
        /// appears for each of the two multiple-days types. The start and end day selects appear
        /// for Default and SlidingWindow. The start and end times have no show rule and are not
        /// required.
        /// </summary>
        private static List<ISchema> GetNonEventsDaysPartialSettingsTab()
        {
            // The Type select stores "(key*1)" so the row holds a number that matches the unquoted
            // values in the AttributeIfOnSelect expressions.
            List<ISchema> schema =
            [
                new SchemaSelect(
                    property: nameof(PartialInterval.Type),
                    label: "Partial interval type",
                    description: "Choose the type of evaluation for this partial interval",
                    options: "(key*1) as value for (key,value) in $AutoField.values.PartialIntervalType"),
                new SchemaInputAttrMsgs(
                    property: nameof(PartialInterval.FloatingTimeSpan),
                    fieldType: FieldType.text,
                    label: "Sliding Window Time Span",
                    description: "Determines how far back in time to perform the evaluation (The 'Window'). Format (days.hours:minutes:seconds, e.g 7.12:30:59)",
                    attr: new AttributeIfOnSelect(nameof(PartialInterval.Type), $"{(int)PartialIntervalType.SlidingWindow}", $"{(int)PartialIntervalType.SlidingWindowMultipleDays}"),
                    new MessageRequired { Required = "Sliding Window Time Span is required" })
            ];

            // Called once per multiple-days type, so each type gets its own accordion of seven
            // checkboxes, shown only while Type equals that value. Both accordions bind the same
            // DaysOfWeek flags of the row. With Type SlidingWindowMultipleDays, the first
            // accordion and FloatingTimeSpan are visible together.
            AddMultipleDaysSchemaForIntervalType(ref schema, PartialIntervalType.SlidingWindowMultipleDays);
            AddMultipleDaysSchemaForIntervalType(ref schema, PartialIntervalType.MultipleDays);

            // The start day select is shown and required for Type Default or SlidingWindow. Its
            // options come from StaticValues.DayOfWeek: it stores item.value, the System.DayOfWeek
            // integer, and shows item.label.
            schema.Add(new SchemaSelect(
                property: $"{nameof(PartialInterval.Start)}.{nameof(PartialInterval.Start.DayOfWeek)}",
                label: "Start day",
                description: "Select the start day for the interval",
                options: "item.value as item.label for item in $AutoField.values.DayOfWeek")
            {
                attr = new AttributeIfOnSelect(nameof(PartialInterval.Type), $"{(int)PartialIntervalType.Default}", $"{(int)PartialIntervalType.SlidingWindow}")
            });
            schema.Add(new SchemaInputAttrMsgs(
                property: $"{nameof(PartialInterval.Start)}.{nameof(PartialInterval.Start.Time)}",
                fieldType: FieldType.text,
                label: "Start time (Agent local time)",
                description: "Time of day in the agent server's local timezone. Format (hours:minutes:seconds, e.g 10:10:00)",
                attr: new AttributeRequired() { Required = false },
                new MessageRequired { Required = "" }));

            // nameof(PartialInterval.Start.DayOfWeek) evaluates to just "DayOfWeek", so prefixing
            // End gives "End.DayOfWeek", which is the end day's own property.
            schema.Add(new SchemaSelect(
                property: $"{nameof(PartialInterval.End)}.{nameof(PartialInterval.Start.DayOfWeek)}",
                label: "End day",
                description: "Select the end day for the interval",
                options: "item.value as item.label for item in $AutoField.values.DayOfWeek")
            {
                attr = new AttributeIfOnSelect(nameof(PartialInterval.Type), $"{(int)PartialIntervalType.Default}", $"{(int)PartialIntervalType.SlidingWindow}")
            });
            // By the same nameof effect, this path is "End.Time".
            schema.Add(new SchemaInputAttrMsgs(
                property: $"{nameof(PartialInterval.End)}.{nameof(PartialInterval.Start.Time)}",
                fieldType: FieldType.text,
                label: "End time (Agent local time)",
                description: "Time of day in the agent server's local timezone. Format (hours:minutes:seconds, e.g 13:37:42)",
                attr: new AttributeRequired() { Required = false },
                new MessageRequired { Required = "" }));

            return schema;
        }

        /// <summary>
        /// Appends one accordion container with seven day checkboxes for the given partial-interval
        /// type. Each checkbox, and the accordion itself, is shown only while the row's Type equals
        /// (int)type written as a string. The accordion title is the live "Days: ..." summary that
        /// DaysLabel builds for Non-Event partial-interval rows.
        /// </summary>
        private static void AddMultipleDaysSchemaForIntervalType(ref List<ISchema> schema, PartialIntervalType type)
        {
            var selectValue = $"{(int)type}";

            var containerAccordionDaysOfWeek = new SchemaContainers(ContainerType.accordion);

            List<ISchema> schemaDaysOfWeek =
            [
                new SchemaInputAttrMsgs(
                    property: $"{nameof(PartialInterval.DaysOfWeek)}.{nameof(DaysOfWeek.Monday)}",
                    fieldType: FieldType.checkbox,
                    label: nameof(DaysOfWeek.Monday),
                    description: $"When checked; Evaluation is performed on {nameof(DaysOfWeek.Monday)}s",
                    attr: new AttributeShowOnSelect(nameof(PartialInterval.Type), selectValue),
                    new MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs(
                    property: $"{nameof(PartialInterval.DaysOfWeek)}.{nameof(DaysOfWeek.Tuesday)}",
                    fieldType: FieldType.checkbox,
                    label: nameof(DaysOfWeek.Tuesday),
                    description: $"When checked; Evaluation is performed on {nameof(DaysOfWeek.Tuesday)}s",
                    attr: new AttributeShowOnSelect(nameof(PartialInterval.Type), selectValue),
                    new MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs(
                    property: $"{nameof(PartialInterval.DaysOfWeek)}.{nameof(DaysOfWeek.Wednesday)}",
                    fieldType: FieldType.checkbox,
                    label: nameof(DaysOfWeek.Wednesday),
                    description: $"When checked; Evaluation is performed on {nameof(DaysOfWeek.Wednesday)}s",
                    attr: new AttributeShowOnSelect(nameof(PartialInterval.Type), selectValue),
                    new MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs(
                    property: $"{nameof(PartialInterval.DaysOfWeek)}.{nameof(DaysOfWeek.Thursday)}",
                    fieldType: FieldType.checkbox,
                    label: nameof(DaysOfWeek.Thursday),
                    description: $"When checked; Evaluation is performed on {nameof(DaysOfWeek.Thursday)}s",
                    attr: new AttributeShowOnSelect(nameof(PartialInterval.Type), selectValue),
                    new MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs(
                    property: $"{nameof(PartialInterval.DaysOfWeek)}.{nameof(DaysOfWeek.Friday)}",
                    fieldType: FieldType.checkbox,
                    label: nameof(DaysOfWeek.Friday),
                    description: $"When checked; Evaluation is performed on {nameof(DaysOfWeek.Friday)}s",
                    attr: new AttributeShowOnSelect(nameof(PartialInterval.Type), selectValue),
                    new MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs(
                    property: $"{nameof(PartialInterval.DaysOfWeek)}.{nameof(DaysOfWeek.Saturday)}",
                    fieldType: FieldType.checkbox,
                    label: nameof(DaysOfWeek.Saturday),
                    description: $"When checked; Evaluation is performed on {nameof(DaysOfWeek.Saturday)}s",
                    attr: new AttributeShowOnSelect(nameof(PartialInterval.Type), selectValue),
                    new MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs(
                    property: $"{nameof(PartialInterval.DaysOfWeek)}.{nameof(DaysOfWeek.Sunday)}",
                    fieldType: FieldType.checkbox,
                    label: nameof(DaysOfWeek.Sunday),
                    description: $"When checked; Evaluation is performed on {nameof(DaysOfWeek.Sunday)}s",
                    attr: new AttributeShowOnSelect(nameof(PartialInterval.Type), selectValue),
                    new MessageRequired { Required = "" })
            ];

            // Add expanded tab with Days in the Pos schema
            var accordionDays = new SchemaAccordionAttrIfOnSelect(
                                property: $"accordionDaysOfWeek_{Guid.NewGuid()}",
                                name: DaysLabel("Settings.Monitoring.NonEventViews", "TimeConfiguration.Intervals"),
                                select: nameof(PartialInterval.Type),
                                selectValue: selectValue);
            // The accordion's property key includes a new Guid on every call. This gives the two
            // accordions that GetNonEventsDaysPartialSettingsTab adds distinct keys, and as a
            // consequence the keys differ between GetSchema calls.
            accordionDays.schema.AddRange(schemaDaysOfWeek);
            // The accordion goes into its own accordion-type SchemaContainers, and that outer
            // container, not the accordion, is what joins the field list.
            containerAccordionDaysOfWeek.containers.Add(accordionDays);

            schema.Add(containerAccordionDaysOfWeek);
        }

        /// <summary>
        /// Variant for the whole-time-span repeatables (SchedulingIntervals), which carry the intervals list
        /// in its own container. Builds the same "Days: ..."-summarised accordion as the partial-interval
        /// version, but with the repeatable-row prefix swapped out.
        /// </summary>
        private static void AddMultipleDaysSchemaForIntervalType(ref List<ISchema> schema, ScheduleType type, string propertyName)
        {
            // In the schedule variant, selectValue is the ScheduleType as an integer string,
            // compared against the schedule row's Type.
            var selectValue = $"{(int)type}";
            var container = new SchemaContainers(ContainerType.accordion);

            // These are plain SchemaCheckbox items without a per-field show rule, unlike the
            // partial-interval version. Their visibility comes only from the accordion's
            // AttributeShowOnSelect.
            List<ISchema> schemaDaysOfWeek =
            [
                new SchemaCheckbox($"{nameof(ScheduleInterval.DaysOfWeek)}.{nameof(DaysOfWeek.Monday)}", nameof(DaysOfWeek.Monday), $"When checked, Evaluation is performed on {nameof(DaysOfWeek.Monday)}s"),
                new SchemaCheckbox($"{nameof(ScheduleInterval.DaysOfWeek)}.{nameof(DaysOfWeek.Tuesday)}", nameof(DaysOfWeek.Tuesday), $"When checked, Evaluation is performed on {nameof(DaysOfWeek.Tuesday)}s"),
                new SchemaCheckbox($"{nameof(ScheduleInterval.DaysOfWeek)}.{nameof(DaysOfWeek.Wednesday)}", nameof(DaysOfWeek.Wednesday), $"When checked, Evaluation is performed on {nameof(DaysOfWeek.Wednesday)}s"),
                new SchemaCheckbox($"{nameof(ScheduleInterval.DaysOfWeek)}.{nameof(DaysOfWeek.Thursday)}", nameof(DaysOfWeek.Thursday), $"When checked, Evaluation is performed on {nameof(DaysOfWeek.Thursday)}s"),
                new SchemaCheckbox($"{nameof(ScheduleInterval.DaysOfWeek)}.{nameof(DaysOfWeek.Friday)}", nameof(DaysOfWeek.Friday), $"When checked, Evaluation is performed on {nameof(DaysOfWeek.Friday)}s"),
                new SchemaCheckbox($"{nameof(ScheduleInterval.DaysOfWeek)}.{nameof(DaysOfWeek.Saturday)}", nameof(DaysOfWeek.Saturday), $"When checked, Evaluation is performed on {nameof(DaysOfWeek.Saturday)}s"),
                new SchemaCheckbox($"{nameof(ScheduleInterval.DaysOfWeek)}.{nameof(DaysOfWeek.Sunday)}", nameof(DaysOfWeek.Sunday), $"When checked, Evaluation is performed on {nameof(DaysOfWeek.Sunday)}s")
            ];

            // The key is built from propertyName with its dots removed;
            // "Settings.Monitoring.AckNackViews" gives
            // "accordionDaysOfWeek_SettingsMonitoringAckNackViews". It is stable between calls and
            // differs between the Non-Event and ACK/NAK scheduling tabs. The title reads
            // DaysOfWeek from the SchedulingIntervals row of that view list.
            var accordionDays = new SchemaAcordionAttributeShowOnSelect("accordionDaysOfWeek_" + propertyName.Replace(".", string.Empty), DaysLabel(propertyName, nameof(NonEventView.SchedulingIntervals)), nameof(ScheduleInterval.Type), selectValue);
            accordionDays.schema.AddRange(schemaDaysOfWeek);
            container.containers.Add(accordionDays);

            schema.Add(container);
        }

        /// <summary>
        /// Threshold tab for a partial interval. Warning and error Min and Max are always required,
        /// unlike the Full Interval tab where a checkbox gates them. The two log texts are
        /// optional.
        /// </summary>
        private static List<ISchema> GetNonEventsThresholdsPartialSettingsTab()
        {
            return
            [
                new SchemaInputAttrMsgs(
                    property: nameof(PartialInterval.Warning) + "." + nameof(MinMax.Min),
                    fieldType: FieldType.number,
                    label: "Min (Warning)",
                    description: "Set the minimum number of expected events. Enter a value >= 1 to enable warning evaluation",
                    attr: new AttributeRequired() { Required = true },
                    new MessageRequired { Required = "Value for Min number of events warning threshold is required" }),
                new SchemaInputAttrMsgs(
                    property: nameof(PartialInterval.Warning) + "." + nameof(MinMax.Max),
                    fieldType: FieldType.number,
                    label: "Max (Warning)",
                    description: "Set the maximum number of expected events. Enter -1 to disable warning evaluation",
                    attr: new AttributeRequired() { Required = true },
                    new MessageRequired { Required = "Value for Max number of events warning threshold is required" }),
                new SchemaInputAttrMsgs(
                    property: nameof(PartialInterval.Warning) + "." + nameof(MinMax.LogText),
                    fieldType: FieldType.text,
                    label: "Log Text (Warning)",
                    description: "Override the default Log Text with a user-defined Log Text ",
                    attr: new AttributeRequired() { Required = false },
                    new MessageRequired { Required = "" }),

                new SchemaInputAttrMsgs(
                    property: nameof(PartialInterval.Error) + "." + nameof(MinMax.Min),
                    fieldType: FieldType.number,
                    label: "Min (Error)",
                    description: "Set the minimum number of expected events. Enter a value >= 1 to enable error evaluation",
                    attr: new AttributeRequired() { Required = true },
                    new MessageRequired { Required = "Value for Min number of events error threshold is required" }),
                new SchemaInputAttrMsgs(
                    property: nameof(PartialInterval.Error) + "." + nameof(MinMax.Max),
                    fieldType: FieldType.number,
                    label: "Max (Error)",
                    description: "Set the maximum number of expected events. Enter -1 to disable error evaluation",
                    attr: new AttributeRequired() { Required = true },
                    new MessageRequired { Required = "Value for Max number of events error threshold is required" }),
                new SchemaInputAttrMsgs(
                    property: nameof(PartialInterval.Error) + "." + nameof(MinMax.LogText),
                    fieldType: FieldType.text,
                    label: "Log Text (Error)",
                    description: "Override the default Log Text with a user-defined Log Text",
                    attr: new AttributeRequired() { Required = false },
                    new MessageRequired { Required = "" })
            ];
        }

        /// <summary>
        /// Children of one partial-interval row: the hidden ConfigurationId, then an accordion with
        /// Display Name, Clear Date and a tab group holding the Interval and Thresholds tabs.
        /// </summary>
        private static List<ISchema> RepeatPartialIntervalsSchema()
        {
            var repeatSchema = new SchemaContainers(ContainerType.accordion);

            var schema = new List<ISchema>
            {
                new SchemaInputAttrMsgs(
                    property: nameof(PartialInterval.DisplayName),
                    fieldType: FieldType.text,
                    label: "Display Name",
                    description: "Display Name for the interval, if not set the name will be set like: [Auto generated name: Interval: 'Monday 08:00:00 - Monday 16:59:59']",
                    attr: new AttributeRequired() { Required = false }, // Not required
                    new MessageRequired { Required = "Display name is required" }),

                new SchemaInput(
                    property: nameof(PartialInterval.ClearDate),
                    fieldType: FieldType.text,
                    label: "Clear Date",
                    description: "When set, the monitoring is disabled for events older than the clear date. Users can update this field by using a 'Clear the alert' Remote Action."),
            };

            var tabs = new SchemaContainers(ContainerType.tab);

            tabs.AddSchemaInContainer(
                "tabDaysPartialConfig",
                "<span><i class=\"far fa-fw fa-calendar-alt\" title=\"Interval settings\"></i></span> Interval",
                GetNonEventsDaysPartialSettingsTab());

            tabs.AddSchemaInContainer(
                "tabThresholdsPartialConfig",
                "<span><i class=\"far fa-fw fa-square-sliders\" title=\"Thresholds\"></i></span> Thresholds",
                GetNonEventsThresholdsPartialSettingsTab());

            schema.Add(tabs);

            // The title shows the row's DisplayName when it is non-null and non-empty, and
            // otherwise '#' plus the 1-based row number; the third unnamed row shows "Partial
            // Interval: #3". The view is addressed with $parent.$index and the interval with
            // $index.
            repeatSchema.AddSchemaInContainer("PartialIntervalAccordion",
                $"Partial Interval: {{{{$AutoField.this.Settings.Monitoring.NonEventViews[$parent.$index].TimeConfiguration.Intervals[$index].DisplayName!=null&&$AutoField.this.Settings.Monitoring.NonEventViews[$parent.$index].TimeConfiguration.Intervals[$index].DisplayName.length>0?$AutoField.this.Settings.Monitoring.NonEventViews[$parent.$index].TimeConfiguration.Intervals[$index].DisplayName:('#' + ($index + 1))}}}}",
                schema);

            // Do not show ConfigurationId to user; hidden field
            return
                [
                    ConfigurationIdField(),
                    repeatSchema
                ];
        }
        #endregion

        #region Monthly intervals

        /// <summary>
        /// Interval tab of a monthly row. Start and end days accept -31 to 31; according to their
        /// descriptions, a negative value counts back from the end of the month, so -1 is the last
        /// day. ClearDateTime is free text in ISO 8601 form with no attribute.
        /// </summary>
        private static List<ISchema> GetNonEventsMonthlySettingsTab()
        {
            return new List<ISchema>
                {
                    new SchemaInput(
                        property: nameof(MonthlyInterval.Enabled),
                        fieldType: FieldType.checkbox,
                        label: "Enabled",
                        description: $"When checked, this configuration entry is part of the Monitoring, otherwise it is disabled."),
                    new SchemaInputAttrMsgs(
                        property: nameof(MonthlyInterval.StartDay),
                        fieldType: FieldType.number,
                        label: "Start day",
                        description: "Select the start day in the month for the interval, you can also use negative values like -1 for the last day of the month (-2 for the 2nd last day, ...)",
                        attr: new AttributeRequiredMaxMin() { Required = true, Max = 31, Min = -31 },
                        new MessageRequired { Required = "Start day is required" }),

                    new SchemaInputAttrMsgs(
                        property: nameof(MonthlyInterval.EndDay),
                        fieldType: FieldType.number,
                        label: "End day",
                        description: "Select the end day in the month for the interval, you can also use negative values like -1 for the last day of the month (-2 for the 2nd last day, ...)",
                        attr: new AttributeRequiredMaxMin() { Required = true, Max = 31, Min = -31 },
                        new MessageRequired { Required = "End day is required" }),

                    new SchemaInput(
                        property: nameof(MonthlyInterval.Description),
                        fieldType: FieldType.textarea,
                        label: "Description",
                        description: "Description for this Monthly interval configuration"),

                    new SchemaInput(
                        property: nameof(MonthlyInterval.ClearDateTime),
                        fieldType: FieldType.text,
                        label: "Clear Date Time",
                        description: "When set, ignore warnings and errors for the remainder of the period. In ISO 8601 format (UTC or with date time offset) (yyyy-mm-ddThh:MM:ss.ms+/-timezoneoffset, for example '2019-05-17T13:37:00.123+02:00')")
                };
        }

        /// <summary>
        /// Same threshold layout as the partial-interval version, bound to MonthlyInterval's
        /// Warning and Error: Min and Max are required and the log texts are optional.
        /// </summary>
        private static List<ISchema> GetNonEventsThresholdsMonthlySettingsTab()
        {
            return
            [
                new SchemaInputAttrMsgs(
                    property: nameof(MonthlyInterval.Warning) + "." + nameof(MinMax.Min),
                    fieldType: FieldType.number,
                    label: "Min (Warning)",
                    description: "Set the minimum number of expected events. Enter a value >= 1 to enable warning evaluation",
                    attr: new AttributeRequired() { Required = true },
                    new MessageRequired { Required = "Value for Min number of events warning threshold is required" }),
                new SchemaInputAttrMsgs(
                    property: nameof(MonthlyInterval.Warning) + "." + nameof(MinMax.Max),
                    fieldType: FieldType.number,
                    label: "Max (Warning)",
                    description: "Set the maximum number of expected events. Enter -1 to disable warning evaluation",
                    attr: new AttributeRequired() { Required = true },
                    new MessageRequired { Required = "Value for Max number of events warning threshold is required" }),
                new SchemaInputAttrMsgs(
                    property: nameof(MonthlyInterval.Warning) + "." + nameof(MinMax.LogText),
                    fieldType: FieldType.text,
                    label: "Log Text (Warning)",
                    description: "Override the default Log Text with a user-defined Log Text",
                    attr: new AttributeRequired() { Required = false },
                    new MessageRequired { Required = "" }),

                new SchemaInputAttrMsgs(
                    property: nameof(MonthlyInterval.Error) + "." + nameof(MinMax.Min),
                    fieldType: FieldType.number,
                    label: "Min (Error)",
                    description: "Set the minimum number of expected events. Enter a value >= 1 to enable error evaluation",
                    attr: new AttributeRequired() { Required = true },
                    new MessageRequired { Required = "Value for Min number of events error threshold is required" }),
                new SchemaInputAttrMsgs(
                    property: nameof(MonthlyInterval.Error) + "." + nameof(MinMax.Max),
                    fieldType: FieldType.number,
                    label: "Max (Error)",
                    description: "Set the maximum number of expected events. Enter -1 to disable error evaluation",
                    attr: new AttributeRequired() { Required = true },
                    new MessageRequired { Required = "Value for Max number of events error threshold is required" }),
                new SchemaInputAttrMsgs(
                    property: nameof(MonthlyInterval.Error) + "." + nameof(MinMax.LogText),
                    fieldType: FieldType.text,
                    label: "Log Text (Error)",
                    description: "Override the default Log Text with a user-defined Log Text",
                    attr: new AttributeRequired() { Required = false },
                    new MessageRequired { Required = "" })
            ];
        }

        /// <summary>
        /// Children of one monthly row: the hidden ConfigurationId, then an accordion holding an
        /// Interval/Thresholds tab group.
        /// </summary>
        private static List<ISchema> RepeatMonthlyIntervalsSchema()
        {
            var repeatSchema = new SchemaContainers(ContainerType.accordion);
            var schema = new List<ISchema>();

            var tabs = new SchemaContainers(ContainerType.tab);

            tabs.AddSchemaInContainer(
                "tabDaysMonthlyIntervalConfig",
                "<span><i class=\"far fa-fw fa-calendar-alt\" title=\"Interval settings\"></i></span> Interval",
                GetNonEventsMonthlySettingsTab());

            tabs.AddSchemaInContainer(
                "tabThresholdsMonthlyConfig",
                "<span><i class=\"far fa-fw fa-square-sliders\" title=\"Thresholds\"></i></span> Thresholds",
                GetNonEventsThresholdsMonthlySettingsTab());

            schema.Add(tabs);

            // This label is a plain string, so its Angular braces appear once. "{{$index + 1}}"
            // numbers rows from 1, and the ban icon shows while the row's Enabled is falsy.
            repeatSchema.AddSchemaInContainer(
                "MonthlyIntervalAccordion",
                "<span ng-show=\"!$AutoField.this.Settings.Monitoring.NonEventViews[$parent.$index].MonthlyIntervals[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span>Monthly Interval #{{$index + 1}}",
                schema);

            // Do not show ConfigurationId to user; hidden field
            return
                [
                    ConfigurationIdField(),
                    repeatSchema
                ];
        }

        #endregion

        #region AckNak
        /// <summary>
        /// Nested repeat of message-type names inside one matching event, bound to MessageTypes
        /// relative to the event row. The default for each row is an empty Name.
        /// </summary>
        private static SchemaRepeat RepeatMessageTypes()
        {
            const string propertyName = nameof(ExpectedEvent.MessageTypes);
            var label = MessageTypesLabel();

            const string description = "The step matches an event arriving under any one of these Message Types. Add a row per name the event may legitimately carry. Each name must match Gallerel as shown in the Log View";

            // A single required text input per row, labelled "Message Type #n" with n counted from
            // 1.
            var schemaMessageType = new List<ISchema>
            {
                new SchemaInputAttrMsgs(
                    nameof(ExpectedMessageType.Name),
                    FieldType.text,
                    "Message Type #{{($index + 1)}}",
                    "Enter a Message Type for the grouped search. The name must match Gallerel as shown in the Log View",
                    new AttributeRequired() { Required = true },
                    new MessageRequired { Required = "Message Type is required" })
            };

            return new SchemaRepeat(propertyName, label, description, schemaMessageType, new ExpectedMessageType() { Name = string.Empty });
        }

        /// <summary>
        /// Label of the Message Types repeatable: "Message Types (n)" when more than one is configured,
        /// otherwise "Message Type".
        /// </summary>
        private static string MessageTypesLabel()
        {
            // Builds "{{<path>.length > 1 ? 'Message Types (' + <path>.length + ')' : 'Message
            // Type'}}". Three entries show "Message Types (3)", and zero or one entry shows
            // "Message Type".
            var messageTypes = $"{MatchingEvent}.MessageTypes";
            return $"{{{{{messageTypes}.length > 1 ? 'Message Types (' + {messageTypes}.length + ')' : 'Message Type'}}}}";
        }

        /// <summary>
        /// One accordion per matching event, containing in sequence the message-type repeat, the
        /// endpoint field and the two time spans.
        /// </summary>
        private static List<ISchema> RepeatMatchingEventSchema()
        {
            var repeatSchema = new SchemaContainers(ContainerType.accordion);

            repeatSchema.AddSchemaInContainer("accordionMatchingEvent",
                MatchingEventAccordionName(),
                new List<ISchema>
                {
                    RepeatMessageTypes(),
                    EndPointIdField(),
                    TimeSpans()
                });

            return [repeatSchema];
        }

        /// <summary>
        /// Summary title of a MatchingEvent accordion, e.g. &quot;Message #2: A, B - ENDPOINT&quot;. The
        /// message type names come from the repeatable MessageTypes, so they show as a comma-separated
        /// list whatever their count; the endpoint suffix is appended when endpoint matching is enabled.
        /// </summary>
        private static string MatchingEventAccordionName()
        {
            var messageTypes = $"{MatchingEvent}.MessageTypes";
            var endPointId = $"{MatchingEvent}.EndPointId";
            // Example: names A and B, endpoint matching on and EndPointId "7" give "Message #1: A,
            // B - 7". Inside each ng-repeat span, $index is that repeat's own index and only
            // drives the separators. When MessageTypes is empty or its first Name is empty, the
            // middle expression adds "Message Type". Endpoint ids appear only when both the view
            // flag and EndPointId are truthy. They are split on commas, ordered by 'this*1',
            // tracked by $index so duplicates are allowed, and trimmed.
            return "<span><i class=\"far fa-fw fa-file\" title=\"Message Type\"></i></span> " +
                   $"Message #{{{{$index + 1}}}}: <span ng-repeat=\"messageType in {messageTypes}\">{{{{$index > 0 ? ', ' : ''}}}}{{{{messageType.Name}}}}</span>" +
                   $"{{{{{messageTypes}.length > 0 && {messageTypes}[0].Name ? '' : 'Message Type'}}}}" +
                   $"<span ng-repeat=\"endPointId in ({EndPointMatchingEnabled} && {endPointId} ? {endPointId}.split(',') : []) | orderBy:'this*1' track by $index\">{{{{$index > 0 ? ', ' : ' - '}}}}{{{{endPointId.trim()}}}}</span>";
        }

        /// <summary>
        /// The object initializer runs after the AttrShowRequiredOnCheckbox constructor, so
        /// NgRequired and NgShow end up as the absolute EndPointMatchingEnabled expression. That
        /// expression reaches the parent view's flag from inside the event row.
        /// </summary>
        private static SchemaInputAttrMsgs EndPointIdField() =>
            new(nameof(ExpectedEvent.EndPointId),
                FieldType.text,
                "Endpoint ID",
                "Check for this Endpoint in the group. Use a comma-separated list of Endpoint IDs if the event can arrive on multiple Endpoints",
                new AttrShowRequiredOnCheckbox(nameof(AckNackView.EndPointMatching))
                {
                    NgRequired = EndPointMatchingEnabled,
                    NgShow = EndPointMatchingEnabled
                },
                new MessageRequired { Required = "Endpoint ID is required" });

        // The Warning/Error time spans of a matching event
        private static SchemaMultiple TimeSpans()
        {
            const int columns = 6;

            var multipleFields = new List<ISchema>
            {
                new SchemaInputAttrMsgs(
                    property: nameof(ExpectedEvent.WarningTimeSpan),
                    fieldType: FieldType.text,
                    label: "Warning time span",
                    description: "Set the maximum time to wait for the Event since the previous Event before raising a warning. Use format days.hours:minutes:seconds (e.g. 7.12:30:59)",
                    attr: new AttrShowRequiredOnIndex("$index>0"), // Won't be shown on first row (index 0)
                    new MessageRequired { Required = "Warning time span is required" }),

                new SchemaInputAttrMsgs(
                    property: nameof(ExpectedEvent.ErrorTimeSpan),
                    fieldType: FieldType.text,
                    label: "Error time span",
                    description: "Set the maximum time to wait for the Event since the previous Event before raising an error. Use format days.hours:minutes:seconds (e.g. 7.12:30:59)",
                    attr: new AttrShowRequiredOnIndex("$index>0"), // Won't be shown on first row (index 0)
                    new MessageRequired { Required = "Error time span is required" })
            };

            // SchemaMultiple always reports type "multiple" and serializes the column count of 6
            // and the two fields under columns and fields.
            var multiple = new SchemaMultiple(columns, multipleFields);

            return multiple;
        }

        /// <summary>
        /// Top-level "ACK/NAK" repeatable, with a default view holding an acknowledge and a response event.
        /// </summary>
        internal static ISchema GetAckNakViews()
        {
            // The default ACK/NAK view has a one-day search span, a 1000-group limit, thresholds
            // of 2, and group-size evaluation, delayed warning and endpoint matching all off. It
            // starts with two matching events. The first has zero time spans, which its fields
            // never show because of "$index>0". The second allows one day before a warning and two
            // days before an error.
            var ackNakView = new AckNackView()
            {
                ConfigurationId = Guid.Empty,
                Name = string.Empty,
                Description = string.Empty,
                Impersonation = new Impersonation()
                {
                    Enabled = false,
                    DomainUser = string.Empty,
                    Password = string.Empty
                },
                OAuthSettings = new Models.Settings.OAuthSettings()
                {
                    TokenUrl = string.Empty,
                    ClientId = string.Empty,
                    ClientSecret = string.Empty,
                    Scope = string.Empty
                },
                AuthenticationType = AuthenticationType.ServiceAccount,
                URI = string.Empty,
                SearchTimeSpan = TimeSpan.FromDays(1),
                IgnoreDates = [],
                SearchMaxNumberOfGroups = 1000,
                MatchingEvents = [
                    new ExpectedEvent()
                    {
                        Order = 0, // First event, Acknowledge event
                        MessageTypes = [new() { Name = string.Empty }],
                        WarningTimeSpan = TimeSpan.Zero,
                        ErrorTimeSpan = TimeSpan.Zero,
                    },
                    new ExpectedEvent()
                    {
                        Order = 1, // Second event, NACK event
                        MessageTypes = [new() { Name = string.Empty }],
                        WarningTimeSpan = TimeSpan.FromDays(1),
                        ErrorTimeSpan = TimeSpan.FromDays(2)
                    }],
                Enabled = true,
                MaxEventsInGroupErrorThreshold = 2,
                MaxEventsInGroupWarningThreshold = 2,
                ClearDateTimeUTC = null,
                MaxEventsInGroupEnabled = false,
                DelayedWarningEnabled = false,
                EndPointMatching = false,
                SchedulingIntervals = []
            };

            // Top-level repeat bound to Settings.Monitoring.AckNackViews, with the default view
            // above and RepeatAckNackViewsSchema as the row children.
            var schemaAckNakViews = new SchemaRepeat(
                propertyRepeatInTs: "Settings.Monitoring.AckNackViews", //Repeat the settings in Settings.Monitoring.AckNackViews
                labelRenderUi: "ACK/NAK configurations",
                description: "Use a grouped Log View to evaluate whether you get the expected message in sequence within the correct time",
                children: RepeatAckNackViewsSchema(),
                defaultValue: ackNakView);

            return schemaAckNakViews;
        }

        /// <summary>
        /// Schema collection for the ACK/NAK (grouped events) repeater: a per-view accordion containing
        /// Basic / Advanced / Evaluation / Ignore dates / Scheduling / Authentication tabs.
        /// </summary>
        private static List<ISchema> RepeatAckNackViewsSchema()
        {
            // As with Non-Event views, one tab group per row is wrapped in a single accordion
            // titled with the view's name.
            var containerRoot = new SchemaContainers(ContainerType.tab);
            var containerMultipleAckNakView = new SchemaContainers(ContainerType.accordion);

            // The default for this repeat sets only one empty message type. Order and the time
            // spans keep ExpectedEvent's own defaults, unlike the two events in the view default.
            var schemaMatchingEvent = new SchemaRepeat(
                propertyRepeatInTs: "MatchingEvents",
                labelRenderUi: "Grouped Events (occur in the following order)",
                description: "",
                children: RepeatMatchingEventSchema(),
                defaultValue: new ExpectedEvent()
                {
                    MessageTypes = [new() { Name = string.Empty }]
                });

            // Evaluation settings tab
            var schemaEvaluation = new List<ISchema>
            {
                new SchemaInput(
                    property: nameof(AckNackView.EndPointMatching),
                    fieldType: FieldType.checkbox,
                    label: "Use 'EndpointId' matching",
                    description: "If the 'Request (ACK)' and the 'Response (NAK)' events are of the same 'Message Type' and are transmitted and then received on different ports, you can use this Endpoint matching feature. Configure exactly two events, both with the same 'Message Type', separated by their Endpoint IDs"),
                schemaMatchingEvent,
                new SchemaInput(
                    property: nameof(AckNackView.MaxEventsInGroupEnabled),
                    fieldType: FieldType.checkbox,
                    label: "Evaluate the number of events in the group",
                    description: "When checked, the number of events in the group evaluates with the user-defined thresholds"),
                new SchemaInputAttrMsgs(
                    property: nameof(AckNackView.MaxEventsInGroupWarningThreshold),
                    fieldType: FieldType.number,
                    label: "Warning threshold - Maximum number of allowed events per group",
                    description: "The maximum number of allowed events per group for alert with Warning. This settings helps you detect duplicates or other anomalies.",
                    attr: new AttrShowRequiredConditionalMaxMinOnCheckbox(nameof(AckNackView.MaxEventsInGroupEnabled), int.MaxValue, 2),
                    new MessageRequired { Required = "Value for Warning threshold - Maximum number of allowed events per group is required" }),
                new SchemaInputAttrMsgs(
                    property: nameof(AckNackView.MaxEventsInGroupErrorThreshold),
                    fieldType: FieldType.number,
                    label: "Error threshold - Maximum number of allowed events per group",
                    description: "The maximum number of allowed events per group for alert with Error. This settings helps you detect duplicates or other anomalies.",
                    attr: new AttrShowRequiredConditionalMaxMinOnCheckbox(nameof(AckNackView.MaxEventsInGroupEnabled), int.MaxValue, 2),
                    new MessageRequired { Required = "Value for Error threshold - Maximum number of allowed events per group is required" })
            };

            // Basic settings tab
            containerRoot.AddSchemaInContainer("tabAckNakBasicConfig",
                "<span><i class=\"far fa-fw fa-gear\" title=\"Basic settings\"></i></span> Basic",
                GetAckNackBasicSettingsTab());

            // Advanced settings tab
            containerRoot.AddSchemaInContainer("tabAckNakAvancedConfig",
                "<span><i class=\"far fa-fw fa-gears\" title=\"Advanced settings\"></i></span> Advanced",
                GetAckNakAdvancedSettingsTab());

            // The Evaluation tab holds the endpoint checkbox, the matching-event repeat and the
            // group-size fields. The warning and error group thresholds are gated by
            // MaxEventsInGroupEnabled, with a minimum of 2 and a maximum of int.MaxValue, which
            // fits the default of 2 in GetAckNakViews.
            containerRoot.AddSchemaInContainer("tabEvaluation",
                $"<span><i class=\"far fa-fw fa-gavel\" title=\"Evaluation\"></i></span> Evaluation",
                schemaEvaluation);

            var schemaIgnoreDates = new SchemaRepeat(
                propertyRepeatInTs: "IgnoreDates",
                labelRenderUi: "Ignore dates",
                description: "Configuration of dates to exclude from monitoring",
                children: RepeatIgnoreDatesSchema(),
                defaultValue: new IgnoreDate()
                {
                    Date = "YYYY-12-24",
                });

            // ACK/NAK ignore dates sit directly on the view, so the count binds
            // AckNackViews[$index].IgnoreDates.length.
            containerRoot.AddSchemaInContainer(
                "tabAckNakIgnoreDates",
                $"<span><i class=\"far fa-fw fa-eye-slash\" title=\"Evaluation\"></i></span> Ignore dates ({{{{$AutoField.this.Settings.Monitoring.AckNackViews[$index].IgnoreDates.length}}}})",
                schemaIgnoreDates);

            // Scheduling tab
            AddSchedulingTab(containerRoot, "Settings.Monitoring.AckNackViews", "acknak-view");

            // Same literal 2 / 1 suffix rule as the Non-Event authentication header.
            containerRoot.AddSchemaInContainer("tabAckNakAuthentication",
                "<span><i class=\"far fa-fw fa-user-secret\" title=\"Authentication settings\"></i></span> Authentication {{$AutoField.this.Settings.Monitoring.AckNackViews[$index].AuthenticationType==2?'(OAuth)':($AutoField.this.Settings.Monitoring.AckNackViews[$index].AuthenticationType==1?'(*)':'')}}",
                GetAuthentication());

            // The title shows a red ban icon while the view's Enabled is falsy, followed by
            // "ACK/NAK: " and the view's Name.
            containerMultipleAckNakView.AddSchemaInContainer("accordionAckNackView",
                "<span ng-show=\"!$AutoField.this.Settings.Monitoring.AckNackViews[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> ACK/NAK: {{$AutoField.this.Settings.Monitoring.AckNackViews[$index].Name}}",
                containerRoot);

            // Do not show ConfigurationId to user; hidden field
            return
                [
                    ConfigurationIdField(),
                    containerMultipleAckNakView
                ];
        }

        /// <summary>
        /// Advanced tab: the maximum number of groups must be between 1 and int.MaxValue, followed
        /// by the DelayedWarningEnabled checkbox.
        /// </summary>
        private static List<ISchema> GetAckNakAdvancedSettingsTab()
        {
            return
            [
                new SchemaInputAttrMsgs(
                    property: $"{nameof(AckNackView.SearchMaxNumberOfGroups)}",
                    fieldType: FieldType.number,
                    label: "Maximum number of groups to evaluate",
                    description: "The maximum number of groups to evaluate. Higher values may impact performance and may waste valuable resources",
                    attr: new AttributeRequiredMaxMin() { Required = true, Max = int.MaxValue, Min = 1 },
                    new MessageRequired { Required = "Value for Maximum number of groups to evaluate is required" }),
                new SchemaInput(
                    property: $"{nameof(AckNackView.DelayedWarningEnabled)}",
                    fieldType: FieldType.checkbox,
                    label: "Warn when delayed records are found",
                    description: "When checked, this ACK/NAK configuration is evaluated as being in state Warning when there are delayed events within the defined search time span")
            ];
        }

        /// <summary>
        /// Basic tab of an ACK/NAK view. Enabled, Name, Description and URI use string literals
        /// rather than nameof, so renaming those AckNackView properties does not update these
        /// paths. URI and SearchTimeSpan are always required, unlike the Non-Event Basic tab where
        /// the Enabled checkbox gates them. ClearDateTimeUTC is plain text with no attribute.
        /// </summary>
        private static List<ISchema> GetAckNackBasicSettingsTab()
        {
            return
            [
                new SchemaInput(
                    property: "Enabled",
                    fieldType: FieldType.checkbox,
                    label: "Enable",
                    description: "Check to enable monitoring for this ACK/NAK configuration"),
                new SchemaInputAttrMsgs(
                    property: "Name",
                    fieldType: FieldType.text,
                    label: "Name",
                    description: "Enter a user-friendly name for this ACK/NAK configuration",
                    attr: new AttributeRequired() { Required = true },
                    new MessageRequired { Required = "Name is required" }),
                new SchemaInputAttrMsgs(
                    property: "Description",
                    fieldType: FieldType.textarea,
                    label: "Description",
                    description: "Describe this ACK/NAK configuration",
                    attr: new AttributeRequired() { Required = false },
                    new MessageRequired { Required = "Description is required" }),
                new SchemaInputAttrMsgs(
                    property: "URI",
                    fieldType: FieldType.text,
                    label: "Log View API URI",
                    description: "Paste the URI from the 'Copy API URI' dialog in the Log View to select which grouped 'Log View' to use. (You must use a grouped search)",
                    attr: new AttributeRequired() { Required = true },
                    new MessageRequired { Required = "URI is required" }),
                new SchemaInputAttrMsgs(
                    property: $"{nameof(AckNackView.SearchTimeSpan)}",
                    fieldType: FieldType.text,
                    label: "Search time span",
                    description: "Specify how far back in time to evaluate. Use format days.hours:minutes:seconds (e.g. 7.12:30:59)",
                    attr: new AttributeRequired() { Required = true },
                    new MessageRequired { Required = "Time span is required" }),

                new SchemaInput(
                    property: $"{nameof(AckNackView.ClearDateTimeUTC)}",
                    fieldType: FieldType.text,
                    label: "Override start date time (UTC)",
                    description: "Set a valid date time newer than the 'Search time span' to use as the start date for event search in monitoring evaluation.")
            ];
        }

        /// <summary>
        /// Repeatable list of "yyyy-MM-DD" date strings that the agent skips when evaluating.
        /// Shared schema for both <see cref="NonEventTimeConfiguration.IgnoreDates"/> and <see cref="AckNackView.IgnoreDates"/>.
        /// </summary>
        private static List<ISchema> RepeatIgnoreDatesSchema()
        {
            // One required text field per ignored date, labelled "# n: Ignore date" with n counted
            // from 1. Per the description, the tokens YYYY, MM and DD stand for the current year,
            // month and day.
            return
            [
                new SchemaInputAttrMsgs(
                    property: nameof(IgnoreDate.Date),
                    fieldType: FieldType.text,
                    label: "# {{($index + 1)}}: Ignore date",
                    description: "Use 'YYYY' for the current year, 'MM' for the current month, and 'DD' for the current day",
                    attr: new AttributeRequired() { Required = true },
                    new MessageRequired { Required = "Date is required" })
            ];
        }
        #endregion


        #region Scheduling
        /// <summary>
        /// Accordion shown only while a select equals a value; it has the same body as
        /// SchemaAccordionAttrIfOnSelect. The schedule overload of
        /// AddMultipleDaysSchemaForIntervalType uses it.
        /// </summary>
        public class SchemaAcordionAttributeShowOnSelect : SchemaAcordion
        {
            public SchemaAcordionAttributeShowOnSelect(string property, string name, string select, string selectValue) : base(property, name)
            {
                this.attr = new AttributeShowOnSelect(
                    select,
                    selectValue);
            }

            public IAttribute attr { get; set; }
        }

        /// <summary>
        /// Appends a "Scheduling" tab to a source's configuration tabs group, showing the group name together
        /// with a success or disabled icon reflecting whether scheduling is currently effectively active — i.e.
        /// enabled and with at least one scheduling interval configured.
        /// </summary>
        /// <param name="tabs">The tabs group to append the Scheduling tab to.</param>
        /// <param name="propertyName">The property path of the source, e.g. Settings.Monitoring.NonEventViews.</param>
        /// <param name="testIdName">The data-testid suffix for the source.</param>
        private static void AddSchedulingTab(SchemaContainers tabs, string propertyName, string testIdName)
        {
            // Exactly one of the two status icons is visible. The check needs SchedulingEnabled to
            // be truthy and a non-zero interval count, and the ban's condition is the negation of
            // that by De Morgan's law. The bracketed number is the same row's SchedulingIntervals
            // length. The tab key is the fixed "tabScheduling" for both view types.
            tabs.AddSchemaInContainer("tabScheduling",
                $"<span><i class=\"far fa-fw fa-calendar-alt\"></i></span>" +
                $"<span ng-show=\"$AutoField.this.{propertyName}[$index].SchedulingEnabled && $AutoField.this.{propertyName}[$index].SchedulingIntervals.length != 0\"><i class=\"fas fa-fw fa-check-circle text-success\" title=\"Scheduled monitoring is active\"></i></span>" +
                $"<span ng-show=\"!$AutoField.this.{propertyName}[$index].SchedulingEnabled || $AutoField.this.{propertyName}[$index].SchedulingIntervals.length == 0\"><i class=\"fas fa-fw fa-ban text-danger\" title=\"Scheduled monitoring is NOT active\"></i></span>" +
                $" Scheduling ({{{{$AutoField.this.{propertyName}[$index].SchedulingIntervals.length}}}})",
                GetSchedulingTab(propertyName, testIdName));
        }

        /// <summary>
        /// Polling interval for an individual data source, overriding the global polling interval.
        /// Shared by the Non-Event and AckNak data source repeatables.
        /// </summary>
        private static SchemaInputAttrMsgsWithTestId GetSourcePollingIntervalField(string testIdName)
        {
            // Optional per-source interval with a minimum of 0. The property name comes from
            // nameof on the DataSource alias. The description embeds the live global interval, and
            // the testId is the prefix plus testIdName plus "-interval", for example
            // "Gallerel.Agent.NonEvents-nonevent-view-interval".
            return new SchemaInputAttrMsgsWithTestId(
                property: nameof(DataSource.IntervalInSeconds),
                fieldType: FieldType.number,
                label: "Source polling interval",
                description: $"Polling interval for this source (in seconds). Optional; when set overrides the global polling interval. It should typically be a multiple of (and not lower than) the global setting - {{{{$AutoField.this.Settings.Monitoring.IntervalInSeconds}}}} seconds. When scheduling is configured, this determines how often polling occurs within each active scheduling interval.",
                attr: new AttributeRequiredMaxMin { Required = false, Min = 0, Max = int.MaxValue },
                msgs: new MessageRequired(),
                testId: TestIdPrefix + testIdName + "-interval");
        }

        /// <summary>
        /// Scheduling tab content: the polling interval, the SchedulingEnabled checkbox, and the
        /// suppress-trigger checkbox, which shows only while scheduling is enabled. It ends with
        /// the SchedulingIntervals repeat, whose default is ScheduleInterval.DefaultSettings().
        /// propertyName is passed on so labels inside the rows can build absolute paths.
        /// </summary>
        private static List<ISchema> GetSchedulingTab(string propertyName, string testIdName)
        {
            List<ISchema> scheduling =
            [
                GetSourcePollingIntervalField(testIdName),
                new SchemaInput(
                    property: nameof(DataSource.SchedulingEnabled),
                    fieldType: FieldType.checkbox,
                    label: "Enabled",
                    description: "When checked, apply a limit on the frequency to run the Monitoring queries according to the specified scheduling intervals"),
                new SchemaInputAttrMsgs(
                    property: nameof(DataSource.SuppressRestartAndSaveTrigger),
                    fieldType: FieldType.checkbox,
                    label: "Don't trigger when agent restarts or settings are changed",
                    description: "When unchecked, the agent runs this configuration's Log View query once at startup or when the configuration is saved, to give its Resources a fresh state, even outside the scheduling intervals. Tick the checkbox to skip that query - the agent then waits for the next scheduling interval, reporting all Resources as OK.",
                    attr: new AttributeShowOnCheckbox(nameof(DataSource.SchedulingEnabled)),
                    new MessageRequired { Required = "" })
            ];

            var repeatSchema = new SchemaRepeat(
                propertyRepeatInTs: nameof(DataSource.SchedulingIntervals),
                labelRenderUi: "Interval schedule configurations:",
                description: "This configuration limits how often the query runs. All queries will run on the next cycle when you change the configuration in any way, unless 'Don't trigger when agent restarts or settings are changed' is ticked above.",
                children: RepeatSchedulesSchema(propertyName),
                defaultValue: ScheduleInterval.DefaultSettings());

            scheduling.Add(repeatSchema);

            return scheduling;
        }

        /// <summary>
        /// Per schedule row: a required DisplayName, an optional Interval text and the
        /// type-dependent day fields. They are wrapped in one accordion whose key is
        /// "accordionInterval_" plus propertyName without dots.
        /// </summary>
        private static List<ISchema> RepeatSchedulesSchema(string propertyName)
        {
            var repeatSchema = new SchemaContainers(ContainerType.accordion);

            var schemaSchedulingIntervals = new List<ISchema>
            {
                new SchemaInputAttrMsgs(
                    property: nameof(ScheduleInterval.DisplayName),
                    fieldType: FieldType.text,
                    label: "Display Name",
                    description: "Unique display name for the schedule",
                    attr: new AttributeRequired() { Required = true },
                    new MessageRequired { Required = "Display name for the schedule is required" }),

                new SchemaInputAttrMsgs(
                    property: nameof(ScheduleInterval.Interval),
                    fieldType: FieldType.text,
                    label: "Interval between queries",
                    description: "Enter a TimeSpan to set a period between runs. Format (days.hours:minutes:seconds, e.g '0.00:05:00', i.e. run no more often than every five minutes. This is enforced in addition to the source polling interval; the longer of the two wins",
                    attr: new AttributeRequired() { Required = false },
                    new MessageRequired { Required = "Display name is required" })
            };

            schemaSchedulingIntervals.AddRange(GetSchedulesDaysSettingsTab(propertyName));

            // The title resolves to the row's DisplayName, or to '#n' when it is null or empty,
            // addressing the view with $parent.$index. The first unnamed schedule reads "Schedule:
            // #1".
            string accordionName = $"Schedule: {{{{$AutoField.this.{propertyName}[$parent.$index].SchedulingIntervals[$index].DisplayName!=null&&$AutoField.this.{propertyName}[$parent.$index].SchedulingIntervals[$index].DisplayName.length>0?$AutoField.this.{propertyName}[$parent.$index].SchedulingIntervals[$index].DisplayName:('#' + ($index + 1))}}}}";

            repeatSchema.AddSchemaInContainer("accordionInterval_" + propertyName.Replace(".", string.Empty),
                accordionName,
                schemaSchedulingIntervals);

            return [repeatSchema];
        }

        /// <summary>
        /// The Type select's property comes from nameof(PartialInterval.Type), which is just
        /// "Type", so it binds the schedule row's Type. Its options list only the two ScheduleType
        /// values. MultipleDays shows the days accordion, and SingleRange shows and requires the
        /// start and end day selects.
        /// </summary>
        private static List<ISchema> GetSchedulesDaysSettingsTab(string propertyName)
        {
            List<ISchema> schema = new()
                {
                    new SchemaSelect(
                        property: nameof(PartialInterval.Type),
                        label: "Schedule type",
                        description: "Choose the type of evaluation for this schedule",
                        options: "(key*1) as value for (key,value) in $AutoField.values.ScheduleIntervalType")
                };

            AddMultipleDaysSchemaForIntervalType(ref schema, ScheduleType.MultipleDays, propertyName);

            schema.Add(new SchemaSelect(
                property: $"{nameof(ScheduleInterval.Start)}.{nameof(ScheduleInterval.Start.DayOfWeek)}",
                label: "Start day",
                description: "Select the start day for the interval",
                options: "item.value as item.label for item in $AutoField.values.DayOfWeek")
            {
                attr = new AttributeShowRequiredOnSelect(nameof(ScheduleInterval.Type), $"{(int)ScheduleType.SingleRange}")
            });
            schema.Add(new SchemaInputAttrMsgs(
                property: $"{nameof(ScheduleInterval.Start)}.{nameof(ScheduleInterval.Start.Time)}",
                fieldType: FieldType.text,
                label: "Start time (Agent local time)",
                description: "Time of day in the agent server's local timezone. Format (hours:minutes:seconds, e.g 10:10:00)",
                attr: new AttributeRequired() { Required = false },
                new MessageRequired { Required = "" }));

            // nameof(ScheduleInterval.Start.DayOfWeek) is "DayOfWeek", so this path is
            // "End.DayOfWeek". The path in the next field is likewise "End.Time".
            schema.Add(new SchemaSelect(
                property: $"{nameof(ScheduleInterval.End)}.{nameof(ScheduleInterval.Start.DayOfWeek)}",
                label: "End day",
                description: "Select the end day for the interval",
                options: "item.value as item.label for item in $AutoField.values.DayOfWeek")
            {
                attr = new AttributeShowRequiredOnSelect(nameof(ScheduleInterval.Type), $"{(int)ScheduleType.SingleRange}")
            });
            schema.Add(new SchemaInputAttrMsgs(
                property: $"{nameof(ScheduleInterval.End)}.{nameof(ScheduleInterval.Start.Time)}",
                fieldType: FieldType.text,
                label: "End time (Agent local time)",
                description: "Time of day in the agent server's local timezone. Format (hours:minutes:seconds, e.g 13:37:42)",
                attr: new AttributeRequired() { Required = false },
                new MessageRequired { Required = "" }));

            return schema;
        }


        #endregion
    }

    #endregion

    #region Static Values

    /// <summary>
    /// Lookup lists serialized under "values". Each property name is what an options expression
    /// addresses as $AutoField.values.&lt;Name&gt;, so a property and the select that reads it must
    /// be renamed together.
    /// </summary>
    private class StaticValues : IValues
    {
        /// <summary>
        /// Keys are enum values cast to int, which become strings in the JSON; the partial-interval
        /// Type select reads them back with "(key*1)".
        /// </summary>
        public Dictionary<int, string> PartialIntervalType { get; set; } = new Dictionary<int, string>
        {
            {
                (int)Models.Settings.PartialIntervalType.Default,   // 0
                "Default (evaluate whole interval)"
            },
            {
                (int)Models.Settings.PartialIntervalType.MultipleDays, // 4
                "Multiple Days"
            },
            {
                (int)Models.Settings.PartialIntervalType.SlidingWindow, // 1
                "Sliding Window"
            },
            {
                (int)Models.Settings.PartialIntervalType.SlidingWindowMultipleDays, // 2
                "Sliding Window - Multiple Days"
            }
        };

        /// <summary>
        /// Only two schedule types are listed. GetSchedulesDaysSettingsTab compares the row's Type
        /// with these integers.
        /// </summary>
        public Dictionary<int, string> ScheduleIntervalType { get; set; } = new Dictionary<int, string>
        {
            {
                (int)ScheduleType.SingleRange, // 0
                "Single range"
            },
            {
                (int)ScheduleType.MultipleDays, // 1
                "Multiple Days"
            }
        };

        public List<DayOfWeekContainer> DayOfWeek
        {
            get
            {
                // The day a week starts on depends on the current culture.
                int firstDayOffset = (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;    // 0 (Sunday) for e.g. en-US, 1 (Monday) for e.g. sv-SE

                // Example: when FirstDayOfWeek is Monday the offset is 1, so Monday sorts at
                // (1-1+7)%7 = 0 and Sunday at (0-1+7)%7 = 6, putting Monday first and Sunday last.
                // An offset of 0 leaves Sunday first. Adding 7 before the modulo keeps the key
                // non-negative for days whose value is below the offset. The list is rebuilt on
                // every read.
                var ordered = new List<DayOfWeekContainer>
                {
                    new(System.DayOfWeek.Sunday),
                    new(System.DayOfWeek.Monday),
                    new(System.DayOfWeek.Tuesday),
                    new(System.DayOfWeek.Wednesday),
                    new(System.DayOfWeek.Thursday),
                    new(System.DayOfWeek.Friday),
                    new(System.DayOfWeek.Saturday)
                };

                // Rotate the week so that it starts on the first day of the week for the current culture
                return [.. ordered.OrderBy(x => (x.value - firstDayOffset + 7) % 7)];
            }
        }

        /// <summary>
        /// LogLevels and AiProviders have no setter and are filled once in the constructor.
        /// </summary>
        public Dictionary<string, string> LogLevels { get; }
        public Dictionary<string, string> AiProviders { get; }

        /// <summary>
        /// Labels for the authentication select. The keys are the enum integers that the
        /// Authentication tabs and AttributeIfOnSelect compare with.
        /// </summary>
        public Dictionary<int, string> AuthenticationType { get; set; } = new Dictionary<int, string>
        {
            { (int)Models.Settings.AuthenticationType.ServiceAccount, "Windows" },
            { (int)Models.Settings.AuthenticationType.WindowsImpersonation, "Windows Impersonation" },
            { (int)Models.Settings.AuthenticationType.OAuth2ClientCredentials, "OAuth 2.0 Client Credentials" }
        };

        public Dictionary<string, string> EncryptionAlgorithmList { get; } = new Dictionary<string, string>
        {
            { "AES256-RSA-OAEP", "AES256-RSA-OAEP"}
        };

        public Dictionary<string, string> CertificateStoreList { get; set; } = new Dictionary<string, string>
        {
            { "WindowsCertificateStore", "Windows Certificate Store"},
            { "FileCertificateStore", "File Certificate Store"},
        };

        public Dictionary<string, string> CertificateStoreLocationList { get; set; } = new Dictionary<string, string>
        {
            { "CurrentUser", "Current User"},
            { "LocalMachine", "Local Machine"},
        };

        /// <summary>
        /// The int keys become JSON strings. The KeySize select converts them with "(key*1)", so
        /// the stored KeySize is a number such as 4096.
        /// </summary>
        public Dictionary<int, string> CertificateKeySizeList { get; set; } = new Dictionary<int, string>
        {
            { 2048, "2048 - Minimum recommended" },
            { 3072, "3072 - Good balance of security/performance" },
            { 4096, "4096 - High security" },
            { 7680, "7680 - Very high security (uncommon)" },
            { 8192, "8192 - Maximum practical size" },
            { 15360, "15360 - Extremely rare, mostly theoretical" },
        };

        public StaticValues()
        {
            // Setup LogLevels
            LogLevels = new Dictionary<string, string>();
            foreach (var item in Enum.GetValues(typeof(Serilog.Events.LogEventLevel)))
            {
                // Every LogEventLevel name becomes both key and value, for example "Debug" to
                // "Debug". These are the strings DiagnosticLogLevelIcon compares with 'Debug' and
                // 'Verbose', and the Log Level select stores the key.
                LogLevels.Add(item.ToString(), item.ToString());
            }

            // The AI provider list comes from AiDiagnosticsSchemaBuilder
            AiProviders = AiDiagnosticsSchemaBuilder.GetAiProviders();
        }

        /// <summary>
        /// Option item for the day selects. value is the System.DayOfWeek integer (Sunday 0 through
        /// Saturday 6) and label is its enum name. The lower-case names match item.value and
        /// item.label in the options expressions.
        /// </summary>
        public class DayOfWeekContainer
        {
            public DayOfWeekContainer(DayOfWeek d)
            {
                this.value = (int)d;
                this.label = d.ToString();
            }


            public int value { get; set; }
            public string label { get; set; }
        }
    }
    #endregion
}
