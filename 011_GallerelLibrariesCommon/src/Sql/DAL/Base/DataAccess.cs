using System.Data;
using Dapper;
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

	/// <summary>
	/// Runs a stored procedure that returns no data.
	/// </summary>
	protected void Execute(string procedureName, DynamicParameters parameters)
	{
		using var connection = GetSqlConnection();
		connection.Execute(procedureName, parameters, commandType: CommandType.StoredProcedure);
	}

	/// <summary>
	/// Runs a stored procedure that selects one number; no row counts as zero.
	/// </summary>
	protected long Count(string procedureName, DynamicParameters parameters)
	{
		using var connection = GetSqlConnection();
		return connection.ExecuteScalar<long?>(procedureName, parameters, commandType: CommandType.StoredProcedure) ?? 0;
	}
}
