using Microsoft.Data.SqlClient;

namespace Gallerel.Libraries.Common.Sql.DAL.Base;

/// <summary>
/// Base of the data access classes: keeps the connection string and hands out open connections.
/// </summary>
public abstract class DataAccess
{
	protected readonly string connectionString;

	protected DataAccess(string connectionString)
	{
		this.connectionString = connectionString;
	}

	/// <summary>
	/// Returns the connection already open; the caller disposes it.
	/// </summary>
	protected virtual SqlConnection GetSqlConnection()
	{
		var connection = new SqlConnection(this.connectionString);
		connection.Open();
		return connection;
	}
}
