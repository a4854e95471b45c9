/*
 * Describes the settings form for Web Job monitoring as lists of schema objects, and supplies the
 * fixed option lists the form draws on. Continuous jobs get one enable checkbox. Triggered jobs
 * get an enable checkbox, general last-run and duration thresholds, and a repeat of accordion
 * items holding per-job thresholds. Three schema subclasses only add an optional testId to their
 * base types and forward every other argument unchanged. StaticValues fills all its dictionaries
 * once in its constructor, keyed by the stored value with display text as the value.
 */
using System.Collections.Generic;

using Gallerel.Agent.Azure;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.AppServices;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Agent.AutoFields;
using Gallerel.Agent.Azure.Settings.CosmosDB;

namespace Gallerel.Agent.Azure.Services;

public partial class RemoteConfigJsonService : IRemoteConfigJsonService
{
    /// <summary>
    /// Returns a fresh list on each call, so a caller can add to or change it without affecting
    /// other callers; the single checkbox is the only continuous Web Job setting this method
    /// defines.
    /// </summary>
    private static List<ISchema> SettingsWebJobsContinuousUI()
    {
        var schema = new List<ISchema>
            {
                new SchemaCheckboxOverrideWithTestId(
                    "WebJobsContinuous.Enabled",
                    "Enable monitoring of continuous Web Jobs",
                    "When checked, Continuous Web Jobs are included in the Monitoring (You must also include the hosted Resource Groups)",
                    testId: "Gallerel.Agent.Azure-webjobscontinuous-enabled")
            };

        return schema;
    }

    /// <summary>
    /// Builds the triggered section in two steps: first the accordion container holding the per-job
    /// fields, then the top-level list that embeds that container as the only child of the
    /// SpecificWebJobs repeat.
    /// </summary>
    private static List<ISchema> SettingsWebJobsTriggeredUI()
    {
        // The container must be fully populated before it is wrapped in the repeat below, since
        // the repeat receives it as its child list.
        var specificWebJobsContainer = new SchemaContainersWithTestId(
            ContainerType.accordion,
            testId: "Gallerel.Agent.Azure-webjobstriggered-specificwebjobs-accordion");

        // The header template indexes Subscriptions with $parent.$index and SpecificWebJobs with
        // $index, so it expects this repeat to sit inside a repeat over subscriptions; for
        // subscription 0 and job 2 the header reads
        // ...Subscriptions[0].WebJobsTriggered.SpecificWebJobs[2].Name. Child property names such
        // as Name and DurationError are relative to one SpecificWebJobs item, unlike the dotted
        // WebJobsTriggered.* paths used at the top level.
        specificWebJobsContainer.AddSchemaInContainer("accordion-specificwebjob", "<span><i class=\"far fa-fw fa-clock\" title=\"Triggered WebJob\"></i></span> Web Job: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].WebJobsTriggered.SpecificWebJobs[$index].Name}}",
            new List<ISchema>
            {
                new SchemaInputAttrMsgsWithTestId(
                    "Name",
                    FieldType.text,
                    "Web Job Name",
                    "The name of the specific web job",
                    new AttributeRequired() { Required = true },
                    new MessageRequired(),
                    testId: "Gallerel.Agent.Azure-webjobstriggered-specificwebjob-name"),

                new SchemaInputAttrMsgsWithTestId(
                    "ResourceGroupName",
                    FieldType.text,
                    "Resource Group Name",
                    "The name of the Resource Group with the App Service",
                    new AttributeRequired() { Required = true },
                    new MessageRequired() { Required = "App Service Name is Required" },
                    testId: "Gallerel.Agent.Azure-webjobstriggered-specificwebjob-resourcegroupname"),

                new SchemaInputAttrMsgsWithTestId(
                    "WebSite",
                    FieldType.text,
                    "Web Site",
                    "The name of the App Service where this specific web job is configured/running",
                    new AttributeRequired() { Required = true },
                    new MessageRequired() { Required = "Web Site is Required" },
                    testId: "Gallerel.Agent.Azure-webjobstriggered-specificwebjob-website"),

                new SchemaInputAttrMsgsWithTestId(
                    "WarningTimeSpan",
                    FieldType.text,
                    "Warning Time Span",
                    "The longest allowed timespan for last run (days.hours:minutes:seconds e.g 7.12:30:59)",
                    new AttributeRequired() { Required = true },
                    new MessageRequired() { Required = "Warning Time Span" },
                    testId: "Gallerel.Agent.Azure-webjobstriggered-specificwebjob-warningtimespan"),

                new SchemaInputAttrMsgsWithTestId(
                    "ErrorTimeSpan",
                    FieldType.text,
                    "Error Time Span",
                    "The longest allowed timespan for last run (days.hours:minutes:seconds e.g 7.12:30:59)",
                    new AttributeRequired() { Required = true },
                    new MessageRequired() { Required = "Error Time Span" },
                    testId: "Gallerel.Agent.Azure-webjobstriggered-specificwebjob-errortimespan"),

                new SchemaInputAttrMsgsWithTestId(
                    "DurationWarning",
                    FieldType.number,
                    "Duration Warning",
                    "The longest allowed duration for Web Job in seconds (set value -1 to disable this check)",
                    new AttributeRequired() { Required = true },
                    new MessageRequired(),
                    testId: "Gallerel.Agent.Azure-webjobstriggered-specificwebjob-durationwarning"),

                new SchemaInputAttrMsgsWithTestId(
                    "DurationError",
                    FieldType.number,
                    "Duration Error",
                    "The longest allowed duration for Web Job in seconds (set value -1 to disable this check)",
                    new AttributeRequired() { Required = true },
                    new MessageRequired(),
                    testId: "Gallerel.Agent.Azure-webjobstriggered-specificwebjob-durationerror")
            });

        // Each general threshold passes the WebJobsTriggered.Enabled path to
        // AttributeShowRequiredOnCheckbox, linking it to the enable checkbox, whereas the per-job
        // fields above use a plain AttributeRequired. The repeat's default value, a new
        // WebJobsTriggeredSpecificSettings, is created once per call of this method.
        var schema = new List<ISchema>
            {
                new SchemaCheckboxOverrideWithTestId(
                    "WebJobsTriggered.Enabled",
                    "Enable monitoring of triggered Web Jobs",
                    "When checked, Triggered Web Jobs are included in the Monitoring (You must also include the hosted Resource Groups)",
                    testId: "Gallerel.Agent.Azure-webjobstriggered-enabled"),

                new SchemaInputAttrMsgsWithTestId(
                    "WebJobsTriggered.WarningTimeSpan",
                    FieldType.text,
                    "Last run interval Warning time Span",
                    "The longest allowed timespan for last run in general format (days.hours:minutes:seconds e.g 7.12:30:59)",
                    new AttributeShowRequiredOnCheckbox("WebJobsTriggered.Enabled", false),
                    new MessageRequired() { Required = "Warning Time Span" },
                    testId: "Gallerel.Agent.Azure-webjobstriggered-warningtimespan"),

                new SchemaInputAttrMsgsWithTestId(
                    "WebJobsTriggered.ErrorTimeSpan",
                    FieldType.text,
                    "Last run interval Error time Span",
                    "The longest allowed timespan last run in general format (days.hours:minutes:seconds e.g 7.12:30:59)",
                    new AttributeShowRequiredOnCheckbox("WebJobsTriggered.Enabled", false),
                    new MessageRequired() { Required = "Error Time Span" },
                    testId: "Gallerel.Agent.Azure-webjobstriggered-errortimespan"),

                new SchemaInputAttrMsgsWithTestId(
                    "WebJobsTriggered.DurationWarning",
                    FieldType.number,
                    "Last run duration Warning",
                    "The longest allowed run duration for the Web Job in seconds (set value -1 to disable this check)",
                    new AttributeShowRequiredOnCheckbox("WebJobsTriggered.Enabled", false),
                    new MessageRequired() { Required = "Duration Warning" },
                    testId: "Gallerel.Agent.Azure-webjobstriggered-durationwarning"),

                new SchemaInputAttrMsgsWithTestId(
                    "WebJobsTriggered.DurationError",
                    FieldType.number,
                    "Last run duration Error",
                    "The longest allowed run duration for the Web Job in seconds (set value -1 to disable this check)",
                    new AttributeShowRequiredOnCheckbox("WebJobsTriggered.Enabled", false),
                    new MessageRequired() { Required = "Duration Error" },
                    testId: "Gallerel.Agent.Azure-webjobstriggered-durationerror"),

                new SchemaRepeatWithTestId(
                    "WebJobsTriggered.SpecificWebJobs",
                    "Specific Web Jobs",
                    "",
                    new List<ISchema>() { specificWebJobsContainer },
                    new WebJobsTriggeredSpecificSettings(),
                    testId: "Gallerel.Agent.Azure-webjobstriggered-repeat-specificwebjobs")

            };

        return schema;
    }

    // Schema classes with testId support
    public class SchemaRepeatWithTestId : SchemaRepeat
    {
        /// <summary>
        /// Extra identifier carried next to the base schema; it stays null when the constructor's
        /// testId argument is left out.
        /// </summary>
        public string? testId { get; set; }

        /// <summary>
        /// Forwards every argument except testId to SchemaRepeat unchanged, so the subclass behaves
        /// like its base with one added property.
        /// </summary>
        public SchemaRepeatWithTestId(string repeatProperty, string label, string description, List<ISchema> children, object defaultValue, string? testId = null)
            : base(repeatProperty, label, description, children, defaultValue)
        {
            this.testId = testId;
        }
    }

    public class SchemaContainersWithTestId : SchemaContainers
    {
        /// <summary>
        /// Same extra identifier as on the repeat subclass, null unless supplied.
        /// </summary>
        public string? testId { get; set; }

        /// <summary>
        /// Only the container type reaches the base constructor; testId is kept on this subclass.
        /// </summary>
        public SchemaContainersWithTestId(ContainerType containerType, string? testId = null)
            : base(containerType)
        {
            this.testId = testId;
        }
    }

    public class SchemaInputAttrMsgsWithTestId : SchemaInputAttrMsgs
    {
        /// <summary>
        /// Same extra identifier as on the other subclasses, set only through the constructor here.
        /// </summary>
        public string? testId { get; set; }

        /// <summary>
        /// Unlike the other two subclasses, testId has no default value here, so every call must
        /// pass it, as each call in this file does by name.
        /// </summary>
        public SchemaInputAttrMsgsWithTestId(
            string property,
            FieldType fieldType,
            string label,
            string description,
            IAttribute attr,
            IMessage msgs,
            string? testId)
            : base(property, fieldType, label, description, attr, msgs)
        {
            this.testId = testId;
        }
    }

    /// <summary>
    /// Implements IValues with option dictionaries built once per instance; each key is the value
    /// stored in settings and each value the text shown. LogLevels, AiProviders and
    /// EncryptionAlgorithmList are get-only and so are fixed after construction, while the other
    /// lists have public setters and can be replaced later.
    /// </summary>
    private class StaticValues : IValues
    {
        public Dictionary<string, string> LogLevels { get; }

        public Dictionary<string, string> AiProviders { get; }

        public Dictionary<string, string> EncryptionAlgorithmList { get; }
        public Dictionary<string, string> CertificateStoreList { get; set; }
        public Dictionary<string, string> CertificateStoreLocationList { get; set; }
        public Dictionary<int, string> CertificateKeySizeList { get; set; }
        public Dictionary<int, string> LookbackTimeSpanList { get; set; }

        public Dictionary<string, string> InterimStatusCodeList { get; set; }

        public Dictionary<int, string> TimeEvaluationTypeList { get; set; }

        public Dictionary<string, string> CosmosDBScriptEvaluationList { get; set; }

        public StaticValues()
        {
            LogLevels = [];
            // Enumerates every member of Serilog's LogEventLevel so the level list follows that
            // enum rather than a hard-coded set.
            var values = System.Enum.GetValues(typeof(Serilog.Events.LogEventLevel));

            foreach (var value in values)
            {
                //To get the name of the enum value.
                var name = value.ToString();
                // Each level name serves as both key and label.
                LogLevels.Add(name!, name!);
            }

            // Provider options are delegated to AiDiagnosticsSchemaBuilder instead of being listed
            // here.
            AiProviders = AiDiagnosticsSchemaBuilder.GetAiProviders();

            // Key and label are the same single string, so the stored value is the text the user
            // picks.
            EncryptionAlgorithmList = new Dictionary<string, string>
            {
                { "AES256-RSA-OAEP", "AES256-RSA-OAEP" },
            };

            CertificateStoreList = new Dictionary<string, string>()
            {
                { "WindowsCertificateStore", "Windows Certificate Store" },
                { "FileCertificateStore", "File Certificate Store" }
            };

            CertificateStoreLocationList = new Dictionary<string, string>()
            {
                { "CurrentUser", "Current User" },
                { "LocalMachine", "Local Machine" }
            };

            // Integer keys are the key sizes in bits that get stored; the labels only add guidance
            // text.
            CertificateKeySizeList = new Dictionary<int, string>()
            {
                { 2048, "2048 - Minimum recommended" },
                { 3072, "3072 - Good balance of security/performance" },
                { 4096, "4096 - High security" },
                { 7680, "7680 - Very high security (uncommon)" },
                { 8192, "8192 - Maximum practical size" },
                { 15360, "15360 - Extremely rare, mostly theoretical" },
            };

            // Keys are minutes: 60 is 1 hour, 1440 is 24 × 60 (1 day), 10080 is 7 × 1440 and 40320
            // is 28 × 1440.
            LookbackTimeSpanList = new Dictionary<int, string>()
            {
                { 5, "5 Minutes" },
                { 15, "15 Minutes" },
                { 30, "30 Minutes" },
                { 60, "1 Hour" },
                { 360, "6 Hours" },
                { 720, "12 Hours" },
                { 1440, "1 Day" },
                { 10080, "7 Days" },
                { 40320, "28 Days" },
            };

            InterimStatusCodeList = new Dictionary<string, string>()
            {
                { "", "None" },
                { "OK", "OK" },
                { "Warning", "Warning" },
                { "Error", "Error" },
                { "Information", "Information" }
            };

            // Evaluation types are stored as the integers 1 or 2, not as their names.
            TimeEvaluationTypeList = new Dictionary<int, string>()
            {
                { 1, "Created" },
                { 2, "Modified" },
            };

            // Wrapping EvaluationNames in a new Dictionary gives this instance its own copy, so
            // replacing or editing entries here leaves the source dictionary unchanged.
            CosmosDBScriptEvaluationList = new Dictionary<string, string>(CosmosDBMonitoringScript.EvaluationNames);
        }
    }
}
