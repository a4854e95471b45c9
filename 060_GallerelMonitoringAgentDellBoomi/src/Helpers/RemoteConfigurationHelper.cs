/*
 * Builds the JSON form definition a remote editor renders to edit the agent's Boomi monitoring
 * configuration. GetSchema is the only public entry point, and every private builder returns a
 * list of ISchema nodes that the caller nests into tab or accordion containers. Repeats hold the
 * lists of integrations, specific processes and specific certificates, and each repeat carries a
 * template object whose values seed new entries. Titles and visibility use AngularJS expressions
 * such as {{...}} and ng-show, evaluated in the browser against $AutoField.this for the edited
 * data and $AutoField.values for static lookup data. No state is shared between calls: each call
 * rebuilds the whole tree from new objects and serializes it with Newtonsoft.Json.
 */
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.MonitoringAgent.DellBoomi.App.ApiControllers;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Helpers
{
    /// <summary>
    /// Static builder with no fields; the tree is produced by GetSchema calling the private methods
    /// below, several of which are reused at more than one nesting level.
    /// </summary>
    public static class RemoteConfigurationHelper
    {
        /// <summary>
        /// Produces the complete serialized form: a root container with a Boomi tab, which holds
        /// the integrations and API limits, and a Settings tab. The JSON string is the only output,
        /// and repeated calls give equivalent text.
        /// </summary>
        public static string GetSchema()
        {
            AutoFieldsContainer autoFieldsContainer = new AutoFieldsContainer();
            // The static values travel with the form; the CultureInfo select in GetSettings reads
            // its options from $AutoField.values.CultureInfoList, which resolves against this
            // object.
            autoFieldsContainer.values = new BoomiStaticValues();

            // The root schema list starts empty and receives the single top-level tab container
            // built below.
            autoFieldsContainer.schema = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>();
            // Top-level tabs: the first key holds all Boomi-specific editing, the second holds
            // agent-wide settings.
            SchemaContainers schemaContainer = new SchemaContainers(Gallerel.Libraries.Models.Generic.AutoFields.Types.ContainerType.tab);
            schemaContainer.AddSchemaInContainer("tabBoomies", "Boomi", GetBoomies());
            // The tab header carries an ng-show bound to $AutoField.this.Debug, so a
            // warning-coloured bug icon appears beside "Settings" whenever the Debug checkbox
            // defined in GetSettings is checked.
            schemaContainer.AddSchemaInContainer("tabSettings", "<span ng-show=\"$AutoField.this.Debug\"><i class=\"far fa-fw fa-bug text-warning\" title=\"Debug enabled\"></i></span> Settings", GetSettings());
            // Add tabbed "containers" to hold the Schema
            autoFieldsContainer.AddSchema(schemaContainer);

            // Serialize the AutoFieldsContainer into Json string
            string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(autoFieldsContainer);
            return jsonString;
        }

        /// <summary>
        /// Fills the Boomi tab with two sub-tabs: the repeat of monitored integrations and the API
        /// request rate fields. Because the rate fields sit beside the repeat rather than inside
        /// its item layout, they are edited once per configuration, not once per integration.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> GetBoomies()
        {
            List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> realCollection = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>();

            SchemaContainers schemaContainer = new SchemaContainers(Gallerel.Libraries.Models.Generic.AutoFields.Types.ContainerType.tab);
            // The repeat itself comes from GetBoomiesRepeat; this sub-tab key reuses "tabBoomies",
            // which is also the key of the outer tab, but the two live in different containers.
            schemaContainer.AddSchemaInContainer("tabBoomies", "Boomi Integrations", GetBoomiesRepeat());
            schemaContainer.AddSchemaInContainer("tabBoomiAPIManagement", "<span><i class=\"far fa-fw fa-arrow-to-right\" title=\"Api Calls Managemnt\"></i></span> API Usage limits", GetAPIManagement());

            realCollection.Add(schemaContainer);

            return realCollection;
        }

        /// <summary>
        /// Declares the editable list of integrations bound to the "Boomies" property, with
        /// RepeatBoomiResourceGroupsSchema describing how one item is laid out.
        /// </summary>
        private static Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema GetBoomiesRepeat()
        {
            // The template object seeds each added integration: enabled, 7-day lookback, zero
            // warning and error time spans, certificate warning at 60 and error at 30 days before
            // expiry, and error-prone alerts at 3 failures within a 10-minute window. The property
            // name "Boomies" must stay in step with the $AutoField.this.Boomies[...] paths used in
            // the accordion titles further down, or those titles stop resolving.
            SchemaRepeat repeat = new SchemaRepeat("Boomies",
                "Boomi Integrations",
                "List of configured Boomi Integrations to monitor",
                RepeatBoomiResourceGroupsSchema(),
                new BoomiMonitoring()
                {
                    Enabled = true,
                    Name = "",
                    Username = "",
                    PasswordToken = "",
                    UseTokenAuthentication = false,
                    AccountId = "",
                    BoomiProcessSpecifics = new List<BoomiProcessSpecific>(),
                    BoomiCertificateSpecifics = new List<BoomiCertificateSpecific>(),
                    EnableThresholdEvaluation = true, 
                    MaxLookbackTime = 7,
                    WarningTimeSpan = new TimeSpan(00, 00, 00, 0),
                    ErrorTimeSpan = new TimeSpan(00, 00, 00, 0),
                    CertificateWarningDays = 60,
                    CertificateErrorDays = 30,
                    EnabledTrendErrorEvaluation = true,
                    NumberOfRetries = 3,
                    TotalTimeForRetrying = 10
                });
            return repeat;
        }

        /// <summary>
        /// Lays out one integration item as an accordion panel whose body is a tab container with
        /// Basic, Evaluation and Authentication tabs. Returns a one-element list holding the
        /// accordion.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> RepeatBoomiResourceGroupsSchema()
        {
            List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> realCollection = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>();

            // Two locals differ only by case: SchemaContainer, capitalised, is the outer
            // accordion; schemaContainer, lower-case, is the inner tab set placed inside it.
            SchemaContainers SchemaContainer = new SchemaContainers(Gallerel.Libraries.Models.Generic.AutoFields.Types.ContainerType.accordion);
            SchemaContainers schemaContainer = new SchemaContainers(Gallerel.Libraries.Models.Generic.AutoFields.Types.ContainerType.tab);
            schemaContainer.AddSchemaInContainer("tabBoomiConnection", "<span><i class=\"far fa-fw fa-cog\" title=\"Basic settings\"></i></span> Basic", GetBasicTab());
            schemaContainer.AddSchemaInContainer("tabBoomiThresholds", "<span><i class=\"far fa-fw fa-sliders-h\" title=\"Boomi Thresholds\"></i></span> Evaluation", GetBoomiThresholdsTab());
            schemaContainer.AddSchemaInContainer("tabBoomiAuthentication", "<span><i class=\"far fa-fw fa-user-secret\" title=\"Authentication settings\"></i></span> Authentication", GetAuthenticationTab());
            // realCollection holds only the tab set; it becomes the body of the accordion panel
            // below, not the method's return value.
            realCollection.Add(schemaContainer);

            //Disabled indicator & Name
            string boomiTitleContent = "";
            // The panel title reads the current item through $index: for example, a third
            // integration named "Prod" with Enabled unchecked reads Boomies[2], shows the red ban
            // icon and then "Boomi: Prod". An enabled item shows only the name.
            boomiTitleContent = @"<span ng-show=""!$AutoField.this.Boomies[$index].Enabled""><i class=""far fa-fw fa-ban text-danger"" title=""Disabled""></i></span> Boomi: {{$AutoField.this.Boomies[$index].Name}}";


            // The title string is passed as the container label, so its Angular markup is rendered
            // per item rather than once.
            SchemaContainer.AddSchemaInContainer("accordionServer", boomiTitleContent, realCollection);

            var containerCollection = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> { SchemaContainer };

            return containerCollection;

        }

        /// <summary>
        /// Two numeric rate fields shown on the API Usage limits tab, both required and expressed
        /// in minutes according to their descriptions.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> GetAPIManagement()
        {
            // Min 1 and Max int.MaxValue mean zero or negative rates fail validation, while there
            // is no practical upper limit; the first rate covers environment, atom and process
            // details, the second covers process execution records used by the evaluation.
            var realCollection = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>()
            {
                new SchemaInputAttrMsgs(
                    property:"GlobalRateOfApiRequests",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.number,
                    label: "API request rate for Boomi Details",
                    description: "API request rate in minutes for Boomi details.(e.g. Environment, Atom, Process)",
                    attr: new AttributeRequiredMaxMin()
                    {
                        Min = 1,
                        Max = int.MaxValue,
                        Required = true,
                    },
                    msgs: new MessageRequired()
                    {
                        Required = "Global Rate of API Requests is required"
                    }
                ),
                new SchemaInputAttrMsgs(
                    property:"ExecutionRecordsRateOfApiRequests",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.number,
                    label: "API request rate for processes execution records",
                    description: "API request rate in minutes for Boomi process execution records.(Important for Boomi Evaluation)",
                    attr: new AttributeRequiredMaxMin()
                    {
                        Min = 1,
                        Max = int.MaxValue,
                        Required = true,
                    },
                    msgs: new MessageRequired()
                    {
                        Required = "Execution records Rate of API Requests is required"
                    }
                )
            };

            return realCollection;
        }

        /// <summary>
        /// Basic tab of one integration item; these property names bind to fields of the current
        /// Boomies entry.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> GetBasicTab()
        {
            // Enabled has no attribute or message, so it is never required and drives the ban icon
            // in the panel title. MaxLookbackTime is shown and required only while
            // EnableThresholdEvaluation is checked, although that checkbox lives on the Evaluation
            // tab of the same item; its bounds 30 and 1 match the 30-day maximum in the
            // description, and the template starts it at 7.
            var schemaCollection = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>()
            {
                new SchemaInputAttrMsgs(
                    property: "Enabled",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.checkbox,
                    label: "Enabled",
                    description: "When checked, Boomi integration monitoring is enabled. Otherwise, it is disabled",
                    attr: null,
                    msgs: null
                ),
                new SchemaInputAttrMsgs(
                    property: "Name",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.text,
                    label: "Display name",
                    description: "The user friendly name of this configuration",
                    attr: new AttributeRequired
                    {
                        Required = true,
                    },
                    msgs: new MessageRequired
                    {
                        Required = "Name is required"
                    }
                ),
                new SchemaInputAttrMsgs(
                    property: "AccountId",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.text,
                    label: "Account Id",
                    description: "The Account Id of the Boomi Platform",
                    attr: new AttributeRequired
                    {
                        Required = true,
                    },
                    msgs: new MessageRequired
                    {
                        Required = "Account Id is required"
                    }
                ),
                new SchemaInputAttrMsgs(
                    property: "MaxLookbackTime",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.number,
                    label: "Max lookback time",
                    description: "The maximum number of days to look back for process execution records. The recommended values is 7 days, max value is 30 days",
                    attr:  new AttrShowRequiredMaxMinOnCheckbox("EnableThresholdEvaluation", 30, 1),
                    msgs: new MessageRequired
                    {
                        Required = "Max lookback time is required"
                    }
                )
            };

            return schemaCollection;        
        }

        /// <summary>
        /// Evaluation tab of one integration, split into nested Process and Certificate sub-tabs,
        /// so evaluation settings sit three container levels below the root.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> GetBoomiThresholdsTab()
        {
            SchemaContainers schemaContainer = new SchemaContainers(Gallerel.Libraries.Models.Generic.AutoFields.Types.ContainerType.tab);
            schemaContainer.AddSchemaInContainer("tabProcessThresholds", "<span><i class=\"far fa-fw fa-cogs\" title=\"Process Evaluation\"></i></span> Process", ProcessThresholdsTab());
            schemaContainer.AddSchemaInContainer("tabCertificateThresholds", "<span><i class=\"far fa-fw fa-certificate\" title=\"Certificate Thresholds\"></i></span> Certificate", CertificateThresholdsTab());
            var schemaCollection = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> { schemaContainer };

            return schemaCollection;
        }

        /// <summary>
        /// Process sub-tab: a tab set for integration-wide thresholds and error-prone checks,
        /// followed by the repeat of per-process overrides.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> ProcessThresholdsTab()
        {
            SchemaContainers schemaContainer = new SchemaContainers(Gallerel.Libraries.Models.Generic.AutoFields.Types.ContainerType.tab);
            schemaContainer.AddSchemaInContainer("tabThresholds", "<span><i class=\"far fa-fw fa-thermometer-three-quarters\" title=\"Boomi Thresholds\"></i></span> Thresholds Evaluation", ThresholdsTab());
            schemaContainer.AddSchemaInContainer("tabTrendError", "<span><i class=\"far fa-fw fa-stopwatch\" title=\"Error prone evaluation\"></i></span> Error-Prone ", TrendErrorTab());

            // New specific-process entries start with threshold, error-prone and clear-date
            // handling all off, trend values 3 and 10 like the integration default, and
            // ClearDateTime at default(DateTimeOffset), the minimum DateTimeOffset value. The
            // repeat name "ProcessSpecific" must match the paths used in
            // RepeatBoomiProcessSpecific's titles.
            var schemaCollection = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>()
            {
                schemaContainer, new SchemaRepeat("ProcessSpecific",
                "Specific Processes",
                "",
                RepeatBoomiProcessSpecific(),
                new BoomiProcessSpecific
                {
                    Name = "",
                    AtomName = "",
                    FolderFullPath = "",
                    ClearDateTime = default(DateTimeOffset),
                    EnableThresholdEvaluation = false,
                    EnableClearDateTime = false,
                    EnabledTrendErrorEvaluation = false,
                    NumberOfRetries = 3,
                    TotalTimeForRetrying = 10
                })
            };

            return schemaCollection;
        }

        /// <summary>
        /// Reused at integration level by ProcessThresholdsTab and at process level by
        /// ProcessSpecificSchema; the property names bind to whichever repeat item encloses them,
        /// so any change here alters both forms.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> TrendErrorTab()
        {
            // Both numeric fields appear and become required only while
            // EnabledTrendErrorEvaluation is checked, with the same 360000 and 0 bounds. Worked
            // case with the defaults 3 and 10: three or more failed executions in the last 10
            // minutes raise an error-prone alert, while two do not, per the threshold description.
            var schemaCollection = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>()
            {
                new SchemaInputAttrMsgs(
                    property: "EnabledTrendErrorEvaluation",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.checkbox,
                    label: "Monitor error-prone Process",
                    description: "When checked, error-prone processes are monitored according to the specification",
                    attr: null,
                    msgs: null
                ),
                new SchemaInputAttrMsgs(
                    property: "NumberOfRetries",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.number,
                    label: "Maximum number of failed executions within the sliding window",
                    description: "Alert as error-prone if the number of failed process executions within the sliding window is equal or greater than this threshold",
                    attr: new AttrShowRequiredMaxMinOnCheckbox("EnabledTrendErrorEvaluation", 360000, 0),
                    msgs: new MessageRequired
                    {
                        Required = "Number Of Retries is required"
                    }
                ),
                new SchemaInputAttrMsgs(
                    property: "TotalTimeForRetrying",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.number,
                    label: "Sliding Window (minutes)",
                    description: "Determines how far back in time to perform the evaluation (The 'Window')",
                    attr: new AttrShowRequiredMaxMinOnCheckbox("EnabledTrendErrorEvaluation", 360000, 0),
                    msgs: new MessageRequired
                    {
                        Required = "Value for the Sliding Window is required"
                    }
                )
            };

            return schemaCollection;
        }

        /// <summary>
        /// Execution-time threshold fields, shared like TrendErrorTab between the integration level
        /// and each specific process.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> ThresholdsTab()
        {
            // The time spans are free text in TimeSpan's days.hours:minutes:seconds form, so
            // "7.12:30:59" means 7 days, 12 hours, 30 minutes and 59 seconds. Both are required
            // only when EnableThresholdEvaluation is checked, and at integration level that same
            // checkbox also gates MaxLookbackTime on the Basic tab. The templates start both spans
            // at zero.
            var schemaCollection = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>()
            {
                new SchemaInputAttrMsgs(
                    property: "EnableThresholdEvaluation",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.checkbox,
                    label: "Enable Threshold Evaluation",
                    description: "When checked, the process execution time is monitored",
                    attr: null,
                    msgs: null
                ),
                new SchemaInputAttrMsgs(
                    property: "WarningTimeSpan",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.text,
                    label: "Warning Time Span",
                    description: "The longest allowed time span for a specific process to be In Process status before a warning arise. (days.hours: minutes: seconds e.g. 7.12: 30: 59)",
                    attr:  new AttrShowRequiredOnCheckbox("EnableThresholdEvaluation")
                    ,
                    msgs: new MessageRequired
                    {
                        Required = "Warning Time Span is required"
                    }
                ),
                new SchemaInputAttrMsgs(
                    property: "ErrorTimeSpan",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.text,
                    label: "Error Time Span",
                    description: "The longest allowed time span for a specific process to be In Process status before an error arise. (days.hours: minutes: seconds e.g. 7.12: 30: 59)",
                    attr: new AttrShowRequiredOnCheckbox("EnableThresholdEvaluation")
                    ,
                    msgs: new MessageRequired
                    {
                        Required = "Error Time Span is required"
                    }
                )
            };

            return schemaCollection;
        }

        /// <summary>
        /// Certificate sub-tab: integration-wide expiry thresholds plus a repeat of per-certificate
        /// overrides nested inside the current integration.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> CertificateThresholdsTab()
        {
            // Warning days range from 1 to 3650 and error days from 0 to 3650, both required. With
            // the defaults 60 and 30, a certificate expiring in 45 days falls in the warning band
            // and one expiring in 20 days falls in the error band, according to the descriptions.
            // The repeat template sets WarningDays and ErrorDays to their type's default and the
            // text fields to empty strings.
            var schemaCollection = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>()
            {
                new SchemaInputAttrMsgs(
                    property: "CertificateWarningDays",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.number,
                    label: "Warning Days",
                    description: "Alert as warning if a certificate expires within this many days",
                    attr: new AttributeRequiredMaxMin
                    {
                        Min = 1,
                        Max = 3650,
                        Required = true
                    },
                    msgs: new MessageRequired
                    {
                        Required = "Warning Days is required"
                    }
                ),
                new SchemaInputAttrMsgs(
                    property: "CertificateErrorDays",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.number,
                    label: "Error Days",
                    description: "Alert as error if a certificate expires within this many days",
                    attr: new AttributeRequiredMaxMin
                    {
                        Min = 0,
                        Max = 3650,
                        Required = true
                    },
                    msgs: new MessageRequired
                    {
                        Required = "Error Days is required"
                    }
                ),
                new SchemaRepeat("CertificateSpecific",
                    "Specific Certificates",
                    "Configure certificate-specific expiration thresholds",
                    RepeatBoomiCertificateSpecific(),
                    new BoomiCertificateSpecific
                    {
                        Name = "",
                        EnvironmentName = "",
                        WarningDays = default,
                        ErrorDays = default,
                        Description = ""
                    })
            };

            return schemaCollection;
        }

        /// <summary>
        /// Authentication tab of one integration item: login name, a choice between password and
        /// token, and the secret itself.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> GetAuthenticationTab()
        {
            // A single PasswordToken field holds either the password or the token, chosen by
            // UseTokenAuthentication. It uses plain AttributeRequired rather than a checkbox-bound
            // attribute, so it is required whichever mode is chosen, and it is rendered as a
            // password-type input.
            var schemaCollection = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>()
            {
                new SchemaInputAttrMsgs(
                    property: "Username",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.text,
                    label: "Username",
                    description: "The user name to use when logging in to the Boomi Integration platform",
                    attr: new AttributeRequired
                    {
                        Required = true,
                    },
                    msgs: new MessageRequired
                    {
                        Required = "User name is required"
                    }
                ),
                new SchemaInputAttrMsgs(
                    property: "UseTokenAuthentication",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.checkbox,
                    label: "Use token-based authentication",
                    description: "When checked, use the token to login, otherwise use the specified password",
                    attr: null,
                    msgs: null
                ),
                new SchemaInputAttrMsgs(
                    property: "PasswordToken",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.password,
                    label: "Password / Token",
                    description: "The Password/token to use when logging in to the Boomi Integration platform",
                    attr: new AttributeRequired
                    {
                        Required = true,
                    },
                    msgs: new MessageRequired
                    {
                        Required = "Password/Token is required"
                    }
                )
            };

            return schemaCollection;        
        }

        /// <summary>
        /// Wraps each specific-process entry in an accordion panel whose body comes from
        /// ProcessSpecificSchema; returns a one-element list for the repeat.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> RepeatBoomiProcessSpecific()
        {
            SchemaContainers schemaContainer = new SchemaContainers(Gallerel.Libraries.Models.Generic.AutoFields.Types.ContainerType.accordion);
            // $parent.$index selects the enclosing integration and $index the process within it,
            // so the second process of the first integration reads Boomies[0].ProcessSpecific[1].
            // An entry named OrderSync on atom A1 in folder Sales is titled "OrderSync @
            // A1/Sales".
            string contACc = @"{{$AutoField.this.Boomies[$parent.$index].ProcessSpecific[$index].Name}} @ {{$AutoField.this.Boomies[$parent.$index].ProcessSpecific[$index].AtomName}}/{{$AutoField.this.Boomies[$parent.$index].ProcessSpecific[$index].FolderFullPath}}";
            schemaContainer.AddSchemaInContainer("accordionEnv", contACc, ProcessSpecificSchema());

            var containerCollection = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> { schemaContainer };

            return containerCollection;        
        }

        /// <summary>
        /// Body of one specific-process panel: identifying details plus the same ThresholdsTab and
        /// TrendErrorTab used at integration level. That reuse is why BoomiProcessSpecific's
        /// template sets EnableThresholdEvaluation, EnabledTrendErrorEvaluation, NumberOfRetries
        /// and TotalTimeForRetrying.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> ProcessSpecificSchema()
        {
            SchemaContainers schemaContainer = new SchemaContainers(Gallerel.Libraries.Models.Generic.AutoFields.Types.ContainerType.tab);
            schemaContainer.AddSchemaInContainer("tabBasicProcess", "<span><i class=\"far fa-fw fa-cog\" title=\"Basic settings\"></i></span> Process Details", ProcessBasicDetails());
            // The tab keys repeat those in ProcessThresholdsTab; the two sets sit in separate
            // containers.
            schemaContainer.AddSchemaInContainer("tabThresholds", "<span><i class=\"far fa-fw fa-thermometer-three-quarters\" title=\"Boomi Thresholds\"></i></span> Thresholds Evaluation", ThresholdsTab());
            schemaContainer.AddSchemaInContainer("tabTrendError", "<span><i class=\"far fa-fw fa-stopwatch\" title=\"Error prone evaluation\"></i></span> Error-Prone ", TrendErrorTab());

            var schemaCollection = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> { schemaContainer };

            return schemaCollection;
        }

        /// <summary>
        /// Fields identifying which process an override applies to, plus an optional cut-off for
        /// ignoring older failures.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> ProcessBasicDetails()
        {
            // Name, AtomName and FolderFullPath are all required, and together they also form the
            // accordion title. EnableClearDateTime is a plain SchemaInput with no validation.
            // ClearDateTime is free text in yyyy-MM-ddTHH:mm:ssZ form and is shown and required
            // only while that checkbox is checked.
            var schemaCollection = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>()
            {
                new SchemaInputAttrMsgs(
                    property: "Name",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.text,
                    label: "Name",
                    description: "The Boomi Process Name",
                    attr: new AttributeRequired
                    {
                        Required = true,
                    },
                    msgs: new MessageRequired
                    {
                        Required = "Name is required"
                    }
                ),
                new SchemaInputAttrMsgs(
                    property: "AtomName",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.text,
                    label: "Atom Name",
                    description: "The Atom name in which the process resides",
                    attr: new AttributeRequired
                    {
                        Required = true,
                    },
                    msgs: new MessageRequired
                    {
                        Required = "Atom Name is required"
                    }
                ),
                new SchemaInputAttrMsgs(
                    property: "FolderFullPath",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.text,
                    label: "Folder Full Path",
                    description: "The Process folder full path in which the process resides",
                    attr: new AttributeRequired
                    {
                        Required = true,
                    },
                    msgs: new MessageRequired
                    {
                        Required = "Folder Full Path is required",
                    }
                ),
                new SchemaInput(
                    property:"EnableClearDateTime",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.checkbox,
                    label: "Ignore process failures by date-time",
                    description: "When checked, process errors older than the specified time is ignored"
                ),
                new SchemaInputAttrMsgs(
                    property:"ClearDateTime",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.text,
                    label: "Clear Date Time",
                    description: "Ignore the process errors that occurred before the specified date.(yyyy-MM-ddTHH:mm:ssZ)",
                    attr: new AttrShowRequiredOnCheckbox("EnableClearDateTime")
                    ,
                    msgs: new MessageRequired
                    {
                        Required = "Clear Date Time is required"
                    }
                )
            };

            return schemaCollection;
        }

        /// <summary>
        /// Wraps each specific-certificate entry in an accordion panel built from
        /// CertificateSpecificSchema; returns a one-element list for the repeat.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> RepeatBoomiCertificateSpecific()
        {
            SchemaContainers schemaContainer = new SchemaContainers(Gallerel.Libraries.Models.Generic.AutoFields.Types.ContainerType.accordion);
            // Titles read Boomies[outer].CertificateSpecific[inner], so a certificate named
            // Gateway in environment Prod shows "Gateway @ Prod".
            string contACc = @"{{$AutoField.this.Boomies[$parent.$index].CertificateSpecific[$index].Name}} @ {{$AutoField.this.Boomies[$parent.$index].CertificateSpecific[$index].EnvironmentName}}";
            schemaContainer.AddSchemaInContainer("accordionCert", contACc, CertificateSpecificSchema());

            var containerCollection = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> { schemaContainer };

            return containerCollection;        
        }

        /// <summary>
        /// Fields of one specific-certificate entry, matched by name and environment.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> CertificateSpecificSchema()
        {
            // Name and EnvironmentName are required. WarningDays and ErrorDays reuse the global
            // ranges but set Required to false and pass null messages, so an entry may leave them
            // empty while still being range-checked when filled in; the descriptions state these
            // override the global values. Description is an unvalidated textarea.
            var schemaCollection = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>()
            {
                new SchemaInputAttrMsgs(
                    property: "Name",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.text,
                    label: "Certificate Name",
                    description: "The certificate name to monitor",
                    attr: new AttributeRequired
                    {
                        Required = true,
                    },
                    msgs: new MessageRequired
                    {
                        Required = "Certificate Name is required"
                    }
                ),
                new SchemaInputAttrMsgs(
                    property: "EnvironmentName",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.text,
                    label: "Environment Name",
                    description: "The environment name where the certificate is deployed",
                    attr: new AttributeRequired
                    {
                        Required = true,
                    },
                    msgs: new MessageRequired
                    {
                        Required = "Environment Name is required"
                    }
                ),
                new SchemaInputAttrMsgs(
                    property: "WarningDays",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.number,
                    label: "Warning Days",
                    description: "Alert as warning if this certificate expires within this many days (overrides global setting)",
                    attr: new AttributeRequiredMaxMin
                    {
                        Min = 1,
                        Max = 3650,
                        Required = false
                    },
                    msgs: null
                ),
                new SchemaInputAttrMsgs(
                    property: "ErrorDays",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.number,
                    label: "Error Days",
                    description: "Alert as error if this certificate expires within this many days (overrides global setting)",
                    attr: new AttributeRequiredMaxMin
                    {
                        Min = 0,
                        Max = 3650,
                        Required = false
                    },
                    msgs: null
                ),
                new SchemaInputAttrMsgs(
                    property: "Description",
                    fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.textarea,
                    label: "Description",
                    description: "Optional description or notes for this certificate configuration",
                    attr: null,
                    msgs: null
                )
            };

            return schemaCollection;
        }
        /// <summary>
        /// Agent-wide settings tab, bound to root-level properties rather than to any Boomies
        /// entry.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> GetSettings()
        {
            // Environment is a required free-text field. Debug is the checkbox watched by the
            // Settings tab header in GetSchema. The CultureInfo select uses AngularJS
            // comprehension syntax over $AutoField.values.CultureInfoList, storing each entry's
            // key and displaying its value as the label.
            var realCollection = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>()
            {
                new SchemaInputAttrMsgs(
                    property: "Environment",
                    fieldType:Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.text,
                    label: "Environment",
                    description: "The Environment (Test/Prod/QA)",
                    attr:new AttributeRequired
                        {
                            Required= true,
                        },
                    msgs: new MessageRequired
                        {
                            Required = "Environment is required"
                        }
                ),
                new SchemaCheckbox(
                    property: "Debug",
                    label: "Debug",
                    description: "When enabled, the agent will write detailed debug information to the local log file. This option is disabled by default"
                ),
                new SchemaSelect(
                    property:"CultureInfo",
                    label: "Culture Information",
                    description: "Gets or sets the culture information that defines the culturally appropriate format of displaying dates and times",
                    list: "(key) as value for (key,value) in $AutoField.values.CultureInfoList"
                )
            };

            return realCollection;        
        }

    }
}
