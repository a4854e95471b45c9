/*
 * Produces the JSON that drives the remote configuration editor. The JSON is a tree of tab sets,
 * accordions, repeat lists and input or select fields, each bound to a dotted property path in the
 * agent configuration. GetSchema builds a root tab set whose tabs are filled by the private
 * builder methods and by AiDiagnosticsSchemaBuilder. It places that tab set beside a new
 * StaticValues object in an AutoFieldsContainer and serializes both with Newtonsoft.Json. Field
 * paths inside a repeat are relative to the repeated item, label templates reach items through
 * $AutoField.this with $index and $parent.$index, and select options read lists from
 * $AutoField.values.
 */
using Gallerel.Agent.WebServices.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;
using Gallerel.Libraries.SecretManagement;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace Gallerel.Agent.WebServices.Services
{
    /// <summary>
    /// Has no fields, so every GetSchema call builds and serializes a new tree. That includes a new
    /// StaticValues with its enum and time-zone scans. The builder methods share nothing and each
    /// returns newly created schema objects. The three nested helper classes are public, so they
    /// can be used outside this class.
    /// </summary>
    public class RemoteConfigJsonService : IRemoteConfigJsonService
    {
        // Helpers to add test-id strings to schema UI classes
        public class SchemaRepeatWithTestId : SchemaRepeat
        {
            /// <summary>
            /// Newtonsoft.Json writes public properties by default, so this value goes into the
            /// JSON next to the repeat's own data. It is written as null when the caller passes no
            /// id.
            /// </summary>
            public string? testId { get; set; }
            /// <summary>
            /// Passes every argument except testId straight to the SchemaRepeat constructor. testId
            /// is optional, so callers that omit it get a null id.
            /// </summary>
            public SchemaRepeatWithTestId(string repeatProperty, string label, string description, List<ISchema> children, object defaultValue, string? testId = null)
                : base(repeatProperty, label, description, children, defaultValue)
            {
                this.testId = testId;
            }
        }

        /// <summary>
        /// Same pattern for containers: only the container type goes to the base class. Every
        /// tabset or accordion built with this helper in this class is given an id that starts with
        /// ws-.
        /// </summary>
        public class SchemaContainersWithTestId : SchemaContainers
        {
            public string? testId { get; set; }
            /// <summary>
            /// testId is optional here too. The inner accordions for query parameters, headers and
            /// status codes use the plain SchemaContainers base instead and carry no id.
            /// </summary>
            public SchemaContainersWithTestId(ContainerType containerType, string? testId = null)
                : base(containerType)
            {
                this.testId = testId;
            }
        }

        /// <summary>
        /// Input-field variant of the helper. Unlike the other two, its testId parameter has no
        /// default value, so every call must name one, even if it is null.
        /// </summary>
        public class SchemaInputAttrMsgsWithTestId : SchemaInputAttrMsgs
        {
            public string? testId { get; set; }
            /// <summary>
            /// The six schema arguments go unchanged to SchemaInputAttrMsgs. The attribute and
            /// message objects decide the required, range and show rules for the field; this helper
            /// only adds the id.
            /// </summary>
            public SchemaInputAttrMsgsWithTestId(string property, FieldType fieldType, string label, string description, IAttribute attr, IMessage msgs, string? testId)
                : base(property, fieldType, label, description, attr, msgs)
            {
                this.testId = testId;
            }
        }

        /// <summary>
        /// Entry point. Builds the whole schema tree and option lists on every call and returns
        /// them as one JSON string. No caching is done, so two calls return equal but separately
        /// built output.
        /// </summary>
        public string GetSchema()
        {
            // Create scheme for remote configuration
            var schemeContainer = new AutoFieldsContainer
            {
                values = new StaticValues(),
                schema = new List<ISchema>()
            };

            // Root navigation tabset. The three AddSchemaInContainer calls below each add a tab,
            // given as a key, an HTML label with Font Awesome icon markup, and the child schema
            // list.
            var asc = new SchemaContainersWithTestId(ContainerType.NavigationTabset, "ws-tabs-root");

            // The Monitoring tab's content is itself a tabset. Web-service fields therefore sit
            // three tab levels deep: root, monitoring, then the per-service tabs.
            asc.AddSchemaInContainer("tabMonitoring", "<i class=\"fas fa-eye\"></i> Monitoring", GetMonitoringTab());
            // Settings tab: global agent settings and secret management. None of its fields sit
            // inside a repeat, so their paths start at the configuration root.
            asc.AddSchemaInContainer("tabSettings", "<i class=\"fas fa-gear\"></i> Settings", GetGlobalSettings());
            // Both the label and the content of the AI diagnostics tab come from static methods of
            // AiDiagnosticsSchemaBuilder, not from a builder in this class.
            asc.AddSchemaInContainer("tabAIDiagnostics", AiDiagnosticsSchemaBuilder.GetTabLabel(), AiDiagnosticsSchemaBuilder.GetSchema());

            // Only the root tabset is added to schema; every other node hangs below it.
            schemeContainer.schema.Add(asc);

            // No JsonSerializerSettings are passed. Under Newtonsoft defaults, enums such as
            // HttpStatusCode become numbers, and the int keys of the StaticValues dictionaries
            // become JSON strings. That is why many options expressions use key*1: HttpStatusCodes
            // key 200 arrives as "200", and "200"*1 gives 200 again, equal to the
            // HttpStatusCode.OK value of a default entry.
            var jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(schemeContainer);

            return jsonData;
        }

        /// <summary>
        /// Monitoring tab: a second-level tabset with a Web Services tab and an Applications tab.
        /// It is returned as a one-element list because AddSchemaInContainer takes a list of child
        /// schemas.
        /// </summary>
        private List<ISchema> GetMonitoringTab()
        {
            var sc = new SchemaContainersWithTestId(ContainerType.NavigationTabset, "ws-tabs-monitoring");

            // The Web Services tab holds the repeat of service entries.
            sc.AddSchemaInContainer("tabWebServices", "Web Services", GetWebServicesRepeat());
            // The Applications tab holds the repeat whose entries feed the ApplicationId select of
            // each web service.
            sc.AddSchemaInContainer("tabApplications", "Applications", GetApplicationsRepeat());

            List<ISchema> res = [
                sc
            ];

            return res;
        }

        /// <summary>
        /// Builds the web-service editor from the inside out. A seven-tab tabset for one service is
        /// wrapped in an accordion panel, which is wrapped in a repeat bound to
        /// Settings.Monitoring.WebServices. The returned list holds only that repeat.
        /// </summary>
        private List<ISchema> GetWebServicesRepeat()
        {
            // Inner tabset for one web-service entry. The seven tabs added below are filled by the
            // Get*Tab and GetAuthentication methods. Their field paths are relative to a single
            // entry of the WebServices list.
            var sc = new SchemaContainersWithTestId(ContainerType.NavigationTabset, "ws-monitoring-tabs-webservice");

            // Each tab label holds an icon span whose title attribute gives a tooltip, followed by
            // the visible text.
            sc.AddSchemaInContainer("tabBasicConfig", "<span><i class=\"far fa-fw fa-gear\" title=\"Basic settings\"></i></span> Basic", GetWebServiceBasicSettingsTab());
            sc.AddSchemaInContainer("tabAdvanced", "<span><i class=\"far fa-fw fa-gears\" title=\"Advanced settings\"></i></span> Advanced", GetAdvancedTab());
            sc.AddSchemaInContainer("tabRequest", "<span><i class=\"far fa-fw fa-sign-out\" title=\"Request settings\"></i></span> Request", GetRequestTab());
            sc.AddSchemaInContainer("tabResponse", "<span><i class=\"far fa-fw fa-sign-in fa-rotate-180\" title=\"Response settings\"></i></span> Response", GetResponseTab());
            sc.AddSchemaInContainer("tabResponseBody", "<span><i class=\"far fa-fw fa-gavel\" title=\"Evaluation settings\"></i></span> Evaluate response body", GetResponseBodyTab());
            sc.AddSchemaInContainer("tabCertificate", "<span><i class=\"far fa-fw fa-file-certificate\" title=\"Certificate settings\"></i></span> Certificate", GetCertificateTab());
            // The {{ }} expression in this label is evaluated per entry. It appends (*) when
            // Request.Impersonation.Enabled or Request.BasicAuthentication.Enabled is true for the
            // entry at $index, and appends an empty string otherwise.
            sc.AddSchemaInContainer("tabAuthentication", "<span><i class=\"far fa-fw fa-user-secret\" title=\"Authentication settings\"></i></span> Authentication {{$AutoField.this.Settings.Monitoring.WebServices[$index].Request.Impersonation.Enabled||$AutoField.this.Settings.Monitoring.WebServices[$index].Request.BasicAuthentication.Enabled?'(*)':''}}", GetAuthentication());

            // Accordion around the service tabset, giving each list entry its own panel with a
            // header row.
            var ac = new SchemaContainersWithTestId(ContainerType.Accordion, "ws-monitoring-accordion-webservice");

            // Header for each entry. The ng-show span shows a red ban icon only while the entry's
            // Enabled flag is false, followed by the entry's Name. Both bindings read the entry at
            // $index of the enclosing repeat.
            ac.AddSchemaInContainer("accordion-webservice", "<span ng-show=\"!$AutoField.this.Settings.Monitoring.WebServices[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> {{$AutoField.this.Settings.Monitoring.WebServices[$index].Name}}", [
                sc
            ]);

            // Passed as the repeat's defaultValue and serialized with the schema. Its shape
            // mirrors the relative paths used by the tab fields, such as Enabled, Request.Timeout
            // and Response.ErrorTime. Selects start on options that exist: RetryStatusCode 0 is
            // the OK key of RetryStatusCodes, and My, LocalMachine and FindBySerialNumber appear
            // in the store lists. ApplicationId is null, so the required Application select starts
            // empty. Thresholds keep their order: warning at 1000 ms, error at 2000 ms, and
            // certificate warning at 14 days, error at 7.
            var defaultItem = new WebServiceConfiguration
            {
                Enabled = true,
                Name = "New Web Service",
                ConfigurationId = Guid.Empty,
                Description = string.Empty,
                ApplicationId = null,
                Uri = "http://localhost/",
                PollingInterval = 65,
                Request = new RequestConfiguration
                {
                    Timeout = 120,
                    AllowRetries = false,
                    RetryCount = 3,
                    RetryStatusCode = 0,
                    Method = "GET",
                    Body = string.Empty,
                    Headers = [],
                    QueryParams = [],
                    CertificateAuthentication = new CertificateAuth { Enabled = false, File = string.Empty, CertificatePassword = string.Empty, SourceType = CertificateSourceType.File, Store = new CertificateStore { Name = StoreName.My, FindType = X509FindType.FindBySerialNumber, Location = StoreLocation.LocalMachine, Value = string.Empty, OnlyValidCertificate = true }, Input = string.Empty },
                    Impersonation = new ImpersonationAuth { Enabled = false, DomainUser = string.Empty, Password = string.Empty },
                    BasicAuthentication = new BasicAuth { Enabled = false, User = string.Empty, Password = string.Empty },
                    OAuth2Authentication = new OAuth2Auth { Enabled = false, ClientId = string.Empty, ClientSecret = string.Empty, AuthorizeUrl = string.Empty, CallbackUrl = string.Empty, TokenUrl = string.Empty, Scope = string.Empty },
                    TokenUserNamePasswordAuthentication = new TokenUserNamePasswordAuth { Enabled = false, User = string.Empty, Password = string.Empty, TokenUrl = string.Empty },
                    IsSoapRequest = false,
                    HttpsEvaluateCertificate = true,
                    HttpsCertificateWarningDays = 14,
                    HttpsCertificateErrorDays = 7,
                    HttpsForce = false,
                    HttpsAllowInvalid = false
                },
                Response = new ResponseConfiguration
                {
                    ErrorTimeEnabled = false,
                    ErrorSamplesCount = 5,
                    ErrorTime = 2000,
                    WarningTimeEnabled = false,
                    WarningSamplesCount = 5,
                    WarningTime = 1000,
                    ExpectedHttpStatusCodes = [new ExpectedHttpStatusCode { HttpStatusCode = HttpStatusCode.OK }],
                    BodyEvaluations = []
                }
            };

            // Repeat over the absolute path Settings.Monitoring.WebServices. Its only child is the
            // accordion, so each list entry gets one accordion panel that holds that entry's tabs.
            var layouts = new SchemaRepeatWithTestId(
                repeatProperty: "Settings.Monitoring.WebServices",
                label: "Web Services",
                description: "Each entry is a Web Service configuration to monitor",
                children: [
                    ac
                ],
                defaultValue: defaultItem,
                testId: "ws-repeat-webservices");

            List<ISchema> res = [
              layouts];

            return res;
        }

        /// <summary>
        /// Fields of the Basic tab. ApplicationId is a select whose options come from the live
        /// Settings.Monitoring.Applications list rather than from StaticValues. It stores
        /// item.ApplicationId and shows item.Name, so its choices follow the applications currently
        /// entered on the Applications tab.
        /// </summary>
        private List<ISchema> GetWebServiceBasicSettingsTab()
        {
            // The first three nodes carry test ids; the ApplicationId select is built from
            // SchemaSelectAttrMsgs and has none.
            List<ISchema> res =
               [new SchemaInputAttrMsgsWithTestId(
                    property: "Enabled",
                    fieldType: FieldType.Checkbox,
                    label: "Enable Web Service",
                    description: "When checked, the configured Web Service will be monitored",
                    attr: new AttributeRequired { Required = false },
                    msgs: new MessageRequired(),
                    testId: "ws-webservice-enabled"),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "Name",
                        fieldType: FieldType.Text,
                        label: "Display name",
                        description: "User friendly resource name for the Web Service",
                        attr: new AttributeRequired { Required = true },
                        msgs: new MessageRequired { Required = "Display name is required" },
                        testId: "ws-webservice-name"),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "Description",
                        fieldType: FieldType.TextArea,
                        label: "Description",
                        description: "User friendly description for the Web Service to monitor",
                        attr: new AttributeRequired { Required = false },
                        msgs: new MessageRequired(),
                        testId: "ws-webservice-description"),
                    new SchemaSelectAttrMsgs(
                        property: "ApplicationId",
                        label: "Application",
                        description: "Application to associate this Web Service with",
                        options: "item.ApplicationId as item.Name for item in $AutoField.this.Settings.Monitoring.Applications",
                        attr: new AttributeRequired { Required = true },
                        msgs: new MessageRequired { Required = "Application is required" })
                   ];

            return res;
        }

        /// <summary>
        /// Advanced tab. PollingInterval and Request.Timeout both accept 0 up to 2147483647, which
        /// is int.MaxValue, measured in seconds according to their descriptions. RetryCount and
        /// RetryStatusCode are both linked to the Request.AllowRetries checkbox in this same list
        /// through AttributeShowRequiredOnCheckbox.
        /// </summary>
        private List<ISchema> GetAdvancedTab()
        {
            // The RetryCount description computes the total retry time live from the entry. For a
            // default entry, 3 retries times a 65 second polling interval renders as 195 seconds.
            // Retry Status Code is a plain SchemaSelect whose attr is set in an object
            // initializer, and key*1 turns its keys into 0 for OK and 1 for WARNING.
            List<ISchema> res =
                [new SchemaInputAttrMsgsWithTestId(
                    property: "PollingInterval",
                    fieldType: FieldType.Number,
                    label: "Polling Interval",
                    description: "Polling interval is the interval in seconds at which the Monitoring Agent will trigger the execution of the Web Service configuration",
                    attr: new AttributeRequiredMaxMin() { Min = 0, Max = 2147483647 },
                    msgs: new MessageRequired { Required = "Polling Interval is required" },
                    testId: "ws-webservice-advanced-pollinginterval"),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "Request.Timeout",
                        fieldType: FieldType.Number,
                        label: "Request Timeout",
                        description: "Maximum allowed time in seconds the request is prepared to wait. Should be a value much less than the polling interval",
                        attr: new AttributeRequiredMaxMin() { Min = 0, Max = 2147483647 },
                        msgs: new MessageRequired { Required = "Request Timeout is required" },
                        testId: "ws-webservice-advanced-timeout"),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "Request.AllowRetries",
                        fieldType: FieldType.Checkbox,
                        label: "Allow Retries",
                        description: "When checked, you can alter the returned 'Status Code' during the retries",
                        attr: new AttributeRequired { Required = false },
                        msgs: new MessageRequired(),
                        testId: "ws-webservice-advanced-allowretries"),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "Request.RetryCount",
                        fieldType: FieldType.Number,
                        label: "Number of retries",
                        description: "Number of retries to perform before returning an Error as Status Code. Total time for retrying (Polling Interval * Number of retries): {{$AutoField.this.Settings.Monitoring.WebServices[$index].Request.RetryCount * $AutoField.this.Settings.Monitoring.WebServices[$index].PollingInterval}} seconds",
                        attr: new AttributeShowRequiredOnCheckbox("Request.AllowRetries"),
                        msgs: new MessageRequired { Required = "Number of retries is required" },
                        testId: "ws-webservice-advanced-retrycount"),
                    new Gallerel.Libraries.Agent.AutoFields.Schemas.SchemaSelect(
                        property: "Request.RetryStatusCode",
                        label: "Retry Status Code",
                        description: "Status Code while retrying",
                        options: "(key*1) as value for (key,value) in $AutoField.values.RetryStatusCodes")
                        { attr = new Gallerel.Libraries.Agent.AutoFields.Attributes.AttributeShowRequiredOnCheckbox("Request.AllowRetries") }
                   ];

            return res;
        }

        /// <summary>
        /// Request tab: four fixed fields followed by two nested repeats. Uri sits on the entry
        /// itself, while Method, IsSoapRequest and Body sit under Request, matching where the
        /// default item keeps them.
        /// </summary>
        private List<ISchema> GetRequestTab()
        {
            List<ISchema> res =
                [new SchemaInputAttrMsgsWithTestId(
                        property: "Uri",
                        fieldType: FieldType.Text,
                        label: "URI",
                        description: "The HTTP/HTTPS address to invoke",
                        attr: new AttributeRequired { Required = true },
                        msgs: new MessageRequired { Required = "URI is required" },
                        testId: "ws-webservice-request-uri"),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "Request.Method",
                        fieldType: FieldType.Text,
                        label: "Method",
                        description: "HTTP method (GET, POST, etc.)",
                        attr: new AttributeRequired { Required = true },
                        msgs: new MessageRequired { Required = "Method is required" },
                        testId: "ws-webservice-request-method"),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "Request.IsSoapRequest",
                        fieldType: FieldType.Checkbox,
                        label: "SOAP",
                        description: "When checked, the target Web Service is SOAP and you must provide a Body with proper and valid content",
                        attr: new AttributeRequired { Required = false },
                        msgs: new MessageRequired(),
                        testId: "ws-webservice-request-issoap"),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "Request.Body",
                        fieldType: FieldType.TextArea,
                        label: "Body",
                        description: "Body to use for the request (required for SOAP based Web Services)",
                        attr: new AttributeRequired { Required = false },
                        msgs: new MessageRequired(),
                        testId: "ws-webservice-request-body")
                ];

            // Query-parameter repeat, nested inside the web-service repeat. New rows start with
            // IsDateTime and IsUTC both true. The IsUTC checkbox and Format field are linked to
            // IsDateTime, and the TimeZoneId select is linked to IsUTC through
            // AttributeHideOnCheckbox.
            var repeatRequest_QueryParams = new SchemaRepeat(
                propertyRepeatInTs: "Request.QueryParams",
                labelRenderUi: "Query Parameters",
                description: "List of uniquely named query parameters. NOTE: When set, the system adds these to generate the actual URI.",
                children: RepeatRequest_QueryParamsSchema(),
                defaultValue: new QueryParam { Name = string.Empty, Value = string.Empty, IsDateTime = true, IsUTC = true });

            // Appended after the fixed fields, so the query-parameter repeat follows Body in the
            // returned list.
            res.Add(repeatRequest_QueryParams);

            // Header repeat, built the same way as the query parameters. New rows start with an
            // empty Name and Value.
            var repeatRequest_Headers = new SchemaRepeat(
                propertyRepeatInTs: "Request.Headers",
                labelRenderUi: "Headers",
                description: "List of uniquely named HTTP headers. NOTE: When set, the system adds these to the invocation call.",
                children: RepeatRequest_HeadersSchema(),
                defaultValue: new RequestHeader { Name = string.Empty, Value = string.Empty });

            res.Add(repeatRequest_Headers);

            return res;
        }

        /// <summary>
        /// Child schema for one query-parameter row, wrapped in its own accordion. The paths here,
        /// such as Name, Value and IsDateTime, are relative to the QueryParam row, one level below
        /// the web-service entry.
        /// </summary>
        private static List<ISchema> RepeatRequest_QueryParamsSchema()
        {
            // TimeZoneId stores the time zone Id, taken from the TimeZoneList keys. The Format
            // field takes a date-time format string such as yyyy-MM-dd.
            var res = new List<ISchema>
            {
                new SchemaInputAttrMsgsWithTestId(
                    property: "Name",
                    fieldType: FieldType.Text,
                    label: "Name",
                    description: "Name of the query parameter",
                    attr: new AttributeRequired { Required = true },
                    msgs: new MessageRequired { Required = "Query parameter name is required" },
                    testId: "ws-webservice-query-name"),
                new SchemaInputAttrMsgsWithTestId(
                    property: "Value",
                    fieldType: FieldType.Text,
                    label: "Value",
                    description: "Value of the query parameter. NOTE: Review the documentation to learn about how to perform dynamic date-time replacements",
                    attr: new AttributeRequired { Required = true },
                    msgs: new MessageRequired { Required = "Value for query parameter is required" },
                    testId: "ws-webservice-query-value"),
                new SchemaInputAttrMsgsWithTestId(
                    property: "IsDateTime",
                    fieldType: FieldType.Checkbox,
                    label: "Is Date Time",
                    description: "When checked, additional options must be set, generating the date-time",
                    attr: new AttributeRequired { Required = false },
                    msgs: new MessageRequired(),
                    testId: "ws-webservice-query-isdatetime"),
                new SchemaInputAttrMsgsWithTestId(
                    property: "IsUTC",
                    fieldType: FieldType.Checkbox,
                    label: "Is UTC",
                    description: "When checked, the generated date-time is in UTC",
                    attr: new AttributeShowOnCheckbox("IsDateTime"),
                    msgs: new MessageRequired(),
                    testId: "ws-webservice-query-isutc"),
                new SchemaSelectAttrMsgs(
                    property: "TimeZoneId",
                    label: "Time Zone",
                    description: "Choose the Time Zone of the time to generate",
                    options: "(key) as value for (key,value) in $AutoField.values.TimeZoneList",
                    attr: new AttributeHideOnCheckbox("IsUTC"),
                    msgs: new MessageRequired()),
                new SchemaInputAttrMsgsWithTestId(
                    property: "Format",
                    fieldType: FieldType.Text,
                    label: "Format",
                    description: "for example yyyy-MM-dd",
                    attr: new AttributeShowOnCheckbox("IsDateTime"),
                    msgs: new MessageRequired(),
                    testId: "ws-webservice-query-Format")
            };

            // A plain SchemaContainers, unlike the outer containers, so this accordion carries no
            // test id.
            var sc = new SchemaContainers(ContainerType.Accordion);

            // The header shows the row's Name: Value. $parent.$index picks the enclosing web
            // service and $index picks the row. For service 2 and parameter 0, it reads
            // WebServices[2].Request.QueryParams[0].
            sc.AddSchemaInContainer(
                label: "queryParamsContainer",
                labelRenderUi: "{{$AutoField.this.Settings.Monitoring.WebServices[$parent.$index].Request.QueryParams[$index].Name}}: {{$AutoField.this.Settings.Monitoring.WebServices[$parent.$index].Request.QueryParams[$index].Value}}",
                children: res);

            // Returns only the accordion; the field list is reachable only through it.
            return [sc];
        }

        /// <summary>
        /// Same shape as the query-parameter schema. The header Name is required, Value is
        /// optional, and both sit inside an accordion panel labelled Name: Value.
        /// </summary>
        private static List<ISchema> RepeatRequest_HeadersSchema()
        {
            var res = new List<ISchema>
            {
                new SchemaInputAttrMsgsWithTestId(
                    property: "Name",
                    fieldType: FieldType.Text,
                    label: "Name",
                    description: "Name/Key of the header",
                    attr: new AttributeRequired { Required = true },
                    msgs: new MessageRequired { Required = "Name is required" },
                    testId: "ws-webservice-header-name"),
                new SchemaInputAttrMsgsWithTestId(
                    property: "Value",
                    fieldType: FieldType.Text,
                    label: "Value",
                    description: "Value for this header",
                    attr: new AttributeRequired { Required = false },
                    msgs: new MessageRequired(),
                    testId: "ws-webservice-header-value"),
            };

            var sc = new SchemaContainers(ContainerType.Accordion);

            // Uses the same two-level indexing as the query parameters. Header 1 of service 0
            // reads WebServices[0].Request.Headers[1].
            sc.AddSchemaInContainer(
                label: "headersContainer",
                labelRenderUi: "{{$AutoField.this.Settings.Monitoring.WebServices[$parent.$index].Request.Headers[$index].Name}}: {{$AutoField.this.Settings.Monitoring.WebServices[$parent.$index].Request.Headers[$index].Value}}",
                children: res);

            return [sc];
        }

        /// <summary>
        /// Response tab: the expected status-code repeat, then a warning block and an error block.
        /// In each block, the time and samples-count fields are linked to that block's own Enabled
        /// checkbox, so the warning and error thresholds can be switched independently.
        /// </summary>
        private List<ISchema> GetResponseTab()
        {
            List<ISchema> res =
                [];

            // New rows default to HttpStatusCode.OK, the same single entry a new web service
            // starts with.
            var repeatResponse_ExpectedHttpStatusCodes = new SchemaRepeat(
            propertyRepeatInTs: "Response.ExpectedHttpStatusCodes",
            labelRenderUi: "List of expected HTTP Status Response Codes:",
            description: string.Empty,
            children: RepeatResponse_ExpectedHttpStatusCodesSchema(),
            defaultValue: new ExpectedHttpStatusCode { HttpStatusCode = HttpStatusCode.OK }
            );

            res.Add(repeatResponse_ExpectedHttpStatusCodes);

            // The defaults for this block come from the web-service default item. Warning is at
            // 1000 ms with 5 samples and error at 2000 ms with 5 samples, and both checkboxes
            // start unchecked.
            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Response.WarningTimeEnabled",
                        fieldType: FieldType.Checkbox,
                        label: "Use Warning Time",
                        description: "When checked, the Response time is evaluated",
                        attr: new AttributeRequired { Required = false },
                        msgs: new MessageRequired(),
                        testId: "ws-webservice-response-warning-enabled"));

            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Response.WarningTime",
                        fieldType: FieldType.Number,
                        label: "Warning Time",
                        description: "Maximum allowed Response time in milliseconds",
                        attr: new AttributeShowRequiredOnCheckbox("Response.WarningTimeEnabled"),
                        msgs: new MessageRequired { Required = "Warning Time is required" },
                        testId: "ws-webservice-response-warning-time"));

            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Response.WarningSamplesCount",
                        fieldType: FieldType.Number,
                        label: "Warning samples count",
                        description: "Number of samples allowed above threshold before raising a Warning alert",
                        attr: new AttributeShowRequiredOnCheckbox("Response.WarningTimeEnabled"),
                        msgs: new MessageRequired { Required = "Warning Samples Count is required" },
                        testId: "ws-webservice-response-warning-samples"));

            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Response.ErrorTimeEnabled",
                        fieldType: FieldType.Checkbox,
                        label: "Use Error Time",
                        description: "When checked, the Response time is evaluated",
                        attr: new AttributeRequired { Required = false },
                        msgs: new MessageRequired(),
                        testId: "ws-webservice-response-error-enabled"));

            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Response.ErrorTime",
                        fieldType: FieldType.Number,
                        label: "Error Time",
                        description: "Maximum allowed Response time in milliseconds",
                        attr: new AttributeShowRequiredOnCheckbox("Response.ErrorTimeEnabled"),
                        msgs: new MessageRequired { Required = "Error Time is required" },
                        testId: "ws-webservice-response-error-time"));

            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Response.ErrorSamplesCount",
                        fieldType: FieldType.Number,
                        label: "Error samples count",
                        description: "Number of samples allowed above threshold before raising an Error alert",
                        attr: new AttributeShowRequiredOnCheckbox("Response.ErrorTimeEnabled"),
                        msgs: new MessageRequired { Required = "Error Samples Count is required" },
                        testId: "ws-webservice-response-error-samples"));

            return res;
        }

        /// <summary>
        /// One select per row, with options from HttpStatusCodes converted by key*1. The accordion
        /// header shows the stored numeric code, for example 200, not the descriptive text.
        /// </summary>
        private static List<ISchema> RepeatResponse_ExpectedHttpStatusCodesSchema()
        {
            var res = new List<ISchema>
            {
                new SchemaSelect(
                    property: "HttpStatusCode",
                    label: "Status Code",
                    description: "Expected Status Code(s) for the Response",
                    options: "(key*1) as value for (key,value) in $AutoField.values.HttpStatusCodes"),
            };

            var sc = new SchemaContainers(ContainerType.Accordion);

            sc.AddSchemaInContainer(
                label: "HttpStatusCodeAccordion",
                labelRenderUi: "{{$AutoField.this.Settings.Monitoring.WebServices[$parent.$index].Response.ExpectedHttpStatusCodes[$index].HttpStatusCode}}",
                children: res);

            return [sc];
        }

        /// <summary>
        /// Certificate tab for HTTPS endpoints. The warning-day and error-day fields are both
        /// linked to Request.HttpsEvaluateCertificate and carry the bounds 100000 and 0. The
        /// default item sets 14 and 7 days, which keeps the warning threshold above the error
        /// threshold.
        /// </summary>
        private List<ISchema> GetCertificateTab()
        {
            List<ISchema> res =
                [new SchemaInputAttrMsgsWithTestId(
                    property: "Request.HttpsEvaluateCertificate",
                    fieldType: FieldType.Checkbox,
                    label: "Evaluate certificate",
                    description: "When checked, the certificate for this HTTPS endpoint is evaluated",
                    attr: new AttributeRequired { Required = false },
                    msgs: new MessageRequired(),
                    testId: "ws-webservice-certificate-evaluate"),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "Request.HttpsCertificateWarningDays",
                        fieldType: FieldType.Number,
                        label: "Warning Days",
                        description: "Trigger the warning state, if the number of days left until the certificate expires is less than 'Warning Days'",
                        attr: new AttrShowRequiredMaxMinOnCheckbox("Request.HttpsEvaluateCertificate", 100000, 0),
                        msgs: new MessageRequired { Required = "Warning Days parameter for certificates is required" },
                        testId: "ws-webservice-certificate-warningdays"),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "Request.HttpsCertificateErrorDays",
                        fieldType: FieldType.Number,
                        label: "Error Days",
                        description: "Trigger the error state, if the number of days left until the certificate expires is less than 'Error Days'",
                        attr: new AttrShowRequiredMaxMinOnCheckbox("Request.HttpsEvaluateCertificate", 100000, 0),
                        msgs: new MessageRequired { Required = "Error Days parameter for certificates is required" },
                        testId: "ws-webservice-certificate-errordays"),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "Request.HttpsForce",
                        fieldType: FieldType.Checkbox,
                        label: "Certificate is required",
                        description: "When checked, the call is required to use the certificate (HTTPS). If there is no certificate, the state is evaluated as an error",
                        attr: new AttributeRequired { Required = false },
                        msgs: new MessageRequired(),
                        testId: "ws-webservice-certificate-httpsforce"),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "Request.HttpsAllowInvalid",
                        fieldType: FieldType.Checkbox,
                        label: "Allow connection for invalid certificates",
                        description: "When checked, allow the connection and continue with the response evaluation even if the certificate is invalid",
                        attr: new AttributeRequired { Required = false },
                        msgs: new MessageRequired(),
                        testId: "ws-webservice-certificate-allowinvalid")
                   ];

            return res;
        }

        /// <summary>
        /// Response-body tab: a single repeat over Response.BodyEvaluations. Its defaultValue is an
        /// anonymous object, serialized like any other value. ExpressionType RegEx and
        /// LogicalOperator 0 match existing keys in ExpressionTypes and LogicalOperators, shown as
        /// RegEx and AND.
        /// </summary>
        private List<ISchema> GetResponseBodyTab()
        {
            List<ISchema> res =
                [];

            var repeatResponse_ResponseEvaluations = new SchemaRepeat(
                propertyRepeatInTs: "Response.BodyEvaluations",
                labelRenderUi: "Response body Evaluations",
                description: "The list of configured response body evaluations",
                children: RepeatResponse_ResponseEvaluationsSchema(),
                defaultValue: new { ExpressionType = "RegEx", Expression = "*", ExpectedResult = string.Empty, LogicalOperator = 0, ExpectNoMatch = false });

            res.Add(repeatResponse_ResponseEvaluations);

            return res;
        }

        /// <summary>
        /// Row fields for one evaluation, returned without an accordion wrapper, unlike the other
        /// repeats' children. ExpressionType options use the string keys as they are.
        /// LogicalOperator uses key*1 because its dictionary keys are ints that arrive as JSON
        /// strings.
        /// </summary>
        private static List<ISchema> RepeatResponse_ResponseEvaluationsSchema()
        {
            return [new SchemaSelect(
                        property: "ExpressionType",
                        label: "Expression Type",
                        description: "The type of expression to use for the validation",
                        options: "key as value for (key,value) in $AutoField.values.ExpressionTypes"),

                new SchemaInputAttrMsgsWithTestId(
                        property: "Expression",
                        fieldType: FieldType.Text,
                        label: "Expression",
                        description: "The actual evaluation expression of the selected 'Expression Type' to apply on the Response body",
                        attr: new AttributeRequired { Required = false },
                        msgs: new MessageRequired(),
                        testId: "ws-webservice-responsebody-expression"),
                new SchemaInputAttrMsgsWithTestId(
                        property: "ExpectNoMatch",
                        fieldType: FieldType.Checkbox,
                        label: "Expect no match",
                        description: "When this option is enabled, if the Expression Type is 'regex match' or 'regex', it will be successful when the regex does not match anything. If the Expression Type 'XPath' or 'JSON Path', it will be successful when the path is not present in the XML or JSON structure (Or, in JSON, if the value is null).",
                        attr: new AttributeRequired { Required = false },
                        msgs: new MessageRequired(),
                        testId: "ws-webservice-responsebody-expectnomatch"),
                new SchemaInputAttrMsgsWithTestId(
                        property: "ExpectedResult",
                        fieldType: FieldType.Text,
                        label: "Expected Result",
                        description: "Value to expect.",
                        attr: new AttributeRequired { Required = false },
                        msgs: new MessageRequired(),
                        testId: "ws-webservice-responsebody-expectedresult"),
                new SchemaSelectAttr(
                        property: "LogicalOperator",
                        label: "Logical Operator",
                        description: "The 'Logical Operator' to use for nested evaluations",
                        options: "(key*1) as value for (key,value) in $AutoField.values.LogicalOperators",
                        attr: new AttributeRequired { Required = true })];
        }

        /// <summary>
        /// Authentication tab with five schemes in sequence: Windows impersonation, basic, OAuth2,
        /// user name with token, and certificate. Each scheme starts with its Enabled checkbox. The
        /// fields after it pass that checkbox path to their show attribute, and secrets use
        /// FieldType.Password.
        /// </summary>
        private List<ISchema> GetAuthentication()
        {
            List<ISchema> res =
                [];

            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Request.Impersonation.Enabled",
                        fieldType: FieldType.Checkbox,
                        label: "Use Windows authentication",
                        description: "When checked, the connection uses a Windows account to authenticate the Request with the Web Service",
                        attr: new AttributeRequired { Required = false },
                        msgs: new MessageRequired(),
                        testId: "ws-webservice-auth-impersonation-enabled"));

            // The C# literal holds DOMAIN followed by two backslash characters and then User.
            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Request.Impersonation.DomainUser",
                        fieldType: FieldType.Text,
                        label: "Domain user name",
                        description: "Format: DOMAIN\\\\User",
                        attr: new AttributeShowRequiredOnCheckbox("Request.Impersonation.Enabled"),
                        msgs: new MessageRequired { Required = "Domain User is required" },
                        testId: "ws-webservice-auth-impersonation-domainuser"));

            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Request.Impersonation.Password",
                        fieldType: FieldType.Password,
                        label: "Password",
                        description: "The password for the account",
                        attr: new AttributeShowRequiredOnCheckbox("Request.Impersonation.Enabled"),
                        msgs: new MessageRequired { Required = "Password is required" },
                        testId: "ws-webservice-auth-impersonation-password"));

            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Request.BasicAuthentication.Enabled",
                        fieldType: FieldType.Checkbox,
                        label: "Use basic authentication",
                        description: "When checked, the connection uses basic credentials to authenticate the Request with the Web Service",
                        attr: new AttributeRequired { Required = false },
                        msgs: new MessageRequired(),
                        testId: "ws-webservice-auth-basic-enabled"));

            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Request.BasicAuthentication.User",
                        fieldType: FieldType.Text,
                        label: "User name",
                        description: "The user name for the account",
                        attr: new AttributeShowRequiredOnCheckbox("Request.BasicAuthentication.Enabled"),
                        msgs: new MessageRequired { Required = "User is required" },
                        testId: "ws-webservice-auth-basic-user"));

            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Request.BasicAuthentication.Password",
                        fieldType: FieldType.Password,
                        label: "Password",
                        description: "The password for the account",
                        attr: new AttributeShowRequiredOnCheckbox("Request.BasicAuthentication.Enabled"),
                        msgs: new MessageRequired { Required = "Password is required" },
                        testId: "ws-webservice-auth-basic-password"));

            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Request.OAuth2Authentication.Enabled",
                        fieldType: FieldType.Checkbox,
                        label: "Use OAuth2 authentication",
                        description: "When checked, the connection uses a OAuth2 scheme to authenticate the Request with the Web Service",
                        attr: new AttributeRequired { Required = false },
                        msgs: new MessageRequired(),
                        testId: "ws-webservice-auth-oauth-enabled"));

            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Request.OAuth2Authentication.ClientId",
                        fieldType: FieldType.Text,
                        label: "Client Id",
                        description: "The client id",
                        attr: new AttributeShowRequiredOnCheckbox("Request.OAuth2Authentication.Enabled"),
                        msgs: new MessageRequired { Required = "Client Id is required" },
                        testId: "ws-webservice-auth-oauth-clientid"));

            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Request.OAuth2Authentication.ClientSecret",
                        fieldType: FieldType.Password,
                        label: "Client Secret",
                        description: "The client secret for the client",
                        attr: new AttributeShowRequiredOnCheckbox("Request.OAuth2Authentication.Enabled"),
                        msgs: new MessageRequired { Required = "Client Secret is required" },
                        testId: "ws-webservice-auth-oauth-clientsecret"));

            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Request.OAuth2Authentication.AuthorizeUrl",
                        fieldType: FieldType.Text,
                        label: "Authorize URL",
                        description: "The authorize URL to receive an authorization code",
                        attr: new AttributeShowRequiredOnCheckbox("Request.OAuth2Authentication.Enabled"),
                        msgs: new MessageRequired { Required = "Authorize URL is required" },
                        testId: "ws-webservice-auth-oauth-authorizeurl"));

            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Request.OAuth2Authentication.TokenUrl",
                        fieldType: FieldType.Text,
                        label: "Token URL",
                        description: "The token URL to redeem the authorization code for an access token.",
                        attr: new AttributeShowRequiredOnCheckbox("Request.OAuth2Authentication.Enabled"),
                        msgs: new MessageRequired { Required = "Token URL is required" },
                        testId: "ws-webservice-auth-oauth-tokenurl"));

            // Scope is the only OAuth2 field that uses AttributeShowOnCheckbox rather than the
            // Required variant, and it carries an empty MessageRequired.
            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Request.OAuth2Authentication.Scope",
                        fieldType: FieldType.Text,
                        label: "Scope",
                        description: "Add a scope to limit the access token. Separate multiple scope entries with the space character",
                        attr: new AttributeShowOnCheckbox("Request.OAuth2Authentication.Enabled"),
                        msgs: new MessageRequired(),
                        testId: "ws-webservice-auth-oauth-scope"));

            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Request.TokenUserNamePasswordAuthentication.Enabled",
                        fieldType: FieldType.Checkbox,
                        label: "Use User name and a token based authentication",
                        description: "When checked, the connection uses a user name, password and a token to authenticate the Request with the Web Service",
                        attr: new AttributeRequired { Required = false },
                        msgs: new MessageRequired(),
                        testId: "ws-webservice-auth-token-enabled"));

            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Request.TokenUserNamePasswordAuthentication.User",
                        fieldType: FieldType.Text,
                        label: "User name",
                        description: "The user name for the account",
                        attr: new AttributeShowRequiredOnCheckbox("Request.TokenUserNamePasswordAuthentication.Enabled"),
                        msgs: new MessageRequired { Required = "User name is required" },
                        testId: "ws-webservice-auth-token-user"));

            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Request.TokenUserNamePasswordAuthentication.Password",
                        fieldType: FieldType.Password,
                        label: "Password",
                        description: "The password for the account",
                        attr: new AttributeShowRequiredOnCheckbox("Request.TokenUserNamePasswordAuthentication.Enabled"),
                        msgs: new MessageRequired { Required = "Password is required" },
                        testId: "ws-webservice-auth-token-password"));

            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Request.TokenUserNamePasswordAuthentication.TokenUrl",
                        fieldType: FieldType.Text,
                        label: "Token URL",
                        description: "The URL to receive an access token.",
                        attr: new AttributeShowRequiredOnCheckbox("Request.TokenUserNamePasswordAuthentication.Enabled"),
                        msgs: new MessageRequired { Required = "Token URL is required" },
                        testId: "ws-webservice-auth-token-tokenurl"));

            // Certificate authentication adds a second condition. After the SourceType select,
            // each field's attribute takes the Enabled path, the SourceType path and one
            // CertificateSourceType value. File and CertificatePassword go with File, the Store
            // fields with Store, and Input with Input.
            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Request.CertificateAuthentication.Enabled",
                        fieldType: FieldType.Checkbox,
                        label: "Use certificate authentication",
                        description: "When checked, the connection uses certificate to authenticate the Request with the Web Service",
                        attr: new AttributeRequired { Required = false },
                        msgs: new MessageRequired(),
                        testId: "ws-webservice-auth-cert-enabled"));

            res.Add(new SchemaSelect(
                        property: "Request.CertificateAuthentication.SourceType",
                        label: "Certificate source",
                        description: string.Empty,
                        options: "(key*1) as value for (key,value) in $AutoField.values.SourceTypes")
            { attr = new AttributeShowRequiredOnCheckbox("Request.CertificateAuthentication.Enabled") });

            // The third argument is the integer value of the enum member, formatted as a string
            // with ToString.
            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Request.CertificateAuthentication.File",
                        fieldType: FieldType.Text,
                        label: "File",
                        description: "Filename of the certificate, placed in the agents folder",
                        attr: new AttributeShowRequiredOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)CertificateSourceType.File).ToString()),
                        msgs: new MessageRequired { Required = "File is required" },
                        testId: "ws-webservice-auth-cert-file"));

            // Uses AttributeShowOnCheckboxAndSelect rather than the Required variant that File
            // uses, which fits the description saying the password is only needed for protected
            // certificates.
            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Request.CertificateAuthentication.CertificatePassword",
                        fieldType: FieldType.Password,
                        label: "Password",
                        description: "The password required to access the certificate information (Only required if its protected)",
                        attr: new AttributeShowOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)CertificateSourceType.File).ToString()),
                        msgs: new MessageRequired { Required = "Password is required" },
                        testId: "ws-webservice-auth-cert-password"));

            // The Store fields start here. The default item sets OnlyValidCertificate to true and
            // uses My, LocalMachine and FindBySerialNumber.
            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Request.CertificateAuthentication.Store.OnlyValidCertificate",
                        fieldType: FieldType.Checkbox,
                        label: "Only Valid Certificate",
                        description: "When checked, only valid certificates to be returned from the search",
                        attr: new AttributeShowOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)CertificateSourceType.Store).ToString()),
                        msgs: new MessageRequired(),
                        testId: "ws-webservice-auth-cert-onlyvalidcertificate"));

            // The options come from CertificateStoreLocation, which has int keys, not from the
            // string-keyed CertificateStoreLocationList.
            res.Add(new SchemaSelect(
                        property: "Request.CertificateAuthentication.Store.Location",
                        label: "Location",
                        description: "One of the enumeration values that specifies the location of certificate store",
                        options: "(key*1) as value for (key,value) in $AutoField.values.CertificateStoreLocation")
            { attr = new AttributeShowRequiredOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)CertificateSourceType.Store).ToString()) });

            res.Add(new SchemaSelect(
                        property: "Request.CertificateAuthentication.Store.Name",
                        label: "Store Name",
                        description: "One of the enumeration values that specifies the name of certificate store",
                        options: "(key*1) as value for (key,value) in $AutoField.values.CertificateStoreName")
            { attr = new AttributeShowRequiredOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)CertificateSourceType.Store).ToString()) });

            // The option keys are X509FindType values as numbers. The chosen find type controls
            // how the Store.Value text below is interpreted when the certificate is searched.
            res.Add(new SchemaSelect(
                        property: "Request.CertificateAuthentication.Store.FindType",
                        label: "Find Type",
                        description: "One of the System.Security.Cryptography.X509Certificates.X509FindType values",
                        options: "(key*1) as value for (key,value) in $AutoField.values.CertificateFindType")
            { attr = new AttributeShowRequiredOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)CertificateSourceType.Store).ToString()) });

            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Request.CertificateAuthentication.Store.Value",
                        fieldType: FieldType.TextArea,
                        label: "Value",
                        description: "The search criteria (Only valid certificates will be returned from the search)",
                        attr: new AttributeShowRequiredOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)CertificateSourceType.Store).ToString()),
                        msgs: new MessageRequired { Required = "Value is required" },
                        testId: "ws-webservice-auth-cert-storevalue"));

            res.Add(new SchemaInputAttrMsgsWithTestId(
                        property: "Request.CertificateAuthentication.Input",
                        fieldType: FieldType.TextArea,
                        label: "Input",
                        description: "Raw input of the certificate",
                        attr: new AttributeShowRequiredOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)CertificateSourceType.Input).ToString()),
                        msgs: new MessageRequired { Required = "Input is required" },
                        testId: "ws-webservice-auth-cert-input"));

            return res;
        }

        /// <summary>
        /// Applications editor: three fields per application, inside an accordion headed Name
        /// (ApplicationId), inside a repeat over Settings.Monitoring.Applications. Web services
        /// refer to these entries through their ApplicationId select.
        /// </summary>
        private List<ISchema> GetApplicationsRepeat()
        {
            List<ISchema> res =
                [
                    new SchemaInputAttrMsgsWithTestId(
                        property: "ApplicationId",
                        fieldType: FieldType.Number,
                        label: "Application ID",
                        description: "Unique positive integer identifying the Application",
                        attr: new AttributeRequiredMaxMin { Required = true, Min = 1, Max = 2147483647 },
                        msgs: new MessageRequired { Required = "Application Id is required" },
                        testId: "ws-applications-applicationid"),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "Name",
                        fieldType: FieldType.Text,
                        label: "Name",
                        description: "Name of the Application",
                        attr: new AttributeRequired { Required = true },
                        msgs: new MessageRequired { Required = "Application name is required" },
                        testId: "ws-applications-name"),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "Description",
                        fieldType: FieldType.TextArea,
                        label: "Description",
                        description: "Short description of the Application",
                        attr: new AttributeRequired { Required = false },
                        msgs: new MessageRequired(),
                        testId: "ws-applications-description")
                ];

            var ac = new SchemaContainersWithTestId(ContainerType.Accordion, "ws-monitoring-accordion-applications");

            // As an example, an application named Billing with id 4 gets the header Billing (4).
            ac.AddSchemaInContainer(
                label: "accordion-application",
                labelRenderUi: "{{$AutoField.this.Settings.Monitoring.Applications[$index].Name}} ({{$AutoField.this.Settings.Monitoring.Applications[$index].ApplicationId}})",
                children: res);

            // New applications default to ApplicationId -1, which is below the Min of 1 set on the
            // ID field, so the value is out of range until a positive id is entered.
            var repeat = new SchemaRepeatWithTestId(
                repeatProperty: "Settings.Monitoring.Applications",
                label: "Applications",
                description: "Use Applications to group Web Services",
                children: [
                    ac],
                defaultValue: new Application { ApplicationId = -1, Name = string.Empty, Description = string.Empty },
                testId: "ws-repeat-applications");

            return [repeat];
        }

        /// <summary>
        /// Settings tab: a tabset with a Basic tab and a Secret Management tab. All fields are
        /// bound to absolute paths from the configuration root.
        /// </summary>
        private List<ISchema> GetGlobalSettings()
        {
            var containerTab = new SchemaContainersWithTestId(ContainerType.NavigationTabset, "ws-tabs-settings");

            containerTab.AddSchemaInContainer("tabBasic", "<i class=\"fas fa-cog\"></i> Basic", GetGeneralFileds());
            containerTab.AddSchemaInContainer("tabSecretManagement", "<i class=\"fas fa-shield-alt\"></i> Secret Management", GetSectetManagementFields());

            List<ISchema> res = [
                containerTab
            ];

            return res;
        }

        /// <summary>
        /// Public, unlike the other builders. Returns two top-level selects, for the algorithm and
        /// the certificate store, followed by a nested tabset. Each select reads a list that holds
        /// exactly one option.
        /// </summary>
        public List<ISchema> GetSectetManagementFields()
        {
            // Stores the selected key, and the only key present is AES256-RSA-OAEP.
            var selectSchemaEncryptionAlgo = new SchemaSelectAttrMsgs(
                property: "SecretManagement.DefaultAlgorithmId",
                label: "Encryption Algorithm",
                description: "Select the encryption algorithm used to protect secrets. This defines how the data is encrypted (symmetric) and how the encryption key is secured (asymmetric).",
                options: "key as value for (key,value) in $AutoField.values.EncryptionAlgorithmList",
                attr: new AttributeRequired { Required = true },
                msgs: new MessageRequired { Required = "Please select a default encryption algorithm" });

            // Stores WindowsCertificateStore, the only entry in CertificateStoreList.
            var selectStoreLocation = new SchemaSelectAttrMsgs(
                property: "SecretManagement.DefaultCertificateStoreId",
                label: "Certificate Store Location",
                description: "Choose where the app should store or look for certificates. On Windows, the certificate is saved under the Personal store of the service account running the app.",
                options: "key as value for (key,value) in $AutoField.values.CertificateStoreList",
                attr: new AttributeRequired { Required = true },
                msgs: new MessageRequired { Required = "Please select a default certificate store" });

            var containerTab = new SchemaContainersWithTestId(ContainerType.NavigationTabset, "ws-tabs-secretmanagement");

            // The only provider tab. Its fields write under
            // SecretManagement.CertificateProvider.WindowsCertificateStore.
            containerTab.AddSchemaInContainer("tabWindowsCertificateStore", "<i class=\"fab fa-fw fa-windows\"></i> Windows Certificate Store", GetWindowsCertificateStoreFields());

            // Return the complete schema for unified secret management tab

            return [selectSchemaEncryptionAlgo, selectStoreLocation, containerTab];
        }

        /// <summary>
        /// Fields for automatic certificate management. The subject, key size, validity and
        /// expiry-threshold fields all take SecretManagement.AutoGenerateCertificate as their
        /// checkbox path. Only the subject passes an extra true argument to its attribute.
        /// </summary>
        private List<ISchema> GetWindowsCertificateStoreFields()
        {
            var checkboxAutoGeneratedAsymmetricCertificate = new SchemaCheckboxOverrideWithTestId(
                property: "SecretManagement.AutoGenerateCertificate",
                label: "Automatically Manage Certificate",
                description: "When enabled, the app will generate and manage the certificate lifecycle automatically. No manual certificate creation or import is needed.",
                testId: "ws-checkbox-windowscertificatestore-autogeneratecertificate");

            // The description asks for a value that starts with CN=, for example
            // CN=MonitoringAgent.
            var inputSchemeCertificateSubject = new SchemaInputAttrMsgsWithTestId(
                property: "SecretManagement.CertificateProvider.WindowsCertificateStore.Subject",
                fieldType: FieldType.Text,
                label: "Subject Name (CN)",
                description: "The subject name for the generated certificate. It should be unique to avoid conflicts. Must start with CN=",
                attr: new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", true),
                msgs: new MessageRequired { Required = "Certificate subject is required" },
                testId: "ws-input-windowscertificatestore-subject");

            // Key sizes have int keys, so the options use key*1. Choosing the 3072 entry stores
            // the number 3072, not its label.
            var selectSchemeCertificateKeySize = new SchemaSelectAttrMsgs(
                property: "SecretManagement.CertificateProvider.WindowsCertificateStore.KeySize",
                label: "Key Size",
                description: "Select the size of the key used in certificate generation. Larger keys offer more security but may affect performance.",
                options: "(key*1) as value for (key,value) in $AutoField.values.CertificateKeySizeList",
                attr: new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate"),
                msgs: new MessageRequired { Required = "Please select the certificate key size" });

            // The validity and expiry-threshold fields are plain day counts with an empty
            // MessageRequired, so they have no custom required text.
            var inputSchemeCertificateValidityDays = new SchemaInputAttrMsgsWithTestId(
                property: "SecretManagement.CertificateProvider.WindowsCertificateStore.CertificateValidityDays",
                fieldType: FieldType.Number,
                label: "Validity (Days)",
                description: "Number of days the generated certificate will be valid before expiration.",
                attr: new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate"),
                msgs: new MessageRequired(),
                testId: "ws-input-windowscertificatestore-certificatevaliditydays");

            var inputSchemeExpirationThresholdDays = new SchemaInputAttrMsgsWithTestId(
                property: "SecretManagement.CertificateProvider.WindowsCertificateStore.ExpirationThresholdDays",
                fieldType: FieldType.Number,
                label: "Expiration Warning Threshold (Days)",
                description: "When the certificate is this many days from expiration, the app will consider it \"about to expire\" and may trigger automatic renewal (if enabled).",
                attr: new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate"),
                msgs: new MessageRequired(),
                testId: "ws-input-windowscertificatestore-expirationthresholddays");

            // Returned with the checkbox first, followed by the four fields linked to it.
            return
            [
                checkboxAutoGeneratedAsymmetricCertificate,
                inputSchemeCertificateSubject,
                selectSchemeCertificateKeySize,
                inputSchemeCertificateValidityDays,
                inputSchemeExpirationThresholdDays
            ];
        }

        /// <summary>
        /// Basic settings, bound at the root: Environment, the global polling interval,
        /// AllowedHosts and the Serilog override level for the Gallerel source. The global interval
        /// has a minimum of 60 seconds, while the per-service PollingInterval allows 0.
        /// </summary>
        private static List<ISchema> GetGeneralFileds()
        {
            // The interval field is the only one here built from plain SchemaInputAttrMsgs, so it
            // has no test id. The log level select stores a LogEventLevel name such as
            // Information.
            List<ISchema> res =
                [
                    new SchemaInputAttrMsgsWithTestId(
                        property: "Environment",
                        fieldType: FieldType.Text,
                        label: "Environment",
                        description: "Environment",
                        attr: new AttributeRequired { Required = true },
                        msgs: new MessageRequired(),
                        testId: "ws-settings-environment"),
                    new SchemaInputAttrMsgs(
                        property: "Settings.Monitoring.IntervalInSeconds",
                        fieldType: FieldType.Number,
                        label: "Global polling interval",
                        description: "Set the polling interval in seconds",
                        attr: new AttributeRequiredMaxMin { Required = true, Max = 2147483647, Min = 60 },
                        msgs: new MessageRequired { Required = "Polling interval is mandatory" }),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "AllowedHosts",
                        fieldType: FieldType.Text,
                        label: "Allowed Hosts",
                        description: "Specifies which host headers are accepted by the application. Use '*' to allow all hosts, or provide a semicolon-separated list of allowed hostnames (e.g., 'example.com;*.example.com'). This is a security feature to prevent host header attacks.",
                        attr: new AttributeRequired { Required = true },
                        msgs: new MessageRequired(),
                        testId: "ws-settings-allowedhosts"),
                    new SchemaSelectAttrMsgs(
                        property: "Serilog.LogLevel.MinimumLevel.Override.Gallerel",
                        label: "Log Level",
                        description: "Log Level used for diagnostics logs",
                        options: "key as value for (key,value) in $AutoField.values.LogLevels",
                        attr: new AttributeRequired { Required = true },
                        msgs: new MessageRequired()),];

            return res;
        }

        /// <summary>
        /// Option lists serialized as the container's values object and read by options expressions
        /// as $AutoField.values followed by the list name. In each dictionary, the key is what gets
        /// stored in the configuration and the value is the text shown. Every list is filled in the
        /// constructor.
        /// </summary>
        private class StaticValues : IValues
        {
            public Dictionary<string, string> CultureInfoList { get; }
            public Dictionary<string, string> LogLevels { get; }
            public Dictionary<string, string> EncryptionAlgorithmList { get; }
            /// <summary>
            /// From here on the lists have public setters; the three above are get-only and are
            /// assigned only in the constructor.
            /// </summary>
            public Dictionary<string, string> CertificateStoreList { get; set; }
            public Dictionary<string, string> CertificateStoreLocationList { get; set; }
            public Dictionary<int, string> CertificateKeySizeList { get; set; }
            public Dictionary<int, string> HttpStatusCodes { get; set; }
            public Dictionary<int, string> RetryStatusCodes { get; set; }
            public Dictionary<string, string> ExpressionTypes { get; set; }
            public Dictionary<int, string> LogicalOperators { get; set; }
            public Dictionary<string, string> TimeZoneList { get; set; }
            public Dictionary<int, string> CertificateStoreName { get; set; }
            /// <summary>
            /// Int-keyed store locations used by the Location select. CertificateStoreLocationList
            /// above holds the same two locations under string keys.
            /// </summary>
            public Dictionary<int, string> CertificateStoreLocation { get; set; }
            public Dictionary<int, string> CertificateFindType { get; set; }
            public Dictionary<int, string> SourceTypes { get; set; }

            /// <summary>
            /// A public field rather than a property. Newtonsoft.Json serializes public fields by
            /// default, so it is written out with the other lists. The keys are provider ids and
            /// the values are display names.
            /// </summary>
            public Dictionary<string, string> AiProviders = [];

            /// <summary>
            /// Runs once for every GetSchema call, because each call creates a new StaticValues.
            /// </summary>
            public StaticValues()
            {
                CultureInfoList = [];

                LogLevels = [];

                // Key and value are both the enum name, so the chosen level is stored as text such
                // as Warning. Enum.GetValues orders the levels by value, from Verbose to Fatal.
                foreach (var item in Enum.GetValues(typeof(LogEventLevel)))
                {
                    LogLevels.Add(item.ToString(), item.ToString());
                }

                // Three fixed providers added one at a time; Dictionary.Add throws if a key is
                // repeated.
                AiProviders.Add("Azure", "Azure OpenAI");
                AiProviders.Add("OpenAI", "OpenAI.com");
                AiProviders.Add("Ollama", "Ollama (Local)");

                EncryptionAlgorithmList = new Dictionary<string, string>
                {
                    { "AES256-RSA-OAEP", "AES256-RSA-OAEP" }
                };

                CertificateStoreList = new Dictionary<string, string>
                {
                    { "WindowsCertificateStore", "Windows Certificate Store" }
                };

                CertificateStoreLocationList = new Dictionary<string, string>
                {
                    { "CurrentUser", "Current User" },
                    {"LocalMachine", "Local Machine" }
                };

                // Six int-keyed sizes from 2048 to 15360. The select stores the number, and the
                // text only labels it.
                CertificateKeySizeList = new Dictionary<int, string>
                {
                    { 2048, "2048 - Minimum recommended" },
                    { 3072, "3072 - Good balance of security/performance" },
                    { 4096, "4096 - High security" },
                    { 7680, "7680 - Very high security (uncommon)" },
                    { 8192, "8192 - Maximum practical size" },
                    { 15360, "15360 - Extremely rare, mostly theoretical"}
                };

                // Ids and display names come from the host operating system, so the list and the
                // format of its ids differ between machines. ToDictionary throws if two zones
                // share an Id.
                TimeZoneList = TimeZoneInfo.GetSystemTimeZones()
                .ToDictionary(
                z => z.Id,         // Key = actual time zone ID (e.g., "America/New_York")
                z => z.DisplayName // Value = user-friendly name
                );

                HttpStatusCodes = [];

                // Enum.GetValues returns one element for each enum name, and HttpStatusCode gives
                // several names to the same number. Ambiguous and MultipleChoices are both 300,
                // Moved and MovedPermanently 301, Found and Redirect 302, RedirectMethod and
                // SeeOther 303, and RedirectKeepVerb and TemporaryRedirect 307. The loop therefore
                // sees those numbers twice.
                foreach (var item in Enum.GetValues(typeof(HttpStatusCode)))
                {
                    // Equals on the boxed enum compares values, so an alias with the same number
                    // lands in the same branch. The branches below give each of those aliased
                    // codes one combined label that names both aliases.
                    if (item.Equals(HttpStatusCode.OK))
                    {
                        // ContainsKey guards the Add, which would throw ArgumentException on the
                        // second alias of a number already present.
                        if (!HttpStatusCodes.ContainsKey((int)item))
                        {
                            HttpStatusCodes.Add((int)item, "OK (200)");
                        }
                        continue;
                    }
                    else if (item.Equals(HttpStatusCode.Ambiguous))
                    {
                        if (!HttpStatusCodes.ContainsKey((int)item))
                        {
                            HttpStatusCodes.Add((int)item, "Multiple Choices / Ambiguous (300)");
                        }
                        continue;
                    }
                    else if (item.Equals(HttpStatusCode.Moved))
                    {
                        if (!HttpStatusCodes.ContainsKey((int)item))
                        {
                            HttpStatusCodes.Add((int)item, "Moved Permanently / Moved (301)");
                        }
                        continue;
                    }
                    else if (item.Equals(HttpStatusCode.Found))
                    {
                        if (!HttpStatusCodes.ContainsKey((int)item))
                        {
                            HttpStatusCodes.Add((int)item, "Found / Redirect (302)");
                        }
                        continue;
                    }
                    else if (item.Equals(HttpStatusCode.RedirectMethod))
                    {
                        if (!HttpStatusCodes.ContainsKey((int)item))
                        {
                            HttpStatusCodes.Add((int)item, "See Other / Redirect Method (303)");
                        }
                        continue;
                    }
                    else if (item.Equals(HttpStatusCode.RedirectKeepVerb))
                    {
                        if (!HttpStatusCodes.ContainsKey((int)item))
                        {
                            HttpStatusCodes.Add((int)item, "Temporary Redirect / Redirect Keep Verb (307)");
                        }
                        continue;
                    }
                    else
                    {
                        // Every other code gets a generated label, and the same guard skips any
                        // later alias of a code already added.
                        if (!HttpStatusCodes.ContainsKey((int)item))
                        {
                            // Enum.GetName returns a name for the value. If it returns null, the
                            // ?? falls back to the value's ToString.
                            var enumName = Enum.GetName(typeof(HttpStatusCode), item) ?? item.ToString();
                            // The regex inserts a space before every capital letter that directly
                            // follows another word character, then the numeric code is appended in
                            // brackets. NotFound becomes Not Found (404), and InternalServerError
                            // becomes Internal Server Error (500).
                            HttpStatusCodes.Add((int)item, $"{Regex.Replace(enumName, "(\\B[A-Z])", " $1")} ({(int)item})");
                        }
                        continue;
                    }
                }

                // Values offered for Request.RetryStatusCode. The default entry uses 0, shown as
                // OK.
                RetryStatusCodes =
                    new Dictionary<int, string>
                    {
                        { 0, "OK"},
                        { 1, "WARNING"}
                    };

                // String keys stored in ExpressionType. The response-body default uses RegEx.
                ExpressionTypes = new Dictionary<string, string>
                {
                    { "JsonPath", "JSON Path" },
                    { "RegEx", "RegEx" },
                    { "RegExIsMatch", "RegEx Match" },
                    { "XPath", "XPath" }
                };

                // 0 and 1 are stored in LogicalOperator. The response-body default of 0 shows as
                // AND.
                LogicalOperators = new Dictionary<int, string>
                {
                    { 0, "AND" },
                    { 1, "OR" }
                };

                // Keys are the numbers of the StoreName enum, matching the numeric Store.Name that
                // the default item serializes to. Eight store names are listed, and My is the
                // default.
                CertificateStoreName = new Dictionary<int, string>
                {
                    { (int)StoreName.My, "My" },
                    { (int)StoreName.AddressBook, "Address Book" },
                    { (int)StoreName.TrustedPeople, "Trusted People" },
                    { (int)StoreName.AuthRoot, "Auth Root" },
                    { (int)StoreName.CertificateAuthority, "Certificate Authority" },
                    { (int)StoreName.Disallowed, "Disallowed" },
                    { (int)StoreName.Root, "Root" },
                    { (int)StoreName.TrustedPublisher, "Trusted Publisher" },
                };

                // Two locations; the default item uses LocalMachine.
                CertificateStoreLocation = new Dictionary<int, string>
                {
                    { (int)StoreLocation.CurrentUser, "Current User" },
                    { (int)StoreLocation.LocalMachine, "Local Machine" },
                };

                // Eleven X509FindType values keyed by their numbers. FindBySerialNumber is the
                // default item's choice.
                CertificateFindType = new Dictionary<int, string>
                {
                    { (int)X509FindType.FindByThumbprint, "Find By Thumbprint" },
                    { (int)X509FindType.FindBySubjectName, "Find By Subject Name" },
                    { (int)X509FindType.FindBySubjectDistinguishedName, "Find By Subject Distinguished Name" },
                    { (int)X509FindType.FindByIssuerName, "Find By Issuer Name" },
                    { (int)X509FindType.FindByTimeValid, "Find By Time Valid" },
                    { (int)X509FindType.FindByExtension, "Find By Extension" },
                    { (int)X509FindType.FindByIssuerDistinguishedName, "Find By Issuer Distinguished Name" },
                    { (int)X509FindType.FindBySerialNumber, "Find By SerialNumber" },
                    { (int)X509FindType.FindBySubjectKeyIdentifier, "Find By Subject Key Identifier" },
                    { (int)X509FindType.FindByTimeExpired, "Find By Time Expired" },
                    { (int)X509FindType.FindByTimeNotYetValid, "Find By Time Not Yet Valid" }
                };

                // The three source types that the certificate fields switch on. File goes with the
                // File and CertificatePassword fields, Store with the Store fields, and Input with
                // the Input field. The default item uses File.
                SourceTypes = new Dictionary<int, string>
                {
                    { (int)CertificateSourceType.File, "File" },
                    { (int)CertificateSourceType.Input, "Raw input" },
                    { (int)CertificateSourceType.Store, "Store" }
                };
            }
        }
    }
}
