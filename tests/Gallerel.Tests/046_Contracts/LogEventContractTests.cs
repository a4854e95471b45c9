/*
 * Checks that a log event built with the agent-side LogEventDto, sent as its own JSON, is read by
 * the Log API's LogEvent with a passing IsValid and its fields mapped. The Log API's LogReceipt,
 * serialized with Json.NET, must be read back by the agent's LogReceiptDto. An event lacking
 * required fields must be refused.
 */
using Gallerel.Contracts.Logging;
using Gallerel.Libraries.Contracts.LogRestApi;
using Newtonsoft.Json;

namespace Gallerel.Tests.Contracts;

public class LogEventContractTests
{
    [Fact]
    public void AgentEventIsReadByLogApiAndReceiptReadBack()
    {
        var sent = new LogEventDto
        {
            LogAgentValueId = -1,
            EndPointName = "INT001 - Orders",
            EndPointUri = "C:\\in\\*.xml",
            EndPointDirection = LogEventEndPointDirectionDto.Receive,
            EndPointTypeId = LogEventEndPointTypeDto.File,
            OriginalMessageTypeName = "Order#1.0",
            LogDateTime = DateTimeOffset.UtcNow,
            Body = [1, 2, 3],
            Context = new Dictionary<string, string> { ["Key"] = "Value" },
        };

        // The DTO's own ToJson output is what gets parsed, so a renamed property on either side
        // fails here.
        var received = JsonConvert.DeserializeObject<LogEvent>(sent.ToJson())!;

        // The failure message joins the validation messages, so a failing run shows which rule
        // refused the event.
        Assert.True(received.IsValid(out var errors), string.Join(", ", errors.Select(e => e.Message)));
        Assert.Equal(LogEventEndPointType.File, received.EndPointTypeId);
        Assert.Equal(new byte[] { 1, 2, 3 }, received.Body);
        Assert.Equal("Value", received.Context["Key"]);

        var receipt = new LogReceipt { EventId = Guid.NewGuid(), EventNumber = 7, Status = LogReceiptStatus.Ok };
        var read = JsonConvert.DeserializeObject<LogReceiptDto>(JsonConvert.SerializeObject(receipt))!;
        Assert.Equal(receipt.EventId, read.EventId);
        Assert.Equal(7, read.EventNumber);
    }

    [Fact]
    public void EventWithoutDateOrRequiredFieldsIsRefused()
    {
        // Even with a name set (2000 characters), EndPointName must be among the errors, beside
        // the unset date and URI.
        var logEvent = new LogEvent { EndPointName = new string('x', 2000) };

        Assert.False(logEvent.IsValid(out var errors));
        Assert.Contains(errors, e => e.Title == "LogDateTime");
        Assert.Contains(errors, e => e.Title == "EndPointName");
        Assert.Contains(errors, e => e.Title == "EndPointUri");
    }
}
