/*
 * Carries one log event posted to the log service: endpoint, timing, processing and payload data,
 * plus a free-form string context. IsValid first runs the DataAnnotations attributes below through
 * ValidationHelper, then adds a separate LogDateTime range check. It reports failure when either
 * step produced a message. ToJson serializes the whole object with Newtonsoft's default settings.
 */
using System.Collections;
using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Contracts.LogRestApi.Validation;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Contracts.LogRestApi;

/// <summary>
/// PostLogEvent 1.1 contract
/// </summary>
/// <remarks>PostLogEvent is used to store Gallerel Sink and Bridge log data to Log REST API</remarks>
[Serializable]
public class LogEvent
{
    /// <summary>
    /// Gets or sets the integer LogAgentValueId constant that identifies the Sinks Operation definition. REQUIRED.
    /// On the Gallerel server, you can find the value on the Infrastructure->Sinks->Operation tab.
    /// </summary>
    [Required]
    public int LogAgentValueId { get; set; }

    /// <summary>
    /// Gets or sets the end point name. If not set the Publish or Subscrive types should be used on Sink. REQUIRED.
    /// </summary>
    [Required]
    [StringLength(1024)]
    public string EndPointName { get; set; }

    /// <summary>
    /// Gets or sets the end point URI. REQUIRED.
    /// </summary>
    [Required]
    [StringLength(4000)]
    public string EndPointUri { get; set; }

    /// <summary>
    /// Gets or sets the end point direction. REQUIRED.
    /// </summary>
    [Required]
    public LogEventEndPointDirection EndPointDirection { get; set; }

    /// <summary>
    /// Gets or sets the end point type id. REQUIRED.
    /// </summary>
    [Required]
    public LogEventEndPointType EndPointTypeId { get; set; }

    /// <summary>
    /// Gets or sets the original type name. REQUIRED.
    /// </summary>
    [Required]
    [StringLength(512)]
    public string OriginalMessageTypeName { get; set; }

    /// <summary>
    /// Gets or sets the event direction.
    /// </summary>
    public LogEventEventDirection? EventDirection { get; set; }

    /// <summary>
    /// Gets or sets the log datetime. REQUIRED.
    /// </summary>
    [Required]
    public DateTimeOffset LogDateTime { get; set; }

    /// <summary>
    /// Gets or sets the processing user.
    /// </summary>
    [StringLength(128)]
    public string ProcessingUser { get; set; }

    /// <summary>
    /// Gets or sets the sequence no.
    /// </summary>
    public long SequenceNo { get; set; }

    /// <summary>
    /// Gets or sets the event number.
    /// </summary>
    public long EventNumber { get; set; }

    /// <summary>
    /// Gets or sets the log text.
    /// </summary>
    public string LogText { get; set; }

    /// <summary>
    /// Gets or sets the application interchange id.
    /// </summary>
    public string ApplicationInterchangeId { get; set; }

    /// <summary>
    /// Gets or sets the local interchange id.
    /// </summary>
    public Guid? LocalInterchangeId { get; set; }

    /// <summary>
    /// Gets or sets the log status.
    /// </summary>
    public int LogStatus { get; set; }

    /// <summary>
    /// Gets or sets the name of the process.
    /// </summary>
    public string ProcessName { get; set; }

    /// <summary>
    /// Gets or sets the name of the processing machine.
    /// </summary>
    [StringLength(255)]
    public string ProcessingMachineName { get; set; }

    /// <summary>
    /// Gets or sets the name of the processing module.
    /// </summary>
    [StringLength(512)]
    public string ProcessingModuleName { get; set; }

    /// <summary>
    /// Gets or sets the type of the processing module.
    /// </summary>
    [StringLength(512)]
    public string ProcessingModuleType { get; set; }

    /// <summary>
    /// Gets or sets the service instance activity id.
    /// </summary>
    public Guid? ServiceInstanceActivityId { get; set; }

    /// <summary>
    /// Gets or sets the processing time.
    /// </summary>
    public int? ProcessingTime { get; set; }

    /// <summary>
    /// Gets the JSON.
    /// </summary>
    /// <returns>System.String.</returns>
    public string ToJson()
    {
        // Default JsonConvert settings write every public property, nulls included. Enums are
        // written as their numbers, and byte arrays such as Body and each entry of Bodies become
        // Base64 strings.
        return JsonConvert.SerializeObject(this);
    }

    /// <summary>
    /// Gets or sets the body.
    /// </summary>
    /// <value>The body.</value>
    public byte[] Body { get; set; }

    /// <summary>
    /// Gets or sets the bodies.
    /// </summary>
    /// <value>The bodies.</value>
    public List<byte[]> Bodies { get; set; }

    /// <summary>
    /// Gets or sets the context.
    /// </summary>
    /// <value>The context.</value>
    public IDictionary<string, string> Context { get; set; }

    /// <summary>
    /// Determines whether the specified error messages is valid.
    /// </summary>
    /// <param name="errorMessages">The error messages.</param>
    /// <returns><c>true</c> if the specified error messages is valid; otherwise, <c>false</c>.</returns>
    public bool IsValid(out List<LogReceiptErrorMessage> errorMessages)
    {
        // This instance is never null here, so the list holds one entry per member name of each
        // failed attribute, for example an EndPointName over 1024 characters or a missing
        // EndPointUri. The list is newly created, so the date check below can append to it.
        errorMessages = ValidationHelper.ValidateItem(this);

        // [Required] on a DateTimeOffset always passes because a value type is never null, so this
        // range catches an unset value: default(DateTimeOffset) is 0001-01-01, which is below
        // 1990. The comparison uses UTC instants, so 1990-01-01 00:30 at +01:00, which is
        // 1989-12-31 23:30Z, fails.
        if (this.LogDateTime < new DateTimeOffset(1990, 1, 1, 0, 0, 0, TimeSpan.Zero) || this.LogDateTime > new DateTimeOffset(9999, 12, 12, 23, 59, 59, TimeSpan.Zero))
        {
            // Uses the property name as Title, the same form ValidationHelper gives attribute
            // errors.
            errorMessages.Add(new LogReceiptErrorMessage { Title = "LogDateTime", Message = "The LogDateTime field is required and must be between 1990-01-01 00:00:00Z and 9999-12-12 23:59:59Z" });

        }

        // A message from either source makes the event invalid; errorMessages is returned through
        // the out parameter in both cases and is empty when the event is valid.
        if (errorMessages.Count > 0)
        {
            return false;
        }
        return true;
    }
}
