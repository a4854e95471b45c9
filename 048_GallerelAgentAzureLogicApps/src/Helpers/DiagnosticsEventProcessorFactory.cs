/*
 * Builds one DiagnosticsEventProcessor for each partition the Event Hubs processor host asks for.
 * Every processor gets the same subscription settings, service settings and database subscription
 * held by this factory, plus a sequence number from a shared counter.
 */
using Gallerel.Libraries.Service.Contracts;
using log4net;
using Microsoft.Azure.EventHubs.Processor;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using System.Threading;

namespace Gallerel.Agent.AzureLogicApps.Helpers
{
	/// <summary>
	/// Factory for constructing processors, needed so we can inject settings
	/// </summary>
	public class DiagnosticsEventProcessorFactory : IEventProcessorFactory
	{
		/// <summary>
		/// Count of processors built so far; it starts at 0 and is only changed atomically in
		/// CreateEventProcessor.
		/// </summary>
		private int numCreated;
		SubscriptionSettings subscriptionSettings;
		ExtendedServiceSettings settings;
		private DbSubscription dbSubscription;

		public DiagnosticsEventProcessorFactory(ref SubscriptionSettings self, ref ExtendedServiceSettings settings, DbSubscription dbSubscription)
		{
			this.subscriptionSettings = self;
			this.settings = settings;
			this.dbSubscription = dbSubscription;
		}

		IEventProcessor IEventProcessorFactory.CreateEventProcessor(PartitionContext context)
		{
			// Interlocked.Increment returns the new value, so the first processor gets 1, the
			// second 2, and so on; calls made at the same time still get different numbers.
			return new DiagnosticsEventProcessor(context, ref subscriptionSettings, ref settings, dbSubscription, Interlocked.Increment(ref this.numCreated));
		}
	}
}
