/*
 * Turns a configuration string into its quoted ETag. The UTF-8 bytes are hashed with SHA-256 and
 * written as 64 lower-case hex digits inside double quotes, 66 characters in all, so identical
 * text always yields an identical tag.
 */
using System.Security.Cryptography;
using System.Text;

namespace Gallerel.Libraries.DAL.Config
{
	/// <summary>
	/// Computes the canonical strong <c>ETag</c> for an <c>AgentConfiguration</c>
	/// <c>xml</c> value.
	/// </summary>
	/// <remarks>
	/// The ETag is the lower-case, hex-encoded SHA-256 hash of the full xml
	/// string, wrapped in double quotes as required by RFC 9110. Agents and
	/// ServiceControl both send the ETag from a previous response back in
	/// <c>If-Match</c> so the REST host can perform optimistic concurrency
	/// updates against SQL.
	/// </remarks>
	public static class AgentConfigurationETagHelper
	{
		/// <summary>
		/// Computes the strong, quoted <c>ETag</c> for the supplied configuration xml.
		/// </summary>
		/// <param name="configuration">The configuration xml to hash.</param>
		/// <returns>The quoted lower-case SHA-256 hex digest.</returns>
		public static string ComputeETag(string configuration)
		{
			// A null configuration makes GetBytes throw. Any change to the text, even whitespace,
			// produces a different tag.
			var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(configuration));
			return "\"" + Convert.ToHexStringLower(bytes) + "\"";
		}
	}
}
