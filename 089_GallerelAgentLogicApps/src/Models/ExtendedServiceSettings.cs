/*
 * Extends the shared service settings with a subscription list that starts empty rather than null,
 * though its public setter can replace it.
 */
using Gallerel.Libraries.Service.Models;
using Gallerel.Agent.LogicApps.Models.Settings;
using System.Collections.Generic;
namespace Gallerel.Agent.LogicApps.Models
{
	public class ExtendedServiceSettings : ServiceSettings
	{
		public ExtendedServiceSettings()
		{
			Subscriptions = new List<SubscriptionSettings>();
		}

		/// <summary>
		/// Subscriptions
		/// </summary>
		public List<SubscriptionSettings> Subscriptions { get; set; }
	}
}
