namespace Gallerel.Agent.Azure.Models.ViewModels
{
	/// <summary>
	/// Complex type that models a Azure Event Hub row.
	/// </summary>
	/// <seealso cref="Gallerel.Agent.Azure.Models.ViewModels.BaseViewModel" />
	public class EventHubRowViewModel : BaseViewModel
	{
		/// <summary>
		/// Gets the icon.
		/// </summary>
		/// <value>
		/// The icon.
		/// </value>
		public string Icon
		{
			get
			{
				// Only the exact text "Active" shows the play icon. Anything else, including null,
				// shows the stopped icon.
				if (Status == "Active")
				{
					return "fa-circle-play text-success";
				}

				return "fa-circle-stop text-danger";
			}
		}

		/// <summary>
		/// Gets or sets the message retention.
		/// </summary>
		/// <value>
		/// The message retention.
		/// </value>
		public string MessageRetention { get; set; }

		/// <summary>
		/// Gets or sets the partition count.
		/// </summary>
		/// <value>
		/// The partition count.
		/// </value>
		public string PartitionCount { get; set; }

		/// <summary>
		/// Gets or sets the status.
		/// </summary>
		/// <value>
		/// The status.
		/// </value>
		public string Status { get; set; }
	}
}
