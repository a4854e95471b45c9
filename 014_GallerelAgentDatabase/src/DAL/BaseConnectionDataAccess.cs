/*
 * Runs monitoring statements and action scripts against SQL Server, optionally as an impersonated
 * Windows account. ExecuteSqlStatementAsync and ExecuteActionScript follow the same steps. They
 * check the command and the connection string, then either wrap the work in WithAccountv2 or run
 * it directly on a connection from GetSqlConnection. WithAccountv2 logs the account on through
 * WithAccount and runs the delegate impersonated. The monitoring path returns one scalar plus the
 * procedure return value and turns exceptions into a result. The action path reads every result
 * set into column and row lists plus a tab-separated text copy, and lets exceptions reach the
 * caller.
 */
using System.ComponentModel;
using System.Data;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using Microsoft.Data.SqlClient;
using Microsoft.Win32.SafeHandles;
using Gallerel.Agent.Database.Models;
using Gallerel.Agent.Database.Settings.Database;
using Gallerel.Agent.Database.ViewModels;
using Gallerel.Libraries.Common.Windows.Security;
using Gallerel.Libraries.Models.Generic.Base.Windows;

namespace Gallerel.Agent.Database.DAL;

public class BaseConnectionDataAccess : CommandsAndStatements
{
    public BaseConnectionDataAccess(string connectionString) : base(connectionString)
    {
    }

    #region Sql Connection

    /// <summary>
    /// Logs the account on and returns its token; the caller owns the handle and must dispose it,
    /// as WithAccountv2 does. A user with no domain part logs on against ".", the local machine. A
    /// failed logon throws a Win32Exception built from the last Win32 error code.
    /// </summary>
    public static SafeAccessTokenHandle WithAccount(DomainUser domainUser, string password, LogonTypes logonType)
    {
        var domain = domainUser.GetDomain();

        if (string.IsNullOrWhiteSpace(domain)) domain = ".";

        var tokenHandle = Impersonation.LogonUser(domainUser.GetUser(), domain, password, logonType, 3, out var token);
        if (!tokenHandle)
            throw new Win32Exception(Marshal.GetLastWin32Error());

        return token;
    }

    /// <summary>
    /// Runs action as the given account and returns its result. RunImpersonated restores the
    /// caller's identity when the delegate ends, and the using block disposes the token whether the
    /// delegate returns or throws.
    /// </summary>
    public static T WithAccountv2<T>(DomainUser domainUser, string password, LogonTypes logonType, Func<T> action)
    {
        using (var token = WithAccount(domainUser, password, logonType))
        {
            return WindowsIdentity.RunImpersonated(token, action);
        }
    }

    /// <summary>
    /// Returns an already open connection for the given string, which the caller must dispose. A
    /// null or empty string falls back to the inherited parameterless overload, which uses the
    /// connection string passed to the constructor.
    /// </summary>
    private SqlConnection GetSqlConnection(string connectionString)
    {
        if (string.IsNullOrEmpty(connectionString)) return GetSqlConnection();
        var result = new SqlConnection(connectionString);
        result.Open();
        return result;
    }

    #endregion

    /// <summary>
    /// Runs monitoringStatement.ExecuteCommand and returns the first column of the first row as
    /// text, together with the return value. There is no await, so all work runs on the caller's
    /// thread before the task is returned. Any exception, including the ArgumentException for a
    /// missing connection string and failures inside the impersonated delegate, is returned in
    /// Exception rather than thrown.
    /// </summary>
    public async Task<SqlStatementResult> ExecuteSqlStatementAsync(SqlStatement sqlStatement, SqlMonitoringStatement monitoringStatement)
    {
        try
        {
            // A blank command is not an error: the result then carries only the statement, with
            // Result, ReturnValue and Exception left unset.
            if (!string.IsNullOrWhiteSpace(monitoringStatement.ExecuteCommand))
            {
                if (string.IsNullOrWhiteSpace(sqlStatement.ConnectionString))
                    throw new ArgumentException("Sql ConnectionString for the statement '" + sqlStatement.DisplayName +
                                                "' is required to execute the statement.");

                // Impersonation happens only when it is enabled and both user name and password
                // are non-empty. Otherwise the command runs as the process identity, even with
                // EnableImpersonation set. The batch logon type is used.
                if (sqlStatement.EnableImpersonation && !string.IsNullOrEmpty(sqlStatement.UserName) &&
                    !string.IsNullOrEmpty(sqlStatement.Password))
                    return WithAccountv2((DomainUser)sqlStatement.UserName, sqlStatement.Password, LogonTypes.LOGON32_LOGON_BATCH,
                        () =>
                        {
                            using (var connection = GetSqlConnection(sqlStatement.ConnectionString))
                            {
                                using (var cmd = connection.CreateCommand())
                                {
                                    cmd.CommandText = monitoringStatement.ExecuteCommand;
                                    cmd.CommandType = monitoringStatement.CommandType;
                                    // This parameter receives the integer a stored procedure
                                    // returns. It is read only after ExecuteScalar has completed,
                                    // because output and return values are filled in when the
                                    // command finishes.
                                    var returnParameter = cmd.Parameters.Add("@RETURN_VALUE", SqlDbType.Int);
                                    returnParameter.Direction = ParameterDirection.ReturnValue;
                                    var result = cmd.ExecuteScalar();
                                    var returnValue = (int)returnParameter.Value;
                                    // Interpolating the scalar turns both null (no rows) and
                                    // DBNull into an empty string, so an empty Result does not
                                    // tell those cases apart.
                                    return new SqlStatementResult
                                    {
                                        Result = $"{result}", ReturnValue = returnValue, Statement = monitoringStatement
                                    };
                                }
                            }
                        });

                // Same steps as the impersonated delegate above, run as the current identity; a
                // change to one copy needs the same change in the other.
                using (var connection = GetSqlConnection(sqlStatement.ConnectionString))
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = monitoringStatement.ExecuteCommand;
                        cmd.CommandType = monitoringStatement.CommandType;
                        var returnParameter = cmd.Parameters.Add("@RETURN_VALUE", SqlDbType.Int);
                        returnParameter.Direction = ParameterDirection.ReturnValue;
                        var result = cmd.ExecuteScalar();
                        var returnValue = (int)returnParameter.Value;
                        return new SqlStatementResult
                        {
                            Result = $"{result}", ReturnValue = returnValue, Statement = monitoringStatement
                        };
                    }
                }
            }

            return new SqlStatementResult {Statement = monitoringStatement};
        }
        catch (Exception e)
        {
            return new SqlStatementResult {Exception = e, Statement = monitoringStatement};
        }
    }

    /// <summary>
    /// Runs actionScript.ExecuteCommand on the parent statement's connection and collects every
    /// result set. Unlike ExecuteSqlStatementAsync, nothing is caught here. A blank command, a
    /// blank connection string, a logon failure or a SQL error all reach the caller as exceptions,
    /// and Succeeded is only ever set to true. Impersonation follows the same rule as for
    /// monitoring statements, using the parent statement's account.
    /// </summary>
    public ActionScriptResultViewModel ExecuteActionScript(SqlActionScript actionScript,
        SqlStatement parentSqlStatement)
    {
        if (!string.IsNullOrWhiteSpace(actionScript.ExecuteCommand))
        {
            if (string.IsNullOrWhiteSpace(parentSqlStatement.ConnectionString))
                throw new ArgumentException("Sql ConnectionString for the statement '" +
                                            parentSqlStatement.DisplayName + "' is required to execute the action.");

            if (parentSqlStatement.EnableImpersonation && !string.IsNullOrEmpty(parentSqlStatement.UserName) &&
                !string.IsNullOrEmpty(parentSqlStatement.Password))
                return WithAccountv2((DomainUser)parentSqlStatement.UserName, parentSqlStatement.Password, LogonTypes.LOGON32_LOGON_BATCH,
                    () =>
                    {
                        using (var connection = GetSqlConnection(parentSqlStatement.ConnectionString))
                        {
                            using (var cmd = connection.CreateCommand())
                            {
                                cmd.CommandText = actionScript.ExecuteCommand;
                                cmd.CommandType = actionScript.CommandType;
                                // Result sets are read in order; the loop moves on with NextResult
                                // and stops when no set is left or a set has no columns.
                                var reader = cmd.ExecuteReader();
                                var sb = new StringBuilder();
                                // Sum counts data rows across all result sets together; for
                                // example, two sets of 3 and 2 rows give Sum 5.
                                var sum = 0;
                                var tabels = new List<object>();
                                // FieldCount is set for every result set, including one without
                                // rows, so empty result sets are kept and later sets are still
                                // read.
                                while (reader.FieldCount > 0)
                                {
                                    // Columns
                                    var tabelHead = new List<TableValue>();
                                    var tabelValues = new List<List<TableValue>>();

                                    // The separator goes only before the second and later tables,
                                    // because sb stays empty until the first header line is
                                    // appended.
                                    if (sb.Length > 0)
                                    {
                                        sb.AppendLine();
                                        sb.AppendLine(" --O--O--O--  NEW TABLE --O--O--O--  ");
                                        sb.AppendLine();
                                    }

                                    for (var i = 0; i < reader.FieldCount; i++)
                                    {
                                        // Header names are tab-separated in Raw with no leading
                                        // tab. Each TableValue keeps its column ordinal in Index
                                        // so row cells can be matched to columns.
                                        var value = reader.GetName(i) ?? "";
                                        tabelHead.Add(new TableValue {Index = i, Value = value});
                                        if (i > 0) sb.Append("\t");

                                        sb.Append($"{value}");
                                    }

                                    sb.AppendLine();
                                    // Rows
                                    while (reader.Read())
                                    {
                                        sum++;
                                        var row = new List<TableValue>();
                                        tabelValues.Add(row);

                                        for (var i = 0; i < reader.FieldCount; i++)
                                        {
                                            var value = reader.GetValue(i);
                                            var stringValue = $"{value}";
                                            // SQL NULL becomes a null Value in Tables but an empty
                                            // string in Raw, because DBNull formats as empty.
                                            if (value is DBNull)
                                                row.Add(new TableValue {Index = i, Value = null});
                                            else
                                                row.Add(new TableValue {Index = i, Value = stringValue});

                                            if (i > 0) sb.Append("\t");

                                            sb.Append($"{stringValue}");
                                        }

                                        sb.AppendLine();
                                    }

                                    // Each table is an anonymous object with Columns and Rows, so
                                    // consumers reach it only as object or through serialization.
                                    tabels.Add(new {Columns = tabelHead, Rows = tabelValues});
                                    if (!reader.NextResult()) break;
                                }

                                var result = new ActionScriptResultViewModel
                                {
                                    Tables = tabels,
                                    Succeeded = true,
                                    Raw = sb.ToString(),
                                    Sum = sum
                                };

                                return result;
                            }
                        }
                    });

            // Copy of the impersonated delegate above, run as the current identity; both copies
            // must be kept in step.
            using (var connection = GetSqlConnection(parentSqlStatement.ConnectionString))
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = actionScript.ExecuteCommand;
                    cmd.CommandType = actionScript.CommandType;
                    var reader = cmd.ExecuteReader();
                    var sb = new StringBuilder();
                    var sum = 0;
                    var tabels = new List<object>();
                    while (reader.FieldCount > 0)
                    {
                        // Columns
                        var tabelHead = new List<TableValue>();
                        var tabelValues = new List<List<TableValue>>();

                        if (sb.Length > 0)
                        {
                            sb.AppendLine();
                            sb.AppendLine(" --O--O--O--  NEW TABLE --O--O--O--  ");
                            sb.AppendLine();
                        }

                        for (var i = 0; i < reader.FieldCount; i++)
                        {
                            var value = reader.GetName(i) ?? "";
                            tabelHead.Add(new TableValue {Index = i, Value = value});
                            if (i > 0) sb.Append("\t");

                            sb.Append($"{value}");
                        }

                        sb.AppendLine();
                        // Rows
                        while (reader.Read())
                        {
                            sum++;
                            var row = new List<TableValue>();
                            tabelValues.Add(row);

                            for (var i = 0; i < reader.FieldCount; i++)
                            {
                                var value = reader.GetValue(i);
                                var stringValue = $"{value}";
                                if (value is DBNull)
                                    row.Add(new TableValue {Index = i, Value = null});
                                else
                                    row.Add(new TableValue {Index = i, Value = stringValue});

                                if (i > 0) sb.Append("\t");

                                sb.Append($"{stringValue}");
                            }

                            sb.AppendLine();
                        }

                        tabels.Add(new {Columns = tabelHead, Rows = tabelValues});
                        if (!reader.NextResult()) break;
                    }

                    var result = new ActionScriptResultViewModel
                    {
                        Tables = tabels,
                        Succeeded = true,
                        Raw = sb.ToString(),
                        Sum = sum
                    };

                    return result;
                }
            }
        }

        // Reached only when ExecuteCommand is blank, before any connection is opened.
        throw new ArgumentException("The Execute Command parameter must be set for the action script");
    }
}
