/*
 * Provides the per-category action menu and the handlers behind the SQL statement and size-check
 * actions of the SQL monitoring service. GetActions is static and maps a category string to the
 * action descriptors a client can call. The instance handlers all follow the same order.
 * ValidateArgsAndConnection runs first, and a non-null result from it is returned at once. Next
 * the handler builds a Collection holding one Item and reads SettingsModel from the JSON settings
 * file. It then finds the target by resource, category and application name, and either fills a
 * view model or changes the settings and saves them with SaveSettingsAndClearCache. Any exception
 * becomes an ExecutedActionMessage with StatusOk false inside an error response carrying code
 * "500".
 */
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.MonitoringAgent.SQL.Models;
using Gallerel.MonitoringAgent.SQL.Models.Settings;
using Gallerel.MonitoringAgent.SQL.Models.ViewModels;
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Item = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.MonitoringAgent.SQL.Contracts;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using System.Reflection.Emit;

namespace Gallerel.MonitoringAgent.SQL
{
    public partial class ServiceApi : ServiceApiBase, ISQLContract
    {
        /// <summary>
        /// Builds a new list on every call, so callers may change the result freely. The filter
        /// must equal one of the case labels exactly, because a string switch compares ordinally
        /// and is case-sensitive. An unknown filter or a null filter matches no case, and since
        /// there is no default the method returns an empty list. As an example, "SQL Jobs" yields
        /// seven actions, "SSIS Project" yields three and "SQL Instance" yields two.
        /// </summary>
        public static List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action> GetActions(string filter)
        {
            // These three Field objects are shared by reference in the Fields list of every action
            // below. Each action therefore asks the caller for the same resource, category and
            // application names, which the instance handlers pass straight to
            // ValidateArgsAndConnection.
            var fieldResourceName = new Field() { Name = "resourceName", FieldType = FieldType.String, Description = "Name of the resource" };
            var fieldCategoryName = new Field() { Name = "categoryName", FieldType = FieldType.String, Description = "Name of the category" };
            var fieldApplicationName = new Field() { Name = "applicationName", FieldType = FieldType.String, Description = "Name of the application" };

            // Stays empty when no case matches, so an unknown category gets an empty menu rather
            // than an exception.
            var actions = new List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action>();


            switch (filter)
            {
                // All three statement categories share one Edit action with a single ActionId. The
                // handlers below tell the back ends apart by comparing categoryName with these
                // same strings, so a renamed label here must be renamed there too.
                case "SQL Statements":
                case "Azure - SQL Statements":
                case "PostgreSQL - SQL Statements":
                    {
                        // The Name of an action is the operation name a client invokes, and
                        // ActionId is a fixed GUID for that action. The GUID is parsed from a
                        // literal on each call, so a malformed literal would throw here at run
                        // time.
                        actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                        {
                            ActionId = Guid.Parse("245CE684-5D36-47DE-BD40-D28570FCAE7F"),
                            DisplayName = "Edit SQL Statement",
                            Name = "EditStatement",
                            Description = "Edit the SQL statement",
                            Method = "GET",
                            Fields = new List<Field>() { fieldResourceName, fieldCategoryName, fieldApplicationName }
                        });

                        break;
                    }

                // The general job category and its "- Specific" variant expose the same seven
                // actions, each with its own ActionId.
                case "SQL Jobs":
                case "SQL Jobs - Specific":
                    {
                        actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                        {
                            ActionId = Guid.Parse("C178F64E-D006-4F63-91F9-AC66645E3578"),
                            DisplayName = "View history",
                            Name = "ViewSqlJobHistory",
                            Description = "View SQL job history",
                            Method = "GET",
                            Fields = new List<Field>() { fieldResourceName, fieldCategoryName, fieldApplicationName }
                        });

                        // Start, Stop, Enable and Disable are declared with Method "POST". View
                        // history, Start at step and Edit thresholds are declared with "GET".
                        actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                        {
                            ActionId = Guid.Parse("CD2BC254-787D-4D14-8580-BF2E06D4E8D2"),
                            DisplayName = "Start",
                            Name = "StartSqlJob",
                            Description = "Starts the SQL job",
                            Method = "POST",
                            Fields = new List<Field>() { fieldResourceName, fieldCategoryName, fieldApplicationName }
                        });

                        // Shares the three input fields with Start. Its Method is "GET" rather
                        // than "POST".
                        actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                        {
                            ActionId = Guid.Parse("D077CA61-BCAA-44C3-823D-C07EB8FEE695"),
                            DisplayName = "Start at step",
                            Name = "StartSqlJobSelectStep",
                            Description = "Starts the SQL job at selected step",
                            Method = "GET",
                            Fields = new List<Field>() { fieldResourceName, fieldCategoryName, fieldApplicationName }
                        });

                        actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                        {
                            ActionId = Guid.Parse("477AE2C7-9EDE-494C-8F9D-5BB0008E017A"),
                            DisplayName = "Stop",
                            Name = "StopSqlJob",
                            Description = "Stops the SQL job",
                            Method = "POST",
                            Fields = new List<Field>() { fieldResourceName, fieldCategoryName, fieldApplicationName }
                        });

                        actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                        {
                            ActionId = Guid.Parse("8544EF98-BBCF-4D73-9FB5-1CA79DB88584"),
                            DisplayName = "Enable",
                            Name = "EnableSqlJob",
                            Description = "Enables the SQL job",
                            Method = "POST",
                            Fields = new List<Field>() { fieldResourceName, fieldCategoryName, fieldApplicationName }
                        });

                        actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                        {
                            ActionId = Guid.Parse("F3393477-2201-400F-97EA-06935BC7F961"),
                            DisplayName = "Disable",
                            Name = "DisableSqlJob",
                            Description = "Disables the SQL job",
                            Method = "POST",
                            Fields = new List<Field>() { fieldResourceName, fieldCategoryName, fieldApplicationName }
                        });

                        // Its DisplayName matches the threshold editors of the size-check and
                        // backup categories, but its Name, EditSqlJob, is different.
                        actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                        {
                            ActionId = Guid.Parse("17F0F341-9847-4472-826B-F915B8824106"),
                            DisplayName = "Edit thresholds",
                            Name = "EditSqlJob",
                            Description = "Edit the SQL job configuration",
                            Method = "GET",
                            Fields = new List<Field>() { fieldResourceName, fieldCategoryName, fieldApplicationName }
                        });

                        break;
                    }

                // SSIS Package, SSIS Master Package and SSIS Project all expose an action named
                // ViewSSISExecutions. Each of the three uses a different ActionId, so a client
                // that tells actions apart by ActionId sees three separate actions.
                case "SSIS Package":
                    {
                        actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                        {
                            ActionId = Guid.Parse("B7BE1A35-84A7-47CD-B1E1-83CA4909EBC2"),
                            DisplayName = "View executions",
                            Name = "ViewSSISExecutions",
                            Description = "List all executions for this SSIS package",
                            Method = "GET",
                            Fields = new List<Field>() { fieldResourceName, fieldCategoryName, fieldApplicationName }
                        });

                        break;
                    }

                // The same display name, name and description as the SSIS Package entry, with only
                // the ActionId changed.
                case "SSIS Master Package":
                    {
                        actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                        {
                            ActionId = Guid.Parse("F3DBC58F-0054-4963-8D86-795FE0528C7B"),
                            DisplayName = "View executions",
                            Name = "ViewSSISExecutions",
                            Description = "List all executions for this SSIS package",
                            Method = "GET",
                            Fields = new List<Field>() { fieldResourceName, fieldCategoryName, fieldApplicationName }
                        });

                        break;
                    }

                // Only the project category adds a partial-interval editor and a Clear action next
                // to its executions view.
                case "SSIS Project":
                    {
                        actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                        {
                            ActionId = Guid.Parse("B7BE1A35-84A7-47CD-B1E1-83CA4909EBC4"),
                            DisplayName = "View executions",
                            Name = "ViewSSISExecutions",
                            Description = "List all executions for this SSIS project",
                            Method = "GET",
                            Fields = new List<Field>() { fieldResourceName, fieldCategoryName, fieldApplicationName }
                        });

                        actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                        {
                            ActionId = Guid.Parse("C9E2A81E-DAC3-4C2D-9145-C2B56E9A0CED"),
                            DisplayName = "Edit partial interval",
                            Name = "EditPartialInterval",
                            Description = "Edit Partial Interval configuration",
                            Method = "GET",
                            Fields = new List<Field>() { fieldResourceName, fieldCategoryName, fieldApplicationName }
                        });

                        // A POST action named SSISProjectLog_Clear, described as clearing the
                        // resource's current error state.
                        actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                        {
                            ActionId = Guid.Parse("2C08DB71-51B4-4FF0-8462-3E39DE02CF8E"),
                            DisplayName = "Clear",
                            Name = "SSISProjectLog_Clear",
                            Description = "Clears the resource current error state",
                            Method = "POST",
                            Fields = new List<Field>() { fieldResourceName, fieldCategoryName, fieldApplicationName }
                        });

                        break;
                    }

                // The general and "- Specific" size-check categories share the EditSizeCheck
                // action. Saving it goes through SaveSizeCheck below.
                case "SQL Size Checks":
                case "SQL Size Checks - Specific":
                    {
                        actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                        {
                            ActionId = Guid.Parse("11B0768F-2369-41A3-9E6E-2D23E784DDCB"),
                            DisplayName = "Edit thresholds",
                            Name = "EditSizeCheck",
                            Description = "Edit the SQL size check",
                            Method = "GET",
                            Fields = new List<Field>() { fieldResourceName, fieldCategoryName, fieldApplicationName }
                        });

                        break;
                    }

                // Azure size checks get their own action name, EditSizeCheckAzure, instead of
                // EditSizeCheck.
                case "Azure - SQL Size Checks":
                    {
                        actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                        {
                            ActionId = Guid.Parse("2EB83359-0C0F-40E4-925E-22C25110A214"),
                            DisplayName = "Edit thresholds",
                            Name = "EditSizeCheckAzure",
                            Description = "Edit the SQL size check",
                            Method = "GET",
                            Fields = new List<Field>() { fieldResourceName, fieldCategoryName, fieldApplicationName }
                        });

                        break;
                    }

                // The general and "- Specific" backup categories share one threshold editor named
                // EditSqlBackup.
                case "SQL Backups":
                case "SQL Backups - Specific":
                    {
                        actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                        {
                            ActionId = Guid.Parse("BB210908-3056-4398-8433-7463F08DF7E0"),
                            DisplayName = "Edit thresholds",
                            Name = "EditSqlBackup",
                            Description = "Edit the SQL size check",
                            Method = "GET",
                            Fields = new List<Field>() { fieldResourceName, fieldCategoryName, fieldApplicationName }
                        });

                        break;
                    }

                // The instance category gets a log viewer and a details view, and both are "GET".
                case "SQL Instance":
                    {
                        actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                        {
                            ActionId = Guid.Parse("751BDF96-3A79-4531-8C3E-06FF228C3C66"),
                            DisplayName = "View instance log",
                            Name = "ViewSqlServerLog",
                            Description = "View SQL Server Log",
                            Method = "GET",
                            Fields = new List<Field>() { fieldResourceName, fieldCategoryName, fieldApplicationName }
                        });

                        actions.Add(new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                        {
                            ActionId = Guid.Parse("C4A868F1-8EFF-4760-AE4F-D64F1853067F"),
                            DisplayName = "Details",
                            Name = "Details",
                            Description = "Details for SQL instance",
                            Method = "GET",
                            Fields = new List<Field>() { fieldResourceName, fieldCategoryName, fieldApplicationName }
                        });

                        break;
                    }
            }

            // A category that matched a case returns the actions added for that case.
            return actions;
        }

        /// <summary>
        /// Updates an existing SQL statement in the settings file. The statement is found with the
        /// application id derived from applicationName. It is then given the new display name, the
        /// application newApplicationId, the command type, the description and the command text. On
        /// success it returns a collection whose single item is an ExecutedActionMessage with
        /// StatusOk true.
        /// </summary>
        public ApiCollection SaveStatement(string resourceName, string categoryName, string applicationName, string newDisplayName, int newApplicationId, int commandType, string description, string executeCommand)
        {
            ApiCollection response;
            // The assignment inside the condition captures the validation result. Non-null means
            // the arguments or connection were rejected, and that response goes back unchanged
            // before any settings are read.
            if ((response = ValidateArgsAndConnection(resourceName, categoryName, applicationName)) != null)
            {
                return response;
            }

            // Convert Urlencoded inparameters back to ASCII.
            newDisplayName = UrlEncodedToString(newDisplayName);
            // Only the three text parameters are decoded. newApplicationId and commandType arrive
            // as integers and are used as given.
            description = UrlEncodedToString(description);
            executeCommand = UrlEncodedToString(executeCommand);

            // Construct response containers.
            Collection collection = new Collection();

            // Collection.Item
            collection.Items = new List<Item>();
            // This message object is the item returned on success. The failure paths set Message
            // and StatusOk on it before building their own error response.
            var executedActionMessage = new ExecutedActionMessage
            {
                StatusOk = true
            };
            collection.Items.Add(new Item { Data = executedActionMessage });

            try
            {
                // The settings are read fresh from the file on every call. Changes made below are
                // written out only when SaveSettingsAndClearCache runs.
                var settings = ReadFromSettingsFileJson<SettingsModel>();

                SqlStatement statement = null;
                // The lookup uses the statement's current application, taken from applicationName.
                // The newApplicationId argument is applied only after the statement has been
                // found.
                int applicationId = GetApplicationIdFromName(applicationName, settings);

                // Ignore the DatabaseConnection out parameter
                Models.DatabaseConnection databaseConnection = null;

                // The category string picks the back end to search. Any category other than the
                // three listed leaves statement null and ends in the "404" response below.
                if (categoryName == "SQL Statements")
                {
                    statement = GetstatementFromConnection(resourceName, settings, applicationId, out databaseConnection);
                }
                else if (categoryName == "Azure - SQL Statements")
                {
                    statement = GetstatementFromAzure(resourceName, settings, applicationId, out databaseConnection);
                }
                else if (categoryName == "PostgreSQL - SQL Statements")
                {
                    statement = GetstatementFromPostgreSQL(resourceName, settings, applicationId, out databaseConnection);
                }

                if (statement == null)
                {
                    executedActionMessage.Message = string.Format("Action failed for resource '{0}'", resourceName);
                    executedActionMessage.StatusOk = false;
                    // The not-found case goes through Response_InternalServerError with the code
                    // string "404" and the resource name in the message.
                    return Response_InternalServerError("404", "Could not find statement", executedActionMessage.Message, null);
                }

                // All five fields are replaced at once. An empty display name or command text is
                // stored as received.
                statement.ExecuteCommand = executeCommand;
                statement.DisplayName = newDisplayName;
                statement.ApplicationId = newApplicationId;
                // Casting an int to CommandType does not check that the value is a defined member.
                // For example, 1 gives Text and 4 gives StoredProcedure, but any other integer is
                // stored as well.
                statement.CommandType = (CommandType)commandType;
                statement.Description = description;

                // This writes the changed settings and clears the cache. If it throws, the catch
                // below turns the exception into the "500" response.
                SaveSettingsAndClearCache(settings);
            }
            catch (Exception exception)
            {
                // The exception's own message is added after a line break, so the client sees the
                // cause of the failure.
                executedActionMessage.Message = string.Format("Action failed for resource '{0}'.\r\n{1}", resourceName, exception.Message);
                executedActionMessage.StatusOk = false;

                // Return a 500 error.
                return Response_InternalServerError("500", "Exception", executedActionMessage.Message, null);
            }
            finally
            {
            }

            // This is reached only when the statement was found and saved. The collection then
            // holds the message with StatusOk true and no Message text.
            return Response_Ok(collection);
        }

        /// <summary>
        /// Loads an existing SQL statement into an edit form model. The model holds the statement,
        /// its database connection, a list of applications and the command-type options. The result
        /// is rendered with the "SqlStatementEdit" template.
        /// </summary>
        public ApiCollection EditStatement(string resourceName, string categoryName, string applicationName)
        {
            ApiCollection response;
            if ((response = ValidateArgsAndConnection(resourceName, categoryName, applicationName)) != null)
            {
                return response;
            }

            // Construct response containers.
            var collection = new Collection
            {
                Items = new List<Item>()
            };
            var executedActionMessage = new ExecutedActionMessage
            {
                StatusOk = true
            };
            // The view model goes into the collection before it is filled. The item holds this
            // same object, so the assignments below show up in the response.
            var sqlStatementEdit = new SqlStatementsEditViewModel();
            collection.Items.Add(new Item { Data = sqlStatementEdit });

            try
            {
                var settings = ReadFromSettingsFileJson<SettingsModel>();

                SqlStatement statement = null;
                int applicationId = GetApplicationIdFromName(applicationName, settings);

                // Unlike in SaveStatement, the connection returned through the out parameter is
                // used here, because it is put on the view model.
                DatabaseConnection databaseConnection = null;

                if (categoryName == "SQL Statements")
                {
                    statement = GetstatementFromConnection(resourceName, settings, applicationId, out databaseConnection);
                }
                else if (categoryName == "Azure - SQL Statements")
                {
                    statement = GetstatementFromAzure(resourceName, settings, applicationId, out databaseConnection);
                }
                else if (categoryName == "PostgreSQL - SQL Statements")
                {
                    statement = GetstatementFromPostgreSQL(resourceName, settings, applicationId, out databaseConnection);
                }

                // A missing statement returns before any part of the view model is filled, and the
                // template is never set.
                if (statement == null)
                {
                    executedActionMessage.Message = string.Format("Action failed for resource '{0}'", resourceName);
                    executedActionMessage.StatusOk = false;
                    return Response_InternalServerError("404", "Could not find statement", executedActionMessage.Message, null);
                }

                sqlStatementEdit.DatabaseConnection = databaseConnection;
                // The statement's current application id is passed, so the application list is
                // built around the application that owns the statement now.
                sqlStatementEdit.Applications = CreateViewModelApplicationsList(settings, applicationId, true);
                // An option gets Attributes "selected" only when its value equals the statement's
                // stored type. For example, a StoredProcedure statement leaves the Text option
                // unselected and selects the second option.
                sqlStatementEdit.CommandType.Add(new FormSelectValue { DisplayValue = "Text", Value = ((int)CommandType.Text).ToString(), Title = "Text", Attributes = statement.CommandType == CommandType.Text ? "selected" : "" });

                // Postgresql do not supprot stored procedures, at the moment.
                if (categoryName != "PostgreSQL - SQL Statements")
                { 
                    // PostgreSQL statements are offered only the Text option. For them, a stored
                    // type of StoredProcedure would leave no option selected.
                    sqlStatementEdit.CommandType.Add(new FormSelectValue { DisplayValue = "Stored Procedure", Value = ((int)CommandType.StoredProcedure).ToString(), Title = "Stored Procedure", Attributes = statement.CommandType == CommandType.StoredProcedure ? "selected" : "" });
                }
                // The statement object found in the settings becomes the form's data.
                sqlStatementEdit.Statement = statement;
            }
            catch (Exception exception)
            {
                executedActionMessage.Message = string.Format("Action failed for resource '{0}'.\r\n{1}", resourceName, exception.Message);
                executedActionMessage.StatusOk = false;

                // Return a 500 error.
                return Response_InternalServerError("500", "Exception", executedActionMessage.Message, null);
            }
            finally
            {
            }

            // The template is attached only on the success path. Every error path returns earlier
            // without one.
            collection.Template = GetTemplate("SqlStatementEdit");

            return Response_Ok(collection);
        }

        /// <summary>
        /// Prepares the form for a new statement. It loads the existing statement named by
        /// resourceName and uses it as the starting values, with the same connection, application
        /// list and command-type options as EditStatement. The result is rendered with the
        /// "SqlStatementNew" template.
        /// </summary>
        public ApiCollection NewStatement(string resourceName, string categoryName, string applicationName)
        {
            ApiCollection response;
            if ((response = ValidateArgsAndConnection(resourceName, categoryName, applicationName)) != null)
            {
                return response;
            }


            var collection = new Collection();
            collection.Items = new List<Item>();
            ExecutedActionMessage executedActionMessage = new ExecutedActionMessage();
            executedActionMessage.StatusOk = true;
            SqlStatementsEditViewModel sqlStatementNew = new SqlStatementsEditViewModel();
            collection.Items.Add(new Item { Data = sqlStatementNew });

            try
            {
                var settings = ReadFromSettingsFileJson<SettingsModel>();

                SqlStatement statement = null;
                int applicationId = GetApplicationIdFromName(applicationName, settings);

                DatabaseConnection databaseConnection = null;

                // Only the SQL Server and Azure statement categories are searched here. Any other
                // category, PostgreSQL included, leaves statement null and takes the "404" path.
                if (categoryName == "SQL Statements")
                {
                    statement = GetstatementFromConnection(resourceName, settings, applicationId, out databaseConnection);
                }
                else if (categoryName == "Azure - SQL Statements")
                {
                    statement = GetstatementFromAzure(resourceName, settings, applicationId, out databaseConnection);
                }

                if (statement == null)
                {
                    executedActionMessage.Message = string.Format("Action failed for resource '{0}'", resourceName);
                    executedActionMessage.StatusOk = false;
                    return Response_InternalServerError("404", "Could not find statement", executedActionMessage.Message, null);
                }

                sqlStatementNew.DatabaseConnection = databaseConnection;
                sqlStatementNew.Applications = CreateViewModelApplicationsList(settings, applicationId, true);
                // Both command types are always offered here, whatever the category, and the one
                // matching the loaded statement is marked "selected".
                sqlStatementNew.CommandType.Add(new FormSelectValue { DisplayValue = "Text", Value = ((int)CommandType.Text).ToString(), Title = "Text", Attributes = statement.CommandType == CommandType.Text ? "selected" : "" });
                sqlStatementNew.CommandType.Add(new FormSelectValue { DisplayValue = "Stored Procedure", Value = ((int)CommandType.StoredProcedure).ToString(), Title = "Stored Procedure", Attributes = statement.CommandType == CommandType.StoredProcedure ? "selected" : "" });
                sqlStatementNew.Statement = statement;
            }
            catch (Exception exception)
            {
                executedActionMessage.Message = string.Format("Action failed for resource '{0}'.\r\n{1}", resourceName, exception.Message);
                executedActionMessage.StatusOk = false;

                // Return a 500 error.
                return Response_InternalServerError("500", "Exception", executedActionMessage.Message, null);
            }
            finally
            {
            }

            // The template name is the only difference from EditStatement in how the response is
            // built.
            collection.Template = GetTemplate("SqlStatementNew");

            return Response_Ok(collection);
        }

        /// <summary>
        /// Creates or updates the specific size check for the database named by resourceName.
        /// Existing entries are found with the application id derived from applicationName. The
        /// saved entry takes the applicationId argument instead, so the same call can move a check
        /// to another application. The thresholds are stored as given, with no checks on range or
        /// order.
        /// </summary>
        public ApiCollection SaveSizeCheck(string resourceName, string categoryName, string applicationName, int errorSizeMB, int warningSizeMB, int transactionLogWarningSizeMB, int transactionLogErrorSizeMB, string description, int applicationId)
        {
            ApiCollection response;
            if ((response = ValidateArgsAndConnection(resourceName, categoryName, applicationName)) != null)
            {
                return response;
            }

            // Convert Urlencoded inparameters back to ASCII.
            description = UrlEncodedToString(description);

            // Construct response containers.
            Collection collection = new Collection();

            // Collection.Item
            collection.Items = new List<Item>();
            var executedActionMessage = new ExecutedActionMessage
            {
                StatusOk = true
            };
            collection.Items.Add(new Item { Data = executedActionMessage });

            try
            {
                var settings = ReadFromSettingsFileJson<SettingsModel>();

                SpecificSizeCheck specificSizeCheck = null;
                // The id resolved from the name is used both to find an existing entry and to
                // choose the connection for a new one. An unknown name gives -1.
                int tempApplicationId = GetApplicationIdFromName(applicationName, settings);

                // Get existing option or create a new one.
                foreach (var connection in settings.Connections)
                {
                    // The check sits inside the loop, so it only runs when there is at least one
                    // connection. With an empty Connections list an unknown application (-1) falls
                    // through to the create branch, where no connection can match -1, and the call
                    // returns an error without saving anything.
                    if (tempApplicationId == -1)
                    {
                        return Response_InternalServerError("500", "Application Id not defined.", "The SQL Size Check must have an Application defined and used in order for control center configuration. Set an Application using the Remote Configuration.", null);
                    }

                    // No size check setting in this connection.
                    if (connection.SizeCheck.SpecificSizeChecks == null || connection.SizeCheck.SpecificSizeChecks.Count == 0)
                    {
                        // Connections with no specific size checks are skipped, but the search
                        // goes on through the remaining connections.
                        continue;
                    }

                    // Within a connection, the first entry that matches both the database name and
                    // the resolved application id is taken.
                    specificSizeCheck = connection.SizeCheck.SpecificSizeChecks.FirstOrDefault(ss => ss.DatabaseName == resourceName && ss.ApplicationId == tempApplicationId);

                    if (specificSizeCheck != null)
                    {
                        // The search stops at the first connection that has a match, so
                        // specificSizeCheck only tells whether any match exists.
                        break;
                    }
                }

                // This entry is built before the branch but is used only when a new check is
                // created.
                var newSpecificSizeCheck = new SpecificSizeCheck { ApplicationId = applicationId, DatabaseName = resourceName, Description = description, ErrorSizeMB = errorSizeMB, TransactionLogErrorSizeMB = transactionLogErrorSizeMB, TransactionLogWarningSizeMB = transactionLogWarningSizeMB, WarningSizeMB = warningSizeMB };

                // A new entry is created only when the category is exactly "SQL Size Checks". For
                // any other category, "- Specific" included, a missing entry skips both branches
                // and the call returns OK without saving anything.
                if (specificSizeCheck == null)
                {
                    // New specific size check...
                    if (categoryName == "SQL Size Checks")
                    {
                        // The new entry goes to the first connection whose size check has the
                        // resolved application id. If no connection has that id, nothing is stored
                        // and an error is returned.
                        var connection = settings.Connections.Where(c => c.SizeCheck.ApplicationId == tempApplicationId).FirstOrDefault();
                        if (connection != null)
                        {
                            // A null SpecificSizeChecks list, which the earlier loop allows, is
                            // created before the entry is added.
                            if (connection.SizeCheck.SpecificSizeChecks == null)
                            {
                                connection.SizeCheck.SpecificSizeChecks = new List<SpecificSizeCheck>();
                            }
                            // The new entry is appended, so a second create for the same database
                            // and application cannot happen: the lookup above finds the first
                            // entry and takes the update branch.
                            connection.SizeCheck.SpecificSizeChecks.Add(newSpecificSizeCheck);
                            // The new entry is written to the settings file at once, inside the
                            // try, so a failure to save becomes the "500" response.
                            SaveSettingsAndClearCache(settings);
                        }
                        else
                        {
                            executedActionMessage.Message = string.Format("Action failed for resource '{0}'", resourceName);
                            executedActionMessage.StatusOk = false;
                            // Also reached when the settings have no connections at all, because
                            // the application check in the loop above never ran.
                            return Response_InternalServerError("404", "Could not find connection", executedActionMessage.Message, null);
                        }
                    }
                }
                else
                {
                    // Existing...we allow connection changes!
                    foreach (var connection in settings.Connections)
                    {
                        if (connection.SizeCheck.SpecificSizeChecks == null || connection.SizeCheck.SpecificSizeChecks.Count == 0)
                        {
                            continue;
                        }

                        // The update loop visits every connection, not just the one found earlier.
                        // Every matching entry is changed, and the settings are saved after each
                        // one, so matches in two connections mean two writes.
                        var ssc = connection.SizeCheck.SpecificSizeChecks.FirstOrDefault(ss => ss.DatabaseName == resourceName && ss.ApplicationId == tempApplicationId);

                        if (ssc != null)
                        {
                            // Changing ApplicationId moves the entry to another application. For
                            // example, after moving a check from application 3 to 5, the next save
                            // must pass an applicationName that resolves to 5, or the lookup falls
                            // into the create branch again.
                            ssc.ApplicationId = applicationId;
                            ssc.Description = description;
                            ssc.WarningSizeMB = warningSizeMB;
                            ssc.ErrorSizeMB = errorSizeMB;
                            ssc.TransactionLogErrorSizeMB = transactionLogErrorSizeMB;
                            ssc.TransactionLogWarningSizeMB = transactionLogWarningSizeMB;
                            SaveSettingsAndClearCache(settings);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                executedActionMessage.Message = string.Format("Action failed for resource '{0}'.\r\n{1}", resourceName, exception.Message);
                executedActionMessage.StatusOk = false;

                // Return a 500 error.
                return Response_InternalServerError("500", "Exception", executedActionMessage.Message, null);
            }
            finally
            {
            }

            // Success is also returned when nothing was saved, for example a "- Specific" category
            // with no existing entry. StatusOk stays true in that case.
            return Response_Ok(collection);
        }
    }
}
