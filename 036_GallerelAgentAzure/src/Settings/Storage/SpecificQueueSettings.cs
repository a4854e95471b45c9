/*
 * The same threshold fields and defaults, for one queue chosen by Name.
 */
namespace Gallerel.Agent.Azure.Settings.Storage;

public class SpecificQueueSettings : QueueThresholdSettings
	{
		public string Name { get; set; } = string.Empty;
	}
