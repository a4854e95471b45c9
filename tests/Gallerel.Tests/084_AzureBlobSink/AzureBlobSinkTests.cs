/*
 * Checks two paths of the Azure blob storage log sink that run without storage: construction fails
 * without LogAgentValueId, and a body-less event is dropped when LogOnlyMessagesWithBody is set.
 */
using Gallerel.Serilog.AzureBlobStorageSink;
using Gallerel.Serilog.Models;
using Serilog.Events;
using Serilog.Parsing;

namespace Gallerel.Tests.AzureBlobSink;

public class AzureBlobSinkTests
{
    [Fact]
    public void SinkNeedsLogAgentValueId() =>
        Assert.Throws<ArgumentNullException>(() => new GallerelAzureBlobStorageSink("logs", new GallerelLogEventSettings(), null));

    [Fact]
    public void BodilessEventIsSkippedWhenOnlyBodiesAreLogged()
    {
        // Template "Done" has no properties; the test passes only if Emit returns without
        // throwing.
        using var sink = new GallerelAzureBlobStorageSink("logs", new GallerelLogEventSettings { LogAgentValueId = 1, LogOnlyMessagesWithBody = true }, null);
        // No storage account is set, so reaching the upload would throw.
        sink.Emit(new LogEvent(DateTimeOffset.Now, LogEventLevel.Information, null, new MessageTemplateParser().Parse("Done"), []));
    }
}
