/*
 * The first four properties carry both Newtonsoft and System.Text.Json name attributes, so they
 * keep the same JSON names under either serializer.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Gallerel.WebAPICore.Models.Database;

/// <summary>
/// Class for creating details about a SQL Server instance
/// </summary>
public class SqlServerDetailsDTO
{
	[JsonProperty("IsCloudServer")]
	[JsonPropertyName("IsCloudServer")]
	public bool IsCloudServer { get; set; }

	[JsonProperty("Server")]
	[JsonPropertyName("Server")]
	public string Server { get; set; }

	[JsonProperty("Host")]
	[JsonPropertyName("Host")]
	public string Host { get; set; }

	[JsonProperty("LinkedServerName")]
	[JsonPropertyName("LinkedServerName")]
	public string LinkedServerName { get; set; }

	/// <summary>
	/// Port and Protocol have no attributes, so each serializer applies its own naming policy to
	/// them.
	/// </summary>
	public string Port { get; set; }

	public string Protocol { get; set; }
}
