using Newtonsoft.Json;

namespace Gallerel.Libraries.RabbitMQ.Utils.Model
{
	/// <summary>
	/// A cluster node as the management API lists it (GET /api/nodes); sizes are in bytes.
	/// </summary>
	public class Node
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("running")]
		public bool Running { get; set; }

		[JsonProperty("disk_free")]
		public long DiskSpaceFree { get; set; }

		/// <summary>
		/// Below this much free disk the broker blocks publishers.
		/// </summary>
		[JsonProperty("disk_free_limit")]
		public long DiskSpaceLimit { get; set; }

		[JsonProperty("mem_used")]
		public long MemoryUsed { get; set; }

		/// <summary>
		/// The memory high watermark; above it the broker blocks publishers.
		/// </summary>
		[JsonProperty("mem_limit")]
		public long MemoryLimit { get; set; }
	}
}
