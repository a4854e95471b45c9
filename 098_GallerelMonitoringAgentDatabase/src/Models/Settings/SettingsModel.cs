/*
 * Validates the monitoring agent's settings and looks up single database configurations by name.
 * The settings hold three lists: SQL Server, Azure SQL Database and PostgreSQL.
 * IsValidConfiguration walks them in that order, adds an Error for each problem to one shared
 * list, and returns true only when that list stays empty. A failed Job or Backup check on a SQL
 * Server entry ends the walk early with false. The internal TryGet methods search the same lists
 * through private accessors that treat a null list as empty, and they return the first entry whose
 * name matches, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.MonitoringAgent.Database.Models.Settings.AzureSqlDatabase;
using Gallerel.MonitoringAgent.Database.Models.Settings.PostgreSql;
using Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer;

namespace Gallerel.MonitoringAgent.Database.Models.Settings
{
    /// <summary>
    /// Settings configuration file
    /// </summary>
    public class SettingsModel
    {
        /// <summary>
        /// Starts all three lists empty, so a new instance can be validated and searched at once.
        /// The properties stay settable, so null can still be assigned later, and the validation
        /// and lookups guard against that.
        /// </summary>
        public SettingsModel()
        {
            AzureSqlDatabases = [];
            PostgreSqlDatabases = [];
            Connections = [];
        }

        public string Environment { get; set; }
        public bool Debug { get; set; }
        public string Version { get; set; }
        public string CultureInfo { get; set; }

        /// <summary>
        /// SQL Server configurations. This is the only list whose entries get Job, Backup, SSIS and
        /// statement credential checks, and each Name is expected to be unique.
        /// </summary>
        public List<SqlServerSettings> Connections { get; set; }

        public List<AzureSqlDatabaseSettings> AzureSqlDatabases { get; set; }

        public List<PostgreSqlSettings> PostgreSqlDatabases { get; set; }

        /// <summary>
        ///     Determines whether this instance is valid configuration.
        /// </summary>
        /// <param name="errors">Returns the collection of errors</param>
        /// <returns>true /false</returns>
        public bool IsValidConfiguration(out List<Error> errors)
        {
            // A new list on every call, so errors from an earlier call never carry over. The same
            // list is handed to the Job and Backup checks, which add to it.
            errors = [];

            // A null or empty list skips the whole SQL Server section and validation moves on to
            // Azure.
            if (Connections is { Count: > 0 })
            {
                // Groups named entries by exact, case-sensitive string equality and leaves out
                // null or empty names, so several unnamed connections never count as duplicates.
                // Example: names A, A, b, B form one group with two members, so one error is
                // added; b and B differ by case and do not clash.
                var duplicates = Connections.Where(t => !string.IsNullOrEmpty(t.Name))
                                .GroupBy(x => x.Name)
                                .Where(g => g.Count() > 1)
                                .Select(y => y.Key);

                // Only whether any duplicate exists matters. However many names repeat, a single
                // error is added, and it does not list the names.
                var duplicateFound = duplicates.Any();

                if (duplicateFound)
                {
                    errors.Add(new Error
                    {
                        Code = "SQL-DUPLICATE-001",
                        Title = "Duplicate error",
                        Message = "Duplicates are not allowed. Make sure to set a unique name for each SQL Server configuration"
                    });
                }

                //----------------------------
                // Verify Connections
                foreach (var connection in Connections)
                {
                    // ConnectionString
                    try
                    {
                        // The builder is created only to see whether the string parses as SQL
                        // Server key/value syntax. An exception records SQLAPP01 and checking goes
                        // on; no connection is opened.
                        var builder = new SqlConnectionStringBuilder(connection.ConnectionString);
                    }
                    catch (Exception)
                    {
                        errors.Add(new Error
                        {
                            Code = "SQLAPP01",
                            Title = "Invalid format",
                            Message = $"The Connection string is invalid for '{connection.Name}'."
                        });
                    }

                    // Job
                    if (connection.Job == null)
                    {
                        // A missing Job only records an error and validation carries on, unlike a
                        // Job that fails its own check below.
                        errors.Add(new Error
                        {
                            Code = "SQLJ01",
                            Title = "Invalid configuration",
                            Message = "No Job configuration exists, please add at least one connection."
                        });
                    }
                    else
                    {
                        var isValid = connection.Job.IsValid(errors);
                        if (!isValid)
                        {
                            // A failed Job check ends validation at once. The Backup, SSIS and
                            // statement checks for this entry are skipped, along with the
                            // remaining connections and the Azure and PostgreSQL sections, and the
                            // caller sees only the errors gathered so far.
                            return false;
                        }
                    }

                    // Backup
                    if (connection.Backup == null)
                    {
                        errors.Add(new Error
                        {
                            Code = "SQLB01",
                            Title = "Invalid backup configuration",
                            Message = "No backup configuration exists, please add at least one backup."
                        });
                    }
                    else
                    {
                        var isValid = connection.Backup.IsValid(errors);
                        if (!isValid)
                        {
                            // Same early exit as for Job, taken after the Backup check has added
                            // its own errors to the shared list.
                            return false;
                        }
                    }

                    // SSIS
                    if (connection.SSIS != null)
                    {
                        var parsedDate = DateTime.MinValue;

                        foreach (var project in connection.SSIS.SSISProjects)
                        {
                            // A blank ClearDateTime is allowed. Any other value must parse with
                            // DateTime.TryParse under the current culture, so a date written in
                            // one culture's format can fail on a machine set to another.
                            if (!string.IsNullOrWhiteSpace(project.ClearDateTime) && !DateTime.TryParse(project.ClearDateTime, out parsedDate))
                            {
                                errors.Add(new Error
                                {
                                    Code = "SSISDT-001",
                                    Title = "Invalid",
                                    Message = $"SQL Server '{connection.Name}' for SSIS has invalid 'Clear Date Time' ('{project.ClearDateTime}') for project='{project.ProjectName}', folder='{project.FolderName}'"
                                });
                            }
                        }
                    }

                    // SQL Statement
                    foreach (var sqlStatement in connection.SqlStatements.Where(s => s.Enabled))
                    {
                        // Check valid SQL Statement
                        if (string.IsNullOrWhiteSpace(sqlStatement.ExecuteCommand))
                        {
                            // Only enabled statements are checked, so a disabled one with an empty
                            // command passes. The code ASQL-003 is also used by the Azure check,
                            // and only the message wording tells the two apart.
                            errors.Add(new Error
                            {
                                Code = "ASQL-003",
                                Title = "Mismatch",
                                Message = $"SQL Server SQL Statement configuration '{sqlStatement.DisplayName}' does not contain any definition of work to be performed which is invalid"
                            });
                        }

                        // A password without a user name is rejected, but a user name without a
                        // password is accepted.
                        if (!string.IsNullOrWhiteSpace(sqlStatement.Password) && string.IsNullOrWhiteSpace(sqlStatement.UserName))
                        {
                            errors.Add(new Error
                            {
                                Code = "ASQL-004",
                                Title = "Mismatch",
                                Message = $"SQL Server SQL Statement configuration '{sqlStatement.DisplayName}' has a password set, but there is no user name. This is not allowed."
                            });
                        }

                        // A blank statement connection string is accepted without parsing. A
                        // non-blank one must pass the same SqlConnectionStringBuilder format check
                        // as the connection's own string.
                        if (!string.IsNullOrWhiteSpace(sqlStatement.ConnectionString))
                        {
                            try
                            {
                                var builder = new SqlConnectionStringBuilder(sqlStatement.ConnectionString);
                            }
                            catch
                            {
                                errors.Add(new Error
                                {
                                    Code = "ASQL-005",
                                    Title = "Invalid",
                                    Message = $"SQL Server SQL Statement configuration '{sqlStatement.DisplayName}' has an invalid connection string. This is not allowed."
                                });
                            }
                        }
                    }
                }
            }

            //-----------------------
            // Verify Azure SQL Databases

            if (AzureSqlDatabases != null && AzureSqlDatabases.Count > 0)
            {
                // Azure entries must differ both by connection string and by name. Each test
                // ignores null or empty values, compares exactly, and adds at most one error.
                var duplicates = AzureSqlDatabases.Where(t => !string.IsNullOrEmpty(t.ConnectionString))
                                .GroupBy(x => x.ConnectionString)
                                .Where(g => g.Count() > 1)
                                .Select(y => y.Key);

                var duplicateFound = duplicates.Any();

                if (duplicateFound)
                {
                    // ASQL-DUPLICATE-002 is also used below for repeated statement display names,
                    // so only the message separates the two cases.
                    errors.Add(new Error
                    {
                        Code = "ASQL-DUPLICATE-002",
                        Title = "Duplicate error",
                        Message = "Duplicates are not allowed. Make sure to set unique connection strings for Azure SQL Server configurations"
                    });
                }

                var duplicateNames = AzureSqlDatabases.Where(t => !string.IsNullOrEmpty(t.Name))
                                .GroupBy(x => x.Name)
                                .Where(g => g.Count() > 1)
                                .Select(y => y.Key);

                duplicateFound = duplicateNames.Any();

                if (duplicateFound)
                {
                    errors.Add(new Error
                    {
                        Code = "ASQL-DUPLICATE-001",
                        Title = "Duplicate error",
                        Message = "Duplicates are not allowed. Make sure to set unique names for Azure SQL Server configurations"
                    });
                }

                foreach (var azureDatabaseConnection in AzureSqlDatabases)
                {
                    // ConnectionString
                    try
                    {
                        // The same parse-only format check as for SQL Server, recorded as
                        // ASQLCONN01. Azure entries get no Job, Backup or SSIS checks, and nothing
                        // in this section returns early.
                        var builder = new SqlConnectionStringBuilder(azureDatabaseConnection.ConnectionString);
                    }
                    catch (Exception)
                    {
                        errors.Add(new Error
                        {
                            Code = "ASQLCONN01",
                            Title = "Invalid format",
                            Message = $"The Connection string is invalid for Azure database configuration '{azureDatabaseConnection.Name}'."
                        });
                    }

                    // SQL Statement
                    if (azureDatabaseConnection.SqlStatements != null && azureDatabaseConnection.SqlStatements.Count > 0)
                    {
                        // Display names need only be unique within one database; the same name on
                        // two Azure databases raises nothing.
                        duplicateNames = azureDatabaseConnection.SqlStatements.Where(t => !string.IsNullOrEmpty(t.DisplayName))
                                        .GroupBy(x => x.DisplayName)
                                        .Where(g => g.Count() > 1)
                                        .Select(y => y.Key);

                        duplicateFound = duplicateNames.Any();

                        if (duplicateFound)
                        {
                            errors.Add(new Error
                            {
                                Code = "ASQL-DUPLICATE-002",
                                Title = "Duplicate error",
                                Message = "Duplicates of SQL Statements (DisplayName) are not allowed. Make sure to set unique names"
                            });
                        }

                        // Unlike the SQL Server loop, every statement is checked whether it is
                        // enabled or not. Password, user name and per-statement connection strings
                        // are not examined here.
                        foreach (var sqlStatement in azureDatabaseConnection.SqlStatements)
                        {
                            // Check valid SQL Statement
                            if (string.IsNullOrWhiteSpace(sqlStatement.ExecuteCommand))
                            {
                                errors.Add(new Error
                                {
                                    Code = "ASQL-003",
                                    Title = "Mismatch",
                                    Message = $"Azure database SQL Statement configuration '{sqlStatement.DisplayName}' does not contain any definition of work to be performed which is invalid"
                                });
                            }
                        }
                    }
                }
            }


            //-----------------------
            // Verify PostgreSQL Databases

            if (PostgreSqlDatabases != null && PostgreSqlDatabases.Count > 0)
            {
                // PostgreSQL entries are checked only for unique names and for their statements;
                // their connection strings are never parsed.
                var duplicates = PostgreSqlDatabases.Where(t => !string.IsNullOrEmpty(t.Name))
                                .GroupBy(x => x.Name)
                                .Where(g => g.Count() > 1)
                                .Select(y => y.Key);

                var duplicateFound = duplicates.Any();

                if (duplicateFound)
                {
                    errors.Add(new Error
                    {
                        Code = "PSQL-DUPLICATE-001",
                        Title = "Duplicate error",
                        Message = "Duplicates are not allowed. Make sure to set unique names for PostgreSQL Server configurations"
                    });
                }

                foreach (var postgreSqlConnection in PostgreSqlDatabases)
                {
                    // SQL Statement
                    if (postgreSqlConnection.SqlStatements != null && postgreSqlConnection.SqlStatements.Count > 0)
                    {
                        // As with Azure, statement display names must be unique within each
                        // database, and every statement, enabled or not, needs a non-blank
                        // ExecuteCommand.
                        duplicates = postgreSqlConnection.SqlStatements.Where(t => !string.IsNullOrEmpty(t.DisplayName))
                                        .GroupBy(x => x.DisplayName)
                                        .Where(g => g.Count() > 1)
                                        .Select(y => y.Key);

                        duplicateFound = duplicates.Any();

                        if (duplicateFound)
                        {
                            errors.Add(new Error
                            {
                                Code = "PSQL-DUPLICATE-002",
                                Title = "Duplicate error",
                                Message = "Duplicates of SQL Statements (DisplayName) are not allowed. Make sure to set unique names"
                            });
                        }

                        foreach (var sqlStatement in postgreSqlConnection.SqlStatements)
                        {
                            // Check valid SQL Statement
                            if (string.IsNullOrWhiteSpace(sqlStatement.ExecuteCommand))
                            {
                                errors.Add(new Error
                                {
                                    Code = "PSQL-003",
                                    Title = "Mismatch",
                                    Message = $"PostgreSQL SQL Statement configuration '{sqlStatement.DisplayName}' does not contain any definition of work to be performed which is invalid"
                                });
                            }
                        }
                    }
                }
            }


            // True only when no section added an error. This line is reached only if no Job or
            // Backup check ended validation early.
            return errors.Count == 0;
        }

        /// <summary>
        ///  Gets a configuration connection by name.
        /// </summary>
        /// <param name="applicationName">Application Name</param>
        /// <returns>Configuration</returns>
        internal PostgreSqlSettings TryGetPostgreSql(string applicationName)
        {
            // Returns the first PostgreSQL entry whose Name matches by Strings.Compare, or null.
            // If names repeat, later entries with the same name are never returned.
            return EachPostgreSql.FirstOrDefault(s => Strings.Compare(s.Name, applicationName));
        }

        /// <summary>
        /// Gets a configuration connection by name.
        /// </summary>
        /// <param name="applicationName">Application Name</param>
        /// <returns>Configuration</returns>
        internal SqlServerSettings TryGetSqlServer(string applicationName)
        {
            // Same first-match lookup over the SQL Server list. An empty or null list yields null
            // rather than an exception.
            return EachSqlServer.FirstOrDefault(s => Strings.Compare(s.Name, applicationName));
        }

        /// <summary>
        /// Gets a configuration connection by name for SSIS.
        /// </summary>
        /// <param name="applicationName">Application Name</param>
        /// <returns>Configuration</returns>
        internal SqlServerSettings TryGetSqlServerSSIS(string applicationName)
        {
            // The SSIS helper splits the application name, and only its configuration part is used
            // for the lookup. The parser's return value and its other two outputs are ignored, so
            // the result depends on whatever configurationName it sets.
            Database.Helpers.SSISHelper.TryParseSSISNames(applicationName, out var configurationName, out _, out _);
            return EachSqlServer.FirstOrDefault(s => Strings.Compare(s.Name, configurationName));
        }

        /// <summary>
        /// Gets a configuration connection by name for Azure database.
        /// </summary>
        /// <param name="applicationName">Application Name</param>
        /// <returns>Configuration</returns>
        internal AzureSqlDatabaseSettings TryGetAzureDatabase(string applicationName)
        {
            // Same first-match lookup over the Azure list, null when nothing matches.
            return EachAzureDatabas.FirstOrDefault(s => Strings.Compare(s.Name, applicationName));
        }

        /// <summary>
        /// Gets each.
        /// </summary>
        /// <value>The each.</value>
        private List<SqlServerSettings> EachSqlServer => Connections ?? [];

        /// <summary>
        /// Gets each.
        /// </summary>
        /// <value>The each.</value>
        private List<AzureSqlDatabaseSettings> EachAzureDatabas => AzureSqlDatabases ?? [];

        /// <summary>
        /// Gets each.
        /// </summary>
        /// <value>The each.</value>
        private List<PostgreSqlSettings> EachPostgreSql => PostgreSqlDatabases ?? [];
    }
}
