/*
 * Unit-tests the message-queue agent's monitoring pieces, each built by hand with null loggers.
 * The ActiveMQ and Anypoint MQ processors are each fed one queue report. The Service Bus helper is
 * checked on matching forward targets and on reading by peeks. A TimeSpan formatting extension and
 * the configuration schema are checked as well. PeekingReceiver stands in for a ServiceBusReceiver
 * and counts its peeks, so the test can bound how many calls the read loop makes.
 */
using Azure.Messaging.ServiceBus;
using Microsoft.Extensions.Logging.Abstractions;
using Gallerel.Agent.MessageQueue.DataPipelines;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Extensions;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring;
using Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Services;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Tests.MessageQueueAgent;

public class MessageQueueMonitoringTests
{
    private static ServiceBusHelper ServiceBusHelper() =>
        new(NullLogger<ServiceBusHelper>.Instance, new MessageQueueHelper(NullLogger<MessageQueueHelper>.Instance), null!);

    [Fact]
    public async Task A_queue_report_without_a_limit_is_recorded_as_a_missing_limits_resource()
    {
        var activeMq = new ActiveMqQueueProcessor(new CategoryTypeService(), new ActiveMqQueueEvaluationHelper(NullLogger<ActiveMqQueueEvaluationHelper>.Instance), NullLogger<ActiveMqQueueProcessor>.Instance);
        // The report sets a warning limit and both time spans but no error limit, which is the
        // missing limit the test expects to be reported.
        await activeMq.ProcessAsync(new MonitorUnionType
        {
            Type = SourceType.MonitoringActiveMqQueue,
            MonitoringActiveMqQueueType = new ActiveMqQueueMonitoringUnionType { BrokerName = "broker", QueueName = "orders", Depth = 1, WarningLimit = 2, WarningTimeSpan = TimeSpan.FromMinutes(1), ErrorTimeSpan = TimeSpan.FromMinutes(2) }
        }, CancellationToken.None);

        // The Anypoint helper takes a null logger typed for the ActiveMQ helper.
        var anypoint = new AnypointMqMonitorDataProcessor(new CategoryTypeService(), new AnypointMqQueueEvaluationHelper(NullLogger<ActiveMqQueueEvaluationHelper>.Instance));
        await anypoint.ProcessAsync(new MonitorUnionType
        {
            Type = SourceType.MonitoringAnypointMqQueue,
            MonitoringAnypointMqQueueType = new AnypointMqQueueMonitoringUnionType { BrokerName = "broker", QueueName = "orders", Depth = 1, WarningLimit = 2, WarningTimeSpan = TimeSpan.FromMinutes(1), ErrorTimeSpan = TimeSpan.FromMinutes(2) }
        }, CancellationToken.None);

        // The same missing limit gives Error for ActiveMQ but Unavailable for Anypoint MQ, with
        // the same start of the text.
        var activeMqResource = Assert.Single(activeMq.Resources);
        Assert.Equal(ResourceStatusCodeDto.Error, activeMqResource.StatusCode);
        Assert.StartsWith("Error missing limits", activeMqResource.LogText);
        var anypointResource = Assert.Single(anypoint.Resources);
        Assert.Equal(ResourceStatusCodeDto.Unavailable, anypointResource.StatusCode);
        Assert.StartsWith("Error missing limits", anypointResource.LogText);
    }

    [Fact]
    public void A_forward_target_matches_only_the_entity_it_names()
    {
        var helper = ServiceBusHelper();

        // The first target names the entity httpqueue and matches it; orders-archive only ends in
        // archive and must not match archive.
        Assert.True(helper.CheckIfTargetExists("http://ns.servicebus.windows.net/httpqueue", "httpqueue"));
        Assert.False(helper.CheckIfTargetExists("sb://ns.servicebus.windows.net/orders-archive", "archive"));
    }

    [Fact]
    public void Listed_sequence_numbers_that_a_peek_passes_by_end_the_read()
    {
        // Message 2 is listed but no longer there: a peek from 2 returns 3 and nothing further.
        var receiver = new PeekingReceiver(1, 3);

        // With [1, 2] listed and only 1 and 3 held, just message 1 comes back, and the read stops
        // after at most two peeks instead of going on to look for 2.
        var messages = ServiceBusHelper().ReadServiceBusReceivedMessages(receiver, [1, 2]);

        Assert.Equal(1, Assert.Single(messages).SequenceNumber);
        Assert.True(receiver.Peeks <= 2, $"{receiver.Peeks} peeks");
    }

    [Fact]
    public void Fractional_milliseconds_are_shown_to_the_requested_decimals()
    {
        // 15,002,500 ticks is 1.50025 s, that is one second and 500.25 milliseconds, which is
        // shown with one decimal as 500.2.
        Assert.Equal("1 second, 500.2 milliseconds", TimeSpan.FromTicks(15_002_500).ToReadableString(1));
    }

    [Fact]
    public void The_configuration_form_offers_the_specific_cultures()
    {
        // The schema's values object maps each culture code to its display text, with the code in
        // brackets at the end.
        var values = Newtonsoft.Json.Linq.JObject.Parse(new RemoteConfigJsonService().GetSchema())["values"]!;

        Assert.Equal("English (United States) (en-US)", (string?)values["CultureInfoList"]!["en-US"]);
    }

    /// <summary>
    /// Returns every held sequence number at or above fromSequenceNumber, or from 0 when none is
    /// given. maxMessages is ignored, and every call adds one to Peeks.
    /// </summary>
    private sealed class PeekingReceiver(params long[] sequenceNumbers) : ServiceBusReceiver
    {
        public int Peeks { get; private set; }

        public override Task<IReadOnlyList<ServiceBusReceivedMessage>> PeekMessagesAsync(int maxMessages, long? fromSequenceNumber = null, CancellationToken cancellationToken = default)
        {
            Peeks++;
            IReadOnlyList<ServiceBusReceivedMessage> batch = sequenceNumbers
                .Where(n => n >= (fromSequenceNumber ?? 0))
                .Select(n => ServiceBusModelFactory.ServiceBusReceivedMessage(sequenceNumber: n))
                .ToList();
            return Task.FromResult(batch);
        }
    }
}
