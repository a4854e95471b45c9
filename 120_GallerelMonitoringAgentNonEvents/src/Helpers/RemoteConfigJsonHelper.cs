/*
 * Builds the JSON form schema that a remote configuration editor renders for the non-events
 * monitoring settings. It composes AutoFields schema objects (tabs, accordions, repeats, selects
 * and inputs) and serializes them with Json.NET. GetSchema is the only public static method: it
 * creates one container holding a static values object and a single top-level tab set, and a
 * private builder fills each tab. Repeated sections carry a model template that seeds each newly
 * added item. Labels and headers embed AngularJS-style expressions bound to $AutoField.this, using
 * $index and $parent.$index to reach the current and enclosing repeated item. The class holds no
 * fields, so the builders share no state; the scheduling tab comes from an extension method that
 * both the Non-Event and ACK/NAK sections reuse.
 */
namespace Gallerel.MonitoringAgent.NonEvents.Helpers
{
    using System;
    using System.Collections.Generic;
    using Libraries.Models.Generic.AutoFields;
    using Libraries.Models.Generic.AutoFields.Attributes;
    using Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
    using Libraries.Models.Generic.AutoFields.Containers;
    using Libraries.Models.Generic.AutoFields.Containers.Interfaces;
    using Libraries.Models.Generic.AutoFields.Schemas;
    using Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
    using Libraries.Models.Generic.AutoFields.Types;
    using Libraries.Models.Generic.AutoFields.Messages;
    using Libraries.Models.Generic.AutoFields.Messages.Interfaces;

    using Models;
    using Newtonsoft.Json;
    using NonEvents.Models.Settings;

    /// <summary>
    /// Static holder for the schema builders; with no fields, each call to GetSchema builds a fresh
    /// object graph.
    /// </summary>
    public static class RemoteConfigJsonHelper
    {
        /// <summary>
        /// Returns the complete schema as a JSON string. The select fields below read their option
        /// lists from $AutoField.values (AuthenticationType, PartialIntervalType, DayOfWeek,
        /// ScheduleIntervalType), and the values object set here is what the container carries next
        /// to the schema. The partial-interval day accordions get a new Guid on every build, so two
        /// calls never return identical text.
        /// </summary>
        public static string GetSchema()
        {
            // values supplies the option lookups for the selects; schema starts as an empty list
            // and receives one container below.
            AutoFieldsContainer autoFieldsContainer = new AutoFieldsContainer
            {
                values = new NonEventsStaticValues(),
                schema = new List<ISchema>()
            };

            // One tab container holds the three top-level tabs, added in the order Non-Events,
            // ACK/NAK, Settings.
            SchemaContainers nonEventData = new SchemaContainers(ContainerType.tab);
            // The header binds to the length of the NonEventViews array, so a configuration with
            // three views shows 'Non-Events (3)'.
            nonEventData.AddSchemaInContainer("tabNonEventViews", "Non-Events ({{$AutoField.this.NonEventViews.length}})", GetNonEventViews());
            // Same counting header for the AckNackViews array; the property name in the binding
            // must match the one the repeat in GetAckNakViews binds to.
            nonEventData.AddSchemaInContainer("tabAckNakViews", "ACK/NAK ({{$AutoField.this.AckNackViews.length}})", GetAckNakViews());
            // The Settings header prepends a bug icon that ng-show displays only while the Debug
            // checkbox from GetSettings is checked.
            nonEventData.AddSchemaInContainer("tabSettings", "<span ng-show=\"$AutoField.this.Debug\"><i class=\"far fa-fw fa-bug text-warning\" title=\"Disabled\"></i></span> Settings", GetSettings());

            // Only this one tab container is added, so the top-level schema list has a single
            // entry.
            autoFieldsContainer.AddSchema(nonEventData);

            // Json.NET writes the public properties of the runtime objects unless configured
            // otherwise, which is how the attr property of the nested accordion class ends up in
            // the output.
            return JsonConvert.SerializeObject(autoFieldsContainer);
        }


        /// <summary>
        /// Builds the repeat for the NonEventViews array. The model template is what a newly added
        /// configuration starts from: enabled, Windows authentication, empty name, credentials and
        /// URI, and a time configuration filled in below.
        /// </summary>
        private static ISchema GetNonEventViews()
        {
            // Impersonation and OAuthSettings are both created even though only one applies, so
            // every authentication field has an object to bind to whichever method is selected
            // later.
            NonEventView nonEventView = new NonEventView
            {
                Enabled = true,
                Name = string.Empty,
                Description = string.Empty,
                Impersonation = new Impersonation {Enabled = false, DomainUser = string.Empty, Password = string.Empty},
                OAuthSettings = new OAuthSettings
                {
                    TokenUrl = string.Empty, ClientId = string.Empty, ClientSecret = string.Empty, Scope = string.Empty
                },
                AuthenticationType = AuthenticationType.Windows,
                URI = string.Empty,
                TimeConfiguration = new NonEventTimeConfiguration()
            };
            // TimeConfiguration is created bare in the initializer and filled afterwards; the time
            // span starts empty for the user to enter.
            nonEventView.TimeConfiguration.TimeSpan = string.Empty;
            // Min and Max at -1 match the field descriptions, where a Min below 1 and a Max of -1
            // leave a threshold unevaluated, so a new configuration starts with neither warning
            // nor error thresholds.
            nonEventView.TimeConfiguration.Warning = new MinMax {Min = -1, Max = -1, LogText = string.Empty};
            nonEventView.TimeConfiguration.Error = new MinMax {Min = -1, Max = -1, LogText = string.Empty};
            // The lists are set to empty instead of being left null because the Ignore dates and
            // Partial Intervals tab headers read IgnoreDates.length and Intervals.length for the
            // new item.
            nonEventView.TimeConfiguration.IgnoreDates = new List<IgnoreDate>();
            nonEventView.TimeConfiguration.Intervals = new List<PartialInterval>();

            // MonthlyIntervals also starts empty; the Monthly Intervals tab header reads its
            // length.
            nonEventView.MonthlyIntervals = new List<MonthlyInterval>();

            // SchedulingIntervals starts empty so the Scheduling tab header can count it and shows
            // the not-active icon for a new view.
            nonEventView.SchedulingIntervals = new List<ScheduleInterval>();

            // The repeat binds to the NonEventViews array and uses nonEventView as the template
            // for each added entry; the per-entry layout comes from RepeatNonEventViewsSchema.
            ISchema schema = new SchemaRepeat(property: "NonEventViews",
                label: "Non-Event configurations",
                description: "Evaluate the count from the number of logged events. Use one custom-defined Log View per Non-Event configuration",
                schema: RepeatNonEventViewsSchema(),
                modelTemplate: nonEventView);

            return schema;
        }

        /// <summary>
        /// Lays out one non-event view: an accordion whose single panel holds the Basic, Full
        /// Interval, Partial Intervals, Monthly Intervals, Ignore dates, Scheduling and
        /// Authentication tabs. Expressions here use $index alone because this layout sits directly
        /// inside the top-level NonEventViews repeat.
        /// </summary>
        private static List<ISchema> RepeatNonEventViewsSchema()
        {
            // The outer accordion wraps the tab set so each repeated view collapses under one
            // header.
            SchemaContainers configAccordionContainers = new SchemaContainers(ContainerType.accordion);
            SchemaContainers nonEventTabs = new SchemaContainers(ContainerType.tab);
            nonEventTabs.AddSchemaInContainer("NonEventsBasicConfigTab", "<span><i class=\"far fa-fw fa-gear\" title=\"Basic settings\"></i></span> Basic", GetNonEventsBasicSettingsTab());
            // The Full Interval header shows a red ban icon while FullIntervalEvaluationEnabled of
            // this view is false.
            nonEventTabs.AddSchemaInContainer("NonEventsFullIntervalTab", "<span ng-show=\"!$AutoField.this.NonEventViews[$index].FullIntervalEvaluationEnabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span><span><i class=\"far fa-fw fa-arrows-left-right\" title=\"Full interval\"></i></span> Full Interval", GetNonEventsFullIntervalTab());

            // Partial intervals are a nested repeat on TimeConfiguration.Intervals. The template
            // covers a whole Monday, 00:00:00 to 23:59:59, with thresholds at -1 and a fresh
            // DaysOfWeek object so the day checkboxes have something to bind to.
            SchemaRepeat nonEventIntervals = new SchemaRepeat(
                property: $"TimeConfiguration.Intervals",
                label: "Partial interval configurations",
                description: "List of partial interval configurations using a sub-set of the data included in the whole time-span (Basic tab).",
                schema: RepeatPartialIntervalsSchema(),
                modelTemplate: new PartialInterval
                {
                    Warning = new MinMax {Min = -1, Max = -1, LogText = string.Empty},
                    Error = new MinMax { Min = -1, Max = -1, LogText= string.Empty },
                    Start = new DayTime {DayOfWeek = DayOfWeek.Monday, Time = "00:00:00"},
                    End = new DayTime {DayOfWeek = DayOfWeek.Monday, Time = "23:59:59"},
                    DaysOfWeek = new DaysOfWeek()
                });


            // The header counts this view's partial intervals, so two entries show 'Partial
            // Intervals (2)'.
            nonEventTabs.AddSchemaInContainer("tabPartialIntervals", "<span><i class=\"far fa-fw fa-sliders-v\" title=\"Partial interval configurations\"></i></span> Partial Intervals ({{$AutoField.this.NonEventViews[$index].TimeConfiguration.Intervals.length}})", nonEventIntervals);

            // The monthly interval template is enabled and spans day 10 to day 25 of the month,
            // with both thresholds left at -1.
            SchemaRepeat monthlyIntervals = new SchemaRepeat(
                property: $"MonthlyIntervals",
                label: "Monthly interval configurations",
                description: "List of monthly interval configurations using a sub-set of the data included in the whole time-span (Basic tab).",
                schema: RepeatMonthlyIntervalsSchema(),
                modelTemplate: new MonthlyInterval
                {
                    Enabled = true,
                    Warning = new MinMax { Min = -1, Max = -1, LogText = string.Empty },
                    Error = new MinMax { Min = -1, Max = -1, LogText = string.Empty },
                    StartDay = 10,
                    EndDay = 25
                });

            // The header counts this view's monthly intervals in the same way as the
            // partial-interval tab.
            nonEventTabs.AddSchemaInContainer("tabMonthlyIntervals", "<span><i class=\"far fa-fw fa-calendar\" title=\"Monthly Intervals\"></i></span> Monthly Intervals ({{$AutoField.this.NonEventViews[$index].MonthlyIntervals.length}})", monthlyIntervals);


            // Ignore dates for non-event views live under TimeConfiguration. The template date
            // uses the YYYY placeholder explained in RepeatIgnoreDatesSchema, so a new entry names
            // 24 December of the current year.
            SchemaRepeat ignoreDates = new SchemaRepeat(
                property: $"TimeConfiguration.IgnoreDates",
                label: "Ignore dates",
                description: "Configuration of dates to exclude from monitoring. NOTE: Does not apply to Monthly Intervals",
                schema: RepeatIgnoreDatesSchema(),
                modelTemplate: new IgnoreDate { Date = "YYYY-12-24" });

            // The header counts this view's ignore dates.
            nonEventTabs.AddSchemaInContainer("tabNonEventsIgnoreDates", "<span><i class=\"far fa-fw fa-eye-slash\" title=\"Ignore dates\"></i></span> Ignore dates ({{$AutoField.this.NonEventViews[$index].TimeConfiguration.IgnoreDates.length}})", ignoreDates);

            // Scheduling
            nonEventTabs.AddSchedulingTab("NonEventViews");

            // Placed after the Scheduling tab that AddSchedulingTab appends for the NonEventViews
            // path. The header appends '(OAuth)' when AuthenticationType is 2, '(*)' when it is 1,
            // and nothing for any other value.
            nonEventTabs.AddSchemaInContainer("tabNonEventsAuthentication", "<span><i class=\"far fa-fw fa-user-secret\" title=\"Authentication settings\"></i></span> Authentication {{$AutoField.this.NonEventViews[$index].AuthenticationType==2?'(OAuth)':($AutoField.this.NonEventViews[$index].AuthenticationType==1?'(*)':'')}}", GetAuthentication());

            // The whole tab set goes into one accordion panel whose header is the view's Name,
            // prefixed with a ban icon while Enabled is false.
            configAccordionContainers.AddSchemaInContainer("accordionNonEventsView", "<span ng-show=\"!$AutoField.this.NonEventViews[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Non-Event: {{$AutoField.this.NonEventViews[$index].Name}}", nonEventTabs);

            // Returned as a one-element list because the repeat expects a list of schemas per
            // item.
            return new List<ISchema> { configAccordionContainers };
        }

        /// <summary>
        /// Authentication fields shared by the Non-Event and ACK/NAK tab sets. Property paths are
        /// relative to the current repeated view, so the same list serves both sections. The select
        /// turns option keys into numbers with key*1, and the conditions below compare against '1'
        /// for the impersonation fields and '2' for the OAuth fields.
        /// </summary>
        private static List<ISchema> GetAuthentication()
        {
            // Each conditional credential field pairs its select condition with a required
            // message; Scope alone uses AttributeShowOnSelect and carries no message, matching its
            // description as optional. In the Token URL description the doubled braces of the
            // interpolated string collapse, so the user sees {tenant} as plain text, not a
            // binding.
            return new List<ISchema>()
            {
                new SchemaSelect(property: "AuthenticationType",
                    label: "Authentication Method",
                    description: "Select the authentication method to use for API requests",
                    list: "(key*1) as value for (key,value) in $AutoField.values.AuthenticationType"),
                new SchemaInputAttrMsgs(property: $"Impersonation.DomainUser",
                    fieldType: FieldType.text,
                    label: "Domain User",
                    description: $"Format DOMAIN\\User",
                    attr: new AttributeIfOnSelect("AuthenticationType", "1"),
                    msgs: new MessageRequired { Required = "Domain User is required" }),
                new SchemaInputAttrMsgs(property: $"Impersonation.Password",
                    fieldType: FieldType.password,
                    label: "Password",
                    description: $"Enter the password for the account",
                    attr: new AttributeIfOnSelect("AuthenticationType", "1"),
                    msgs: new MessageRequired { Required = "Password is required" }),
                new SchemaInputAttrMsgs(property: $"OAuthSettings.TokenUrl",
                    fieldType: FieldType.text,
                    label: "Token URL",
                    description: $"The OAuth 2.0 token endpoint URL (e.g. https://login.microsoftonline.com/{{tenant}}/oauth2/v2.0/token)",
                    attr: new AttributeIfOnSelect("AuthenticationType", "2"),
                    msgs: new MessageRequired { Required = "Token URL is required" }),
                new SchemaInputAttrMsgs(property: $"OAuthSettings.ClientId",
                    fieldType: FieldType.text,
                    label: "Client ID",
                    description: $"The application/client ID registered with the identity provider",
                    attr: new AttributeIfOnSelect("AuthenticationType", "2"),
                    msgs: new MessageRequired { Required = "Client ID is required" }),
                new SchemaInputAttrMsgs(property: $"OAuthSettings.ClientSecret",
                    fieldType: FieldType.password,
                    label: "Client Secret",
                    description: $"The client secret for the registered application",
                    attr: new AttributeIfOnSelect("AuthenticationType", "2"),
                    msgs: new MessageRequired { Required = "Client Secret is required" }),
                new SchemaInputAttrMsgs(property: $"OAuthSettings.Scope",
                    fieldType: FieldType.text,
                    label: "Scope",
                    description: $"Optional. The OAuth scope to request (e.g. api://your-app/.default)",
                    attr: new AttributeShowOnSelect("AuthenticationType", "2")),
            };
        }

        /// <summary>
        /// Basic tab of a non-event view. Name always carries AttributeRequired with Required =
        /// true, while URI and TimeConfiguration.TimeSpan are conditioned on this item's Enabled
        /// checkbox through AttrShowRequiredOnCheckbox. The time span is free text in
        /// days.hours:minutes:seconds form; 7.12:30:59 is seven days, twelve hours, thirty minutes
        /// and fifty-nine seconds.
        /// </summary>
        private static List<ISchema> GetNonEventsBasicSettingsTab()
        {
            return new List<ISchema>()
            {
                new SchemaInput("Enabled", FieldType.checkbox, "Enabled", "Check to enable monitoring for this Non-Event configuration"),
                new SchemaInputAttrMsgs("Name", FieldType.text, "Name", "Enter a user-friendly display name for this Non-Event configuration", new AttributeRequired { Required = true }, new MessageRequired { Required = "Name is required" }),
                new SchemaInputAttrMsgs("Description", FieldType.textarea, "Description", "Describe this Non-Event configuration", new AttributeRequired { Required = false }, new MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs("URI", FieldType.text, "Log View API URI",  "Paste the URI from the 'Copy API URI' dialog in the Log View to select which 'Log View' to use", new AttrShowRequiredOnCheckbox("Enabled"), new MessageRequired { Required = "URI is required" }),
                new SchemaInputAttrMsgs("TimeConfiguration.TimeSpan", FieldType.text, "Search time span",  "Defines the data window for all monitoring evaluations. This determines how far back in time to query for logged events. All 'Full interval' and 'Partial interval' configurations must be WITHIN this timeframe, as the search query only returns data from this time range. Use format days.hours:minutes:seconds (e.g. 7.12:30:59)", new AttrShowRequiredOnCheckbox("Enabled"), new MessageRequired { Required = "Time span is required" }),
            };
        }

        /// <summary>
        /// Full Interval tab of a non-event view. Threshold fields bind to
        /// TimeConfiguration.Warning and TimeConfiguration.Error, the MinMax objects the template
        /// sets to -1. Min and Max use AttrShowRequiredOnCheckbox tied to
        /// FullIntervalEvaluationEnabled, while the LogText fields use AttributeShowOnCheckbox with
        /// the same checkbox. ClearDate is a plain text input with no condition.
        /// </summary>
        private static List<ISchema> GetNonEventsFullIntervalTab()
        {
            return new List<ISchema>()
            {
                new SchemaInput("FullIntervalEvaluationEnabled", FieldType.checkbox, "Enabled", "Check to enable monitoring of the 'Full Interval' configuration"),
                new SchemaInput("ClearDate", FieldType.text, "Clear Date", "Set to disable monitoring for events older than the clear date. Update this field using a 'Clear the alert' Remote Action."),
                new SchemaInputAttrMsgs("TimeConfiguration.Warning.Min", FieldType.number, "Min (Warning)", "Set the minimum number of expected events. Enter a value >= 1 to enable warning evaluation", new AttrShowRequiredOnCheckbox("FullIntervalEvaluationEnabled"), new MessageRequired { Required = "Enter a value for the minimum number of events warning threshold" }),
                new SchemaInputAttrMsgs("TimeConfiguration.Warning.Max", FieldType.number, "Max (Warning)", "Set the maximum number of expected events. Enter -1 to disable warning evaluation", new AttrShowRequiredOnCheckbox("FullIntervalEvaluationEnabled"), new MessageRequired { Required = "Enter a value for the maximum number of events warning threshold" }),
                new SchemaInputAttrMsgs("TimeConfiguration.Warning.LogText", FieldType.text, "Log Text (Warning)", "Override the default Log Text with your own text", new AttributeShowOnCheckbox("FullIntervalEvaluationEnabled"), new MessageRequired { Required = "Enter warning log text" }),
                new SchemaInputAttrMsgs("TimeConfiguration.Error.Min", FieldType.number, "Min (Error)", "Set the minimum number of expected events. Enter a value >= 1 to enable error evaluation", new AttrShowRequiredOnCheckbox("FullIntervalEvaluationEnabled"), new MessageRequired { Required = "Enter a value for the minimum number of events error threshold" }),
                new SchemaInputAttrMsgs("TimeConfiguration.Error.Max", FieldType.number, "Max (Error)", "Set the maximum number of expected events. Enter -1 to disable error evaluation", new AttrShowRequiredOnCheckbox("FullIntervalEvaluationEnabled"), new MessageRequired { Required = "Enter a value for the maximum number of events error threshold" }),
                new SchemaInputAttrMsgs("TimeConfiguration.Error.LogText", FieldType.text, "Log Text (Error)", "Override the default Log Text with your own text", new AttributeShowOnCheckbox("FullIntervalEvaluationEnabled"), new MessageRequired { Required = "Enter error log text" }),
            };
        }


        /// <summary>
        /// Interval tab of one partial interval, where the Type select decides which fields apply.
        /// FloatingTimeSpan is conditioned on Type 1 or 2, the day-of-week accordions on their own
        /// type values, and the start and end day selects on Type 0 or 1; the start and end time
        /// inputs carry no Type condition.
        /// </summary>
        private static List<ISchema> GetNonEventsDaysPartialSettingsTab()
        {
            // The list starts with Type and FloatingTimeSpan and is then grown in place by the
            // calls below, in the order the fields appear.
            List<ISchema> schema = new List<ISchema>()
            {
                new SchemaSelect("Type", "Partial interval type", "Choose the type of evaluation for this partial interval", "(key*1) as value for (key,value) in $AutoField.values.PartialIntervalType"),
                new SchemaInputAttrMsgs("FloatingTimeSpan", FieldType.text,
                    "Sliding Window Time Span",
                    "Determines how far back in time to perform the evaluation (The 'Window'). Format (days.hours:minutes:seconds, e.g 7.12:30:59)",
                    new AttributeIfOnSelect("Type", "1", "2"),
                    new MessageRequired { Required = "Sliding Window Time Span is required" })
            };

            // Called once per multiple-days type, so each type gets its own accordion keyed to
            // that type's numeric value.
            AddMultipleDaysSchemaForIntervalType(ref schema, PartialIntervalType.SlidingWindowMultipleDays);

            // The second day-of-week accordion, for MultipleDays, follows the sliding-window one
            // in the list.
            AddMultipleDaysSchemaForIntervalType(ref schema, PartialIntervalType.MultipleDays);

            // The select is built without an attribute and attr is assigned in the object
            // initializer; it is conditioned on Type 0 or 1.
            schema.Add(new SchemaSelect(property: "Start.DayOfWeek",
                label: "Start day",
                description: "Select the start day for the interval",
                list: "item.value as item.label for item in $AutoField.values.DayOfWeek")
            {
                attr = new AttributeIfOnSelect("Type", "0", "1")
            });
            // Start.Time and End.Time bind to the DayTime objects the template seeds with 00:00:00
            // and 23:59:59; they are plain text in hours:minutes:seconds, read as agent local
            // time.
            schema.Add(new SchemaInputAttrMsgs(property: "Start.Time",
                fieldType: FieldType.text,
                label: "Start time (Agent local time)",
                description: "Time of day in the agent server's local timezone. Format (hours:minutes:seconds, e.g 10:10:00)",
                attr: new AttributeRequired { Required = false },
                msgs: new MessageRequired { Required = "" }
            ));
            // The end day uses the same Type 0 or 1 condition as the start day, so the two selects
            // appear together.
            schema.Add(new SchemaSelect(property: "End.DayOfWeek",
                label: "End day",
                description: "Select the end day for the interval",
                list: "item.value as item.label for item in $AutoField.values.DayOfWeek")
            {
                attr = new AttributeIfOnSelect("Type", "0", "1")
            });
            schema.Add(new SchemaInputAttrMsgs(property: "End.Time",
                fieldType: FieldType.text,
                label: "End time (Agent local time)",
                description: "Time of day in the agent server's local timezone. Format (hours:minutes:seconds, e.g 13:37:42)",
                attr: new AttributeRequired { Required = false },
                msgs: new MessageRequired { Required = "" }
            ));
            // The finished list becomes the Interval tab in RepeatPartialIntervalsSchema.
            return schema;
        }

        /// <summary>
        /// Appends an accordion of seven day checkboxes for one partial interval type. The Type
        /// condition is attached twice: to the accordion through SchemaAccordionAttrIfOnSelect and
        /// to each checkbox through AttributeShowOnSelect.
        /// </summary>
        private static void AddMultipleDaysSchemaForIntervalType(ref List<ISchema> schema, PartialIntervalType type)
        {
            // The enum is cast to int and formatted as a string, so a member with value 2 yields
            // '2', matching the numeric keys the Type select produces with key*1.
            string switchValue = string.Format("{0}", (int)type);
            // Each call creates its own accordion container, so the caller's list, appended to in
            // place, gains exactly one entry per call.
            SchemaContainers multipleDaysPartialContainers = new SchemaContainers(ContainerType.accordion);
            // The checkboxes bind to DaysOfWeek.Monday through DaysOfWeek.Sunday of the current
            // partial interval, the DaysOfWeek object the template creates.
            List<ISchema> multipleDaysOfWeek = new List<ISchema>()
            {
                new SchemaInputAttrMsgs(property: "DaysOfWeek.Monday",
                    fieldType: FieldType.checkbox,
                    label: "Monday",
                    description: "When checked; Evaluation is performed on Mondays",
                    attr: new AttributeShowOnSelect("Type", switchValue)),

                new SchemaInputAttrMsgs(property: "DaysOfWeek.Tuesday",
                    fieldType: FieldType.checkbox,
                    label: "Tuesday",
                    description: "When checked; Evaluation is performed on Tuesdays",
                    attr: new AttributeShowOnSelect("Type", switchValue)),

                new SchemaInputAttrMsgs(property: "DaysOfWeek.Wednesday",
                    fieldType: FieldType.checkbox,
                    label: "Wednesday",
                    description: "When checked; Evaluation is performed on Wednesdays",
                    attr: new AttributeShowOnSelect("Type", switchValue)),

                new SchemaInputAttrMsgs(property: "DaysOfWeek.Thursday",
                    fieldType: FieldType.checkbox,
                    label: "Thursday",
                    description: "When checked; Evaluation is performed on Thursdays",
                    attr: new AttributeShowOnSelect("Type", switchValue)),

                new SchemaInputAttrMsgs(property: "DaysOfWeek.Friday",
                    fieldType: FieldType.checkbox,
                    label: "Friday",
                    description: "When checked; Evaluation is performed on Fridays",
                    attr: new AttributeShowOnSelect("Type", switchValue)),

                new SchemaInputAttrMsgs(property: "DaysOfWeek.Saturday",
                    fieldType: FieldType.checkbox,
                    label: "Saturday",
                    description: "When checked; Evaluation is performed on Saturdays",
                    attr: new AttributeShowOnSelect("Type", switchValue)),

                new SchemaInputAttrMsgs(property: "DaysOfWeek.Sunday",
                    fieldType: FieldType.checkbox,
                    label: "Sunday",
                    description: "When checked; Evaluation is performed on Sundays",
                    attr: new AttributeShowOnSelect("Type", switchValue))
            };

            // The id includes a new Guid, so the two accordions this method produces do not share
            // an id. Each quadrupled brace in the interpolated header becomes a doubled one,
            // giving a {{...}} binding that lists checked days; with Monday and Friday checked it
            // reads 'Days: Monday, Friday, '. The path is fixed to
            // NonEventViews[$parent.$index].TimeConfiguration.Intervals[$index], so this overload
            // only fits partial intervals of non-event views.
            var accordionDaysOfWeek = new SchemaAccordionAttrIfOnSelect($"accordionDaysOfWeek_{Guid.NewGuid()}",
                $"Days: {{{{($AutoField.this.NonEventViews[$parent.$index].TimeConfiguration.Intervals[$index].DaysOfWeek.Monday?'Monday, ':'') + ($AutoField.this.NonEventViews[$parent.$index].TimeConfiguration.Intervals[$index].DaysOfWeek.Tuesday?'Tuesday, ':'') + ($AutoField.this.NonEventViews[$parent.$index].TimeConfiguration.Intervals[$index].DaysOfWeek.Wednesday?'Wednesday, ':'') + ($AutoField.this.NonEventViews[$parent.$index].TimeConfiguration.Intervals[$index].DaysOfWeek.Thursday?'Thursday, ':'') + ($AutoField.this.NonEventViews[$parent.$index].TimeConfiguration.Intervals[$index].DaysOfWeek.Friday?'Friday, ':'') + ($AutoField.this.NonEventViews[$parent.$index].TimeConfiguration.Intervals[$index].DaysOfWeek.Saturday?'Saturday, ':'') + ($AutoField.this.NonEventViews[$parent.$index].TimeConfiguration.Intervals[$index].DaysOfWeek.Sunday?'Sunday':'')}}}}",
                "Type",
                switchValue);
            // Fills the accordion's own child list with the seven checkboxes.
            accordionDaysOfWeek.schema.AddRange(multipleDaysOfWeek);

            // The accordion is wrapped in its own accordion container before it is appended.
            multipleDaysPartialContainers.containers.Add(accordionDaysOfWeek);

            schema.Add(multipleDaysPartialContainers);
        }

        /// <summary>
        /// Schedule counterpart of the method above, chosen by the ScheduleType parameter. Here the
        /// checkboxes are plain SchemaCheckbox items with no Type condition of their own; only the
        /// enclosing accordion, built from the nested SchemaAcordionAttributeShowOnSelect class,
        /// carries the condition on the schedule's Type select. propertyName is the top-level
        /// array, NonEventViews or AckNackViews, so one method serves both sections.
        /// </summary>
        private static void AddMultipleDaysSchemaForIntervalType(ref List<ISchema> schema, ScheduleType type, string propertyName)
        {
            // Same numeric string conversion as in the partial-interval overload, here for the
            // ScheduleType value.
            string switchValue = string.Format("{0}", (int)type);
            SchemaContainers multipleDaysPartialContainers = new SchemaContainers(ContainerType.accordion);
            // The checkboxes bind to the current schedule interval's DaysOfWeek object.
            List<ISchema> multipleDaysOfWeek = new List<ISchema>()
            {
                new SchemaCheckbox(property: "DaysOfWeek.Monday",
                    label: "Monday",
                    description: "When checked, Evaluation is performed on Mondays"),

                new SchemaCheckbox(property: "DaysOfWeek.Tuesday",
                    label: "Tuesday",
                    description: "When checked, Evaluation is performed on Tuesdays"),

                new SchemaCheckbox(property: "DaysOfWeek.Wednesday",
                    label: "Wednesday",
                    description: "When checked, Evaluation is performed on Wednesdays"),

                new SchemaCheckbox(property: "DaysOfWeek.Thursday",
                    label: "Thursday",
                    description: "When checked, Evaluation is performed on Thursdays"),

                new SchemaCheckbox(property: "DaysOfWeek.Friday",
                    label: "Friday",
                    description: "When checked, Evaluation is performed on Fridays"),

                new SchemaCheckbox(property: "DaysOfWeek.Saturday",
                    label: "Saturday",
                    description: "When checked, Evaluation is performed on Saturdays"),

                new SchemaCheckbox(property: "DaysOfWeek.Sunday",
                    label: "Sunday",
                    description: "When checked, Evaluation is performed on Sundays")
            };

            // The id is built from propertyName rather than a Guid, so it is the same on every
            // call and distinct between the Non-Event and ACK/NAK sections. The header walks
            // propertyName[$parent.$index].SchedulingIntervals[$index]; for AckNackViews with only
            // Sunday checked it shows 'Days: Sunday'.
            var accordionDaysOfWeek = new SchemaAcordionAttributeShowOnSelect(
                property: $"accordionDaysOfWeek_{propertyName}",
                name: $"Days: {{{{($AutoField.this.{propertyName}[$parent.$index].SchedulingIntervals[$index].DaysOfWeek.Monday?'Monday, ':'') + ($AutoField.this.{propertyName}[$parent.$index].SchedulingIntervals[$index].DaysOfWeek.Tuesday?'Tuesday, ':'') + ($AutoField.this.{propertyName}[$parent.$index].SchedulingIntervals[$index].DaysOfWeek.Wednesday?'Wednesday, ':'') + ($AutoField.this.{propertyName}[$parent.$index].SchedulingIntervals[$index].DaysOfWeek.Thursday?'Thursday, ':'') + ($AutoField.this.{propertyName}[$parent.$index].SchedulingIntervals[$index].DaysOfWeek.Friday?'Friday, ':'') + ($AutoField.this.{propertyName}[$parent.$index].SchedulingIntervals[$index].DaysOfWeek.Saturday?'Saturday, ':'') + ($AutoField.this.{propertyName}[$parent.$index].SchedulingIntervals[$index].DaysOfWeek.Sunday?'Sunday':'')}}}}",
                select: "Type",
                selectValue: switchValue);
            // Fills the accordion's child list with the seven checkboxes.
            accordionDaysOfWeek.schema.AddRange(multipleDaysOfWeek);

            multipleDaysPartialContainers.containers.Add(accordionDaysOfWeek);

            // One container per call is appended to the caller's list.
            schema.Add(multipleDaysPartialContainers);
        }

        // Define a custom schema for AttributeShowOnSelect to use in this helper
        public class SchemaAcordionAttributeShowOnSelect : SchemaAcordion
        {
            /// <summary>
            /// Holds the show-on-select condition; as a public property, Json.NET writes it into
            /// the schema JSON under the name attr.
            /// </summary>
            public IAttribute attr { get; set; }

            /// <summary>
            /// Passes the id and header text to the base accordion and builds the condition from
            /// the select's property name and the value it must hold, for example select 'Type'
            /// with selectValue '2'.
            /// </summary>
            public SchemaAcordionAttributeShowOnSelect(string property, string name, string select, string selectValue) : base(property, name)
            {
                attr = new AttributeShowOnSelect(select, selectValue);
            }
        }

        /// <summary>
        /// Thresholds tab of a partial interval. Paths Warning.* and Error.* are relative to the
        /// PartialInterval item, whose template seeds both MinMax objects with -1. Unlike the Full
        /// Interval tab, Min and Max use AttributeRequired with Required = true and no checkbox
        /// condition, while the log texts are optional.
        /// </summary>
        private static List<ISchema> GetNonEventsThresholdsPartialSettingsTab()
        {
            return new List<ISchema>()
            {
                new SchemaInputAttrMsgs("Warning.Min", FieldType.number, "Min (Warning)", "Set the minimum number of expected events. Enter a value >= 1 to enable warning evaluation", new AttributeRequired { Required = true }, new MessageRequired { Required = "Value for Min number of events warning threshold is required" }),
                new SchemaInputAttrMsgs("Warning.Max", FieldType.number, "Max (Warning)", "Set the maximum number of expected events. Enter -1 to disable warning evaluation", new AttributeRequired { Required = true }, new MessageRequired { Required = "Value for Max number of events warning threshold is required" }),
                new SchemaInputAttrMsgs("Warning.LogText", FieldType.text, "Log Text (Warning)", "Override the default Log Text with a user-defined Log Text ", new AttributeRequired { Required = false }, new MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs("Error.Min", FieldType.number, "Min (Error)", "Set the minimum number of expected events. Enter a value >= 1 to enable error evaluation", new AttributeRequired { Required = true }, new MessageRequired { Required = "Value for Min number of events error threshold is required" }),
                new SchemaInputAttrMsgs("Error.Max", FieldType.number, "Max (Error)", "Set the maximum number of expected events. Enter -1 to disable error evaluation", new AttributeRequired { Required = true }, new MessageRequired { Required = "Value for Max number of events error threshold is required" }),
                new SchemaInputAttrMsgs("Error.LogText", FieldType.text, "Log Text (Error)", "Override the default Log Text with a user-defined Log Text", new AttributeRequired { Required = false }, new MessageRequired { Required = "" })
            };
        }


        /// <summary>
        /// Lays out one partial interval item: display name and clear date, followed by a tab set
        /// with the Interval and Thresholds tabs, all in a single accordion panel.
        /// </summary>
        private static List<ISchema> RepeatPartialIntervalsSchema()
        {
            SchemaContainers partialAccordionContainers = new SchemaContainers(ContainerType.accordion);
            List<ISchema> interval = new List<ISchema>()
            {
                new SchemaInputAttrMsgs("DisplayName", FieldType.text, "Display Name", "Display Name for the interval, if not set the name will be set like: [Auto generated name: Interval: 'Monday 08:00:00 - Monday 16:59:59']", new AttributeRequired { Required = false }, new MessageRequired { Required = "Display name is required" }),
                new SchemaInput(property: $"ClearDate", FieldType.text, "Clear Date", "When set, the monitoring is disabled for events older than the clear date. Users can update this field by using a 'Clear the alert' Remote Action."),
            };

            // The tab set is appended after the name and clear-date inputs, so those two sit above
            // the tabs in the panel.
            SchemaContainers daysTabContainers = new SchemaContainers(ContainerType.tab);
            daysTabContainers.AddSchemaInContainer("tabDaysPartialConfig", "<span><i class=\"far fa-fw fa-calendar-alt\" title=\"Interval settings\"></i></span> Interval", GetNonEventsDaysPartialSettingsTab());
            daysTabContainers.AddSchemaInContainer("tabThresholdsPartialConfig", "<span><i class=\"far fa-fw fa-square-sliders\" title=\"Thresholds\"></i></span> Thresholds", GetNonEventsThresholdsPartialSettingsTab());

            interval.Add(daysTabContainers);

            // The header shows DisplayName when it is non-null and non-empty and otherwise falls
            // back to the item's 1-based position, so an unnamed third interval reads 'Partial
            // Interval: #3'; $parent.$index selects the enclosing non-event view.
            partialAccordionContainers.AddSchemaInContainer("PartialIntervalAccordion", "Partial Interval: {{$AutoField.this.NonEventViews[$parent.$index].TimeConfiguration.Intervals[$index].DisplayName!=null&&$AutoField.this.NonEventViews[$parent.$index].TimeConfiguration.Intervals[$index].DisplayName.length>0?$AutoField.this.NonEventViews[$parent.$index].TimeConfiguration.Intervals[$index].DisplayName:('#' + ($index + 1))}}", interval);

            return new List<ISchema>() { partialAccordionContainers };
        }

        /// <summary>
        /// Interval tab of a monthly interval. StartDay and EndDay accept -31 to 31; per the field
        /// descriptions, negative values count back from the end of the month, -1 being the last
        /// day and -2 the second last. The template defaults of 10 and 25 lie inside this range.
        /// </summary>
        private static List<ISchema> GetNonEventsMonthlySettingsTab()
        {
            return new List<ISchema>()
            {
                new SchemaInput("Enabled", FieldType.checkbox, "Enabled", "When checked, this configuration entry is part of the Monitoring, otherwise it is disabled."),
                new SchemaInputAttrMsgs("StartDay", FieldType.number, "Start day", "Select the start day in the month for the interval, you can also use negative values like -1 for the last day of the month (-2 for the 2nd last day, ...)", new AttributeRequiredMaxMin { Required = true, Max = 31, Min = -31 }, new MessageRequired { Required = "Start day is required" }),
                new SchemaInputAttrMsgs("EndDay", FieldType.number, "End day", "Select the end day in the month for the interval, you can also use negative values like -1 for the last day of the month (-2 for the 2nd last day, ...)", new AttributeRequiredMaxMin { Required = true, Max = 31, Min = -31 }, new MessageRequired { Required = "End day is required" }),
                new SchemaInput("Description", FieldType.textarea, "Description", "Description for this Monthly interval configuration"),
                new SchemaInput("ClearDateTime", FieldType.text, "Clear Date Time", "When set, ignore warnings and errors for the remainder of the period. In ISO 8601 format (UTC or with date time offset) (yyyy-mm-ddThh:MM:ss.ms+/-timezoneoffset, for example '2019-05-17T13:37:00.123+02:00')"),
            };
        }

        /// <summary>
        /// Thresholds of a monthly interval, laid out like the partial-interval thresholds and
        /// bound to the MonthlyInterval item's Warning and Error objects.
        /// </summary>
        private static List<ISchema> GetNonEventsThresholdsMonthlySettingsTab()
        {
            return new List<ISchema>()
            {
                new SchemaInputAttrMsgs("Warning.Min", FieldType.number, "Min (Warning)", "Set the minimum number of expected events. Enter a value >= 1 to enable warning evaluation", new AttributeRequired { Required = true }, new MessageRequired { Required = "Value for Min number of events warning threshold is required" }),
                new SchemaInputAttrMsgs("Warning.Max", FieldType.number, "Max (Warning)", "Set the maximum number of expected events. Enter -1 to disable warning evaluation", new AttributeRequired { Required = true }, new MessageRequired { Required = "Value for Max number of events warning threshold is required" }),
                new SchemaInputAttrMsgs("Warning.LogText", FieldType.text, "Log Text (Warning)", "Override the default Log Text with a user-defined Log Text", new AttributeRequired { Required = false }, new MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs("Error.Min", FieldType.number, "Min (Error)", "Set the minimum number of expected events. Enter a value >= 1 to enable error evaluation", new AttributeRequired { Required = true }, new MessageRequired { Required = "Value for Min number of events error threshold is required" }),
                new SchemaInputAttrMsgs("Error.Max", FieldType.number, "Max (Error)", "Set the maximum number of expected events. Enter -1 to disable error evaluation", new AttributeRequired { Required = true }, new MessageRequired { Required = "Value for Max number of events error threshold is required" }),
                new SchemaInputAttrMsgs("Error.LogText", FieldType.text, "Log Text (Error)", "Override the default Log Text with a user-defined Log Text", new AttributeRequired { Required = false }, new MessageRequired { Required = "" })
            };
        }

        /// <summary>
        /// Lays out one monthly interval item as an accordion panel with an Interval and a
        /// Thresholds tab; unlike partial intervals, there are no fields outside the tab set.
        /// </summary>
        private static List<ISchema> RepeatMonthlyIntervalsSchema()
        {
            SchemaContainers partialAccordionContainers = new SchemaContainers(ContainerType.accordion);
            List<ISchema> interval = new List<ISchema>();
            
            SchemaContainers daysTabContainers = new SchemaContainers(ContainerType.tab);
            daysTabContainers.AddSchemaInContainer("tabDaysMonthlyIntervalConfig", "<span><i class=\"far fa-fw fa-calendar-alt\" title=\"Interval settings\"></i></span> Interval", GetNonEventsMonthlySettingsTab());
            daysTabContainers.AddSchemaInContainer("tabThresholdsMonthlyConfig", "<span><i class=\"far fa-fw fa-square-sliders\" title=\"Thresholds\"></i></span> Thresholds", GetNonEventsThresholdsMonthlySettingsTab());

            interval.Add(daysTabContainers);

            // The header is the 1-based position, such as 'Monthly Interval #2' for the second
            // entry, with a ban icon while the entry's Enabled is false.
            partialAccordionContainers.AddSchemaInContainer("MonthlyIntervalAccordion",
                "<span ng-show=\"!$AutoField.this.NonEventViews[$parent.$index].MonthlyIntervals[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span>Monthly Interval #{{$index + 1}}", interval);

            return new List<ISchema>() { partialAccordionContainers };
        }


        /// <summary>
        /// Fields of one item in the MatchingEvents repeat of an ACK/NAK view. EndPointId belongs
        /// to the event, but its condition lives on the enclosing AckNackView, so NgRequired and
        /// NgShow are overridden to read AckNackViews[$parent.$index].EndPointMatching. The time
        /// span fields depend on $index&gt;0 because the first event has no previous event to wait
        /// from, which matches the zero spans the view template gives its Order 0 event.
        /// </summary>
        private static List<ISchema> RepeatMatchingEventSchema()
        {
            // The Message Type label shows the 1-based position, so the second event reads '# 2:
            // Message Type'.
            return new List<ISchema>()
            {
                new SchemaInputAttrMsgs("EndPointId", FieldType.text, "Endpoint ID",  "Check for this Endpoint in the group. Use a comma-separated list of Endpoint IDs if the event can arrive on multiple Endpoints", new AttrShowRequiredOnCheckbox("EndPointMatching"){NgRequired = "$AutoField.this.AckNackViews[$parent.$index].EndPointMatching", NgShow = "$AutoField.this.AckNackViews[$parent.$index].EndPointMatching"}, new MessageRequired { Required = "Endpoint ID is required" }),
                new SchemaInputAttrMsgs("MessageType", FieldType.text, "# {{($index + 1)}}: Message Type",  "Enter the Message Type for the grouped search. The name must match Gallerel as shown in the Log View", new AttributeRequired { Required = true }, new MessageRequired { Required = "Message Type is required" }),
                new SchemaInputAttrMsgs("WarningTimeSpan", FieldType.text, "Warning time span",  "Set the maximum time to wait for the Event since the previous Event before raising a warning. Use format days.hours:minutes:seconds (e.g. 7.12:30:59)", new AttrShowRequiredOnIndex("$index>0"), new MessageRequired { Required = "Warning time span is required" }),
                new SchemaInputAttrMsgs("ErrorTimeSpan", FieldType.text, "Error time span",  "Set the maximum time to wait for the Event since the previous Event before raising an error. Use format days.hours:minutes:seconds (e.g. 7.12:30:59)", new AttrShowRequiredOnIndex("$index>0"), new MessageRequired { Required = "Error time span is required" }),
            };
        }

        /// <summary>
        /// Builds the repeat for the AckNackViews array with a ready-to-use template: search back
        /// one day, evaluate at most 1000 groups, per-group event thresholds of 2 with their check
        /// off, no clear date, and empty ignore-date and scheduling lists whose lengths the tab
        /// headers read.
        /// </summary>
        private static ISchema GetAckNakViews()
        {
            var ackNackView = new AckNackView
            {
                Name = string.Empty,
                Description = string.Empty,
                Impersonation = new Impersonation {Enabled = false, DomainUser = string.Empty, Password = string.Empty},
                OAuthSettings = new OAuthSettings
                {
                    TokenUrl = string.Empty, ClientId = string.Empty, ClientSecret = string.Empty, Scope = string.Empty
                },
                AuthenticationType = AuthenticationType.Windows,
                URI = string.Empty,
                SearchTimeSpan = new TimeSpan(1, 0, 0, 0),
                IgnoreDates = new List<IgnoreDate>(),
                SearchMaxNumberOfGroups = 1000,
                MatchingEvents = new List<MatchingEvent>(),
                Enabled = true,
                MaxEventsInGroupErrorThreshold = 2,
                MaxEventsInGroupWarningThreshold = 2,
                ClearDateTimeUTC = null,
                MaxEventsInGroupEnabled = false,
                DelayedWarningEnabled = false,
                EndPointMatching = false,
                SchedulingIntervals = new List<ScheduleInterval>()
            };
            // The template starts with two grouped events: Order 0 with zero warning and error
            // spans, and Order 1 warning after one day and erroring after two days.
            ackNackView.MatchingEvents.Add(new MatchingEvent { Order = 0, WarningTimeSpan = new TimeSpan(0, 0, 0, 0), ErrorTimeSpan = new TimeSpan(0, 0, 0, 0) });
            ackNackView.MatchingEvents.Add(new MatchingEvent { Order = 1, WarningTimeSpan = new TimeSpan(1, 0, 0, 0), ErrorTimeSpan = new TimeSpan(2, 0, 0, 0) });

            // Bound to the AckNackViews array; the per-view layout comes from
            // RepeatAckNackViewsSchema.
            ISchema schema = new SchemaRepeat("AckNackViews", "ACK/NAK configurations", "Use a grouped Log View to evaluate whether you get the expected message in sequence within the correct time", RepeatAckNackViewsSchema(), ackNackView);
            return schema;
        }

        /// <summary>
        /// Lays out one ACK/NAK view: an accordion panel with Basic, Advanced, Evaluation, Ignore
        /// dates, Scheduling and Authentication tabs, following the non-event layout but with
        /// ACK/NAK paths.
        /// </summary>
        private static List<ISchema> RepeatAckNackViewsSchema()
        {
            SchemaContainers configAccordionContainers = new SchemaContainers(ContainerType.accordion);
            SchemaContainers ackNackTabs = new SchemaContainers(ContainerType.tab);

            // Events added by the user start from a bare MatchingEvent, unlike the two prefilled
            // events in the view template; no Order value is set for them here.
            SchemaRepeat multipleEvents = new SchemaRepeat(property: "MatchingEvents",
                label: "Grouped Events (occur in the following order)", description: "",
                schema: RepeatMatchingEventSchema(),
                modelTemplate: new MatchingEvent());

            // Evaluation tab: the grouped events repeat, then the per-group count check whose two
            // thresholds depend on MaxEventsInGroupEnabled with the bounds int.MaxValue and 2,
            // then the EndPointMatching checkbox that each event's EndPointId depends on.
            List<ISchema> evaluationSchema = new List<ISchema>()
            {
                multipleEvents,
                new SchemaInput("MaxEventsInGroupEnabled", FieldType.checkbox, "Evaluate the number of events in the group", "When checked, the number of events in the group evaluates with the user-defined thresholds"),
                new SchemaInputAttrMsgs("MaxEventsInGroupWarningThreshold", FieldType.number, "Warning threshold - Maximum number of allowed events per group", "The maximum number of allowed events per group for alert with Warning. This settings helps you detect duplicates or other anomalies.", new AttrShowRequiredMaxMinOnCheckbox("MaxEventsInGroupEnabled", int.MaxValue, 2), new MessageRequired { Required = "Value for Warning threshold - Maximum number of allowed events per group is required" }),
                new SchemaInputAttrMsgs("MaxEventsInGroupErrorThreshold", FieldType.number, "Error threshold - Maximum number of allowed events per group", "The maximum number of allowed events per group for alert with Error. This settings helps you detect duplicates or other anomalies.", new AttrShowRequiredMaxMinOnCheckbox("MaxEventsInGroupEnabled", int.MaxValue, 2), new MessageRequired { Required = "Value for Error threshold - Maximum number of allowed events per group is required" }),
                new SchemaInput("EndPointMatching", FieldType.checkbox, "Use 'EndpointId' matching", "If the 'Request (ACK)' and the 'Response (NAK)' events are of the same 'Message Type' and are transmitted and then received on different ports, you can use this Endpoint matching feature"),
            };

            // Tabs are added in the order Basic, Advanced, Evaluation, then Ignore dates,
            // Scheduling and Authentication below.
            ackNackTabs.AddSchemaInContainer("tabAckNakBasicConfig", "<span><i class=\"far fa-fw fa-gear\" title=\"Basic settings\"></i></span> Basic", GetAckNackBasicSettingsTab());
            ackNackTabs.AddSchemaInContainer("tabAckNakAvancedConfig", "<span><i class=\"far fa-fw fa-gears\" title=\"Advanced settings\"></i></span> Advanced", GetAckNakAdvancedSettingsTab());
            ackNackTabs.AddSchemaInContainer("tabEvaluation", "<span><i class=\"far fa-fw fa-gavel\" title=\"Evaluation\"></i></span> Evaluation", evaluationSchema);
            // ACK/NAK ignore dates bind to IgnoreDates directly on the view, whereas non-event
            // views keep them under TimeConfiguration; the item layout and template are the same.
            SchemaRepeat ignoreDates = new SchemaRepeat(
                property: $"IgnoreDates",
                label: "Ignore dates", description: "Configuration of dates to exclude from monitoring",
                schema: RepeatIgnoreDatesSchema(),
                modelTemplate: new IgnoreDate { Date = "YYYY-12-24" });

            // The header counts this view's ignore dates.
            ackNackTabs.AddSchemaInContainer("tabAckNakIgnoreDates", "<span><i class=\"far fa-fw fa-eye-slash\" title=\"Evaluation\"></i></span> Ignore dates ({{$AutoField.this.AckNackViews[$index].IgnoreDates.length}})", ignoreDates);

            // Scheduling
            ackNackTabs.AddSchedulingTab("AckNackViews");

            // Same authentication fields and header rule as the non-event view, placed after the
            // Scheduling tab that AddSchedulingTab appends for AckNackViews.
            ackNackTabs.AddSchemaInContainer("tabAckNakAuthentication", "<span><i class=\"far fa-fw fa-user-secret\" title=\"Authentication settings\"></i></span> Authentication {{$AutoField.this.AckNackViews[$index].AuthenticationType==2?'(OAuth)':($AutoField.this.AckNackViews[$index].AuthenticationType==1?'(*)':'')}}", GetAuthentication());

            // The tab set goes into one accordion panel headed by the view's Name, with a ban icon
            // while Enabled is false.
            configAccordionContainers.AddSchemaInContainer("accordionAckNackView", "<span ng-show=\"!$AutoField.this.AckNackViews[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> ACK/NAK: {{$AutoField.this.AckNackViews[$index].Name}}", ackNackTabs);

            return new List<ISchema> { configAccordionContainers };
        }

        /// <summary>
        /// Advanced tab: SearchMaxNumberOfGroups is required between 1 and int.MaxValue, and the
        /// template starts it at 1000; DelayedWarningEnabled starts unchecked in the template.
        /// </summary>
        private static List<ISchema> GetAckNakAdvancedSettingsTab()
        {
            return new List<ISchema>()
            {
                new SchemaInputAttrMsgs("SearchMaxNumberOfGroups", FieldType.number,
                    "Maximum number of groups to evaluate",
                    "The maximum number of groups to evaluate. Higher values may impact performance and may waste valuable resources",
                    new AttributeRequiredMaxMin { Required = true, Max = int.MaxValue, Min = 1 },
                    new MessageRequired { Required = "Value for Maximum number of groups to evaluate is required" }),
                new SchemaInput("DelayedWarningEnabled", FieldType.checkbox, "Warn when delayed records are found",
                    "When checked, this ACK/NAK configuration is evaluated as being in state Warning when there are delayed events within the defined search time span")
            };
        }

        /// <summary>
        /// Basic tab of an ACK/NAK view. Here URI and SearchTimeSpan carry AttributeRequired with
        /// Required = true instead of depending on Enabled as in the non-event Basic tab. The
        /// template gives SearchTimeSpan a TimeSpan of one day, entered as
        /// days.hours:minutes:seconds text; ClearDateTimeUTC has no attribute and starts null.
        /// </summary>
        private static List<ISchema> GetAckNackBasicSettingsTab()
        {
            return new List<ISchema>()
            {
                new SchemaInput("Enabled", FieldType.checkbox, "Enable", "Check to enable monitoring for this ACK/NAK configuration"),
                new SchemaInputAttrMsgs("Name", FieldType.text, "Name", "Enter a user-friendly name for this ACK/NAK configuration", new AttributeRequired { Required = true }, new MessageRequired { Required = "Name is required" }),
                new SchemaInputAttrMsgs("Description", FieldType.textarea, "Description", "Describe this ACK/NAK configuration", new AttributeRequired { Required = false }, new MessageRequired { Required = "Description is required" }),
                new SchemaInputAttrMsgs("URI", FieldType.text, "Log View API URI",  "Paste the URI from the 'Copy API URI' dialog in the Log View to select which grouped 'Log View' to use. (You must use a grouped search)", new AttributeRequired { Required = true }, new MessageRequired { Required = "URI is required" }),
                new SchemaInputAttrMsgs("SearchTimeSpan", FieldType.text, "Search time span",  "Specify how far back in time to evaluate. Use format days.hours:minutes:seconds (e.g. 7.12:30:59)", new AttributeRequired { Required = true }, new MessageRequired { Required = "Time span is required" }),
                new SchemaInput("ClearDateTimeUTC", FieldType.text, "Override start date time (UTC)",  "Set a valid date time newer than the 'Search time span' to use as the start date for event search in monitoring evaluation."),
            };
        }

        /// <summary>
        /// One required Date field per ignore-date entry, labelled with its 1-based position such
        /// as '# 1: Ignore date'. Per the description, YYYY, MM and DD stand for the current year,
        /// month and day, so 'YYYY-MM-01' names the first of the current month.
        /// </summary>
        private static List<ISchema> RepeatIgnoreDatesSchema()
        {
            return new List<ISchema>()
            {
                new SchemaInputAttrMsgs("Date", FieldType.text, "# {{($index + 1)}}: Ignore date", "Use 'YYYY' for the current year, 'MM' for the current month, and 'DD' for the current day", new AttributeRequired { Required = true }, new MessageRequired { Required = "Date is required" })
            };
        }

        /// <summary>
        /// Global settings bound at the top level of the configuration, not inside a repeat, which
        /// is why the Settings tab header can read $AutoField.this.Debug directly. Environment is
        /// always required, and the duration field is conditioned on LongRunningQueryWarningEnabled
        /// through AttributeShowOnCheckbox.
        /// </summary>
        private static List<ISchema> GetSettings()
        {
            return new List<ISchema>()
            {
                new SchemaInputAttrMsgs("Environment", FieldType.text, "Environment", "Enter the name for the environment type (Test/Prod/QA)", new AttributeRequired { Required = true }, new MessageRequired { Required = "Environment is required" }),
                new SchemaCheckbox("Debug", "Debug", "Check to write detailed debug information to the local log file. This option is disabled by default"),
                new SchemaCheckbox("LongRunningQueryWarningEnabled", "Warn if slow queries exist", "Check to alert if one or more queries based on the Log Views perform poorly. This option is enabled by default"),
                new SchemaInputAttrMsgs("LongRunningQueryDurationWarning", FieldType.number, "Longest allowed duration to yield the warning state (seconds)", "Enter the maximum allowed time in seconds for a single query (min = 1, default = 60)", new AttributeShowOnCheckbox("LongRunningQueryWarningEnabled"), new MessageRequired { Required = "Enter a minimum value for the longest allowed execution time to warn" })
            };
        }

        /// <summary>
        /// Extension method that appends the Scheduling tab for the array named by propertyName;
        /// the Non-Event and ACK/NAK tab sets both use it. After a calendar icon the header shows
        /// exactly one status icon: a check when SchedulingEnabled is true and SchedulingIntervals
        /// is non-empty, otherwise a ban, because the second ng-show condition is the negation of
        /// the first. The quadrupled braces in the count become {{...}}, so two intervals show
        /// 'Scheduling (2)'.
        /// </summary>
        private static void AddSchedulingTab(this SchemaContainers tabs, string propertyName)
        {
            tabs.AddSchemaInContainer("tabScheduling",
                    $"<span><i class=\"far fa-fw fa-calendar-alt\"></i></span>" +
                    $"<span ng-show=\"$AutoField.this.{propertyName}[$index].SchedulingEnabled && $AutoField.this.{propertyName}[$index].SchedulingIntervals.length != 0\"><i class=\"fas fa-fw fa-check-circle text-success\" title=\"Scheduled monitoring is active\"></i></span>" +
                    $"<span ng-show=\"!$AutoField.this.{propertyName}[$index].SchedulingEnabled || $AutoField.this.{propertyName}[$index].SchedulingIntervals.length == 0\"><i class=\"fas fa-fw fa-ban text-danger\" title=\"Scheduled monitoring is NOT active\"></i></span>" +
                    $" Scheduling ({{{{$AutoField.this.{propertyName}[$index].SchedulingIntervals.length}}}})"
                , GetSchedulingTab(propertyName));
        }

        /// <summary>
        /// Scheduling tab content: the SchedulingEnabled checkbox followed by the repeat of
        /// intervals.
        /// </summary>
        private static List<ISchema> GetSchedulingTab(string propertyName)
        {
            var tab = new List<ISchema>() {
                new SchemaInput(property: $"SchedulingEnabled", FieldType.checkbox, label: "Enabled", description: "When checked, apply a limit on the frequency to run the Monitoring queries according to the specified scheduling intervals"),
            };
            // Bound to SchedulingIntervals of the current view. New intervals are seeded from
            // ScheduleInterval.DefaultSettings(), and the item layout is built per propertyName so
            // its header bindings point into the right array.
            var schedulingIntervals = new SchemaRepeat(property: $"SchedulingIntervals",
                label: "Interval schedule configurations:",
                description: "This configuration limits how often the query runs. All queries will run on the next cycle when you change the configuration in any way.",
                schema: RepeatSchedulesSchema(propertyName),
                modelTemplate: ScheduleInterval.DefaultSettings());

            tab.Add(schedulingIntervals);
            return tab;
        }

        /// <summary>
        /// Lays out one schedule interval: required DisplayName, optional Interval, then the type,
        /// day and time fields, all in one accordion panel without tabs. Interval is a text
        /// TimeSpan; '0.00:05:00' is zero days and five minutes.
        /// </summary>
        private static List<ISchema> RepeatSchedulesSchema(string propertyName)
        {
            SchemaContainers schedulesAccordionContainers = new SchemaContainers(ContainerType.accordion);

            List<ISchema> daysInterval = new List<ISchema>()
            {
                new SchemaInputAttrMsgs(property: $"DisplayName", FieldType.text, "Display Name", "Unique display name for the schedule", new AttributeRequired { Required = true }, new MessageRequired { Required = "Display name for the schedule is required" }),
                new SchemaInputAttrMsgs(property: $"Interval", FieldType.text, "Interval between queries", "Enter a TimeSpan to set a period between runs. Format (days.hours:minutes:seconds, e.g '0.00:05:00', i.e. run no more often than every five minutes", new AttributeRequired { Required = false }, new MessageRequired { Required = "Display name is required" })
            };

            // The type, day and time fields follow the name and interval inputs in the same flat
            // list.
            daysInterval.AddRange(GetSchedulesDaysSettingsTab(propertyName));

            // The header falls back to the 1-based position when DisplayName is null or empty, so
            // an unnamed first schedule reads 'Schedule: #1'. The braces are quadrupled because
            // the string is interpolated to insert propertyName.
            var accordionSchedule = 
                $"Schedule: {{{{$AutoField.this.{propertyName}[$parent.$index].SchedulingIntervals[$index].DisplayName!=null&&$AutoField.this.{propertyName}[$parent.$index].SchedulingIntervals[$index].DisplayName.length>0?$AutoField.this.{propertyName}[$parent.$index].SchedulingIntervals[$index].DisplayName:('#' + ($index + 1))}}}}";
            // The accordion id also includes propertyName, keeping the Non-Event and ACK/NAK
            // schedule panels apart.
            schedulesAccordionContainers.AddSchemaInContainer($"accordionInterval_{propertyName}", accordionSchedule, daysInterval);

            return new List<ISchema>() { schedulesAccordionContainers };
        }

        /// <summary>
        /// Type, day and time fields for one schedule. Only ScheduleType.MultipleDays gets a
        /// day-of-week accordion. The start and end day selects use AttributeShowRequiredOnSelect
        /// on Type '0', whereas partial intervals use AttributeIfOnSelect on '0' or '1'. The start
        /// and end times carry no Type condition.
        /// </summary>
        private static List<ISchema> GetSchedulesDaysSettingsTab(string propertyName)
        {
            List<ISchema> schema = new List<ISchema>()
            {
                new SchemaSelect("Type", "Schedule type", "Choose the type of evaluation for this schedule", "(key*1) as value for (key,value) in $AutoField.values.ScheduleIntervalType")
            };

            // Inserted right after the Type select and before the start and end fields; the
            // accordion carries the condition that Type equals the numeric value of MultipleDays.
            AddMultipleDaysSchemaForIntervalType(ref schema, ScheduleType.MultipleDays, propertyName);

            // The start day select is conditioned on Type '0' through the initializer-assigned
            // attr.
            schema.Add(new SchemaSelect(property: "Start.DayOfWeek",
                label: "Start day",
                description: "Select the start day for the interval",
                list: "item.value as item.label for item in $AutoField.values.DayOfWeek")
            {
                attr = new AttributeShowRequiredOnSelect("Type", "0")
            });
            // Start.Time and End.Time are optional plain text in hours:minutes:seconds, read as
            // agent local time.
            schema.Add(new SchemaInputAttrMsgs(property: "Start.Time",
                fieldType: FieldType.text,
                label: "Start time (Agent local time)",
                description: "Time of day in the agent server's local timezone. Format (hours:minutes:seconds, e.g 10:10:00)",
                attr: new AttributeRequired { Required = false },
                msgs: new MessageRequired { Required = "" }
            ));
            // The end day uses the same Type '0' condition as the start day, so the two selects
            // appear together.
            schema.Add(new SchemaSelect(property: "End.DayOfWeek",
                label: "End day",
                description: "Select the end day for the interval",
                list: "item.value as item.label for item in $AutoField.values.DayOfWeek")
            {
                attr = new AttributeShowRequiredOnSelect("Type", "0")
            });
            schema.Add(new SchemaInputAttrMsgs(property: "End.Time",
                fieldType: FieldType.text,
                label: "End time (Agent local time)",
                description: "Time of day in the agent server's local timezone. Format (hours:minutes:seconds, e.g 13:37:42)",
                attr: new AttributeRequired { Required = false },
                msgs: new MessageRequired { Required = "" }
            ));
            return schema;
        }
    }
}
