/*
 * Runs PostgreSQL monitoring checks through Npgsql and turns their outcome into resources.
 * SQLStatements executes each enabled statement as a scalar query and shows the returned value as
 * log text. It maps database errors to statuses through GetExceptionResourceStatus, so a statement
 * can signal Warning or Critical by raising an error with the matching SQLSTATE. CheckConnection
 * only opens and closes a connection. ExecuteActionScript runs a script and collects every result
 * set as header and row tables plus a tab-separated text dump. A connection string set on a
 * statement overrides the server-level one in both the statement and the action script path.
 */
using log4net;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.Database.Models;
using Gallerel.MonitoringAgent.Database.Models.Settings;
using Gallerel.MonitoringAgent.Database.Models.Settings.PostgreSql;
using Gallerel.MonitoringAgent.Database.Models.ViewModels;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Gallerel.MonitoringAgent.Database.Helpers
{
  public class PostgreSqlDatabaseHelper
  {
    protected static readonly ILog _log = LogManager.GetLogger("PostgreSQL Database Helper");
    private const string name = nameof(PostgreSqlDatabaseHelper);
    /// <summary>
    /// Produces one resource per enabled statement, in configuration order; disabled statements
    /// produce nothing. A statement that runs without error stays OK whatever value it returns.
    /// </summary>
    public ResourcesApplications SQLStatements(PostgreSqlSettings postgreSqlDatabase, Application application)
    {
      ResourcesApplications newResult = new ResourcesApplications();

      foreach (var sqlStatement in postgreSqlDatabase.SqlStatements.Where(s => s.Enabled))
      {
        Resource resource = new Resource()
        {
          CategoryId = (int)DatabaseCategoryId.POSTGRESQL_STATEMENTS,
          ApplicationId = application.ApplicationId,
          Name = sqlStatement.DisplayName,
          Description = sqlStatement.Description,
          StatusCode = ResourceStatusCode.OK,
          ErrorCode = 0
        };

        // This local function captures the current statement and resource, so the scalar result is
        // written straight onto that resource. A null result, as when the query returns no rows,
        // leaves LogText unset.
        void doExecute(string constr)
        {
            using (var conn = new NpgsqlConnection(constr))
            {
              conn.Open();

              using (NpgsqlCommand cmd = new NpgsqlCommand(sqlStatement.ExecuteCommand, conn))
              {
                var execResult = cmd.ExecuteScalar();

                if (execResult != null)
                {   
                  resource.LogText = String.Format("{0}", execResult);
                }
              }

              conn.Close();
            }
        }

        // The resource is added before the empty-statement check, so a blank statement is still
        // reported, as Unknown, rather than dropped.
        newResult.Resources.Add(resource);

        if (string.IsNullOrWhiteSpace(sqlStatement.ExecuteCommand))
        {
          resource.LogText = "Empty Statement, no evaluation performed";
          resource.StatusCode = ResourceStatusCode.Unknown;
          continue;
        }

        try
        {
          // The statement's own connection string wins when it is non-empty; otherwise the server
          // connection is used.
          if (!string.IsNullOrEmpty(sqlStatement.ConnectionString))
          {
            doExecute(sqlStatement.ConnectionString);
          }
          else {
            doExecute(postgreSqlDatabase.ConnectionString);
          }
        }
        catch (PostgresException pEx)
        {
          // The SQLSTATE of a database error decides the status. Only errors that map to Unknown
          // are logged. Warning and Critical outcomes are reported on the resource without
          // logging.
          resource.StatusCode = GetExceptionResourceStatus(pEx, out var logText);
          resource.LogText = logText;

          if (resource.StatusCode == ResourceStatusCode.Unknown)
          {
            _log.Error($"Failed to evaluate PostgreSQL Database Resource '{ sqlStatement.DisplayName}' with description '{sqlStatement.Description}'. Connection '{postgreSqlDatabase.Name }'", pEx);
          }
        }
        catch (Exception ex)
        {
          // Any failure that is not a PostgresException is logged and marks the resource Unknown,
          // with the exception message as log text.
          _log.Error($"Failed to evaluate PostgreSQL Database Resource '{ sqlStatement.DisplayName}' with description '{sqlStatement.Description}'. Connection '{postgreSqlDatabase.Name }'", ex);

          resource.LogText = ex.Message;
          resource.StatusCode = ResourceStatusCode.Unknown;
        }
      }

      return newResult;
    }

    /// <summary>
    /// The resource stays OK only if the connection opened. Each of the three catch blocks logs the
    /// failure and sets Unknown with the exception message.
    /// </summary>
    public ResourcesApplications CheckConnection(PostgreSqlSettings postgreSqlServer, Application application)
    {
      ResourcesApplications newResult = new ResourcesApplications();
      Resource resource = new Resource()
      {
        CategoryId = (int)DatabaseCategoryId.POSTGRESQL_SERVER,
        ApplicationId = application.ApplicationId,
        Name = postgreSqlServer.Name,
        Description = postgreSqlServer.Description,
        StatusCode = ResourceStatusCode.OK,
        ErrorCode = 0
      };

      newResult.Resources.Add(resource);

      try
      {
        using (var conn = new NpgsqlConnection(postgreSqlServer.ConnectionString))
        {
          conn.Open();
          conn.Close();
        }
      }
      catch (PostgresException pEx)
      {
        _log.Error("Failed to connect to PostgreSQL Server for configuration (" + postgreSqlServer.Name + ")", pEx);
        resource.StatusCode = ResourceStatusCode.Unknown;
        resource.LogText = "Failed to connect to PostgreSQL Server. Exception: '" + pEx.Message + "'";
      }
      catch (NpgsqlException nEx)
      {
        _log.Error("Failed to connect to PostgreSQL Server for configuration (" + postgreSqlServer.Name + ")", nEx);
        resource.StatusCode = ResourceStatusCode.Unknown;
        resource.LogText = "Failed to connect to PostgreSQL Server. Exception: '" + nEx.Message + "'";
      }
      catch (Exception exception)
      {
        _log.Error("Failed to connect to PostgreSQL Server for configuration (" + postgreSqlServer.Name + ")", exception);
        resource.StatusCode = ResourceStatusCode.Unknown;
        resource.LogText = "Failed to connect to PostgreSQL Server. Exception: '" + exception.Message + "'";
      }

      return newResult;
    }

    /// <summary>
    /// Maps standard SQLSTATE codes. P0001, raised by a plain RAISE EXCEPTION in PL/pgSQL, gives
    /// Critical. 01000 (warning) gives Warning, 00000 (successful completion) gives OK, and any
    /// other code gives Unknown. The log text prefers the error's Hint over its Message, so RAISE
    /// ... USING HINT = 'disk at 91%' shows that hint.
    /// </summary>
    private static ResourceStatusCode GetExceptionResourceStatus(PostgresException pEx, out string logText)
    {
      var success = "00000";
      var warning = "01000";
      var failed = "P0001";
      ResourceStatusCode newStatus;
      if (pEx.SqlState == failed)
      {
        newStatus = ResourceStatusCode.Critical;
      }
      else if (pEx.SqlState == warning)
      {
        newStatus = ResourceStatusCode.Warning;
      }
      else if (pEx.SqlState == success)
      {
        newStatus = ResourceStatusCode.OK;
      }
      else
      {
        newStatus = ResourceStatusCode.Unknown;
      }
      logText = pEx.Hint ?? pEx.Message;
      return newStatus;
    }

    /// <summary>
    /// Throws ArgumentException when the script's command is blank. Otherwise it runs the command
    /// on the parent statement's connection string if set, or else on the one passed in. A returned
    /// result always has Succeeded true, because database errors are not caught here and reach the
    /// caller.
    /// </summary>
    public ActionScriptResultViewModel ExecuteActionScript(string connectionString, SqlActionScript actionScript, SqlStatement parentSqlStatement)
    {
      ActionScriptResultViewModel doExecute(string constr)
      {
        using (var conn = new NpgsqlConnection(constr))
        {
          using (NpgsqlCommand command = conn.CreateCommand())
          {

            command.CommandText = actionScript.ExecuteCommand;
            // CommandType comes from the script, so the command may name a stored procedure as
            // well as hold plain text.
            command.CommandType = actionScript.CommandType;

            conn.Open();

            {

              NpgsqlDataReader reader = command.ExecuteReader(CommandBehavior.Default);

              StringBuilder consoleOutput = new StringBuilder();
              int totalRows = 0;
              var tables = new List<object>();
              // FieldCount is set for every result set, including one without rows, so empty
              // sets are kept and later sets are still read until NextResult finds no more.
              while (reader.FieldCount > 0)
              {
                List<TableValue> tableValuesHeader = new List<TableValue>();
                List<List<TableValue>> resultList = new List<List<TableValue>>();

                // A separator block goes between tables but not before the first, since the buffer
                // stays empty until the first header is written.
                if (consoleOutput.Length > 0)
                {
                  consoleOutput.AppendLine();
                  consoleOutput.AppendLine(" --O--O--O--  NEW TABLE --O--O--O--  ");
                  consoleOutput.AppendLine();
                }

                for (int i = 0; i < reader.FieldCount; i++)
                {
                  string headerValue = reader.GetName(i) ?? "";

                  tableValuesHeader.Add(new TableValue { Index = i, Value = headerValue });

                  if (i > 0)
                  {
                    consoleOutput.Append("\t");
                  }
                  consoleOutput.Append(headerValue ?? "");
                }

                consoleOutput.AppendLine();

                while (reader.Read())
                {
                  // totalRows counts rows across all result sets and becomes Sum; two sets of 3
                  // and 2 rows give 5.
                  totalRows++;

                  List<TableValue> resultValues = new List<TableValue>();
                  resultList.Add(resultValues);

                  for (int i = 0; i < reader.FieldCount; i++)
                  {
                    object value = reader.GetValue(i);
                    // DBNull formats as an empty string, so a null cell appears blank in the raw
                    // text. Its TableValue holds null, which keeps null apart from an empty
                    // string.
                    var stringValue = $"{value}";

                    if (value is DBNull)
                    {
                      resultValues.Add(new TableValue { Index = i, Value = null });
                    }
                    else
                    {
                      resultValues.Add(new TableValue { Index = i, Value = stringValue });
                    }

                    if (i > 0)
                    {
                      consoleOutput.Append("\t");
                    }
                    consoleOutput.Append(stringValue ?? "");
                  }

                  consoleOutput.AppendLine();
                }

                // Each result set becomes an anonymous object with Header and Rows, and a set with
                // no rows still adds its header.
                tables.Add(new { Header = tableValuesHeader, Rows = resultList });

                if (!reader.NextResult()) break;
              }

              return new ActionScriptResultViewModel { Tables = tables, Succeeded = true, Raw = consoleOutput.ToString(), Sum = totalRows };
            }
          }
        }
      }

      if (!string.IsNullOrWhiteSpace(actionScript.ExecuteCommand))
      {
        if (!string.IsNullOrEmpty(parentSqlStatement.ConnectionString))
        {
          return doExecute(parentSqlStatement.ConnectionString);
        }

        return doExecute(connectionString);
      }

      throw new ArgumentException("The Execute Command parameter must be set for the action script");
    }
  }
}
