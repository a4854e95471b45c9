/*
 * Inherits the queue threshold fields and adds a list of SpecificQueueSettings, one per named
 * queue.
 */
namespace Gallerel.Agent.Azure.Settings.Storage;

using System.Collections.Generic;


public class QueueSettings : QueueThresholdSettings
	{
		public List<SpecificQueueSettings> SpecificQueues { get; set; } = [];
	}
