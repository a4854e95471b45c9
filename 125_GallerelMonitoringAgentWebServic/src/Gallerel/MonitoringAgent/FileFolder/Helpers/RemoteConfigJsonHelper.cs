/*
 * Produces, as a JSON string, the form description that a front end renders to edit the agent's
 * remote configuration. The description covers which fields exist, how they are grouped into tabs
 * and accordions, and which validation and show/hide rules apply to them. GetSchema is the only
 * public entry point. It builds a top-level tab container, fills each tab with ISchema lists
 * returned by private builder methods, and pairs each repeat with a prefilled model instance. The
 * builders share no state and create fresh objects on every call. Property strings are paths
 * relative to the object that the enclosing repeat iterates. The {{ }} and $AutoField expressions
 * are evaluated by the front end, not here.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.Libraries.Contracts.DataContracts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields;
using System.Net;
using Gallerel.MonitoringAgent.WebServices.Models;
using Gallerel.Libraries.Models.Generic.Base.Data;
using System.Security.Cryptography.X509Certificates;
using Gallerel.Libraries.Models.Generic.Base.Windows;

namespace Gallerel.MonitoringAgent.FileFolder.Helpers
{
    /// <summary>
    /// Class RemoteConfigJsonHelper - Building the Remote Setup model that uses Auto Fields.
    /// </summary>
    public static class RemoteConfigJsonHelper
    {
        /// <summary>
        /// Gets the schema.
        /// </summary>
        /// <returns>string.</returns>
        public static string GetSchema()
        {
            // Builds the whole schema tree and serializes it in one pass. The values object
            // carries the static lookup lists that the select expressions later read through
            // $AutoField.values, such as HttpStatusCodes, SourceTypes and TimeZoneList. The schema
            // list starts empty and only receives the tab container added below.
            var autoFieldsContainer = new AutoFieldsContainer
            {
                values = new WebServicesStaticValues(),
                schema = new List<ISchema>()
            };

            // Top-level container rendered as tabs. The three AddSchemaInContainer calls below set
            // the tab order: Web Services, Applications, Settings.
            var SchemaContainerTabWebServices = new SchemaContainers(ContainerType.tab);

            // Repeat over the root "WebServices" array. Each entry is edited through the nested
            // tabs built by GetMainAccordion. WebServiceModel supplies the prefilled instance that
            // goes with the repeat: enabled, polling every 30 seconds, a GET to a localhost
            // address, and only 200 OK expected.
            var schemaRepeatWebServices = new SchemaRepeat("WebServices", "Web Service configurations:",
                "Each entry is one configuration and ultimately one Resource to monitor",
                RepeatWebServicesSchema(), WebServiceModel());

            // Repeat over the root "Applications" array. The paired Application has ApplicationId
            // -1, which is below the minimum of 1 that GetApplicationsAccordion enforces. An entry
            // left at that value therefore fails validation until a real ID is typed.
            var schemaRepeatApplications = new SchemaRepeat("Applications", "Applications",
                "Use the Applications entries to identify and logically group your Web Services",
                RepeatApplicationsSchema(), new Application { ApplicationId = -1, Name = string.Empty, Description=string.Empty });

            // Each call registers one tab with an id, a label that may contain HTML, and the
            // schema shown inside it. The repeat objects are passed in directly as the tab
            // content.
            SchemaContainerTabWebServices.AddSchemaInContainer("tabWebServices", "Web Services", schemaRepeatWebServices);
            SchemaContainerTabWebServices.AddSchemaInContainer("tabApplication", "Applications", schemaRepeatApplications);
            // The Settings label embeds an HTML span whose ng-show reads $AutoField.this.Debug. A
            // warning bug icon therefore appears in the tab header only while the root Debug
            // checkbox from GetSettingsTab is checked. The HTML is passed as raw text, so its
            // inner quotes must stay escaped inside the C# literal.
            SchemaContainerTabWebServices.AddSchemaInContainer("tabSettings", "<span ng-show=\"$AutoField.this.Debug\"><i class=\"far fa-fw fa-bug text-warning\" title=\"Disabled\"></i></span> Settings", GetSettingsTab());

            // This container is the only schema added to the root here; every other schema hangs
            // below it.
            autoFieldsContainer.AddSchema(SchemaContainerTabWebServices);

            // Newtonsoft serializes with default settings, so JSON names follow the member names
            // of the AutoFields types (for example values and schema) unless attributes on those
            // types rename them.
            return JsonConvert.SerializeObject(autoFieldsContainer);
        }

        /// <summary>
        /// Default WebService paired with the WebServices repeat. Every authentication block is
        /// present but disabled, with empty strings, so nested paths such as
        /// Request.BasicAuthentication.Enabled already resolve in the default entry. Timing:
        /// PollingInterval 30 s, Request.Timeout 120 s, RetryCount 3 with retries off. Response
        /// thresholds are 1000 ms for warning and 2000 ms for error, each with 5 samples and both
        /// disabled. Certificate expiry warns at 14 days and errors at 7. The certificate store
        /// defaults to LocalMachine/My, searched by serial number.
        /// </summary>
        private static WebService WebServiceModel() => new WebService
        {
            ApplicationId = null,
            Description = "",
            Enabled = true,
            Name = "Name",
            PollingInterval = 30,
            Uri = "http://localhost/",
            Request = new Request
            {
                Timeout = 120,
                AllowRetries = false,
                RetryCount = 3,
                Method = "GET",
                Body = "",
                Headers = new List<RequestHeader>(),
                CertificateAuthentication = new CertificateAuth
                {
                    Enabled = false,
                    File = "",
                    CertificatePassword = "",
                    SourceType = SourceType.File,
                    Store = new Gallerel.MonitoringAgent.WebServices.Models.Store() { Name = StoreName.My, FindType = X509FindType.FindBySerialNumber, Location = StoreLocation.LocalMachine, Value = "", OnlyValidCertificate = true },
                    Input = ""
                },
                Impersonation = new Impersonation
                {
                    Enabled = false,
                    DomainUser = "",
                    Password = ""
                },
                BasicAuthentication = new BasicAuthentication
                {
                    Enabled = false,
                    User = "",
                    Password = ""
                },
                OAuth2Authentication = new OAuth2Authentication
                {
                    Enabled = false,
                    ClientId = "",
                    ClientSecret = "",
                    AuthorizeUrl = "",
                    CallbackUrl = "",
                    TokenUrl = "",
                    Scope = ""
                },
                TokenUserNamePasswordAuthentication = new TokenUserNamePasswordAuthentication
                {
                    Enabled = false,
                    User = "",
                    Password = "",
                    TokenUrl = ""
                },
                IsSoapRequest = false,
                HttpsEvaluateCertificate = true,
                HttpsCertificateWarningDays = 14,
                HttpsCertificateErrorDays=7
            },

            Response = new Response
            {
                ErrorTimeEnabled = false,
                ErrorSamplesCount = 5,
                ErrorTime = 2000,
                WarningTimeEnabled = false,
                WarningSamplesCount = 5,
                WarningTime = 1000,
                ExpectedHttpStatusCodes = new List<ExpectedHttpStatusCode>{new ExpectedHttpStatusCode{HttpStatusCode = HttpStatusCode.OK }},
                BodyEvaluations = new List<BodyEvaluation>()
            },
        };

        /// <summary>
        /// Root-level fields. Their paths, Environment and Debug, sit beside WebServices and
        /// Applications rather than inside an entry. Debug is the value the Settings tab label
        /// reads. Environment is required and has its own message.
        /// </summary>
        private static List<ISchema> GetSettingsTab() => new List<ISchema>
        {
            new SchemaInputAttrMsgs("Environment", FieldType.text, "Environment", "The name for the type of environment (Test/Prod/QA)",
                new AttributeRequired { Required = true},
                new MessageRequired{Required = "Environment is Required"}),

            new SchemaCheckbox("Debug", "Debug", "When checked, the agent will write detailed debug information to the local log file. This option is disabled by default")
       };

        /// <summary>
        /// Wraps the single accordion from GetMainAccordion in a list because SchemaRepeat takes a
        /// schema list. Each WebServices entry thus renders as one accordion panel that holds the
        /// nested tabs.
        /// </summary>
        private static List<ISchema> RepeatWebServicesSchema() => new List<ISchema>
        {
            GetMainAccordion()
        };

        /// <summary>
        /// Same one-item wrapping for query parameter entries; the accordion from
        /// GetQueryParamsAccordion is the whole per-entry layout.
        /// </summary>
        private static List<ISchema> RepeatRequest_QueryParamsSchema() => new List<ISchema>
        {
            GetQueryParamsAccordion()
        };

        /// <summary>
        /// One-item wrapping for header entries, using GetHeadersAccordion.
        /// </summary>
        private static List<ISchema> RepeatRequest_HeadersSchema() => new List<ISchema>
        {
            GetHeadersAccordion()
        };

        /// <summary>
        /// One-item wrapping for expected status code entries, using
        /// GetResponseExpectedHttpStatusCodesAccordion.
        /// </summary>
        private static List<ISchema> RepeatResponse_ExpectedHttpStatusCodesSchema() => new List<ISchema>
        {
            GetResponseExpectedHttpStatusCodesAccordion()
        };

        /// <summary>
        /// Fields of one BodyEvaluation entry, listed directly instead of inside a titled
        /// accordion. ExpectNoMatch drives ExpectedResult: the result field is hidden while
        /// ExpectNoMatch is checked. In both selects, "key*1" multiplies the string key by one so
        /// the stored value is a number, which is the form the enum properties of the model take.
        /// LogicalOperator is required.
        /// </summary>
        private static List<ISchema> RepeatResponse_ResponseEvaluationsSchema() => new List<ISchema>
        {
            new SchemaSelect("ExpressionType", "Expression Type", "The type of expression to use for the validation",
                "(key*1) as value for (key,value) in $AutoField.values.ExpressionTypes"),

            new SchemaInput(property: "Expression", fieldType: FieldType.text, label: "Expression",
                description: "The actual evaluation expression of the selected 'Expression Type' to apply on the Response body"),

            new SchemaInput(property: "ExpectNoMatch", fieldType: FieldType.checkbox, label: "Expect no match",
                description: "When this option is enabled, if the Expression Type is 'regex match' or 'regex', it will be successful when the regex does not match anything. If the Expression Type 'XPath' or 'JSON Path', it will be successful when the path is not present in the XML or JSON structure (Or, in JSON, if the value is null)."),

            new SchemaInputAttr(property: "ExpectedResult", fieldType: FieldType.text, label: "Expected Result",
                description: "Value to expect.",
                attribute: new AttributeHideOnCheckbox("ExpectNoMatch")),

            new SchemaSelectAttr(property: "LogicalOperator", label: "Logical Operator",
                description: "The 'Logical Operator' to use for nested evaluations",
                list: "(key*1) as value for (key,value) in $AutoField.values.LogicalOperators",
                attr: new AttributeRequired { Required = true })
        };

        /// <summary>
        /// Builds the per-entry layout for a WebServices entry. An inner tab container with seven
        /// tabs is wrapped in a one-item list and placed in an accordion whose single panel title
        /// shows the entry's name. The repeat therefore nests accordion, then tabs, then fields.
        /// </summary>
        private static ISchema GetMainAccordion()
        {
            // Holds the inner tab container, because AddSchemaInContainer on the accordion below
            // takes a list of schemas.
            var Schemas = new List<ISchema>();
            // Inner tabs for one entry. Field paths inside them resolve against the current
            // WebServices entry; for example, Request.Timeout means
            // WebServices[i].Request.Timeout.
            var SchemaContainerTabWebService = new SchemaContainers(ContainerType.tab);
            Schemas.Add(SchemaContainerTabWebService);

            // Labels carry raw HTML for the icons. The order of these calls is the tab order
            // inside each entry.
            SchemaContainerTabWebService.AddSchemaInContainer("tabBasicConfig", "<span><i class=\"far fa-fw fa-gear\" title=\"Basic settings\"></i></span> Basic", GetBasicSettingsTab());
            // Polling, timeout and retry settings, from GetAdvancedTab.
            SchemaContainerTabWebService.AddSchemaInContainer("tabAdvancedTab", "<span><i class=\"far fa-fw fa-gears\" title=\"Advanced settings\"></i></span> Advanced", GetAdvancedTab());
            SchemaContainerTabWebService.AddSchemaInContainer("tabRequest", "<span><i class=\"far fa-fw fa-sign-out\" title=\"Request settings\"></i></span> Request", GetRequestTab());
            SchemaContainerTabWebService.AddSchemaInContainer("tabResponse", "<span><i class=\"far fa-fw fa-sign-in fa-rotate-180\" title=\"Response settings\"></i></span> Response", GetResponseTab());
            SchemaContainerTabWebService.AddSchemaInContainer("tabResponseBody", "<span><i class=\"far fa-fw fa-gavel\" title=\"Evaluation settings\"></i></span> Evaluate response body", GetResponseBodyTab());

            // Covers checking the target endpoint's HTTPS certificate. Client certificate
            // authentication is configured separately, under the Authentication tab.
            SchemaContainerTabWebService.AddSchemaInContainer("tabCertificate", "<span><i class=\"far fa-fw fa-file-certificate\" title=\"Certificate settings\"></i></span> Certificate", GetCertificateTab());
            // The label appends "(*)" through an interpolated expression when Impersonation or
            // Basic authentication is enabled on this entry. $index is the entry's position in
            // WebServices, so the third entry reads WebServices[2]. The OAuth2, token and
            // certificate checkboxes are not part of this expression.
            SchemaContainerTabWebService.AddSchemaInContainer("tabAuthentication", "<span><i class=\"far fa-fw fa-user-secret\" title=\"Authentication settings\"></i></span> Authentication {{$AutoField.this.WebServices[$index].Request.Impersonation.Enabled||$AutoField.this.WebServices[$index].Request.BasicAuthentication.Enabled?'(*)':''}}", GetAuthentication());

            // Outer accordion with one panel per entry. The title shows a red ban icon while
            // Enabled is false, followed by the interpolated Name, so the default entry first
            // appears as "Name".
            var schemaWebService = new SchemaContainers(ContainerType.accordion);
            schemaWebService.AddSchemaInContainer("accordionWebService",
                "<span ng-show=\"!$AutoField.this.WebServices[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> {{$AutoField.this.WebServices[$index].Name}}",
                Schemas);
            return schemaWebService;
        }

        /// <summary>
        /// Timing and retry fields. PollingInterval and Request.Timeout are required numbers
        /// between 0 and Int32.MaxValue. RetryCount and RetryStatusCode are shown and required only
        /// while Request.AllowRetries is checked. The RetryCount help text computes the total retry
        /// time in the browser as RetryCount × PollingInterval; with the defaults that is 3 × 30 =
        /// 90 seconds.
        /// </summary>
        private static List<ISchema> GetAdvancedTab() => new List<ISchema>
        {
            new SchemaInputAttrMsgs(property: "PollingInterval", fieldType: FieldType.number, label: "Polling Interval",
                description: "Polling interval is the interval in seconds at which the Monitoring Agent will trigger the execution of the Web Service configuration",
                attr: new AttributeRequiredMaxMin { Max = Int32.MaxValue, Min = 0 },
                msgs: new MessageRequired { Required = "Polling Interval is required" }),

            new SchemaInputAttrMsgs(property: "Request.Timeout", fieldType: FieldType.number, label: "Request Timeout",
                description: "Maximum allowed time in seconds the request is prepared to wait. Should be a value much less than the polling interval",
                attr: new AttributeRequiredMaxMin { Max = Int32.MaxValue, Min = 0 },
                msgs: new MessageRequired { Required = "Request Timeout is required" }),

            new SchemaCheckbox(
                property: "Request.AllowRetries",
                label: "Allow Retries",
                description: "When checked, you can alter the returned 'Status Code' during the retries"),

            new SchemaInputAttrMsgs(property: "Request.RetryCount", fieldType: FieldType.number, label: "Number of retries",
                description: "Number of retries to perform before returning an Error as Status Code. Total time for retrying (Polling Interval * Number of retries): {{$AutoField.this.WebServices[$index].Request.RetryCount * $AutoField.this.WebServices[$index].PollingInterval}} seconds",
                attr: new AttrShowRequiredOnCheckbox("Request.AllowRetries"),
                msgs: new MessageRequired { Required = "Number of retries is required" }),

            new SchemaSelect("Request.RetryStatusCode", "Retry Status Code", "Status Code while retrying",
                "(key*1) as value for (key,value) in $AutoField.values.RetryStatusCodes")
            { attr = new AttrShowRequiredOnCheckbox("Request.AllowRetries") },
        };

        /// <summary>
        /// Basic tab: an Enabled checkbox, a required Name, an optional Description, then the
        /// Application selector appended by AddApplicationIdSchema. Name also feeds the accordion
        /// title built in GetMainAccordion.
        /// </summary>
        private static List<ISchema> GetBasicSettingsTab()
        {
            List<ISchema> tabOptions = new List<ISchema>
            {
                 new SchemaInput(
                    property: "Enabled",
                    fieldType: FieldType.checkbox,
                    label: "Enable Web Services monitoring",
                    description:
                        "When checked, the configured Web Service will be monitored"),
            };

            // Name for resource
            tabOptions.Add(new SchemaInputAttrMsgs(property: "Name",
                                                fieldType: FieldType.text,
                                                label: "Display name",
                                                description: "User friendly resource name for the Web Service",
                                                attr: new AttributeRequired { Required = true },
                                                msgs: new MessageRequired { Required = "Display name is required" }));

            // Description for resource
            tabOptions.Add(new SchemaInput(property: "Description",
                                                fieldType: FieldType.textarea,
                                                label: "Description",
                                                description: "User friendly description for the Web Service to monitor"));

            // Called without a prefix, so the selector binds to the entry's own ApplicationId. Its
            // options come from the root Applications array, which links a web service to an
            // application defined on the Applications tab.
            AddApplicationIdSchema(tabOptions);

            return tabOptions;
        }

        /// <summary>
        /// Request tab: a required URI and Method, the SOAP flag and Body, then two nested repeats
        /// for query parameters and headers. The URI help text shows GeneratedURI, a value on the
        /// entry that no field in this schema edits.
        /// </summary>
        private static List<ISchema> GetRequestTab()
        {
            // Method is a free text field rather than a select, so any verb passes validation as
            // long as it is not empty.
            List<ISchema> tabOptions = new List<ISchema>
            {
                 new SchemaInputAttrMsgs(
                    property: "Uri",
                    fieldType: FieldType.text,
                    label: "URI",
                    description:
                        "The HTTP/HTTPS address to invoke: {{$AutoField.this.WebServices[$index].GeneratedURI}}",
                    attr:new AttributeRequired { Required = true },
                    msgs:new MessageRequired { Required = "URI is required" }),

                new SchemaInputAttrMsgs(
                            property: "Request.Method",
                            fieldType: FieldType.text,
                            label: "Method",
                            description: "The method used to perform the call. Most common are (GET, POST, PUT, DELETE, OPTIONS, HEAD, TRACE or CONNECT) from RFC 7232 but you may use others (https://tools.ietf.org/html/rfc7231#section-4.3)",
                            attr: new AttributeRequired { Required = true },
                            msgs: new MessageRequired { Required = "Method is required" }),

                new SchemaCheckbox(
                    property: "Request.IsSoapRequest",
                    label: "SOAP",
                    description: "When checked, the target Web Service is SOAP and you must provide a Body with proper and valid content"),

                new SchemaInput(property: "Request.Body",
                    fieldType: FieldType.textarea,
                    label: "Body",
                    description: "Body to use for the request (required for SOAP based Web Services)")
            };

            // Nested repeat whose path, Request.QueryParams, is relative to the WebServices entry.
            // The prefilled QueryParam starts as a UTC date-time. It carries
            // TimeZoneInfo.Local.Id, read from the server when GetSchema runs, so the time zone
            // select already holds the local id when IsUTC is unchecked.
            var schemaAccordion_QueryParams = new SchemaRepeat("Request.QueryParams", "Query Parameters",
                "List of uniquely named query parameters. NOTE: When set, the system adds these to generate the actual URI.",
                RepeatRequest_QueryParamsSchema(), new QueryParam { Name = String.Empty, Value = String.Empty , IsDateTime = true, IsUTC = true, TimeZoneId = TimeZoneInfo.Local.Id});
            tabOptions.Add(schemaAccordion_QueryParams);

            // Header repeat. Each new header starts with an empty name and value, and
            // GetHeadersAccordion requires the name, so an untouched entry fails validation.
            var schemaAccordion_Headers = new SchemaRepeat("Request.Headers", "Headers",
                "List of uniquely named HTTP headers. NOTE: When set, the system adds these to the invocation call.",
                RepeatRequest_HeadersSchema(), new RequestHeader { Name = String.Empty, Value = String.Empty });
            tabOptions.Add(schemaAccordion_Headers);

            return tabOptions;
        }

        /// <summary>
        /// Authentication tab content, built by five helpers that append into one list. Call order
        /// is display order: Windows, basic, OAuth2, token, certificate. Each block starts with an
        /// Enabled checkbox, and its other fields are shown, and mostly required, only while that
        /// checkbox is checked. Nothing here stops several blocks from being enabled together.
        /// </summary>
        private static List<ISchema> GetAuthentication()
        {
            List<ISchema> auth = new List<ISchema>();

            // Each helper mutates the same list in place, so the list returned below contains
            // every block.
            ImpersonateAuth(auth);
            BasicAuth(auth);
            OAuth(auth);
            TokenAuth(auth);
            CertificateAuth(auth);

            return auth;
        }

        /// <summary>
        /// Windows account fields. DomainUser is expected as DOMAIN\User; the doubled backslash in
        /// the literal is the C# escape for one backslash.
        /// </summary>
        private static void ImpersonateAuth(List<ISchema> schema)
        {
            schema.Add(new SchemaInput(property: "Request.Impersonation.Enabled",
                                        fieldType: FieldType.checkbox,
                                        label: "Use Windows authentication",
                                        description: "When checked, the connection uses a Windows account to authenticate the Request with the Web Service"));

            // AttrShowRequiredOnCheckbox ties both visibility and the required rule to the
            // checkbox path, which must match the Enabled property string above exactly.
            schema.Add(new SchemaInputAttrMsgs(property: "Request.Impersonation.DomainUser",
                                                fieldType: FieldType.text,
                                                label: "Domain user name",
                                                description: "Format: DOMAIN\\User",
                                                attr: new AttrShowRequiredOnCheckbox("Request.Impersonation.Enabled"),
                                                msgs: new MessageRequired { Required = "Domain User is required" }));

            // FieldType.password makes the form mask the input.
            schema.Add(new SchemaInputAttrMsgs(property: "Request.Impersonation.Password",
                                                fieldType: FieldType.password,
                                                label: "Password",
                                                description: "The password for the account",
                                                attr: new AttrShowRequiredOnCheckbox("Request.Impersonation.Enabled"),
                                                msgs: new MessageRequired { Required = "Password is required" }));
        }

        /// <summary>
        /// Basic credentials, same pattern: the checkbox, then a user name and password that are
        /// shown and required only while it is checked.
        /// </summary>
        private static void BasicAuth(List<ISchema> schema)
        {
            schema.Add(new SchemaInput(property: "Request.BasicAuthentication.Enabled",
                                        fieldType: FieldType.checkbox,
                                        label: "Use basic authentication",
                                        description: "When checked, the connection uses basic credentials to authenticate the Request with the Web Service"));

            schema.Add(new SchemaInputAttrMsgs(property: "Request.BasicAuthentication.User",
                                                fieldType: FieldType.text,
                                                label: "User name",
                                                description: "The user name for the account",
                                                attr: new AttrShowRequiredOnCheckbox("Request.BasicAuthentication.Enabled"),
                                                msgs: new MessageRequired { Required = "User is required" }));

            schema.Add(new SchemaInputAttrMsgs(property: "Request.BasicAuthentication.Password",
                                                fieldType: FieldType.password,
                                                label: "Password",
                                                description: "The password for the account",
                                                attr: new AttrShowRequiredOnCheckbox("Request.BasicAuthentication.Enabled"),
                                                msgs: new MessageRequired { Required = "Password is required" }));
        }

        /// <summary>
        /// OAuth2 fields. Client id, secret, authorize URL and token URL are required once the
        /// block is enabled.
        /// </summary>
        private static void OAuth(List<ISchema> schema)
        {
            schema.Add(new SchemaInput(property: "Request.OAuth2Authentication.Enabled",
                                        fieldType: FieldType.checkbox,
                                        label: "Use OAuth2 authentication",
                                        description: "When checked, the connection uses a OAuth2 scheme to authenticate the Request with the Web Service"));

            schema.Add(new SchemaInputAttrMsgs(property: "Request.OAuth2Authentication.ClientId",
                                                fieldType: FieldType.text,
                                                label: "Client Id",
                                                description: "The client id",
                                                attr: new AttrShowRequiredOnCheckbox("Request.OAuth2Authentication.Enabled"),
                                                msgs: new MessageRequired { Required = "Client Id is required" }));

            schema.Add(new SchemaInputAttrMsgs(property: "Request.OAuth2Authentication.ClientSecret",
                                                fieldType: FieldType.password,
                                                label: "Client Secret",
                                                description: "The client secret for the client",
                                                attr: new AttrShowRequiredOnCheckbox("Request.OAuth2Authentication.Enabled"),
                                                msgs: new MessageRequired { Required = "Client Secret is required" }));

            schema.Add(new SchemaInputAttrMsgs(property: "Request.OAuth2Authentication.AuthorizeUrl",
                                                fieldType: FieldType.text,
                                                label: "Authorize URL",
                                                description: "The authorize URL to receive an authorization code",
                                                attr: new AttrShowRequiredOnCheckbox("Request.OAuth2Authentication.Enabled"),
                                                msgs: new MessageRequired { Required = "Authorize URL is required" }));

            schema.Add(new SchemaInputAttrMsgs(property: "Request.OAuth2Authentication.TokenUrl",
                                                fieldType: FieldType.text,
                                                label: "Token URL",
                                                description: "The token URL to redeem the authorization code for an access token.",
                                                attr: new AttrShowRequiredOnCheckbox("Request.OAuth2Authentication.Enabled"),
                                                msgs: new MessageRequired { Required = "Token URL is required" }));

            // Uses AttributeShowOnCheckbox rather than the show-required variant, so Scope appears
            // with the other OAuth2 fields but may stay empty.
            schema.Add(new SchemaInputAttr(property: "Request.OAuth2Authentication.Scope",
                                            fieldType: FieldType.text,
                                            label: "Scope",
                                            description: "Add a scope to limit the access token. The data you enter is the value part of the 'scope={your scope}' parameter. Separate multiple scope entries with the space character",
                                            attribute: new AttributeShowOnCheckbox("Request.OAuth2Authentication.Enabled")));
        }

        /// <summary>
        /// Token-based login. User name, password and token URL are all shown and required once the
        /// checkbox is set.
        /// </summary>
        private static void TokenAuth(List<ISchema> schema)
        {
            schema.Add(new SchemaInput(property: "Request.TokenUserNamePasswordAuthentication.Enabled",
                                        fieldType: FieldType.checkbox,
                                        label: "Use User name and a token based authentication",
                                        description: "When checked, the connection uses a user name, password and a token to authenticate the Request with the Web Service"));

            schema.Add(new SchemaInputAttrMsgs(property: "Request.TokenUserNamePasswordAuthentication.User",
                                                fieldType: FieldType.text,
                                                label: "User name",
                                                description: "The user name for the account",
                                                attr: new AttrShowRequiredOnCheckbox("Request.TokenUserNamePasswordAuthentication.Enabled"),
                                                msgs: new MessageRequired { Required = "User name is required" }));

            schema.Add(new SchemaInputAttrMsgs(property: "Request.TokenUserNamePasswordAuthentication.Password",
                                                fieldType: FieldType.password,
                                                label: "Password",
                                                description: "The password for the account",
                                                attr: new AttrShowRequiredOnCheckbox("Request.TokenUserNamePasswordAuthentication.Enabled"),
                                                msgs: new MessageRequired { Required = "Password is required" }));

            schema.Add(new SchemaInputAttrMsgs(property: "Request.TokenUserNamePasswordAuthentication.TokenUrl",
                                                fieldType: FieldType.text,
                                                label: "Token URL",
                                                description: "The URL to receive an access token.",
                                                attr: new AttrShowRequiredOnCheckbox("Request.TokenUserNamePasswordAuthentication.Enabled"),
                                                msgs: new MessageRequired { Required = "Token URL is required" }));
        }

        /// <summary>
        /// Certificate authentication. After the Enabled checkbox, a SourceType select chooses the
        /// source, and the remaining fields use the OnCheckboxAndSelect attributes, which take the
        /// checkbox path, the select path and a select value as a string. File and
        /// CertificatePassword go with SourceType.File, Input with SourceType.Input, and the four
        /// Store fields with SourceType.Store. Example: enabled with the File source shows File
        /// (required) and CertificatePassword (optional), and hides Input and the store fields.
        /// </summary>
        private static void CertificateAuth(List<ISchema> schema)
        {
            schema.Add(new SchemaInput(property: "Request.CertificateAuthentication.Enabled",
                                        fieldType: FieldType.checkbox,
                                        label: "Use certificate authentication",
                                        description: "When checked, the connection uses certificate to authenticate the Request with the Web Service"));

            // No help text (empty description). The options come from SourceTypes in the static
            // values, and the value is stored as a number through "key*1".
            schema.Add(new SchemaSelect("Request.CertificateAuthentication.SourceType",
                "Certificate source", "",
                "(key*1) as value for (key,value) in $AutoField.values.SourceTypes")
            { attr = new AttrShowRequiredOnCheckbox("Request.CertificateAuthentication.Enabled") });

            // The comparison value is the enum cast to int and then written as a string, the same
            // numeric form the SourceType select stores.
            schema.Add(new SchemaInputAttrMsgs(property: "Request.CertificateAuthentication.File",
                                                                fieldType: FieldType.text,
                                                                label: "File",
                                                                description: "Filename of the certificate, placed in the agents folder",
                                                                attr: new AttributeShowRequiredOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)SourceType.File).ToString()),
                                                                msgs: new MessageRequired { Required = "File is required" }));

            // Uses the show-only variant, so a certificate file without a password is accepted.
            schema.Add(new SchemaInputAttrMsgs(property: "Request.CertificateAuthentication.CertificatePassword",
                                                                fieldType: FieldType.password,
                                                                label: "Password",
                                                                description: "The password required to access the certificate information (Only required if its protected)",
                                                                attr: new AttributeShowOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)SourceType.File).ToString()),
                                                                msgs: new MessageRequired { Required = "Password is required" }));

            // Raw certificate content goes in a textarea and is required only for the Input
            // source.
            schema.Add(new SchemaInputAttrMsgs(property: "Request.CertificateAuthentication.Input",
                                                                fieldType: FieldType.textarea,
                                                                label: "Input",
                                                                description: "Raw input of the certificate",
                                                                attr: new AttributeShowRequiredOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)SourceType.Input).ToString()),
                                                                msgs: new MessageRequired { Required = "Input is required" }));

            // The Store fields bind to the Store object that WebServiceModel prefills
            // (LocalMachine, My, FindBySerialNumber, OnlyValidCertificate true). This checkbox is
            // only shown, never required.
            schema.Add(new SchemaInputAttr(property: "Request.CertificateAuthentication.Store.OnlyValidCertificate", fieldType: FieldType.checkbox,
                label: "Only Valid Certificate",
                description: "When checked, only valid certificates to be returned from the search",
                attribute: new AttributeShowOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)SourceType.Store).ToString())));

            // Location, Name and FindType read their lists from three separately named collections
            // in the static values. Each list name must match a member of that object for the
            // select to have options.
            schema.Add(new SchemaSelect(
                property: "Request.CertificateAuthentication.Store.Location",
                label: "Location",
                description: "One of the enumeration values that specifies the location of certificate store",
                list: "(key*1) as value for (key,value) in $AutoField.values.CertificateStorLocation")
            { attr = new AttributeShowRequiredOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)SourceType.Store).ToString()) });

            schema.Add(new SchemaSelect(
                property: "Request.CertificateAuthentication.Store.Name",
                label: "Store Name",
                description: "One of the enumeration values that specifies the name of certificate store",
                list: "(key*1) as value for (key,value) in $AutoField.values.CertificateStorName")
            { attr = new AttributeShowRequiredOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)SourceType.Store).ToString()) });

            // FindType is an X509FindType and decides how Store.Value is matched. With the default
            // FindBySerialNumber, Value holds a serial number.
            schema.Add(new SchemaSelect(
                property: "Request.CertificateAuthentication.Store.FindType",
                label: "Find Type",
                description: "One of the System.Security.Cryptography.X509Certificates.X509FindType values",
                list: "(key*1) as value for (key,value) in $AutoField.values.CertificateFindType")
            {attr = new AttributeShowRequiredOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)SourceType.Store).ToString())});

            // A textarea that is required whenever the Store source is selected on an enabled
            // block.
            schema.Add(new SchemaInputAttrMsgs(property: "Request.CertificateAuthentication.Store.Value",
                            fieldType: FieldType.textarea,
                            label: "Value",
                            description: "The search criteria (Only valid certificates will be returned from the search)",
                            attr: new AttributeShowRequiredOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)SourceType.Store).ToString()),
                            msgs: new MessageRequired { Required = "Value is required" }));
        }

        /// <summary>
        /// Per-query-parameter layout inside an accordion panel. Name and Value are required. IsUTC
        /// and Format are shown while IsDateTime is checked, and TimeZoneId is hidden while IsUTC
        /// is checked.
        /// </summary>
        private static ISchema GetQueryParamsAccordion()
        {
            var Schemas = new List<ISchema>();
            var schema = new SchemaContainers(ContainerType.accordion);

            Schemas.Add(new SchemaInputAttrMsgs(property: "Name", fieldType: FieldType.text, label: "Name",
                description: "Name of the query parameter",
                attr: new AttributeRequired { Required = true },
                msgs: new MessageRequired { Required = "Query parameter name is required" }));

            // Required even for date-time parameters; the help text points to dynamic date-time
            // replacement inside this value.
            Schemas.Add(new SchemaInputAttrMsgs(property: "Value", fieldType: FieldType.text, label: "Value",
                description: "Value of the query parameter. NOTE: Review the documentation to learn about how to perform dynamic date-time replacements",
                attr: new AttributeRequired { Required = true },
                msgs: new MessageRequired { Required = "Value for query parameter is required" }));

            // In this schema, IsDateTime only controls whether IsUTC and Format are visible.
            Schemas.Add(new SchemaInput(property: "IsDateTime", fieldType: FieldType.checkbox, label: "Is Date Time",
                description: "When checked, additional options must be set, generating the date-time"));

            Schemas.Add(new SchemaInputAttr(property: "IsUTC", fieldType: FieldType.checkbox, label: "Is UTC",
                description: "When checked, the generated date-time is in UTC",
                attribute: new AttributeShowOnCheckbox("IsDateTime")));

            // The list uses "(key)" without "*1", so time zone ids stay strings, matching the
            // string id from TimeZoneInfo.Local.Id in the prefilled QueryParam.
            Schemas.Add(new SchemaSelectAttr(property: "TimeZoneId", label: "Time Zone",
                description: "Choose the Time Zone of the time to generate",
                list: "(key) as value for (key,value) in $AutoField.values.TimeZoneList",
                attr: new AttributeHideOnCheckbox("IsUTC")));

            // A date format pattern such as yyyy-MM-dd, shown only while IsDateTime is checked.
            Schemas.Add(new SchemaInputAttr(property: "Format", fieldType: FieldType.text, label: "Format",
                description: "for example yyyy-MM-dd",
                attribute: new AttributeShowOnCheckbox("IsDateTime")));

            // The title reads the parameter through two indexes. $parent.$index is the position of
            // the enclosing WebServices entry and $index the position within its QueryParams, so
            // the second parameter of the first web service reads
            // WebServices[0].Request.QueryParams[1]. The title renders as "Name: Value".
            schema.AddSchemaInContainer("queryParamsContainer", "{{$AutoField.this.WebServices[$parent.$index].Request.QueryParams[$index].Name}}: {{$AutoField.this.WebServices[$parent.$index].Request.QueryParams[$index].Value}}", Schemas);
            return schema;
        }

        /// <summary>
        /// Header entry: a required Name and an optional Value, titled "Name: Value" with the same
        /// two-level indexing used for query parameters.
        /// </summary>
        private static ISchema GetHeadersAccordion()
        {
            var Schemas = new List<ISchema>();
            var schema = new SchemaContainers(ContainerType.accordion);

            Schemas.Add(new SchemaInputAttrMsgs(property: "Name", fieldType: FieldType.text, label: "Name",
                description: "Name/Key of the header",
                attr: new AttributeRequired { Required = true },
                msgs: new MessageRequired { Required = "Name is required" }));

            // No required rule, so a header's value may be left empty.
            Schemas.Add(new SchemaInput(property: "Value", fieldType: FieldType.text, label: "Value",
                description: "Value for this header"));

            schema.AddSchemaInContainer("headersContainer", "{{$AutoField.this.WebServices[$parent.$index].Request.Headers[$index].Name}}: {{$AutoField.this.WebServices[$parent.$index].Request.Headers[$index].Value}}", Schemas);
            return schema;
        }

        /// <summary>
        /// Response tab: the expected status code repeat, then two independent threshold groups.
        /// Each group's time, in milliseconds, and samples count are shown and required only while
        /// its enable checkbox is set. Both groups are off by default; when switched on, the
        /// defaults are 1000 ms with 5 samples for warning and 2000 ms with 5 samples for error.
        /// </summary>
        private static List<ISchema> GetResponseTab()
        {
            List<ISchema> schema = new List<ISchema>();

            // The help text is joined with Environment.NewLine, so the line breaks in the JSON
            // depend on the server's platform ("\r\n" on Windows). Each new entry starts as
            // HttpStatusCode.OK, the same value WebServiceModel puts in its one-item list.
            var schemaAccordionExpectedHttpStatusCodes = new SchemaRepeat("Response.ExpectedHttpStatusCodes", "List of expected HTTP Status Response Codes:",
                "List of expected Status Codes. NOTE: Expected values must/should be aligned with the configured Retry policy."+Environment.NewLine+
                "Bad Request (400) means the Monitoring Agent will post the message as failed to Gallerel."+Environment.NewLine+
                "Service Unavailable (503) means the Monitoring Agent will not post any message to Gallerel.",
                RepeatResponse_ExpectedHttpStatusCodesSchema(), new ExpectedHttpStatusCode { HttpStatusCode = HttpStatusCode.OK});
            schema.Add(schemaAccordionExpectedHttpStatusCodes);

            // This checkbox has no attribute of its own. It only gates the two warning fields
            // below through their AttrShowRequiredOnCheckbox path.
            schema.Add(new SchemaInput(
                property: "Response.WarningTimeEnabled",
                fieldType: FieldType.checkbox,
                label: "Use Warning Time",
                description: "When checked, the Response time is evaluated"));

            schema.Add(new SchemaInputAttrMsgs(property: "Response.WarningTime", fieldType: FieldType.number,
                label: "Warning Time",
                description: "Maximum allowed Response time in milliseconds",
                attr: new AttrShowRequiredOnCheckbox("Response.WarningTimeEnabled"),
                msgs: new MessageRequired { Required = "Warning Time is required" }));

            // No minimum or maximum is set; only the required rule applies.
            schema.Add(new SchemaInputAttrMsgs(property: "Response.WarningSamplesCount", fieldType: FieldType.number,
                label: "Warning samples count",
                description: "Number of samples allowed above threshold before raising a Warning alert",
                attr: new AttrShowRequiredOnCheckbox("Response.WarningTimeEnabled"),
                msgs: new MessageRequired { Required = "Warning Samples Count is required" }));

            // Gates the error fields independently of the warning checkbox, so either group can be
            // used alone.
            schema.Add(new SchemaInput(
                property: "Response.ErrorTimeEnabled",
                fieldType: FieldType.checkbox,
                label: "Use Error Time",
                description: "When checked, the Response time is evaluated"));

            schema.Add(new SchemaInputAttrMsgs(property: "Response.ErrorTime", fieldType: FieldType.number,
                label: "Error Time",
                description: "Maximum allowed Response time in milliseconds",
                attr: new AttrShowRequiredOnCheckbox("Response.ErrorTimeEnabled"),
                msgs: new MessageRequired { Required = "Error Time is required" }));

            schema.Add(new SchemaInputAttrMsgs(property: "Response.ErrorSamplesCount", fieldType: FieldType.number,
                label: "Error samples count",
                description: "Number of samples allowed above threshold before raising an Error alert",
                attr: new AttrShowRequiredOnCheckbox("Response.ErrorTimeEnabled"),
                msgs: new MessageRequired { Required = "Error Samples Count is required" }));

            return schema;
        }

        /// <summary>
        /// One select per entry. The accordion title shows the stored code through $parent.$index
        /// and $index; for example, the first code of the second web service reads
        /// WebServices[1].Response.ExpectedHttpStatusCodes[0].
        /// </summary>
        private static ISchema GetResponseExpectedHttpStatusCodesAccordion()
        {
            var Schemas = new List<ISchema>();
            var schema = new SchemaContainers(ContainerType.accordion);

            // "key*1" stores the numeric code. HttpStatusCode is an enum whose values are the HTTP
            // codes, so OK is stored as 200.
            Schemas.Add( new SchemaSelect("HttpStatusCode", "Status Code", "Expected Status Code(s) for the Response", "(key*1) as value for (key,value) in $AutoField.values.HttpStatusCodes"));

            schema.AddSchemaInContainer("HttpStatusCodeAccordion", "{{$AutoField.this.WebServices[$parent.$index].Response.ExpectedHttpStatusCodes[$index].HttpStatusCode}}", Schemas);
            return schema;
        }

        /// <summary>
        /// HTTPS certificate checks. Warning and error days are shown and required only while
        /// Evaluate certificate is checked, and must lie between 0 and 100000. With the defaults, a
        /// certificate that expires in 10 days is below the 14 warning days but not below the 7
        /// error days, which means a warning by the help text. HttpsForce and HttpsAllowInvalid
        /// have no attribute and are always visible.
        /// </summary>
        private static List<ISchema> GetCertificateTab() => new List<ISchema>
        {
           new SchemaInput(property: "Request.HttpsEvaluateCertificate", fieldType: FieldType.checkbox, label: "Evaluate certificate",
           description: "When checked, the certificate for this HTTPS endpoint is evaluated"),

           new SchemaInputAttrMsgs(property: "Request.HttpsCertificateWarningDays", fieldType: FieldType.number,
                label: "Warning Days",
                description: "Trigger the warning state, if the number of days left until the certificate expires is less than 'Warning Days'",
                attr: new AttrShowRequiredMaxMinOnCheckbox("Request.HttpsEvaluateCertificate",100000,0),
                msgs: new MessageRequired { Required = "Warning Days parameter for certificates is required" }),

           new SchemaInputAttrMsgs(property: "Request.HttpsCertificateErrorDays", fieldType: FieldType.number,
                label: "Error Days",
                description: "Trigger the error state, if the number of days left until the certificate expires is less than 'Error Days'",
                attr: new AttrShowRequiredMaxMinOnCheckbox("Request.HttpsEvaluateCertificate",100000,0),
                msgs: new MessageRequired { Required = "Error Days parameter for certificates is required" }),

                 new SchemaInput(property: "Request.HttpsForce", fieldType: FieldType.checkbox, label: "Certificate is required",
                description: "When checked, the call is required to use the certificate (HTTPS). If there is no certificate, the state is evaluated as an error"),

                 new SchemaInput(property: "Request.HttpsAllowInvalid", fieldType: FieldType.checkbox, label: "Allow connection for invalid certificates",
                description: "When checked, allow the connection and continue with the response evaluation even if the certificate is invalid"),
        };

        /// <summary>
        /// The response body tab holds only the BodyEvaluations repeat. A new evaluation starts as
        /// a RegEx with Expression "*", an empty expected result and the AND operator.
        /// </summary>
        private static List<ISchema> GetResponseBodyTab()
        {
            List<ISchema> schema = new List<ISchema>();

            var schemaAccordionResponseBodySession = new SchemaRepeat("Response.BodyEvaluations", "Response body Evaluations",
                "The list of configured response body evaluations",
                RepeatResponse_ResponseEvaluationsSchema(), new BodyEvaluation { ExpressionType = ExpressionType.RegEx, Expression = "*" , ExpectedResult = string.Empty, LogicalOperator = LogicalOperator.AND });
            schema.Add(schemaAccordionResponseBodySession);

            return schema;
        }

        /// <summary>
        /// One-item wrapping for Applications entries, using GetApplicationsAccordion.
        /// </summary>
        private static List<ISchema> RepeatApplicationsSchema() => new List<ISchema>
        {
            GetApplicationsAccordion()
        };

        /// <summary>
        /// Per-application fields: ApplicationId required between 1 and Int32.MaxValue, Name
        /// required, Description optional. The messages ask for a unique ID and name, but the
        /// attributes here check only presence and range.
        /// </summary>
        private static ISchema GetApplicationsAccordion()
        {
            var Schemas = new List<ISchema>();
            var container = new SchemaContainers(ContainerType.accordion);

            // Required is set explicitly on AttributeRequiredMaxMin here, unlike the
            // PollingInterval field in GetAdvancedTab, which sets only Max and Min.
            Schemas.Add(new SchemaInputAttrMsgs(property: "ApplicationId", fieldType: FieldType.number, label: "Application ID",
                description: "A unique ID, this number must be greater than 0 (zero)",
                attr: new AttributeRequiredMaxMin { Required = true, Max = Int32.MaxValue, Min = 1 },
                msgs: new MessageRequired
                { Required = "You must set a unique positive ID (integer) for the Application field" }));

            Schemas.Add(new SchemaInputAttrMsgs(property: "Name", fieldType: FieldType.text, label: "Name",
                description: "Name of the Application",
                attr: new AttributeRequired { Required = true },
                msgs: new MessageRequired
                {
                    Required = "Enter a unique name for the Application"
                }));

            Schemas.Add(new SchemaInput(property: "Description", fieldType: FieldType.textarea, label: "Description",
                description: "A short user-friendly description about the Application"));

            // The title is "Name (ApplicationId)", for example "Billing (3)". Only one index is
            // needed because Applications is a root array, unlike the nested repeats that need
            // $parent.$index.
            container.AddSchemaInContainer("accordionsApplication", "{{$AutoField.this.Applications[$index].Name}} ({{$AutoField.this.Applications[$index].ApplicationId}})", Schemas);
            return container;
        }

        /// <summary>
        /// Adds the application identifier schema.
        /// </summary>
        /// <param name="schema">The schema.</param>
        /// <param name="parentObjectName">Name of the parent object.</param>
        private static void AddApplicationIdSchema(this List<ISchema> schema, string parentObjectName = null)
        {
            // Appends the Application select. The optional prefix is concatenated as is, with no
            // separator, so a caller that wants a nested path must include the trailing dot:
            // "Request." gives "Request.ApplicationId". A null, empty or whitespace prefix gives
            // plain "ApplicationId", which is the only form used in this class.
            var prefixRemoteConfigurationArray = string.Empty;
            if (!String.IsNullOrWhiteSpace(parentObjectName))
            {
                prefixRemoteConfigurationArray = parentObjectName;
            }

            // Options come from the root Applications array as the front end sees it: each item's
            // ApplicationId is the stored value and its Name is the label. No "*1" is needed
            // because ApplicationId is already a number in the data. The description is empty.
            schema.Add(new SchemaSelect(prefixRemoteConfigurationArray + "ApplicationId", "Application", "",
                "item.ApplicationId as item.Name for item in $AutoField.this.Applications"));
        }
    }
}
