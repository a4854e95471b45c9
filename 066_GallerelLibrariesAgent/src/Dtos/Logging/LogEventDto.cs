using Gallerel.Libraries.Agent.Dtos.Logging.Validation;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;

namespace Gallerel.Libraries.Agent.Dtos.Logging;

/// <summary>
/// The data annotations give the length and required rules, and IsValid adds a check on the date
/// range.
/// </summary>
[Serializable]
public class LogEventDto
{
	/// <summary>
	/// On non-nullable value types, Required never fails, because they always hold a value.
	/// </summary>
	[Required]
	public int LogAgentValueId { get; set; }
	[Required]
	[StringLength(1024)]
	public string EndPointName { get; set; }
	[Required]
	[StringLength(4000)]
	public string EndPointUri { get; set; }
	[Required]
	public LogEventEndPointDirectionDto EndPointDirection { get; set; }
	[Required]
	public LogEventEndPointTypeDto EndPointTypeId { get; set; }
	[Required]
	[StringLength(512)]
	public string OriginalMessageTypeName { get; set; }
	public LogEventEventDirectionDto? EventDirection { get; set; }
	[Required]
	public DateTimeOffset LogDateTime { get; set; }
	[StringLength(128)]
	public string? ProcessingUser { get; set; }
	public long SequenceNo { get; set; }
	public long EventNumber { get; set; }
	public string? LogText { get; set; }
	public string? ApplicationInterchangeId { get; set; }
	public Guid? LocalInterchangeId { get; set; }
	public int LogStatus { get; set; }
	public string? ProcessName { get; set; }
	[StringLength(255)]
	public string? ProcessingMachineName { get; set; }
	[StringLength(512)]
	public string? ProcessingModuleName { get; set; }
	[StringLength(512)]
	public string? ProcessingModuleType { get; set; }
	public Guid? ServiceInstanceActivityId { get; set; }
	public int? ProcessingTime { get; set; }
	public byte[]? Body { get; set; }
	public List<byte[]>? Bodies { get; set; }
	public IDictionary<string, string>? Context { get; set; }

	/// <summary>
	/// Method to print the LogEventDto as a JSON string.
	/// </summary>
	/// <returns>The LogEventDto as a JSON string.</returns>
	public string ToJson()
	{
		// Default serializer options are used, so property names keep their C# casing and byte
		// arrays are written as Base64.
		return JsonSerializer.Serialize(this, new JsonSerializerOptions()
		{
		});
	}

	/// <summary>
	/// Method to validate the LogEventDto.
	/// </summary>
	/// <param name="errorMessages">Out variable - List containing validation errors.</param>
	/// <returns>True or false</returns>
	public bool IsValid(out List<LogReceiptErrorMessageDto> errorMessages)
	{
		// Validate the LogEventDto using the ValidationHelperDto.
		errorMessages = ValidationHelperDto.ValidateItem(this);

		// Add an error if the log date is outside the allowed value range.
		if (LogDateTime < new DateTimeOffset(1990, 1, 1, 0, 0, 0, TimeSpan.Zero)
			|| LogDateTime > new DateTimeOffset(9999, 12, 12, 23, 59, 59, TimeSpan.Zero))
		{
			// The upper bound is 9999-12-12, not the end of December.
			errorMessages.Add(new LogReceiptErrorMessageDto { Title = "LogDateTime", Message = "The LogDateTime field is required and must be between 1990-01-01 00:00:00Z and 9999-12-12 23:59:59Z" });
		}

		if (errorMessages.Count > 0)
		{
			return false;
		}

		return true;
	}
}
