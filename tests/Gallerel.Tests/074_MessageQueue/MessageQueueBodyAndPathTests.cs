/*
 * Unit-tests three message-queue agent helpers, built directly without the agent host. The first
 * test reads an MSMQ message body from its stream twice. The second builds MSMQ format names for a
 * public queue given by loopback address. The third converts a Service Bus message body to UTF-8
 * inside a gzip download. Each test creates its own objects, so the tests share no state.
 */
using System.IO.Compression;
using System.Text;
using Azure.Messaging.ServiceBus;
using Microsoft.Extensions.Logging.Abstractions;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.MsmqLibrary.Messaging;
using Gallerel.Agent.MessageQueue.Services.Msmq;
using Gallerel.Agent.MessageQueue.Services.ServiceBus;

namespace Gallerel.Tests.MessageQueueAgent;

public class MessageQueueBodyAndPathTests
{
    [Fact]
    public void A_streamed_MSMQ_body_can_be_read_twice()
    {
        var message = new Message { BodyStream = new MemoryStream(Encoding.UTF8.GetBytes("{\"order\":1}")) };

        // Both reads use the same message and the same stream; the second one returning the full
        // text shows that a first read does not stop a later one.
        var first = MsmqMessageBodyReader.ReadBody(message, Encoding.UTF8, "Json");
        var second = MsmqMessageBodyReader.ReadBody(message, Encoding.UTF8, "Json");

        Assert.Equal("{\"order\":1}", Encoding.UTF8.GetString(second));
        Assert.Equal(first, second);
    }

    [Fact]
    public void A_public_queue_on_the_loopback_address_gets_direct_format_names_of_the_machine()
    {
        var service = new MsmqDataService(null!);

        Assert.Equal($"FormatName:Direct=OS:{Environment.MachineName}\\orders;JOURNAL", service.BuildJournalPath("127.0.0.1", "orders", MsmqType.Public));
        Assert.Equal($"FormatName:Direct=OS:{Environment.MachineName}\\orders", service.BuildDirectQueuePath("127.0.0.1", "orders", "MSMQ Public Queue"));
    }

    [Fact]
    public void A_Service_Bus_message_downloaded_with_an_encoding_is_converted_to_UTF8()
    {
        var helper = new ServiceBusHelper(NullLogger<ServiceBusHelper>.Instance, new MessageQueueHelper(NullLogger<MessageQueueHelper>.Instance), new IgnoreDateTimeService());
        // The body holds Latin-1 bytes, and naming ISO-8859-1 for the download tells the helper
        // how to decode them before it writes UTF-8.
        var message = ServiceBusModelFactory.ServiceBusReceivedMessage(body: BinaryData.FromBytes(Encoding.Latin1.GetBytes("café")), messageId: "m1");

        var transfer = helper.ActionGetMessageForDownloadAsZip([message], "ISO-8859-1");

        // transfer.Content is gzip data, so it is unpacked before the text is compared.
        using var gzip = new GZipStream(new MemoryStream(transfer.Content), CompressionMode.Decompress);
        using var body = new MemoryStream();
        gzip.CopyTo(body);
        Assert.Equal("café", Encoding.UTF8.GetString(body.ToArray()));
    }
}
