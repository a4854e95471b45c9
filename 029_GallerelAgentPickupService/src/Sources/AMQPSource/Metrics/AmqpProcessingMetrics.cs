/*
 * Defines the metrics behind the "AmqpProcessor" meter: two counters that AmqpSourceService bumps
 * for read messages and errors, and a millisecond histogram for receive time.
 */
using System.Diagnostics.Metrics;
using Gallerel.Agent.PickupService.Sources.FileSource.Metrics;

namespace Gallerel.Agent.PickupService.Sources.AMQPSource.Metrics;

public static class AmqpProcessingMetrics {
  public const string MeterName = "AmqpProcessor";
  const string Prefix = "gallerel.pickupservice"; // https://opentelemetry.io/docs/specs/semconv/general/naming/#metrics

  static readonly Meter Meter = new(MeterName);

  static readonly Counter<long> MessagesRead = Meter.CreateCounter<long>($"{Prefix}.Amqp.messages.read", null, "Number of JMS messages read");
  static readonly Counter<long> Errors = Meter.CreateCounter<long>($"{Prefix}.Amqp.messages.errors", null, "Number of JMS processing errors");
  public static readonly Histogram<double> ReceiveTimeMs = Meter.CreateHistogram<double>($"{Prefix}.Amqp.receive_time_ms", "ms", "Time taken to receive one JMS message");

  public static void IncrementMessagesRead() => MessagesRead.Add(1);

  public static void IncrementErrors() => Errors.Add(1);

  /// <summary>
  /// Returns a TrackedProcess bound to ReceiveTimeMs; AmqpSourceService holds it with using across
  /// the whole of message processing.
  /// </summary>
  public static TrackedProcess StartReceiveTimer() => new(ReceiveTimeMs);
}
