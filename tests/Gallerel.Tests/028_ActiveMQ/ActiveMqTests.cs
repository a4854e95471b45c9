/*
 * Drives a live broker in two ways. The Web API's private resend method, reached through
 * reflection, must put the body, correlation id and context on a queue, or else report a failed
 * connection in its returned status rather than throw. An NMS consumer must receive two messages
 * in order and leave nothing for a later consumer once it has acknowledged them. The nested Stomp
 * class both seeds queues and reads results, with each call on its own short-lived socket.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using Gallerel.Libraries.Model.Api.v2;
using Gallerel.Libraries.Model.Api.v4.MessageControl;

namespace Gallerel.Tests.ActiveMQ;

/// <summary>
/// Talks to the ActiveMQ broker that .ci/run starts on 127.0.0.1 (OpenWire 61616, STOMP 61613, no sign-in), each test on
/// its own queue. Messages are put on and read off the broker here with plain STOMP frames, apart from the NMS replacement.
/// </summary>
public class ActiveMqTests
{
    /// <summary>
    /// Eight hex characters of a new GUID give names such as t028.3f9a0c1b.
    /// </summary>
    private static string NewQueue() => "t028." + Guid.NewGuid().ToString("N")[..8];

    // The Web API's resend to ActiveMQ (069's MessageController → MessageActions.SendMessageToActiveMq).
    private static RequestStatus Resend(MessageToActiveMq message) =>
        (RequestStatus)typeof(Gallerel.WebAPICore.Authorization.GallerelAuthorizationHandler).Assembly.GetType("Gallerel.WebAPICore.Processes.MessageActions")!
            .GetMethod("SendMessageToActiveMq", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [message, Encoding.UTF8])!;

    [Fact]
    public void WebApiResend_PutsTheMessageWithItsCorrelationIdAndContextOnTheQueue()
    {
        var queue = NewQueue();
        // The body starts with the UTF-8 byte-order mark, yet the read-back text is expected
        // without it; Encoding.UTF8.GetString keeps a BOM, so the resend itself must drop it.
        var status = Resend(new MessageToActiveMq
        {
            ConnectionString = "activemq:tcp://127.0.0.1:61616", Destination = queue, CorrelationId = "corr-028",
            Body = [.. Encoding.UTF8.GetPreamble(), .. "<order id=\"1\"/>"u8.ToArray()],
            Context = [new MessageContext { Key = "System", Value = "ERP" }]
        });

        Assert.True(status.StatusOk, status.Message);
        var (headers, body) = Stomp.ReadOne(queue);
        Assert.Equal("<order id=\"1\"/>", body);
        Assert.Equal("corr-028", headers["correlation-id"]);
        // Context entries travel as message properties and are read back as STOMP headers named by
        // their Key.
        Assert.Equal("ERP", headers["System"]);
    }

    [Fact]
    public async Task Consumer_ReceivesTwoMessagesInOrder_AndWhatItAcknowledgedIsGone()
    {
        var queue = NewQueue();
        Stomp.Send(queue, "first");
        Stomp.Send(queue, "second");
        var factory = new ConnectionFactory(new Uri("tcp://127.0.0.1:61616"));

        using (var connection = factory.CreateConnection())
        {
            connection.Start();
            // IndividualAcknowledge lets each message be acknowledged on its own; both are
            // acknowledged before the connection is disposed.
            using var session = connection.CreateSession(AcknowledgementMode.IndividualAcknowledge);
            using var consumer = session.CreateConsumer(session.GetQueue(queue));
            var first = (ITextMessage)consumer.Receive(TimeSpan.FromSeconds(5));
            var second = (ITextMessage)consumer.Receive(TimeSpan.FromSeconds(5));
            Assert.Equal(["first", "second"], new[] { first.Text, second.Text });
            await first.AcknowledgeAsync();
            await second.AcknowledgeAsync();
        }

        // Unacknowledged messages would come back to the next consumer.
        using var again = factory.CreateConnection();
        again.Start();
        using var check = again.CreateSession();
        Assert.Null(check.CreateConsumer(check.GetQueue(queue)).Receive(TimeSpan.FromSeconds(1)));
    }

    [Fact]
    public void WebApiResend_ToAnAddressWithNoBroker_ReportsTheConnectionErrorInItsStatus()
    {
        var port = TestPorts.FreePort();

        // This connection string has no activemq: prefix, and the error text is expected to echo
        // it exactly as given.
        var status = Resend(new MessageToActiveMq { ConnectionString = $"tcp://127.0.0.1:{port}", Destination = NewQueue(), Body = "x"u8.ToArray() });

        Assert.False(status.StatusOk);
        Assert.StartsWith($"Error connecting to tcp://127.0.0.1:{port}", status.Message);
        Assert.EndsWith("Please review the diagnostics file for additional information.", status.Message);
    }

    /// <summary>Plain STOMP 1.1 frames to the broker's STOMP port, without header escapes (the tests' values have none).</summary>
    private static class Stomp
    {
        private static NetworkStream Open()
        {
            // The ten-second receive timeout makes a silent broker fail the read instead of
            // hanging; the broker's CONNECTED reply is read and discarded.
            var stream = new TcpClient("127.0.0.1", 61613) { ReceiveTimeout = 10000 }.GetStream();
            Write(stream, "CONNECT\naccept-version:1.1\nhost:127.0.0.1\n\n");
            Read(stream);
            return stream;
        }

        /// <summary>
        /// STOMP ends every frame with a NUL byte.
        /// </summary>
        private static void Write(Stream stream, string frame) => stream.Write(Encoding.UTF8.GetBytes(frame + "\0"));

        private static string Read(Stream stream)
        {
            var frame = new MemoryStream();
            // Reads up to the NUL terminator, which is not kept; newlines before a frame's first
            // byte are skipped, since STOMP allows end-of-line padding between frames.
            for (int b; (b = stream.ReadByte()) != 0;)
                if (b < 0) throw new EndOfStreamException();
                else if (b != '\n' || frame.Length > 0) frame.WriteByte((byte)b);
            return Encoding.UTF8.GetString(frame.ToArray());
        }

        public static void Send(string queue, string text)
        {
            using var stream = Open();
            // The receipt header makes the broker answer with a RECEIPT frame, so Send returns
            // only after the broker has taken the message.
            Write(stream, $"SEND\ndestination:/queue/{queue}\nreceipt:1\n\n{text}");
            Assert.StartsWith("RECEIPT", Read(stream));
        }

        public static (Dictionary<string, string> Headers, string Body) ReadOne(string queue)
        {
            using var stream = Open();
            // With ack:auto the broker counts the delivered message as acknowledged, so it leaves
            // the queue.
            Write(stream, $"SUBSCRIBE\nid:1\ndestination:/queue/{queue}\nack:auto\n\n");
            var frame = Read(stream);
            var split = frame.IndexOf("\n\n", StringComparison.Ordinal);
            Assert.StartsWith("MESSAGE\n", frame);
            // Slicing from 8 skips the MESSAGE line. Each header splits at its first colon only,
            // so correlation-id:corr-028 gives key correlation-id and value corr-028; a repeated
            // header keeps its first value.
            var headers = frame[8..split].Split('\n').Select(h => h.Split(':', 2)).GroupBy(h => h[0]).ToDictionary(g => g.Key, g => g.First()[1]);
            return (headers, frame[(split + 2)..]);
        }
    }
}
