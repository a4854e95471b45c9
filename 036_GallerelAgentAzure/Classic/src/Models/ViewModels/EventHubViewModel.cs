using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.ViewModels
{
	/// <summary>
	/// Models an Event Hubs.
	/// </summary>
	/// <seealso cref="BaseViewModel" />
	public class EventHubViewModel : BaseViewModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EventHubViewModel"/> class.
		/// </summary>
		public EventHubViewModel()
		{
			// The list and the pagination start non-null so EventHubCount and the view can be used
			// before data is loaded.
			EventHubs = new List<EventHubRowViewModel>();
			Pagination = new PaginationViewModel(); 
		}

		/// <summary>
		/// Gets or sets the name of the configuration.
		/// </summary>
		/// <value>
		/// The name of the configuration.
		/// </value>
		public string ConfigurationName { get; set; }

		/// <summary>
		/// Gets or sets the createdat.
		/// </summary>
		/// <value>
		/// The createdat.
		/// </value>
		public string Created { get; set; }

		/// <summary>
		/// Gets the event hub count.
		/// </summary>
		/// <value>
		/// The event hub count.
		/// </value>
		public int EventHubCount => EventHubs.Count;

		/// <summary>
		/// Gets or sets the event hubs.
		/// </summary>
		/// <value>
		/// The event hubs.
		/// </value>
		public List<EventHubRowViewModel> EventHubs { get; set; }

		/// <summary>
		/// Gets or sets the name of the host.
		/// </summary>
		/// <value>
		/// The name of the host.
		/// </value>
		public string HostName { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is automatic inflate enabled.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is automatic inflate enabled; otherwise, <c>false</c>.
		/// </value>
		public bool IsAutoInflateEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is kafka enabled.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is kafka enabled; otherwise, <c>false</c>.
		/// </value>
		public bool IsKafkaEnabled { get; set; }

		/// <summary>
		/// Gets or sets the link to web job.
		/// </summary>
		/// <value>
		/// The link to web job.
		/// </value>
		public string LinkToWebJob { get; set; }

		/// <summary>
		/// Gets the order icon.
		/// </summary>
		/// <value>
		/// The order icon.
		/// </value>
		public string OrderIcon
		{
			get
			{
				// Ascending maps to the down caret here; any other Sort value maps to the up
				// caret.
				if (Sort == Order.Asceding)
				{
					return "fa-caret-down";
				}

				return "fa-caret-up";
			}
		}

		/// <summary>
		/// Gets or sets the sort.
		/// </summary>
		/// <value>
		/// The sort.
		/// </value>
		public Order Sort { get; set; }

		/// <summary>
		/// Gets or sets the state.
		/// </summary>
		/// <value>
		/// The state.
		/// </value>
		public string State { get; set; }

		/// <summary>
		/// Gets or sets the throughput units.
		/// </summary>
		/// <value>
		/// The throughput units.
		/// </value>
		public string ThroughputUnits { get; set; }

		/// <summary>
		/// Gets or sets the tier.
		/// </summary>
		/// <value>
		/// The tier.
		/// </value>
		public string Tier { get; set; }

		/// <summary>
		/// Gets or sets the updatedat.
		/// </summary>
		/// <value>
		/// The updatedat.
		/// </value>
		public string Updated { get; set; }
	}
}
