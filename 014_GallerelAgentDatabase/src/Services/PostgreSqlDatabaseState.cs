/*
 * Containers for a PostgreSQL state check: whether the connection opened, the exception and
 * message when it did not, and one result per SQL statement run.
 */
using System;
using System.Collections.Generic;
using Gallerel.Agent.Database.Settings.Database;

namespace Gallerel.Agent.Database.Services;

public class PostgreSqlDatabaseState
{
    public bool IsConnectionAvailable { get; set; }

    public Exception ConnectionException { get; set; }

    public string IsConnectionAvailableLogText { get; set; } = string.Empty;

    public List<PostgreSqlStatementResult> SqlStatements { get; set; } = [];
}

public class PostgreSqlStatementResult
{
    public string Result { get; set; }

    public Exception Exception { get; set; }

    public SqlStatement Statement { get; set; } = new SqlStatement();
}
