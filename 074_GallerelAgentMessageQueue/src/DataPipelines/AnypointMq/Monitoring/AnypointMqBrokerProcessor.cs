/*
 * Keeps a collection of broker resources in step with incoming monitoring messages. Each broker
 * message either adds or replaces one resource built from the broker's state, or removes it when
 * marked for deletion. A message flagged as the end of the initial collection only sets the
 * completion flag. All work is synchronous, so the returned task is always already complete.
 */
namespace Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring;

using Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

/// <summary>
/// Processor for MonitoringAnypointMqBroker messages.
/// </summary>
public class AnypointMqBrokerProcessor(
	CategoryTypeService categoryTypes,
	ILogger<AnypointMqBrokerProcessor> logger)
	: IMonitorProcessor<MonitorUnionType, SourceType>
{
	/// <summary>
	/// Indicates whether the initial data processing has been completed.
	/// </summary>
	public bool InitialProsessingComplete { get; set; } = false;

	/// <summary>
	/// Collection of resources to be sent to Gallerel API.
	/// </summary>
	public ResourceCollection Resources { get; } = [];

	/// <summary>
	/// Gets the source type handled by this processor.
	/// </summary>
	public SourceType HandledType => SourceType.MonitoringAnypointMqBroker;

	/// <summary>
	/// Asynchronously processes a message containing Anypoint MQ broker information.
	/// </summary>
	/// <param name="message">The message to process.</param>
	/// <param name="token">Cancellation token.</param>
	/// <returns>A task representing the asynchronous operation.</returns>
	public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
	{
		var data = message.MonitoringAnypointMqBrokerType;

		// Messages without broker data are ignored and leave both the collection and the flag
		// unchanged.
		if (data is not null)
		{
			// A message with this flag set serves only as the end marker; its Delete flag and
			// broker fields are not used.
			if (!data.InitialCollectionComplete)
			{
				if (data.Delete)
				{
					this.HandleResourceDeletion(message.MonitoringAnypointMqBrokerType);
				}
				else
				{
					logger.LogDebug("Processing broker '{BrokerName}'", message.MonitoringAnypointMqBrokerType.BrokerName);
					var resource = this.GetBrokerResource(message.MonitoringAnypointMqBrokerType);
					this.AddOrUpdate(resource);
				}
			}
			else
			{
				logger.LogInformation("Initial collection complete for AnypointMqBroker");
				this.InitialProsessingComplete = true;
			}
		}

		return Task.CompletedTask;
	}

	private void AddOrUpdate(Resource resource)
	{
		// Matches on Application and Name only, both set to the broker name, so a later message
		// for the same broker matches its earlier entry; deletion also checks the category.
		this.Resources.AddOrReplace(resource, r => r.Application == resource.Application && r.Name == resource.Name);
	}

	private Resource GetBrokerResource(AnypointMqBrokerMonitoringUnionType data)
	{
		// Only an IsAvailable of true gives OK; every other value gives Fail.
		ResourceStatusCodeDto statusCode = data.IsAvailable == true ? ResourceStatusCodeDto.OK : ResourceStatusCodeDto.ERROR;

		// Create the resource object to send
		var resource = new Resource()
		{
			Name = data.BrokerName,
			Description = string.Empty,
			CategoryId = categoryTypes.AnypointMqBroker.CategoryId,
			Application = data.BrokerName,
			ApplicationDescription = data.BrokerName,
			StatusCode = statusCode,
			LogText = data.LogText,
			ErrorCode = 0,
		};

		return resource;
	}

	private void HandleResourceDeletion(AnypointMqBrokerMonitoringUnionType monitoringAnypointMqBrokerType)
	{
		// Returns the number of removed entries; all three fields must match, so an entry with a
		// different category is kept.
		var beforeCount = this.Resources.RemoveAll(r =>
			r.Name == monitoringAnypointMqBrokerType.BrokerName
			   && r.Application == monitoringAnypointMqBrokerType.BrokerName
			   && r.CategoryId == categoryTypes.AnypointMqBroker.CategoryId
		   );

		// Zero means no entry matched, for example a delete for a broker that was never added or
		// was already removed.
		if (beforeCount == 0)
		{
			logger.LogWarning("AnypointMqBroker: Deletion requested, but resource was not found in the list");
		}
		else
		{
			logger.LogDebug("AnypointMqBroker: Removed '{BrokerName}' (resource no longer exists)", monitoringAnypointMqBrokerType.BrokerName);
		}
	}
}
