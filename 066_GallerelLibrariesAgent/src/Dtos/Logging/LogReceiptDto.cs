/*
 * Holds the status and error text reported for one logged event, and the title, message and code
 * shape that LogEventDto.IsValid uses for each validation error.
 */
namespace Gallerel.Libraries.Agent.Dtos.Logging;

public class LogReceiptDto
{
	public Guid EventId { get; set; }

	public long EventNumber { get; set; }
	public LogReceiptStatusDto Status { get; set; }

	public string ErrorMessage { get; set; }
}
public class LogReceiptErrorMessageDto
{
	public string Title { get; set; }
	public string Message { get; set; }
	public string Code { get; set; }
}
