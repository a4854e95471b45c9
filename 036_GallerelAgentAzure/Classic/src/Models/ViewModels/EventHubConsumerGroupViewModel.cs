using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Libraries.Azure.Models.EventHubs;
using Gallerel.Libraries.Common.Generic;

using System;

namespace Gallerel.Agent.Azure.Models.ViewModels
{
	/// <summary>
	/// View model for a consumer group in an Azure Event Hub
	/// </summary>
	/// <seealso cref="BaseViewModel" />
	public class EventHubConsumerGroupViewModel : BaseViewModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EventHubConsumerGroupViewModel" /> class.
		/// </summary>
		/// <param name="consumerGroupDescription">The consumer group description.</param>
		public EventHubConsumerGroupViewModel(SettingsModel settingsModel, ConsumerGroupDescription consumerGroupDescription)
		{
			// Settings must be assigned first, because both date formatters read
			// Settings.CultureInfo.
			this.Settings = settingsModel;
			// Timestamps arrive as strings. They are parsed with the current culture, and a value
			// that does not parse is shown unchanged.
			this.CreatedAt = this.GetFormattedCreatedAt(consumerGroupDescription.CreatedAt);
			this.DisplayName = consumerGroupDescription.Name;
			this.UpdatedAt = this.GetFormattedUpdatedAt(consumerGroupDescription.UpdatedAt);
		}

		/// <summary>
		/// Gets or sets the created at.
		/// </summary>
		/// <value>
		/// The created at.
		/// </value>
		public string CreatedAt { get; set; }

		/// <summary>
		/// Gets or sets the updated at.
		/// </summary>
		/// <value>
		/// The updated at.
		/// </value>
		public string UpdatedAt { get; set; }

		private string GetFormattedUpdatedAt(string CreatedAt)
		{
			var formatteddate = CreatedAt;

			// On parse failure the raw input, possibly null, is returned so the view still shows
			// something.
			if (DateTime.TryParse(CreatedAt, out var test))
			{
				formatteddate = test.ToFormattedDateTime(this.Settings.CultureInfo);
			}

			return formatteddate;
		}

		private string GetFormattedCreatedAt(string UpdatedAt)
		{
			var formatteddate = UpdatedAt;

			if (DateTime.TryParse(UpdatedAt, out var test))
			{
				formatteddate = test.ToFormattedDateTime(this.Settings.CultureInfo);
			}

			return formatteddate;
		}
	}
}
