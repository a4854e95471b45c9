/*
 * Plain data classes that System.Text.Json fills from the platform API's answers by the names in
 * their JsonPropertyName attributes, plus members the agent sets itself, which are marked
 * JsonIgnore so they are neither read from nor written to JSON. Most members are nullable or have
 * defaults, so a field missing from an answer leaves null, an empty string, zero or false instead
 * of failing. ExecutionRecord works out its elapsed time from the raw duration array as the array
 * is assigned, and ProcessExecutionData groups records by process and atom.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.Boomi.Models.Boomi;

// The objects the AtomSphere platform API answers with (application/json), with the members the
// agent reads. Each query answers a QueryResult<T> of them.

public class Account
{
    [JsonPropertyName("@type")]
    public string? Type { get; set; }

    [JsonPropertyName("accountId")]
    public string? AccountId { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("status")]
    public string? Status { get; set; }

    /// <summary>
    /// Nullable, so an account answer without a creation or expiration date leaves null rather than
    /// a default date.
    /// </summary>
    [JsonPropertyName("dateCreated")]
    public DateTimeOffset? DateCreated { get; set; }

    [JsonPropertyName("expirationDate")]
    public DateTimeOffset? ExpirationDate { get; set; }

    [JsonPropertyName("supportLevel")]
    public string? SupportLevel { get; set; }
}

public class Atom
{
    [JsonPropertyName("@type")]
    public string? Type { get; set; }

    /// <summary>
    /// Read as a Guid, so with the default converter an id that is not in Guid form fails the whole
    /// answer; EnvironmentAtomAttachment.Id and Folder.Id are plain strings and take any text.
    /// </summary>
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("status")]
    public string? Status { get; set; }

    /// <summary>
    /// ATOM, MOLECULE or CLOUD.
    /// </summary>
    [JsonPropertyName("type")]
    public string? WelcomeType { get; set; }

    [JsonPropertyName("hostName")]
    public string? HostName { get; set; }

    /// <summary>
    /// Not nullable, so an absent field leaves default(DateTimeOffset), and a JSON null here fails
    /// deserialization.
    /// </summary>
    [JsonPropertyName("dateInstalled")]
    public DateTimeOffset DateInstalled { get; set; }

    [JsonPropertyName("currentVersion")]
    public string? CurrentVersion { get; set; }

    [JsonPropertyName("purgeHistoryDays")]
    public int PurgeHistoryDays { get; set; }

    [JsonPropertyName("purgeImmediate")]
    public bool PurgeImmediate { get; set; }

    [JsonPropertyName("forceRestartTime")]
    public long ForceRestartTime { get; set; }

    /// <summary>
    /// Not in the API's answer: linked from the environment attachments by the agent.
    /// </summary>
    [JsonIgnore]
    public BoomiEnvironment? Environment { get; set; }
}

public class BoomiEnvironment
{
    [JsonPropertyName("@type")]
    public string? Type { get; set; }

    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("classification")]
    public string? Classification { get; set; }
}

public class EnvironmentAtomAttachment
{
    [JsonPropertyName("@type")]
    public string? Type { get; set; }

    [JsonPropertyName("id")]
    public string? Id { get; set; }

    /// <summary>
    /// AtomId and EnvironmentId are the pair of Guids that links an Atom.Id to a
    /// BoomiEnvironment.Id.
    /// </summary>
    [JsonPropertyName("atomId")]
    public Guid AtomId { get; set; }

    [JsonPropertyName("environmentId")]
    public Guid EnvironmentId { get; set; }
}

public class ComponentMetadata
{
    [JsonPropertyName("@type")]
    public string? Type { get; set; }

    [JsonPropertyName("componentId")]
    public Guid ComponentId { get; set; }

    [JsonPropertyName("version")]
    public long Version { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    /// <summary>
    /// The component type, "process" for a process.
    /// </summary>
    [JsonPropertyName("type")]
    public string? FolderType { get; set; }

    /// <summary>
    /// A bool here, while the same JSON name on Atom and MoleculeCluster holds a version string; a
    /// text value in this answer would not deserialize into it.
    /// </summary>
    [JsonPropertyName("currentVersion")]
    public bool CurrentVersion { get; set; }

    [JsonPropertyName("deleted")]
    public bool Deleted { get; set; }

    [JsonPropertyName("folderName")]
    public string? FolderName { get; set; }

    [JsonPropertyName("folderId")]
    public string? FolderId { get; set; }
}

public class Folder
{
    [JsonPropertyName("@type")]
    public string? Type { get; set; }

    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("fullPath")]
    public string? FullPath { get; set; }

    [JsonPropertyName("deleted")]
    public bool Deleted { get; set; }
}

public class Process
{
    [JsonPropertyName("@type")]
    public string? Type { get; set; }

    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;
}

public class ProcessScheduleStatus
{
    [JsonPropertyName("@type")]
    public string? Type { get; set; }

    [JsonPropertyName("processId")]
    public Guid ProcessId { get; set; }

    [JsonPropertyName("atomId")]
    public Guid AtomId { get; set; }

    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }
}

public class DeployedExpiredCertificate
{
    [JsonPropertyName("@type")]
    public string? Type { get; set; }

    [JsonPropertyName("accountId")]
    public string? AccountId { get; set; }

    [JsonPropertyName("certificateId")]
    public string? CertificateId { get; set; }

    [JsonPropertyName("certificateName")]
    public string? CertificateName { get; set; }

    [JsonPropertyName("certificateType")]
    public string? CertificateType { get; set; }

    [JsonPropertyName("containerId")]
    public string? ContainerId { get; set; }

    [JsonPropertyName("containerName")]
    public string? ContainerName { get; set; }

    /// <summary>
    /// Text here, while BoomiEnvironment.Id is a Guid, so matching the two needs a conversion or a
    /// string comparison.
    /// </summary>
    [JsonPropertyName("environmentId")]
    public string? EnvironmentId { get; set; }

    [JsonPropertyName("environmentName")]
    public string? EnvironmentName { get; set; }

    [JsonPropertyName("location")]
    public string? Location { get; set; }

    [JsonPropertyName("expirationDate")]
    public DateTimeOffset ExpirationDate { get; set; }

    /// <summary>
    /// Null when the answer gives no boundary.
    /// </summary>
    [JsonPropertyName("expirationBoundary")]
    public int? ExpirationBoundary { get; set; }
}

/// <summary>
/// ExecutionRecord.Status stays text, so code matches it against these member names through nameof,
/// and that match is case-sensitive; as numbers, INPROCESS is 0 and STARTED is 6.
/// </summary>
public enum ExecutionRecordStatus
{
    INPROCESS,
    COMPLETE,
    COMPLETE_WARN,
    ERROR,
    ABORTED,
    DISCARDED,
    STARTED
}

/// <summary>
/// Whether an execution's documents can be sent again: only Inbound documents can be re-run.
/// </summary>
public enum ExecutionRecordDocumentType
{
    /// <summary>
    /// Inbound is 0, so an unset or default value of this type reads as Inbound.
    /// </summary>
    Inbound,
    ReportingOnly
}

public class ExecutionRecord
{
    /// <summary>
    /// Backing field, so that assigning ExecutionDuration, during deserialization or later, can
    /// also set ExecutionElapsedTime.
    /// </summary>
    private List<JsonElement>? _executionDuration;

    [JsonPropertyName("@type")]
    public string? Type { get; set; }

    [JsonPropertyName("executionId")]
    public string ExecutionId { get; set; } = string.Empty;

    [JsonPropertyName("account")]
    public string? Account { get; set; }

    [JsonPropertyName("executionTime")]
    public DateTimeOffset ExecutionTime { get; set; }

    [JsonPropertyName("status")]
    public string Status { get; set; } = string.Empty;

    [JsonPropertyName("executionType")]
    public string? ExecutionType { get; set; }

    [JsonPropertyName("processName")]
    public string ProcessName { get; set; } = string.Empty;

    [JsonPropertyName("processId")]
    public Guid ProcessId { get; set; }

    [JsonPropertyName("atomName")]
    public string AtomName { get; set; } = string.Empty;

    [JsonPropertyName("atomId")]
    public Guid AtomId { get; set; }

    /// <summary>
    /// DocumentType is read from this count: 0 gives ReportingOnly and any positive count gives
    /// Inbound.
    /// </summary>
    [JsonPropertyName("inboundDocumentCount")]
    public long InboundDocumentCount { get; set; }

    [JsonPropertyName("inboundErrorDocumentCount")]
    public long InboundErrorDocumentCount { get; set; }

    [JsonPropertyName("outboundDocumentCount")]
    public long OutboundDocumentCount { get; set; }

    /// <summary>
    /// ["Long", milliseconds]; sets ExecutionElapsedTime.
    /// </summary>
    [JsonPropertyName("executionDuration")]
    public List<JsonElement>? ExecutionDuration
    {
        get => _executionDuration;
        set
        {
            _executionDuration = value;
            // For ["Long", 5000] the second element is read as 5000 ms, giving 5 seconds; null, a
            // list of fewer than two elements, or a number that does not fit Int64 such as 1.5
            // gives TimeSpan.Zero. TryGetInt64 reads only JSON numbers.
            ExecutionElapsedTime = value is { Count: > 1 } && value[1].TryGetInt64(out var milliseconds)
                ? TimeSpan.FromMilliseconds(milliseconds)
                : TimeSpan.Zero;
        }
    }

    [JsonPropertyName("message")]
    public string? Message { get; set; }

    /// <summary>
    /// Returns Message as it is and is JsonIgnore, so serializing a record does not write the
    /// message twice.
    /// </summary>
    [JsonIgnore]
    public string? StatusMessage => Message;

    /// <summary>
    /// Inbound when the execution received documents (they can be re-run), ReportingOnly otherwise.
    /// </summary>
    [JsonIgnore]
    public ExecutionRecordDocumentType DocumentType => InboundDocumentCount > 0 ? ExecutionRecordDocumentType.Inbound : ExecutionRecordDocumentType.ReportingOnly;

    /// <summary>
    /// Not serialized; a record that is written out and read back gets this value again only
    /// through the ExecutionDuration setter.
    /// </summary>
    [JsonIgnore]
    public TimeSpan ExecutionElapsedTime { get; set; }

    /// <summary>
    /// Null until the agent sets it; the API answer never fills it.
    /// </summary>
    [JsonIgnore]
    public string? ExecutionFullFolderPath { get; set; }
}

public class Cluster
{
    [JsonPropertyName("@type")]
    public string? Type { get; set; }

    /// <summary>
    /// Null when the answer has no node field, so callers check it before they enumerate.
    /// </summary>
    [JsonPropertyName("node")]
    public List<Node>? Node { get; set; }
}

public class Node
{
    [JsonPropertyName("@type")]
    public string? Type { get; set; }

    [JsonPropertyName("nodeId")]
    public string? NodeId { get; set; }

    [JsonPropertyName("hostName")]
    public string? HostName { get; set; }

    [JsonPropertyName("status")]
    public string? Status { get; set; }

    [JsonPropertyName("clusterProblem")]
    public string? ClusterProblem { get; set; }
}

public class MoleculeCluster
{
    [JsonPropertyName("@type")]
    public string? Type { get; set; }

    [JsonPropertyName("cluster")]
    public Cluster? Cluster { get; set; }

    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("status")]
    public string? Status { get; set; }

    /// <summary>
    /// Maps the same "type" field that Atom maps to WelcomeType.
    /// </summary>
    [JsonPropertyName("type")]
    public string? WelcomeType { get; set; }

    [JsonPropertyName("hostName")]
    public string? HostName { get; set; }

    [JsonPropertyName("dateInstalled")]
    public DateTimeOffset DateInstalled { get; set; }

    [JsonPropertyName("currentVersion")]
    public string? CurrentVersion { get; set; }
}

/// <summary>
/// One answer of a bulk request: the molecule in Result and its own status code.
/// </summary>
public class AtomResponseWithCluster
{
    /// <summary>
    /// Matched by the exact name "Result" with a capital R, unlike the camelCase names elsewhere;
    /// under the default case-sensitive matching a "result" field would leave it null.
    /// </summary>
    [JsonPropertyName("Result")]
    public MoleculeCluster? MoleculeCluster { get; set; }

    /// <summary>
    /// The status code of this one item in the bulk answer, separate from the status of the HTTP
    /// response as a whole.
    /// </summary>
    [JsonPropertyName("statusCode")]
    public int StatusCode { get; set; }
}

public class DynamicProcessProperty
{
    /// <summary>
    /// Uses JSON "name"/"value", while ProcessPropertyValue uses "key"/"value", so the two shapes
    /// cannot be read into each other.
    /// </summary>
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("value")]
    public string? Value { get; set; }
}

public class ProcessPropertyValue
{
    [JsonPropertyName("key")]
    public string? Key { get; set; }

    [JsonPropertyName("value")]
    public string? Value { get; set; }
}

/// <summary>
/// One process on one atom with its failed and running executions, as the collector reads them.
/// </summary>
public class ProcessExecutionData
{
    /// <summary>
    /// Has no JsonPropertyName attributes, so any JSON form of it uses the property names as they
    /// stand.
    /// </summary>
    public Guid ProcessId { get; set; }

    public string ProcessName { get; set; } = string.Empty;

    public Guid AtomId { get; set; }

    public string AtomName { get; set; } = string.Empty;

    public string EnvironmentName { get; set; } = string.Empty;

    public string FolderFullPath { get; set; } = string.Empty;

    /// <summary>
    /// Both lists start empty rather than null, so a process with no failed or running executions
    /// can be enumerated without a check.
    /// </summary>
    public List<ExecutionRecord> FailedExecutions { get; set; } = [];

    public List<ExecutionRecord> InProcessExecutions { get; set; } = [];
}
