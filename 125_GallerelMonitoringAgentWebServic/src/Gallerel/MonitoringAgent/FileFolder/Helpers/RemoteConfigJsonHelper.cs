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
            // The values object supplies the lookup lists that the select expressions read through
            // $AutoField.values; the schema list describes the form itself.
            var autoFieldsContainer = new AutoFieldsContainer
            {
                values = new WebServicesStaticValues(),
                schema = new List<ISchema>()
            };

            var SchemaContainerTabWebServices = new SchemaContainers(ContainerType.Tab);

            // The repeat name "WebServices" must match the $AutoField.this.WebServices path used
            // in the accordion and tab titles, or those bindings resolve to nothing.
            // WebServiceModel() is the template for each new entry.
            var schemaRepeatWebServices = new SchemaRepeat("WebServices", "Web Service configurations:",
                "Each entry is one configuration and ultimately one Resource to monitor",
                RepeatWebServicesSchema(), WebServiceModel());

            // A new Application starts with ApplicationId -1. The ID field only accepts values
            // from 1 upward, so every new entry must be given a real ID before the form validates.
            var schemaRepeatApplications = new SchemaRepeat("Applications", "Applications",
                "Use the Applications entries to identify and logically group your Web Services",
                RepeatApplicationsSchema(), new Application { ApplicationId = -1, Name = string.Empty, Description=string.Empty });

            SchemaContainerTabWebServices.AddSchemaInContainer("tabWebServices", "Web Services", schemaRepeatWebServices);
            SchemaContainerTabWebServices.AddSchemaInContainer("tabApplication", "Applications", schemaRepeatApplications);
            // The Settings tab title shows a bug icon whenever the Debug checkbox on the same tab
            // is checked, so the name "Debug" in GetSettingsTab must stay in step with this
            // binding.
            SchemaContainerTabWebServices.AddSchemaInContainer("tabSettings", "<span ng-show=\"$AutoField.this.Debug\"><i class=\"far fa-fw fa-bug text-warning\" title=\"Disabled\"></i></span> Settings", GetSettingsTab());

            // Only the outer tab container is added to the schema list. The two repeats reach the
            // form through the tabs.
            autoFieldsContainer.AddSchema(SchemaContainerTabWebServices);

            // The whole container, both schema and static values, is serialized into one JSON
            // string for the remote form.
            return JsonConvert.SerializeObject(autoFieldsContainer);
        }

        /// <summary>
        /// These are the defaults for a newly added web service. With HttpsCertificateWarningDays
        /// 14 and HttpsCertificateErrorDays 7, a certificate with 10 days left is a warning, and
        /// one with 5 days left is an error. The default expected status list holds only 200 OK.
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
        /// These fields bind at the root of the configuration, not per web service, so their names
        /// carry no prefix.
        /// </summary>
        private static List<ISchema> GetSettingsTab() => new List<ISchema>
        {
            new SchemaInputAttrMsgs("Environment", FieldType.Text, "Environment", "The name for the type of environment (Test/Prod/QA)",
                new AttributeRequired { Required = true},
                new MessageRequired{Required = "Environment is Required"}),

            new SchemaCheckbox("Debug", "Debug", "When checked, the agent will write detailed debug information to the local log file. This option is disabled by default")
       };

        private static List<ISchema> RepeatWebServicesSchema() => new List<ISchema>
        {
            GetMainAccordion()
        };

        private static List<ISchema> RepeatRequest_QueryParamsSchema() => new List<ISchema>
        {
            GetQueryParamsAccordion()
        };

        private static List<ISchema> RepeatRequest_HeadersSchema() => new List<ISchema>
        {
            GetHeadersAccordion()
        };

        private static List<ISchema> RepeatResponse_ExpectedHttpStatusCodesSchema() => new List<ISchema>
        {
            GetResponseExpectedHttpStatusCodesAccordion()
        };

        /// <summary>
        /// In "(key*1)", the key is multiplied by 1 to turn the string dictionary key into a
        /// number, because JSON object keys are always strings and the bound enum fields are
        /// numeric.
        /// </summary>
        private static List<ISchema> RepeatResponse_ResponseEvaluationsSchema() => new List<ISchema>
        {
            new SchemaSelect("ExpressionType", "Expression Type", "The type of expression to use for the validation",
                "(key*1) as value for (key,value) in $AutoField.values.ExpressionTypes"),

            new SchemaInput(name: "Expression", type: FieldType.Text, title: "Expression",
                desc: "The actual evaluation expression of the selected 'Expression Type' to apply on the Response body"),

            new SchemaInput(name: "ExpectNoMatch", type: FieldType.Checkbox, title: "Expect no match",
                desc: "When this option is enabled, if the Expression Type is 'regex match' or 'regex', it will be successful when the regex does not match anything. If the Expression Type 'XPath' or 'JSON Path', it will be successful when the path is not present in the XML or JSON structure (Or, in JSON, if the value is null)."),

            new SchemaInputAttr(name: "ExpectedResult", type: FieldType.Text, title: "Expected Result",
                desc: "Value to expect.",
                attr: new AttributeHideOnCheckbox("ExpectNoMatch")),

            new SchemaSelectAttr(name: "LogicalOperator", title: "Logical Operator",
                desc: "The 'Logical Operator' to use for nested evaluations",
                listKey: "(key*1) as value for (key,value) in $AutoField.values.LogicalOperators",
                attr: new AttributeRequired { Required = true })
        };

        /// <summary>
        /// Each web service gets one accordion panel. The panel holds a tab set, and each tab maps
        /// to one part of the WebService model through dotted field names such as
        /// "Request.Timeout".
        /// </summary>
        private static ISchema GetMainAccordion()
        {
            var Schemas = new List<ISchema>();
            // The tab container is placed in a list because AddSchemaInContainer takes a list of
            // schemas for the accordion body.
            var SchemaContainerTabWebService = new SchemaContainers(ContainerType.Tab);
            Schemas.Add(SchemaContainerTabWebService);

            SchemaContainerTabWebService.AddSchemaInContainer("tabBasicConfig", "<span><i class=\"far fa-fw fa-gear\" title=\"Basic settings\"></i></span> Basic", GetBasicSettingsTab());
            SchemaContainerTabWebService.AddSchemaInContainer("tabAdvancedTab", "<span><i class=\"far fa-fw fa-gears\" title=\"Advanced settings\"></i></span> Advanced", GetAdvancedTab());
            SchemaContainerTabWebService.AddSchemaInContainer("tabRequest", "<span><i class=\"far fa-fw fa-sign-out\" title=\"Request settings\"></i></span> Request", GetRequestTab());
            SchemaContainerTabWebService.AddSchemaInContainer("tabResponse", "<span><i class=\"far fa-fw fa-sign-in fa-rotate-180\" title=\"Response settings\"></i></span> Response", GetResponseTab());
            SchemaContainerTabWebService.AddSchemaInContainer("tabResponseBody", "<span><i class=\"far fa-fw fa-gavel\" title=\"Evaluation settings\"></i></span> Evaluate response body", GetResponseBodyTab());

            SchemaContainerTabWebService.AddSchemaInContainer("tabCertificate", "<span><i class=\"far fa-fw fa-file-certificate\" title=\"Certificate settings\"></i></span> Certificate", GetCertificateTab());
            // The "(*)" marker reflects only the Impersonation and Basic authentication flags.
            // Enabling OAuth2, token or certificate authentication does not show it.
            SchemaContainerTabWebService.AddSchemaInContainer("tabAuthentication", "<span><i class=\"far fa-fw fa-user-secret\" title=\"Authentication settings\"></i></span> Authentication {{$AutoField.this.WebServices[$index].Request.Impersonation.Enabled||$AutoField.this.WebServices[$index].Request.BasicAuthentication.Enabled?'(*)':''}}", GetAuthentication());

            var schemaWebService = new SchemaContainers(ContainerType.Accordion);
            // The panel header shows a red ban icon while the entry's Enabled flag is false,
            // followed by its Name.
            schemaWebService.AddSchemaInContainer("accordionWebService",
                "<span ng-show=\"!$AutoField.this.WebServices[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> {{$AutoField.this.WebServices[$index].Name}}",
                Schemas);
            return schemaWebService;
        }

        /// <summary>
        /// The retry total in the "Number of retries" description is RetryCount times
        /// PollingInterval. With the defaults, 3 × 30 gives 90 seconds. Retry count and retry
        /// status code are shown and required only while AllowRetries is checked. PollingInterval
        /// and Timeout accept 0 up to Int32.MaxValue.
        /// </summary>
        private static List<ISchema> GetAdvancedTab() => new List<ISchema>
        {
            new SchemaInputAttrMsgs(name: "PollingInterval", type: FieldType.Number, title: "Polling Interval",
                desc: "Polling interval is the interval in seconds at which the Monitoring Agent will trigger the execution of the Web Service configuration",
                attr: new AttributeRequiredMaxMin { Max = Int32.MaxValue, Min = 0 },
                msg: new MessageRequired { Required = "Polling Interval is required" }),

            new SchemaInputAttrMsgs(name: "Request.Timeout", type: FieldType.Number, title: "Request Timeout",
                desc: "Maximum allowed time in seconds the request is prepared to wait. Should be a value much less than the polling interval",
                attr: new AttributeRequiredMaxMin { Max = Int32.MaxValue, Min = 0 },
                msg: new MessageRequired { Required = "Request Timeout is required" }),

            new SchemaCheckbox(
                name: "Request.AllowRetries",
                text: "Allow Retries",
                desc: "When checked, you can alter the returned 'Status Code' during the retries"),

            new SchemaInputAttrMsgs(name: "Request.RetryCount", type: FieldType.Number, title: "Number of retries",
                desc: "Number of retries to perform before returning an Error as Status Code. Total time for retrying (Polling Interval * Number of retries): {{$AutoField.this.WebServices[$index].Request.RetryCount * $AutoField.this.WebServices[$index].PollingInterval}} seconds",
                attr: new AttrShowRequiredOnCheckbox("Request.AllowRetries"),
                msg: new MessageRequired { Required = "Number of retries is required" }),

            new SchemaSelect("Request.RetryStatusCode", "Retry Status Code", "Status Code while retrying",
                "(key*1) as value for (key,value) in $AutoField.values.RetryStatusCodes")
            { attr = new AttrShowRequiredOnCheckbox("Request.AllowRetries") },
        };

        private static List<ISchema> GetBasicSettingsTab()
        {
            List<ISchema> tabOptions = new List<ISchema>
            {
                 new SchemaInput(
                    name: "Enabled",
                    type: FieldType.Checkbox,
                    title: "Enable Web Services monitoring",
                    desc:
                        "When checked, the configured Web Service will be monitored"),
            };

            // Name for resource
            tabOptions.Add(new SchemaInputAttrMsgs(name: "Name",
                                                type: FieldType.Text,
                                                title: "Display name",
                                                desc: "User friendly resource name for the Web Service",
                                                attr: new AttributeRequired { Required = true },
                                                msg: new MessageRequired { Required = "Display name is required" }));

            // Description for resource
            tabOptions.Add(new SchemaInput(name: "Description",
                                                type: FieldType.TextArea,
                                                title: "Description",
                                                desc: "User friendly description for the Web Service to monitor"));

            // Called with no prefix, so the field binds to "ApplicationId" directly on the web
            // service entry.
            AddApplicationIdSchema(tabOptions);

            return tabOptions;
        }

        private static List<ISchema> GetRequestTab()
        {
            List<ISchema> tabOptions = new List<ISchema>
            {
                 new SchemaInputAttrMsgs(
                    name: "Uri",
                    type: FieldType.Text,
                    title: "URI",
                    desc:
                        "The HTTP/HTTPS address to invoke: {{$AutoField.this.WebServices[$index].GeneratedURI}}",
                    attr:new AttributeRequired { Required = true },
                    msg:new MessageRequired { Required = "URI is required" }),

                new SchemaInputAttrMsgs(
                            name: "Request.Method",
                            type: FieldType.Text,
                            title: "Method",
                            desc: "The method used to perform the call. Most common are (GET, POST, PUT, DELETE, OPTIONS, HEAD, TRACE or CONNECT) from RFC 7232 but you may use others (https://tools.ietf.org/html/rfc7231#section-4.3)",
                            attr: new AttributeRequired { Required = true },
                            msg: new MessageRequired { Required = "Method is required" }),

                new SchemaCheckbox(
                    name: "Request.IsSoapRequest",
                    text: "SOAP",
                    desc: "When checked, the target Web Service is SOAP and you must provide a Body with proper and valid content"),

                new SchemaInput(name: "Request.Body",
                    type: FieldType.TextArea,
                    title: "Body",
                    desc: "Body to use for the request (required for SOAP based Web Services)")
            };

            // New query parameters start as UTC date-times. TimeZoneId defaults to the local zone
            // of the machine that builds this schema, not the machine that edits the form.
            var schemaAccordion_QueryParams = new SchemaRepeat("Request.QueryParams", "Query Parameters",
                "List of uniquely named query parameters. NOTE: When set, the system adds these to generate the actual URI.",
                RepeatRequest_QueryParamsSchema(), new QueryParam { Name = String.Empty, Value = String.Empty , IsDateTime = true, IsUTC = true, TimeZoneId = TimeZoneInfo.Local.Id});
            tabOptions.Add(schemaAccordion_QueryParams);

            // Header values are optional. Only the header name is required.
            var schemaAccordion_Headers = new SchemaRepeat("Request.Headers", "Headers",
                "List of uniquely named HTTP headers. NOTE: When set, the system adds these to the invocation call.",
                RepeatRequest_HeadersSchema(), new RequestHeader { Name = String.Empty, Value = String.Empty });
            tabOptions.Add(schemaAccordion_Headers);

            return tabOptions;
        }

        private static List<ISchema> GetAuthentication()
        {
            List<ISchema> auth = new List<ISchema>();

            // The call order here sets the order of the sections on the Authentication tab.
            ImpersonateAuth(auth);
            BasicAuth(auth);
            OAuth(auth);
            TokenAuth(auth);
            CertificateAuth(auth);

            return auth;
        }

        private static void ImpersonateAuth(List<ISchema> schema)
        {
            schema.Add(new SchemaInput(name: "Request.Impersonation.Enabled",
                                        type: FieldType.Checkbox,
                                        title: "Use Windows authentication",
                                        desc: "When checked, the connection uses a Windows account to authenticate the Request with the Web Service"));

            schema.Add(new SchemaInputAttrMsgs(name: "Request.Impersonation.DomainUser",
                                                type: FieldType.Text,
                                                title: "Domain user name",
                                                desc: "Format: DOMAIN\\User",
                                                attr: new AttrShowRequiredOnCheckbox("Request.Impersonation.Enabled"),
                                                msg: new MessageRequired { Required = "Domain User is required" }));

            schema.Add(new SchemaInputAttrMsgs(name: "Request.Impersonation.Password",
                                                type: FieldType.Password,
                                                title: "Password",
                                                desc: "The password for the account",
                                                attr: new AttrShowRequiredOnCheckbox("Request.Impersonation.Enabled"),
                                                msg: new MessageRequired { Required = "Password is required" }));
        }

        private static void BasicAuth(List<ISchema> schema)
        {
            schema.Add(new SchemaInput(name: "Request.BasicAuthentication.Enabled",
                                        type: FieldType.Checkbox,
                                        title: "Use basic authentication",
                                        desc: "When checked, the connection uses basic credentials to authenticate the Request with the Web Service"));

            schema.Add(new SchemaInputAttrMsgs(name: "Request.BasicAuthentication.User",
                                                type: FieldType.Text,
                                                title: "User name",
                                                desc: "The user name for the account",
                                                attr: new AttrShowRequiredOnCheckbox("Request.BasicAuthentication.Enabled"),
                                                msg: new MessageRequired { Required = "User is required" }));

            schema.Add(new SchemaInputAttrMsgs(name: "Request.BasicAuthentication.Password",
                                                type: FieldType.Password,
                                                title: "Password",
                                                desc: "The password for the account",
                                                attr: new AttrShowRequiredOnCheckbox("Request.BasicAuthentication.Enabled"),
                                                msg: new MessageRequired { Required = "Password is required" }));
        }

        private static void OAuth(List<ISchema> schema)
        {
            schema.Add(new SchemaInput(name: "Request.OAuth2Authentication.Enabled",
                                        type: FieldType.Checkbox,
                                        title: "Use OAuth2 authentication",
                                        desc: "When checked, the connection uses a OAuth2 scheme to authenticate the Request with the Web Service"));

            schema.Add(new SchemaInputAttrMsgs(name: "Request.OAuth2Authentication.ClientId",
                                                type: FieldType.Text,
                                                title: "Client Id",
                                                desc: "The client id",
                                                attr: new AttrShowRequiredOnCheckbox("Request.OAuth2Authentication.Enabled"),
                                                msg: new MessageRequired { Required = "Client Id is required" }));

            schema.Add(new SchemaInputAttrMsgs(name: "Request.OAuth2Authentication.ClientSecret",
                                                type: FieldType.Password,
                                                title: "Client Secret",
                                                desc: "The client secret for the client",
                                                attr: new AttrShowRequiredOnCheckbox("Request.OAuth2Authentication.Enabled"),
                                                msg: new MessageRequired { Required = "Client Secret is required" }));

            schema.Add(new SchemaInputAttrMsgs(name: "Request.OAuth2Authentication.AuthorizeUrl",
                                                type: FieldType.Text,
                                                title: "Authorize URL",
                                                desc: "The authorize URL to receive an authorization code",
                                                attr: new AttrShowRequiredOnCheckbox("Request.OAuth2Authentication.Enabled"),
                                                msg: new MessageRequired { Required = "Authorize URL is required" }));

            schema.Add(new SchemaInputAttrMsgs(name: "Request.OAuth2Authentication.TokenUrl",
                                                type: FieldType.Text,
                                                title: "Token URL",
                                                desc: "The token URL to redeem the authorization code for an access token.",
                                                attr: new AttrShowRequiredOnCheckbox("Request.OAuth2Authentication.Enabled"),
                                                msg: new MessageRequired { Required = "Token URL is required" }));

            schema.Add(new SchemaInputAttr(name: "Request.OAuth2Authentication.Scope",
                                            type: FieldType.Text,
                                            title: "Scope",
                                            desc: "Add a scope to limit the access token. The data you enter is the value part of the 'scope={your scope}' parameter. Separate multiple scope entries with the space character",
                                            attr: new AttributeShowOnCheckbox("Request.OAuth2Authentication.Enabled")));
        }

        private static void TokenAuth(List<ISchema> schema)
        {
            schema.Add(new SchemaInput(name: "Request.TokenUserNamePasswordAuthentication.Enabled",
                                        type: FieldType.Checkbox,
                                        title: "Use User name and a token based authentication",
                                        desc: "When checked, the connection uses a user name, password and a token to authenticate the Request with the Web Service"));

            schema.Add(new SchemaInputAttrMsgs(name: "Request.TokenUserNamePasswordAuthentication.User",
                                                type: FieldType.Text,
                                                title: "User name",
                                                desc: "The user name for the account",
                                                attr: new AttrShowRequiredOnCheckbox("Request.TokenUserNamePasswordAuthentication.Enabled"),
                                                msg: new MessageRequired { Required = "User name is required" }));

            schema.Add(new SchemaInputAttrMsgs(name: "Request.TokenUserNamePasswordAuthentication.Password",
                                                type: FieldType.Password,
                                                title: "Password",
                                                desc: "The password for the account",
                                                attr: new AttrShowRequiredOnCheckbox("Request.TokenUserNamePasswordAuthentication.Enabled"),
                                                msg: new MessageRequired { Required = "Password is required" }));

            schema.Add(new SchemaInputAttrMsgs(name: "Request.TokenUserNamePasswordAuthentication.TokenUrl",
                                                type: FieldType.Text,
                                                title: "Token URL",
                                                desc: "The URL to receive an access token.",
                                                attr: new AttrShowRequiredOnCheckbox("Request.TokenUserNamePasswordAuthentication.Enabled"),
                                                msg: new MessageRequired { Required = "Token URL is required" }));
        }

        private static void CertificateAuth(List<ISchema> schema)
        {
            schema.Add(new SchemaInput(name: "Request.CertificateAuthentication.Enabled",
                                        type: FieldType.Checkbox,
                                        title: "Use certificate authentication",
                                        desc: "When checked, the connection uses certificate to authenticate the Request with the Web Service"));

            // The selected source type decides which of the File, Input or Store fields below are
            // shown. Its value is numeric because of the "(key*1)" conversion.
            schema.Add(new SchemaSelect("Request.CertificateAuthentication.SourceType",
                "Certificate source", "",
                "(key*1) as value for (key,value) in $AutoField.values.SourceTypes")
            { attr = new AttrShowRequiredOnCheckbox("Request.CertificateAuthentication.Enabled") });

            // The attribute compares the select value with the enum's integer written as a string,
            // so renumbering SourceType changes which fields appear.
            schema.Add(new SchemaInputAttrMsgs(name: "Request.CertificateAuthentication.File",
                                                                type: FieldType.Text,
                                                                title: "File",
                                                                desc: "Filename of the certificate, placed in the agents folder",
                                                                attr: new AttributeShowRequiredOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)SourceType.File).ToString()),
                                                                msg: new MessageRequired { Required = "File is required" }));

            // The certificate password is shown for file sources but is not required, since a
            // certificate file may be unprotected.
            schema.Add(new SchemaInputAttrMsgs(name: "Request.CertificateAuthentication.CertificatePassword",
                                                                type: FieldType.Password,
                                                                title: "Password",
                                                                desc: "The password required to access the certificate information (Only required if its protected)",
                                                                attr: new AttributeShowOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)SourceType.File).ToString()),
                                                                msg: new MessageRequired { Required = "Password is required" }));

            schema.Add(new SchemaInputAttrMsgs(name: "Request.CertificateAuthentication.Input",
                                                                type: FieldType.TextArea,
                                                                title: "Input",
                                                                desc: "Raw input of the certificate",
                                                                attr: new AttributeShowRequiredOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)SourceType.Input).ToString()),
                                                                msg: new MessageRequired { Required = "Input is required" }));

            // OnlyValidCertificate and the store fields that follow apply only when the source
            // type is Store.
            schema.Add(new SchemaInputAttr(name: "Request.CertificateAuthentication.Store.OnlyValidCertificate", type: FieldType.Checkbox,
                title: "Only Valid Certificate",
                desc: "When checked, only valid certificates to be returned from the search",
                attr: new AttributeShowOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)SourceType.Store).ToString())));

            schema.Add(new SchemaSelect(
                name: "Request.CertificateAuthentication.Store.Location",
                title: "Location",
                desc: "One of the enumeration values that specifies the location of certificate store",
                listKey: "(key*1) as value for (key,value) in $AutoField.values.CertificateStorLocation")
            { attr = new AttributeShowRequiredOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)SourceType.Store).ToString()) });

            schema.Add(new SchemaSelect(
                name: "Request.CertificateAuthentication.Store.Name",
                title: "Store Name",
                desc: "One of the enumeration values that specifies the name of certificate store",
                listKey: "(key*1) as value for (key,value) in $AutoField.values.CertificateStorName")
            { attr = new AttributeShowRequiredOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)SourceType.Store).ToString()) });

            schema.Add(new SchemaSelect(
                name: "Request.CertificateAuthentication.Store.FindType",
                title: "Find Type",
                desc: "One of the System.Security.Cryptography.X509Certificates.X509FindType values",
                listKey: "(key*1) as value for (key,value) in $AutoField.values.CertificateFindType")
            {attr = new AttributeShowRequiredOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)SourceType.Store).ToString())});

            schema.Add(new SchemaInputAttrMsgs(name: "Request.CertificateAuthentication.Store.Value",
                            type: FieldType.TextArea,
                            title: "Value",
                            desc: "The search criteria (Only valid certificates will be returned from the search)",
                            attr: new AttributeShowRequiredOnCheckboxAndSelect("Request.CertificateAuthentication.Enabled", "Request.CertificateAuthentication.SourceType", ((int)SourceType.Store).ToString()),
                            msg: new MessageRequired { Required = "Value is required" }));
        }

        /// <summary>
        /// This is the body of one query parameter entry. Field names are relative to the
        /// QueryParams item.
        /// </summary>
        private static ISchema GetQueryParamsAccordion()
        {
            var Schemas = new List<ISchema>();
            var schema = new SchemaContainers(ContainerType.Accordion);

            Schemas.Add(new SchemaInputAttrMsgs(name: "Name", type: FieldType.Text, title: "Name",
                desc: "Name of the query parameter",
                attr: new AttributeRequired { Required = true },
                msg: new MessageRequired { Required = "Query parameter name is required" }));

            Schemas.Add(new SchemaInputAttrMsgs(name: "Value", type: FieldType.Text, title: "Value",
                desc: "Value of the query parameter. NOTE: Review the documentation to learn about how to perform dynamic date-time replacements",
                attr: new AttributeRequired { Required = true },
                msg: new MessageRequired { Required = "Value for query parameter is required" }));

            Schemas.Add(new SchemaInput(name: "IsDateTime", type: FieldType.Checkbox, title: "Is Date Time",
                desc: "When checked, additional options must be set, generating the date-time"));

            // IsUTC and Format appear only when IsDateTime is checked. TimeZoneId is hidden while
            // IsUTC is checked, because a UTC time needs no zone.
            Schemas.Add(new SchemaInputAttr(name: "IsUTC", type: FieldType.Checkbox, title: "Is UTC",
                desc: "When checked, the generated date-time is in UTC",
                attr: new AttributeShowOnCheckbox("IsDateTime")));

            Schemas.Add(new SchemaSelectAttr(name: "TimeZoneId", title: "Time Zone",
                desc: "Choose the Time Zone of the time to generate",
                listKey: "(key) as value for (key,value) in $AutoField.values.TimeZoneList",
                attr: new AttributeHideOnCheckbox("IsUTC")));

            Schemas.Add(new SchemaInputAttr(name: "Format", type: FieldType.Text, title: "Format",
                desc: "for example yyyy-MM-dd",
                attr: new AttributeShowOnCheckbox("IsDateTime")));

            // $parent.$index is the index of the enclosing web service, and $index is the index of
            // the query parameter within it, since this accordion sits inside the WebServices
            // repeat.
            schema.AddSchemaInContainer("queryParamsContainer", "{{$AutoField.this.WebServices[$parent.$index].Request.QueryParams[$index].Name}}: {{$AutoField.this.WebServices[$parent.$index].Request.QueryParams[$index].Value}}", Schemas);
            return schema;
        }

        private static ISchema GetHeadersAccordion()
        {
            var Schemas = new List<ISchema>();
            var schema = new SchemaContainers(ContainerType.Accordion);

            Schemas.Add(new SchemaInputAttrMsgs(name: "Name", type: FieldType.Text, title: "Name",
                desc: "Name/Key of the header",
                attr: new AttributeRequired { Required = true },
                msg: new MessageRequired { Required = "Name is required" }));

            Schemas.Add(new SchemaInput(name: "Value", type: FieldType.Text, title: "Value",
                desc: "Value for this header"));

            // This uses the same two-level indexing as the query parameter header: web service
            // first, then header.
            schema.AddSchemaInContainer("headersContainer", "{{$AutoField.this.WebServices[$parent.$index].Request.Headers[$index].Name}}: {{$AutoField.this.WebServices[$parent.$index].Request.Headers[$index].Value}}", Schemas);
            return schema;
        }

        private static List<ISchema> GetResponseTab()
        {
            List<ISchema> schema = new List<ISchema>();

            // The description lines are joined with Environment.NewLine. New entries default to
            // 200 OK.
            var schemaAccordionExpectedHttpStatusCodes = new SchemaRepeat("Response.ExpectedHttpStatusCodes", "List of expected HTTP Status Response Codes:",
                "List of expected Status Codes. NOTE: Expected values must/should be aligned with the configured Retry policy."+Environment.NewLine+
                "Bad Request (400) means the Monitoring Agent will post the message as failed to Gallerel."+Environment.NewLine+
                "Service Unavailable (503) means the Monitoring Agent will not post any message to Gallerel.",
                RepeatResponse_ExpectedHttpStatusCodesSchema(), new ExpectedHttpStatusCode { HttpStatusCode = HttpStatusCode.OK});
            schema.Add(schemaAccordionExpectedHttpStatusCodes);

            // Each time threshold and its samples count are shown and required only while the
            // matching Enabled checkbox is checked.
            schema.Add(new SchemaInput(
                name: "Response.WarningTimeEnabled",
                type: FieldType.Checkbox,
                title: "Use Warning Time",
                desc: "When checked, the Response time is evaluated"));

            schema.Add(new SchemaInputAttrMsgs(name: "Response.WarningTime", type: FieldType.Number,
                title: "Warning Time",
                desc: "Maximum allowed Response time in milliseconds",
                attr: new AttrShowRequiredOnCheckbox("Response.WarningTimeEnabled"),
                msg: new MessageRequired { Required = "Warning Time is required" }));

            schema.Add(new SchemaInputAttrMsgs(name: "Response.WarningSamplesCount", type: FieldType.Number,
                title: "Warning samples count",
                desc: "Number of samples allowed above threshold before raising a Warning alert",
                attr: new AttrShowRequiredOnCheckbox("Response.WarningTimeEnabled"),
                msg: new MessageRequired { Required = "Warning Samples Count is required" }));

            schema.Add(new SchemaInput(
                name: "Response.ErrorTimeEnabled",
                type: FieldType.Checkbox,
                title: "Use Error Time",
                desc: "When checked, the Response time is evaluated"));

            schema.Add(new SchemaInputAttrMsgs(name: "Response.ErrorTime", type: FieldType.Number,
                title: "Error Time",
                desc: "Maximum allowed Response time in milliseconds",
                attr: new AttrShowRequiredOnCheckbox("Response.ErrorTimeEnabled"),
                msg: new MessageRequired { Required = "Error Time is required" }));

            schema.Add(new SchemaInputAttrMsgs(name: "Response.ErrorSamplesCount", type: FieldType.Number,
                title: "Error samples count",
                desc: "Number of samples allowed above threshold before raising an Error alert",
                attr: new AttrShowRequiredOnCheckbox("Response.ErrorTimeEnabled"),
                msg: new MessageRequired { Required = "Error Samples Count is required" }));

            return schema;
        }

        private static ISchema GetResponseExpectedHttpStatusCodesAccordion()
        {
            var Schemas = new List<ISchema>();
            var schema = new SchemaContainers(ContainerType.Accordion);

            Schemas.Add( new SchemaSelect("HttpStatusCode", "Status Code", "Expected Status Code(s) for the Response", "(key*1) as value for (key,value) in $AutoField.values.HttpStatusCodes"));

            // The panel header shows the raw bound status code value of the entry.
            schema.AddSchemaInContainer("HttpStatusCodeAccordion", "{{$AutoField.this.WebServices[$parent.$index].Response.ExpectedHttpStatusCodes[$index].HttpStatusCode}}", Schemas);
            return schema;
        }

        /// <summary>
        /// Warning and Error days accept 0 to 100000 and are required only while certificate
        /// evaluation is checked. HttpsForce and HttpsAllowInvalid are not tied to that checkbox.
        /// </summary>
        private static List<ISchema> GetCertificateTab() => new List<ISchema>
        {
           new SchemaInput(name: "Request.HttpsEvaluateCertificate", type: FieldType.Checkbox, title: "Evaluate certificate",
           desc: "When checked, the certificate for this HTTPS endpoint is evaluated"),

           new SchemaInputAttrMsgs(name: "Request.HttpsCertificateWarningDays", type: FieldType.Number,
                title: "Warning Days",
                desc: "Trigger the warning state, if the number of days left until the certificate expires is less than 'Warning Days'",
                attr: new AttrShowRequiredMaxMinOnCheckbox("Request.HttpsEvaluateCertificate",100000,0),
                msg: new MessageRequired { Required = "Warning Days parameter for certificates is required" }),

           new SchemaInputAttrMsgs(name: "Request.HttpsCertificateErrorDays", type: FieldType.Number,
                title: "Error Days",
                desc: "Trigger the error state, if the number of days left until the certificate expires is less than 'Error Days'",
                attr: new AttrShowRequiredMaxMinOnCheckbox("Request.HttpsEvaluateCertificate",100000,0),
                msg: new MessageRequired { Required = "Error Days parameter for certificates is required" }),

                 new SchemaInput(name: "Request.HttpsForce", type: FieldType.Checkbox, title: "Certificate is required",
                desc: "When checked, the call is required to use the certificate (HTTPS). If there is no certificate, the state is evaluated as an error"),

                 new SchemaInput(name: "Request.HttpsAllowInvalid", type: FieldType.Checkbox, title: "Allow connection for invalid certificates",
                desc: "When checked, allow the connection and continue with the response evaluation even if the certificate is invalid"),
        };

        private static List<ISchema> GetResponseBodyTab()
        {
            List<ISchema> schema = new List<ISchema>();

            // A new body evaluation starts as a RegEx with expression "*", an empty expected
            // result and the AND operator.
            var schemaAccordionResponseBodySession = new SchemaRepeat("Response.BodyEvaluations", "Response body Evaluations",
                "The list of configured response body evaluations",
                RepeatResponse_ResponseEvaluationsSchema(), new BodyEvaluation { ExpressionType = ExpressionType.RegEx, Expression = "*" , ExpectedResult = string.Empty, LogicalOperator = LogicalOperator.AND });
            schema.Add(schemaAccordionResponseBodySession);

            return schema;
        }

        private static List<ISchema> RepeatApplicationsSchema() => new List<ISchema>
        {
            GetApplicationsAccordion()
        };

        private static ISchema GetApplicationsAccordion()
        {
            var Schemas = new List<ISchema>();
            var container = new SchemaContainers(ContainerType.Accordion);

            // The minimum of 1 rejects the -1 placeholder given to new Application entries, and it
            // rejects 0.
            Schemas.Add(new SchemaInputAttrMsgs(name: "ApplicationId", type: FieldType.Number, title: "Application ID",
                desc: "A unique ID, this number must be greater than 0 (zero)",
                attr: new AttributeRequiredMaxMin { Required = true, Max = Int32.MaxValue, Min = 1 },
                msg: new MessageRequired
                { Required = "You must set a unique positive ID (integer) for the Application field" }));

            Schemas.Add(new SchemaInputAttrMsgs(name: "Name", type: FieldType.Text, title: "Name",
                desc: "Name of the Application",
                attr: new AttributeRequired { Required = true },
                msg: new MessageRequired
                {
                    Required = "Enter a unique name for the Application"
                }));

            Schemas.Add(new SchemaInput(name: "Description", type: FieldType.TextArea, title: "Description",
                desc: "A short user-friendly description about the Application"));

            // The panel header shows the application as "Name (ApplicationId)".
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
            // The prefix is prepended as given with no separator, so a caller nesting the field
            // must pass the trailing dot itself, for example "Request." to get
            // "Request.ApplicationId". A null or whitespace prefix leaves the bare
            // "ApplicationId".
            var prefixRemoteConfigurationArray = string.Empty;
            if (!String.IsNullOrWhiteSpace(parentObjectName))
            {
                prefixRemoteConfigurationArray = parentObjectName;
            }

            // Options come from the Applications entered on the Applications tab, showing each
            // Name and storing its ApplicationId. With no Applications the list is empty.
            schema.Add(new SchemaSelect(prefixRemoteConfigurationArray + "ApplicationId", "Application", "",
                "item.ApplicationId as item.Name for item in $AutoField.this.Applications"));
        }
    }
}
