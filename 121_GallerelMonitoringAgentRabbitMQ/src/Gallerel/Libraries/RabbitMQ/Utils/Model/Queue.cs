using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.Libraries.RabbitMQ.Utils.Model
{
	/// <summary>
	/// A queue as the management API lists it (GET /api/queues).
	/// </summary>
	public class Queue
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("vhost")]
		public string VirtualHost { get; set; }

		[JsonProperty("state")]
		public string State { get; set; }

		[JsonProperty("messages")]
		public int Messages { get; set; }

		[JsonProperty("durable")]
		public bool Durable { get; set; }

		[JsonProperty("auto_delete")]
		public bool AutoDelete { get; set; }

		[JsonProperty("arguments")]
		public Dictionary<string, object> Arguments { get; set; } = new Dictionary<string, object>();

		/// <summary>
		/// Seconds since 1970 of the first message's timestamp property, when it has one.
		/// </summary>
		[JsonProperty("head_message_timestamp")]
		public long? HeadMessageTimestamp { get; set; }

		/// <summary>
		/// The x-max-length argument the queue was declared with, if any.
		/// </summary>
		[JsonIgnore]
		public int? MaxLength => Arguments != null && Arguments.TryGetValue("x-max-length", out var value) ? Convert.ToInt32(value) : (int?)null;

		[JsonIgnore]
		public DateTime? OldestMessageDateTime => HeadMessageTimestamp.HasValue ? new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(HeadMessageTimestamp.Value) : (DateTime?)null;
	}
}
