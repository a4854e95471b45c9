namespace Gallerel.Agent.Azure.Models.ViewModels
{
	using Gallerel.Libraries.Azure.Models.EventHubs;
	using Gallerel.Libraries.Common.Generic;

	using System;

	/// <summary>
	/// Models an Event Hub Partition information.
	/// </summary>
	/// <seealso cref="Gallerel.Agent.Azure.Models.ViewModels.BaseViewModel" />
	public class EventHubPartitionsRuntimeMetadataViewModel : BaseViewModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EventHubPartitionsRuntimeMetadataViewModel" /> class.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="_settings">The settings.</param>
		public EventHubPartitionsRuntimeMetadataViewModel(PartitionDescription item, ExtendedServiceSettings _settings)
		{
			// Partition values are copied once. ExtendedSettings must be non-null before any
			// formatted date property is read, since they read its CultureInfo.
			this.BeginSequenceNumber = item.BeginSequenceNumber;
			this.EndSequenceNumber = item.EndSequenceNumber;
			this.ExtendedSettings = _settings;
			this.IncomingBytesPerSecond = item.IncomingBytesPerSecond;
			this.LastEnqueuedOffset = item.LastEnqueuedOffset;
			this.LastEnqueuedTimeUtc = item.LastEnqueuedTimeUtc;
			this.OutgoingBytesPerSecond = item.OutgoingBytesPerSecond;
			this.SizeInBytes = item.SizeInBytes;
		}

		/// <summary>
		/// Gets or sets the begin sequence number.
		/// </summary>
		/// <value>
		/// The begin sequence number.
		/// </value>
		public string BeginSequenceNumber { get; set; }

		/// <summary>
		/// Gets or sets the end sequence number.
		/// </summary>
		/// <value>
		/// The end sequence number.
		/// </value>
		public string EndSequenceNumber { get; set; }

		/// <summary>
		/// Gets or sets the extended settings.
		/// </summary>
		/// <value>
		/// The extended settings.
		/// </value>
		public ExtendedServiceSettings ExtendedSettings { get; set; }

		/// <summary>
		/// Gets or sets the incoming bytes per second.
		/// </summary>
		/// <value>
		/// The incoming bytes per second.
		/// </value>
		public string IncomingBytesPerSecond { get; set; }

		/// <summary>
		/// Gets or sets the last enqueued offset.
		/// </summary>
		/// <value>
		/// The last enqueued offset.
		/// </value>
		public string LastEnqueuedOffset { get; set; }

		/// <summary>
		/// Gets the last enqueued offset formatted.
		/// </summary>
		/// <value>
		/// The last enqueued offset formatted.
		/// </value>
		public string LastEnqueuedOffsetFormatted
		{
			get
			{
				var result = this.LastEnqueuedOffset;
				// The offset is read as milliseconds. For example, 90000 becomes a 90-second span
				// before rounding and formatting. A non-numeric offset is shown raw.
				if (long.TryParse(result, out var millisecs))
				{
					result = TimeSpan.FromMilliseconds(millisecs).Floor(1).ToReadableString();
				}

				return result;
			}
		}

		/// <summary>
		/// Gets or sets the last enqueued time UTC.
		/// </summary>
		/// <value>
		/// The last enqueued time UTC.
		/// </value>
		public DateTime LastEnqueuedTimeUtc { get; set; }

		/// <summary>
		/// Gets the last enqueued time UTC formatted.
		/// </summary>
		/// <value>
		/// The last enqueued time UTC formatted.
		/// </value>
		public string LastEnqueuedTimeUtcFormatted
		{
			get
			{
				var result = string.Empty;

				// DateTime is a value type, so this branch always runs. An unset value formats as
				// DateTime.MinValue.
				if (this.LastEnqueuedTimeUtc != null)
				{
					result = this.LastEnqueuedTimeUtc.ToFormattedDateTime(this.ExtendedSettings.CultureInfo);
				}

				return result;
			}
		}

		/// <summary>
		/// Gets the last enqueued local time formatted.
		/// </summary>
		/// <value>
		/// The last enqueued local time formatted.
		/// </value>
		public string LastEnqueuedLocalTimeFormatted
		{
			get
			{
				var result = string.Empty;

				if (LastEnqueuedTimeUtc != null)
				{
					// ToLocalTime uses the machine's time zone. An Unspecified Kind is treated as
					// UTC, and a Local Kind is returned unchanged.
					var formatted = this.LastEnqueuedTimeUtc.ToLocalTime();
					result = formatted.ToFormattedDateTime(this.ExtendedSettings.CultureInfo);
				}

				return result;
			}
		}

		/// <summary>
		/// Gets or sets the outgoing bytes per second.
		/// </summary>
		/// <value>
		/// The outgoing bytes per second.
		/// </value>
		public string OutgoingBytesPerSecond { get; set; }

		/// <summary>
		/// Gets or sets the size in bytes.
		/// </summary>
		/// <value>
		/// The size in bytes.
		/// </value>
		public string SizeInBytes { get; set; }
	}
}
