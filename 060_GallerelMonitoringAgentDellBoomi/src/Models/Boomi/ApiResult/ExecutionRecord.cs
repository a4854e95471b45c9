/*
 * Response models for Boomi API results, read with Newtonsoft.Json. Each class maps JSON keys
 * one-to-one onto properties through JsonProperty attributes. QueryResult<T> wraps a list of any
 * of these records, and it and Atom parse through the shared QueryResultConverter.Settings, which
 * sets date handling and turns off metadata handling. ExecutionRecord also derives extra fields
 * while it is being deserialized: writing executionDuration through a setter-only property fills
 * its elapsed time and display text. Properties marked JsonIgnore are never read from or written
 * to JSON and have to be set by code.
 */
namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiResult
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    using Microsoft.AspNetCore.Mvc;

    using Newtonsoft.Json;

    /// <summary>
    /// Standard, SmallBusiness, Enterprise and TradingPartner have the same shape, a purchased
    /// count and a used count, and differ only in which key of Licensing holds them.
    /// </summary>
    public class Standard
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("purchased")]
        public int Purchased { get; set; }

        [JsonProperty("used")]
        public int Used { get; set; }
    }

    public class SmallBusiness
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("purchased")]
        public int Purchased { get; set; }

        [JsonProperty("used")]
        public int Used { get; set; }
    }

    public class Enterprise
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("purchased")]
        public int Purchased { get; set; }

        [JsonProperty("used")]
        public int Used { get; set; }
    }

    public class TradingPartner
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("purchased")]
        public int Purchased { get; set; }

        [JsonProperty("used")]
        public int Used { get; set; }
    }

    /// <summary>
    /// Any of the four tier objects is null when its key is missing from the JSON.
    /// </summary>
    public class Licensing
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("standard")]
        public Standard Standard { get; set; }

        [JsonProperty("smallBusiness")]
        public SmallBusiness SmallBusiness { get; set; }

        [JsonProperty("enterprise")]
        public Enterprise Enterprise { get; set; }

        [JsonProperty("tradingPartner")]
        public TradingPartner TradingPartner { get; set; }
    }

    public class Account
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("licensing")]
        public Licensing Licensing { get; set; }

        [JsonProperty("accountId")]
        public string AccountId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// A DateTime, unlike the DateTimeOffset fields elsewhere. When read through
        /// QueryResultConverter.Settings, a string with no offset is taken as UTC.
        /// </summary>
        [JsonProperty("dateCreated")]
        public DateTime DateCreated { get; set; }

        [JsonProperty("expirationDate")]
        public DateTime ExpirationDate { get; set; }

        [JsonProperty("widgetAccount")]
        public bool WidgetAccount { get; set; }

        [JsonProperty("supportAccess")]
        public bool SupportAccess { get; set; }

        [JsonProperty("supportLevel")]
        public string SupportLevel { get; set; }
    }

    public class Atom
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("type")]
        public string WelcomeType { get; set; }

        [JsonProperty("hostName")]
        public string HostName { get; set; }

        [JsonProperty("dateInstalled")]
        public DateTimeOffset DateInstalled { get; set; }

        [JsonProperty("currentVersion")]
        public string CurrentVersion { get; set; }

        [JsonProperty("purgeHistoryDays")]
        public long PurgeHistoryDays { get; set; }

        [JsonProperty("purgeImmediate")]
        public bool PurgeImmediate { get; set; }

        [JsonProperty("forceRestartTime")]
        public long ForceRestartTime { get; set; }

        /// <summary>
        /// Left null by deserialization and left out by ToJson, so the environment has to be
        /// assigned in code after the atom is loaded.
        /// </summary>
        [JsonIgnore]
        public BoomiEnvironment Environment { get; set; }

        /// <summary>
        /// Uses the shared settings, so dates follow the AssumeUniversal rule. Malformed JSON makes
        /// JsonConvert throw.
        /// </summary>
        public static Atom FromJson(string json) => JsonConvert.DeserializeObject<Atom>(json, QueryResultConverter.Settings);

        public string ToJson() => JsonConvert.SerializeObject(this, QueryResultConverter.Settings);
    }

    public class BoomiEnvironment
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("classification")]
        public string Classification { get; set; }
    }

    public class ComponentMetadata
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("componentId")]
        public Guid ComponentId { get; set; }

        [JsonProperty("version")]
        public long Version { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string FolderType { get; set; }

        [JsonProperty("createdDate")]
        public DateTimeOffset CreatedDate { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty("modifiedDate")]
        public DateTimeOffset ModifiedDate { get; set; }

        [JsonProperty("modifiedBy")]
        public string ModifiedBy { get; set; }

        [JsonProperty("deleted")]
        public bool Deleted { get; set; }

        /// <summary>
        /// A bool here, while Atom.CurrentVersion is a string. The two keys share a name but hold
        /// different kinds of value.
        /// </summary>
        [JsonProperty("currentVersion")]
        public bool CurrentVersion { get; set; }

        [JsonProperty("folderName")]
        public string FolderName { get; set; }

        [JsonProperty("folderId")]
        public string FolderId { get; set; }
    }

    public class DeployedExpiredCertificate
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("accountId")]
        public string AccountId { get; set; }

        [JsonProperty("certificateId")]
        public string CertificateId { get; set; }

        [JsonProperty("certificateName")]
        public string CertificateName { get; set; }

        [JsonProperty("certificateType")]
        public string CertificateType { get; set; }

        [JsonProperty("containerId")]
        public string ContainerId { get; set; }

        [JsonProperty("containerName")]
        public string ContainerName { get; set; }

        [JsonProperty("environmentId")]
        public string EnvironmentId { get; set; }

        [JsonProperty("environmentName")]
        public string EnvironmentName { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("expirationDate")]
        public DateTimeOffset ExpirationDate { get; set; }

        /// <summary>
        /// Nullable, so a missing or null expirationBoundary stays null instead of becoming 0.
        /// </summary>
        [JsonProperty("expirationBoundary")]
        public int? ExpirationBoundary { get; set; }
    }

    public class DeployedPackage
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("deploymentId")]
        public Guid DeploymentId { get; set; }

        [JsonProperty("version")]
        public long Version { get; set; }

        [JsonProperty("packageId")]
        public Guid PackageId { get; set; }

        [JsonProperty("packageVersion")]
        public string PackageVersion { get; set; }

        [JsonProperty("environmentId")]
        public Guid EnvironmentId { get; set; }

        [JsonProperty("componentId")]
        public Guid ComponentId { get; set; }

        [JsonProperty("componentVersion")]
        public long ComponentVersion { get; set; }

        [JsonProperty("componentType")]
        public string ComponentType { get; set; }

        [JsonProperty("deployedDate")]
        public DateTimeOffset DeployedDate { get; set; }

        [JsonProperty("deployedBy")]
        public string DeployedBy { get; set; }

        [JsonProperty("notes")]
        public string Notes { get; set; }

        [JsonProperty("active")]
        public bool Active { get; set; }
    }

    public class EnvironmentAtomAttachment
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("atomId")]
        public Guid AtomId { get; set; }

        [JsonProperty("environmentId")]
        public Guid EnvironmentId { get; set; }
    }

    /// <summary>
    /// Per-execution record. Besides the mapped fields, it carries three JsonIgnore fields: two are
    /// filled while executionDuration is deserialized, and ExecutionFullFolderPath is never set
    /// here.
    /// </summary>
    public class ExecutionRecord
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("executionId")]
        public string ExecutionId { get; set; }

        [JsonProperty("account")]
        public string Account { get; set; }

        [JsonProperty("executionTime")]
        public DateTimeOffset ExecutionTime { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("executionType")]
        public string ExecutionType { get; set; }

        [JsonProperty("processName")]
        public string ProcessName { get; set; }

        [JsonProperty("processId")]
        public Guid ProcessId { get; set; }

        [JsonProperty("atomName")]
        public string AtomName { get; set; }

        [JsonProperty("atomId")]
        public Guid AtomId { get; set; }

        [JsonProperty("inboundDocumentCount")]
        public long InboundDocumentCount { get; set; }

        [JsonProperty("inboundErrorDocumentCount")]
        public long InboundErrorDocumentCount { get; set; }

        [JsonProperty("outboundDocumentCount")]
        public long OutboundDocumentCount { get; set; }

        /// <summary>
        /// Set-only, so Newtonsoft can write into it while reading but has no getter to serialize
        /// it. The raw list is not kept; only the values derived from it are.
        /// </summary>
        [JsonProperty("executionDuration")]
        public List<object> ExecutionDuration
        {
            set
            {
                // A list with fewer than two elements, or a null, falls through to the zero
                // branch. If the JSON has no executionDuration key at all, the setter never runs,
                // and ExecutionElapsedTime keeps its default, which is also zero.
                if (value != null && value.Count > 1)
                {
                    // The unboxing cast needs element 1 to be a boxed long. Newtonsoft produces
                    // one for an integer JSON number in a List<object>. Element 0 is not read.
                    long milliseconds = (long)value[1];

                    // Example: a second element of 65432 gives a TimeSpan of 65.432 seconds.
                    ExecutionElapsedTime = TimeSpan.FromMilliseconds(milliseconds);
                    // The elapsed time goes through the library's Floor and then ToReadableString,
                    // both with the argument 1 and the short display format. The resulting text is
                    // stored for display.
                    FormattedExecutionTime = Gallerel.Libraries.Common.Generic.TimeSpans.ToReadableString(
                        Gallerel.Libraries.Common.Generic.TimeSpans.Floor(ExecutionElapsedTime, 1),
                        1,
                        Gallerel.Libraries.Common.Generic.TimeSpans.DisplayFormat.Short);
                }
                else
                {
                    // Only the TimeSpan is reset. FormattedExecutionTime keeps its previous value,
                    // which is null on a freshly created record.
                    ExecutionElapsedTime = TimeSpan.Zero;
                }
            }
        }

        /// <summary>
        /// Kept as raw JSON values; nothing in this model reads their elements.
        /// </summary>
        [JsonProperty("inboundDocumentSize")]
        public List<object> InboundDocumentSize { get; set; }

        [JsonProperty("outboundDocumentSize")]
        public List<object> OutboundDocumentSize { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Derived from executionDuration by the setter above, so it is only meaningful after
        /// deserialization.
        /// </summary>
        [JsonIgnore]
        public TimeSpan ExecutionElapsedTime { get; set; }

        /// <summary>
        /// Stays null unless executionDuration had at least two elements.
        /// </summary>
        [JsonIgnore]
        public string FormattedExecutionTime { get; set; }
        /// <summary>
        /// Neither read from JSON nor set anywhere in this model, so it has to be filled by code.
        /// </summary>
        [JsonIgnore]
        public string ExecutionFullFolderPath { get; set; }
    }

    /// <summary>
    /// Aggregated execution figures. The counts and sizes are int, so a JSON value beyond int range
    /// makes deserialization fail. Keys such as "processID" and "atomID" use an uppercase "ID",
    /// matching the attributes exactly.
    /// </summary>
    public class ExecutionSummaryRecord
    {
        [JsonProperty("inboundDocSize")]
        public int InboundDocSize { get; set; }

        [JsonProperty("outboundDocCount")]
        public int OutboundDocCount { get; set; }

        [JsonProperty("elapsedVarSum")]
        public double ElapsedVarSum { get; set; }

        [JsonProperty("processID")]
        public string ProcessID { get; set; }

        [JsonProperty("reportKey")]
        public string ReportKey { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("inboundDocCount")]
        public int InboundDocCount { get; set; }

        [JsonProperty("atomID")]
        public string AtomID { get; set; }

        [JsonProperty("outboundDocSize")]
        public int OutboundDocSize { get; set; }

        [JsonProperty("launchElapsedTime")]
        public int LaunchElapsedTime { get; set; }

        [JsonProperty("maxElapsedTime")]
        public int MaxElapsedTime { get; set; }

        [JsonProperty("executionCount")]
        public int ExecutionCount { get; set; }

        [JsonProperty("elapsedTime")]
        public int ElapsedTime { get; set; }

        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("atomName")]
        public string AtomName { get; set; }

        [JsonProperty("returnDocSize")]
        public int ReturnDocSize { get; set; }

        /// <summary>
        /// Read as DateTime; with the shared settings, a value with no offset is treated as UTC.
        /// </summary>
        [JsonProperty("timeBlock")]
        public DateTime TimeBlock { get; set; }

        [JsonProperty("processName")]
        public string ProcessName { get; set; }

        [JsonProperty("accountID")]
        public string AccountID { get; set; }

        [JsonProperty("returnDocCount")]
        public int ReturnDocCount { get; set; }
    }

    public class Folder
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("fullPath")]
        public string FullPath { get; set; }

        [JsonProperty("deleted")]
        public bool Deleted { get; set; }
    }

    public class IntegrationPack
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("integrationPackId")]
        public Guid IntegrationPackId { get; set; }

        [JsonProperty("integrationPackInstanceId")]
        public string IntegrationPackInstanceId { get; set; }
    }

    /// <summary>
    /// statusCode is kept as a string, so numeric and text codes both deserialize unchanged.
    /// </summary>
    public class LogDownloadObject
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("url")]
        public string URL { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("statusCode")]
        public string StatusCode { get; set; }
    }

    public class Process
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        /// <summary>
        /// The key "IntegrationPack" starts with an uppercase letter, unlike the other keys of this
        /// class.
        /// </summary>
        [JsonProperty("IntegrationPack")]
        public List<IntegrationPack> IntegrationPack { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("id")]
        public Guid Id { get; set; }  
    }

    /// <summary>
    /// Holds the schedule entries and a retry policy. "Schedule" and "Retry" are uppercase keys,
    /// and Schedule is an array rather than a list.
    /// </summary>
    public class ProcessSchedule
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("Schedule")]
        public Schedule[] Schedule { get; set; }

        [JsonProperty("Retry")]
        public ScheduleRetry Retry { get; set; }

        [JsonProperty("processId")]
        public Guid ProcessId { get; set; }

        [JsonProperty("atomId")]
        public Guid AtomId { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }
    }

    public class ProcessScheduleStatus
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("processId")]
        public Guid ProcessId { get; set; }

        [JsonProperty("atomId")]
        public Guid AtomId { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// Generic wrapper for query responses. T is whatever record type the caller names. QueryToken
    /// is carried as an opaque string, and NumberOfResults is read from the JSON as given, not
    /// computed from Result.
    /// </summary>
    public class QueryResult<T>
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("queryToken")]
        public string QueryToken { get; set; }

        [JsonProperty("numberOfResults")]
        public long NumberOfResults { get; set; }

        [JsonProperty("result")]
        public List<T> Result { get; set; }

        /// <summary>
        /// Deserializes the whole wrapper and its items with the shared settings. The nested
        /// records get the same date handling because the settings apply to the entire object
        /// graph.
        /// </summary>
        public static QueryResult<T> FromJson(string json) =>
            JsonConvert.DeserializeObject<QueryResult<T>>(json, QueryResultConverter.Settings);

        public string ToJson() => JsonConvert.SerializeObject(this, QueryResultConverter.Settings);
    }

    public static class QueryResultConverter
    {
        /// <summary>
        /// One shared instance used by both FromJson/ToJson pairs, so any change to it affects
        /// every parse and write. With MetadataPropertyHandling.Ignore, keys such as "$type" or
        /// "$id" are treated as ordinary properties. With DateParseHandling.None, the reader leaves
        /// date-like strings as strings, so string properties keep their exact text and only the
        /// converter parses values bound to DateTime or DateTimeOffset.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new Newtonsoft.Json.Converters.IsoDateTimeConverter
                {
                    // A timestamp with no zone designator is read as UTC rather than local time.
                    DateTimeStyles = DateTimeStyles.AssumeUniversal
                }
            }
        };
    }

    /// <summary>
    /// Every field is a string, so the schedule values are passed through without being parsed.
    /// </summary>
    public class Schedule
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("minutes")]
        public string Minutes { get; set; }

        [JsonProperty("hours")]
        public string Hours { get; set; }

        [JsonProperty("daysOfWeek")]
        public string DaysOfWeek { get; set; }

        [JsonProperty("daysOfMonth")]
        public string DaysOfMonth { get; set; }

        [JsonProperty("months")]
        public string Months { get; set; }

        [JsonProperty("years")]
        public string Years { get; set; }
    }

    /// <summary>
    /// Reuses Schedule for the retry timing; maxRetry is read as a long.
    /// </summary>
    public class ScheduleRetry
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("Schedule")]
        public Schedule[] Schedule { get; set; }

        [JsonProperty("maxRetry")]
        public long MaxRetry { get; set; }
    }
}
