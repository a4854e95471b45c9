/*
 * A single queue filter string, enabled by default. QueueThresholdSettings keeps a list of these.
 */
namespace Gallerel.Agent.Azure.Settings.Storage;

public class QueueExcludeFilter
	{
		public bool Enabled { get; set; } = true;
		public string Filter { get; set; } = string.Empty;
	}
