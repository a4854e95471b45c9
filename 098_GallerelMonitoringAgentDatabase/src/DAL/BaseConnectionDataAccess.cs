/*
 * Runs configured SQL statements and action scripts against SQL Server, optionally as another
 * Windows account. Each public method wraps its work in a local function and picks a connection
 * string: ExecuteSqlStatement uses the statement's own when set, else the instance's, and
 * ExecuteActionScript uses its parent statement's. When both a user name and a password are
 * non-empty, the local function runs inside the impersonation context from WithAccountv2, which is
 * built on the logon token from WithAccount. ExecuteSqlStatement turns any exception into a result
 * object, while ExecuteActionScript lets exceptions propagate and returns each result set as
 * column and row models plus a tab-separated text copy.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Win32.SafeHandles;
using Gallerel.Libraries.Models.Generic.Base.Windows;
using Gallerel.MonitoringAgent.Database.Models.Base;
using Gallerel.MonitoringAgent.Database.Models.Settings;
using Gallerel.MonitoringAgent.Database.Models.SQLServer;
using Gallerel.MonitoringAgent.Database.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using static Gallerel.Libraries.Common.Windows.Security.Impersonation;
using static Gallerel.MonitoringAgent.Database.DAL.CommandsAndStatements;

namespace Gallerel.MonitoringAgent.Database.DAL
{
	public class BaseConnectionDataAccess : CommandsAndStatements
    {
        public BaseConnectionDataAccess(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// Logs the account on through LogonUser with the WinNT50 provider and returns the token;
        /// the caller owns the handle and must dispose it. A failed logon throws a Win32Exception
        /// carrying the last Win32 error code.
        /// </summary>
        public static SafeAccessTokenHandle WithAccount(DomainUser domainUser, string password, LogonTypes logonType)
        {
            var domain = domainUser.GetDomain();

            // "." makes LogonUser look the user up in the local account database, so a user given
            // without a domain is treated as a local account.
            if (string.IsNullOrWhiteSpace(domain))
                domain = ".";

            if (!LogonUser(
                domainUser.GetUser(),
                domain,
                password,
                logonType,
                (int)LogonProviderTypes.WinNT50,
                out SafeAccessTokenHandle safeTokenHandle))
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }

            return safeTokenHandle;
        }

        /// <summary>
        /// Impersonates the account on the current thread and returns the context. The token handle
        /// and identity are disposed when this method returns, and the thread stays impersonated
        /// until the caller disposes the returned context.
        /// </summary>
        public static WindowsImpersonationContext WithAccountv2(DomainUser domainUser, string password, LogonTypes logonType)
        {
            using (var account = WithAccount(domainUser, password, logonType))
            using (var identity = new WindowsIdentity(account.DangerousGetHandle()))
            {
                //Startar impersonering, dvs. vi utför nedanstående kod som en annan användare.        
                WindowsImpersonationContext impersonatedUser = identity.Impersonate();

                return impersonatedUser;
            }
        }

        /// <summary>
        /// A null or empty string falls back to the parameterless GetSqlConnection overload.
        /// Otherwise a new connection is opened here, so bad connection strings or unreachable
        /// servers throw at this point, and the caller owns and disposes the open connection.
        /// </summary>
        private SqlConnection GetSqlConnection(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                return GetSqlConnection();
            else
            {
                SqlConnection connection = new SqlConnection(connectionString);

                // Try to open connection.
                connection.Open();
                return connection;
            }
        }

        /// <summary>
        /// Evaluate individual SQL Statements
        /// </summary>
        public SqlStatementResult ExecuteSqlStatement(SqlStatement sqlStatement)
        {
            // Every failure, including logon, connect and execution errors, is caught below and
            // returned in the result's Exception, so callers get one result per statement and
            // never an exception.
            try
            {
                // A blank command returns a result holding only the statement, with neither Result
                // nor Exception set.
                if (!string.IsNullOrWhiteSpace(sqlStatement.ExecuteCommand))
                {
                    // The local function captures this variable, not its current value. The
                    // override assigned below, before the call, is therefore the string the
                    // connection uses.
                    string connectionString = this.connectionString;

                    //The impersonated code as closure
                    SqlStatementResult DoExecuteSqlStatement()
                    {
                        using (var connection = GetSqlConnection(connectionString))
                        using (var command = connection.CreateCommand())
                        {
                            command.CommandText = sqlStatement.ExecuteCommand;
                            // The statement decides whether ExecuteCommand is sent as plain text
                            // or as a stored procedure name.
                            command.CommandType = sqlStatement.CommandType;

                            // Add output parameter to store stored procedure return value
                            SqlParameter outputParam = command.Parameters.Add("@RETURN_VALUE", SqlDbType.Int);
                            // A ReturnValue parameter receives a stored procedure's RETURN value.
                            // For example, RETURN 2 yields ReturnValue 2, which the evaluator maps
                            // to a not-OK status; a negative value maps to a warning.
                            outputParam.Direction = ParameterDirection.ReturnValue;

                            // ExecuteScalar gives the first column of the first row, or null when
                            // no rows come back. Formatting null with "{0}" gives an empty string,
                            // so Result is "" rather than null, and a row holding 5 gives "5".
                            var value = command.ExecuteScalar();
                            // If no return value is set, as for plain text commands, 0 is used.
                            var returnValue = outputParam.Value is int rv ? rv : 0;

                            return new SqlStatementResult()
                            {
                                Result = string.Format("{0}", value),
                                ReturnValue = returnValue,
                                Statement = sqlStatement
                            };
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(sqlStatement.ConnectionString))
                        connectionString = sqlStatement.ConnectionString;

                    // Both credentials must be non-empty; with either missing, the statement runs
                    // as the process's own identity.
                    if (!string.IsNullOrEmpty(sqlStatement.UserName) && !string.IsNullOrEmpty(sqlStatement.Password))
                    {
                        // The connection is opened inside this block, so it is opened while the
                        // thread runs as the logged-on account. Disposing the context afterwards
                        // reverts the thread.
                        using (var user = WithAccountv2(sqlStatement.UserName, sqlStatement.Password, LogonTypes.Batch))
                        {
                            return DoExecuteSqlStatement();
                        }
                    }
                    else
                        return DoExecuteSqlStatement();
                }
                else
                    return new SqlStatementResult()
                    {
                        Statement = sqlStatement
                    };
            }
            catch (Exception ex)
            {
                return new SqlStatementResult()
                {
                    Exception = ex,
                    Statement = sqlStatement
                };
            }
        }

        /// <summary>
        /// Runs a follow-up script with its parent statement's connection string and credentials.
        /// Unlike ExecuteSqlStatement there is no catch here: a blank command throws
        /// ArgumentException, and connection or SQL errors reach the caller.
        /// </summary>
        public ActionScriptResultViewModel ExecuteActionScript(SqlActionScript actionScript, SqlStatement parentSqlStatement)
        {
            //The impersonated code as closure
            ActionScriptResultViewModel DoExecuteSqlStatement()
            {
                using (var connection = GetSqlConnection(parentSqlStatement.ConnectionString))
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = actionScript.ExecuteCommand;
                    command.CommandType = actionScript.CommandType;

                    // The reader starts on the first result set, and the loop below walks every
                    // set in order.
                    var reader = command.ExecuteReader();

                    //Result for console
                    StringBuilder sb = new StringBuilder();

                    //To sum rows to display to user
                    int rows = 0;

                    //Model for individual tables.. We can return multiple tables so we put in a collection.. and then wrap in a model that is serialized to JSON for consuming in WebUI
                    List<object> models = new List<object>();

                    // FieldCount is set for every result set, including one without rows, so
                    // empty result sets are kept and later sets are still read.
                    while (reader.FieldCount > 0)
                    {
                        //Model for columns
                        List<TableValue> columns = new List<TableValue>();

                        //Model for rows am visar Table
                        List<List<TableValue>> values = new List<List<TableValue>>();

                        // The builder is only non-empty after a table has been written, so the
                        // separator appears between tables and never before the first. For
                        // example, two result sets give header one, its rows, the separator, then
                        // header two and its rows.
                        if (sb.Length > 0)
                        {
                            sb.AppendLine();
                            sb.AppendLine(" --O--O--O--  NEW TABLE --O--O--O--  ");
                            sb.AppendLine();
                        }

                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            var fieldName = reader.GetName(i) ?? "";
                            columns.Add(new TableValue() { Index = i, Value = fieldName });

                            if (i > 0)
                                sb.Append("\t");

                            sb.Append(fieldName ?? "");
                        }

                        sb.AppendLine();

                        while (reader.Read())
                        {
                            // The row count runs across all result sets. Tables of 3 and 2 rows
                            // give a Sum of 5.
                            rows++;

                            List<TableValue> rowValues = new List<TableValue>();
                            values.Add(rowValues);

                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                var val = reader.GetValue(i);

                                var stringVal = string.Format("{0}", val);

                                // The model stores database NULL as null. The raw text gets the
                                // formatted DBNull, which is an empty string, so NULL and empty
                                // text look alike there.
                                if (val is DBNull)
                                {
                                    rowValues.Add(new TableValue() { Index = i, Value = null });
                                }
                                else
                                {
                                    rowValues.Add(new TableValue() { Index = i, Value = stringVal });
                                }
                                
                                if (i > 0)
                                    sb.Append("\t");

                                sb.Append(stringVal ?? "");
                            }

                            sb.AppendLine();
                        }

                        // This anonymous object is serialized by property name, so a consumer
                        // reads the Columns and Rows names and the Index and Value fields of each
                        // entry.
                        var model = new
                        {
                            Columns = columns, // These represents table headers
                            Rows = values
                        };

                        models.Add(model);

                        // Advances to the next result set; when none are left, the loop ends.
                        if (!reader.NextResult()) break;
                    };
                    
                    // Succeeded is always true here, since every failure throws before this point.
                    return new ActionScriptResultViewModel() { 
                        Tables = models,
                        Succeeded = true,
                        Raw = sb.ToString(),
                        Sum = rows 
                    };
                }
            }

            // This is checked before any logon or connection is attempted.
            if (string.IsNullOrWhiteSpace(actionScript.ExecuteCommand))
                throw new ArgumentException("The Execute Command parameter must be set for the action script");

            if (!string.IsNullOrEmpty(parentSqlStatement.UserName) && !string.IsNullOrEmpty(parentSqlStatement.Password))
            {
                using (var user = WithAccountv2(parentSqlStatement.UserName, parentSqlStatement.Password, LogonTypes.Batch))
                {
                    return DoExecuteSqlStatement();
                }
            }
            else
                return DoExecuteSqlStatement();
        }
    }
}
