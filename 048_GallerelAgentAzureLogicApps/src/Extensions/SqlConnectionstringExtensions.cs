using Microsoft.Data.SqlClient;

namespace Gallerel.Agent.AzureLogicApps.Extensions;

/// <summary>
/// SqlConnectionStringExtensions
/// </summary>
public static class SqlConnectionstringExtensions
{
	/// <summary>
	/// Converts a string to SqlConnectionStringBuilder and takes care of TrustServerCertificate and Encrypt attributes if missing from legacy connection strings.
	/// </summary>
	/// <param name="connectionString"></param>
	/// <returns></returns>
	/// <exception cref="ArgumentNullException"></exception>
	public static SqlConnectionStringBuilder SetSqlConnectionStringAttributes(this string connectionString)
	{
		if (string.IsNullOrEmpty(connectionString))
			throw new ArgumentNullException(nameof(connectionString));

		// Check for presence of keywords in the original string
		bool hasTrustServerCertificate = connectionString.IndexOf("trust server certificate=", StringComparison.OrdinalIgnoreCase) >= 0
			|| connectionString.IndexOf("trustservercertificate=", StringComparison.OrdinalIgnoreCase) >= 0;
		bool hasEncrypt = connectionString.IndexOf("encrypt=", StringComparison.OrdinalIgnoreCase) >= 0;

		var builder = new SqlConnectionStringBuilder(connectionString);

		// Set TrustServerCertificate
		if (!hasTrustServerCertificate)
		{
			builder.TrustServerCertificate = true;
		}

		// Set Encrypt
		if (!hasEncrypt)
		{
			builder.Encrypt = true;
		}

		return builder;
	}
}
