/*
 * Serves the edit, save, detail and log views for SQL Server and Azure SQL monitoring, plus a list
 * of partial intervals for SSIS projects, as Collection+JSON responses rendered by named
 * templates. Each method reads the monitoring settings from the JSON settings file, and most first
 * run ValidateArgsAndConnection and return its result unchanged when it is not null. Database
 * sizes, instance details and server logs come from SqlSourceHelper or AzureSqlDatabaseHelper,
 * which are built from the _settings field by reference rather than from the copy just read. Only
 * SaveSizeCheckAzure writes settings back. Inside the try blocks, exceptions become 500 responses
 * carrying the exception message.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.SQL.Contracts;
using Gallerel.MonitoringAgent.SQL.Helpers;
using Gallerel.MonitoringAgent.SQL.Models;
using Gallerel.MonitoringAgent.SQL.Models.Settings;
using Gallerel.MonitoringAgent.SQL.Models.ViewModels;
using DatabaseConnection = Gallerel.MonitoringAgent.SQL.Models.DatabaseConnection;
using DatabaseSize = Gallerel.MonitoringAgent.SQL.Models.DatabaseSize;
using FormSelectValue = Gallerel.MonitoringAgent.SQL.Models.FormSelectValue;
using ExecutedActionMessage = Gallerel.Libraries.Service.Models.ExecutedActionMessage;

namespace Gallerel.MonitoringAgent.SQL
{
    public partial class ServiceApi : ServiceApiBase, ISQLContract
    {
	    /// <summary>
	    /// Builds the edit form for one on-premises database size check, where resourceName is the
	    /// database name. The view model item is added to the collection before the try block and
	    /// filled in place, so a successful run returns it without adding it again.
	    /// </summary>
	    public ApiCollection EditSizeCheck(string resourceName, string categoryName, string applicationName)
	    {
		    //Validate url-params
		    var validationResult = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
		    if (validationResult != null)
			    return validationResult;

		    //Generic collection_json for result
		    var collection = new Collection {Items = new List<Item>()};

		    // Used only on the failure paths: the missing-application message and the text of the
		    // 500 response.
		    var executedActionMessage = new ExecutedActionMessage {StatusOk = true};
		    var viewModel = new SqlSizeCheckEditViewModel();

		    collection.Items.Add(new Item { Data = viewModel });

		    try
		    {
			    // A fresh copy of the settings file; the helper on the next line is given the
			    // _settings field instead.
			    var _currentSettings = ReadFromSettingsFileJson<SettingsModel>();

                var sqlSourceHelper = new SqlSourceHelper(ref _settings);
                SpecificSizeCheck sizeChecks = null;

			    // Here a result of 0 ends the request with a message in the Exception template,
			    // sent as 200 OK and not as an error status.
			    int tempApplicationId = GetApplicationIdFromName(applicationName, _currentSettings);

                if (tempApplicationId == 0)
                {
                    executedActionMessage.Message = "The SQL Size Check must have an Application defined and used in order for control center configuration. Set an Application using the Remote Configuration.";
                    executedActionMessage.StatusOk = false;

                    collection.Items.Clear();
                    collection.Items.Add(new Item() { Data = executedActionMessage });

                    collection.Template = GetTemplate("Exception");
                    return Response_Ok(collection);
                }
				
                // If no connection has this application id, connection is null and the next line
                // throws, which the catch below turns into a 500 response.
                var connection = _currentSettings.Connections.Where(c => c.ApplicationId == tempApplicationId).FirstOrDefault();
				// Looks for an override stored for this database. A found entry is flagged with
				// IsNew = false, so the form treats it as an existing record.
				if (connection.SizeCheck.SpecificSizeChecks != null && connection.SizeCheck.SpecificSizeChecks.Count > 0)
			    {
				    sizeChecks =
					    connection.SizeCheck.SpecificSizeChecks.FirstOrDefault(ss => ss.DatabaseName == resourceName);

				    if (sizeChecks != null)
				    {
					    sizeChecks.IsNew = false;
				    }
			    }

			    // Right, we have an sqlServer agent to check

			    var size = sqlSourceHelper.GetDatabaseSize(resourceName, connection);

			    // Create a specific model with size (separate for Logs and Db) and settings (if any set)
			    viewModel.DatabaseSize = size.FirstOrDefault(ds => ds.FileType == "ROWS");
			    // SQL Server reports data files as "ROWS" and the transaction log as "LOG". Either
			    // property stays null when the size list has no entry of that type.
			    viewModel.LogSize = size.FirstOrDefault(ds => ds.FileType == "LOG");

                // With no stored override, a new entry is made that copies the connection-level
                // default thresholds. For example, defaults of 5000 MB (error) and 4000 MB
                // (warning) open the form prefilled with those values for this database.
                if (sizeChecks == null)
			    {
				    var defaultSizes = connection.SizeCheck;
				    sizeChecks = new SpecificSizeCheck
				    {
					    ApplicationId = defaultSizes.ApplicationId,
					    DatabaseName = resourceName,
					    Description = "",
					    ErrorSizeMB = defaultSizes.ErrorSizeMB,
					    TransactionLogErrorSizeMB = defaultSizes.TransactionLogErrorSizeMB,
					    TransactionLogWarningSizeMB = defaultSizes.TransactionLogWarningSizeMB,
					    WarningSizeMB = defaultSizes.WarningSizeMB
				    };
			    }

			    viewModel.SizeCheck = sizeChecks;

			    // The application list is preselected with the application id of the override or
			    // of the copied defaults.
			    viewModel.Applications = CreateViewModelApplicationsList(_currentSettings, sizeChecks.ApplicationId, false);

			    // Skappa fram Connection-details
			    var cs = new SqlConnectionStringBuilder(connection.ConnectionString);
			    viewModel.DatabaseConnection = new DatabaseConnection()
			    {
				    Server = cs.DataSource,
				    Database = cs.InitialCatalog
			    };
		    }
		    catch (Exception ex)
		    {
			    // The exception message is appended after a line break, and the same text is sent
			    // as the 500 response body.
			    executedActionMessage.Message = string.Format("Action failed for resource '{0}'.\r\n{1}",
				    resourceName, ex.Message);
			    executedActionMessage.StatusOk = false;

			    return
				    Response_InternalServerError("500", "Exception", executedActionMessage.Message, null);
		    }

		    //Set template with data
		    collection.Template = GetTemplate("SqlSizeCheckEdit");
		    //Return formated result as one single collection
		    return Response_Ok(collection);
	    }

        /// <summary>
        /// Updates the thresholds of one Azure SQL database entry and writes the settings file. The
        /// entry is found by the database name inside its connection string, together with the
        /// application id resolved from applicationName.
        /// </summary>
        public ApiCollection SaveSizeCheckAzure(string resourceName, string categoryName, string applicationName, int errorSize, int warningSize, SizeEvaluationType sizeEvaluationType, string description, int applicationId)
	    {
            // The description arrives URL-encoded and is decoded before it is stored.
            description = UrlEncodedToString(description);

			//Validate url-params
            var validationResult = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
            if (validationResult != null)
                return validationResult;

            //Generic collection_json for result
            var collection = new Collection { Items = new List<Item>() };

            var executedActionMessage = new ExecutedActionMessage { StatusOk = true };

            collection.Items.Add(new Item { Data = executedActionMessage });

            try
            {
                var settings = ReadFromSettingsFileJson<SettingsModel>();
                AzureSqlDatabase sizeCheck = null;

                int tempApplicationId = GetApplicationIdFromName(applicationName, settings);

                // When the name resolves to -1, only an entry with ApplicationId 0 is searched
                // for. Single throws when there is no match or more than one, and this inner catch
                // turns either case into the missing-application message returned as 200 OK.
                if (tempApplicationId == -1)
                {
                    try
                    {
                        // Every entry's connection string is parsed during the search, so one
                        // connection string that cannot be parsed also ends in the inner catch.
                        sizeCheck = settings.AzureSqlDatabases.Single(c => new SqlConnectionStringBuilder(c.ConnectionString).InitialCatalog == resourceName && c.ApplicationId == 0);
                    }
                    catch
                    {
                        executedActionMessage.Message = "The Azure SQL Database must have an Application defined and used in order for control center configuration. Set an Application using the Remote Configuration.";
                        executedActionMessage.StatusOk = false;

                        collection.Items.Clear();
                        collection.Items.Add(new Item() { Data = executedActionMessage });

                        collection.Template = GetTemplate("Exception");
                        return Response_Ok(collection);
                    }
                }
                else
                {
                    // Here a failing Single is not caught locally, so it reaches the outer catch
                    // and gives a 500 response.
                    sizeCheck = settings.AzureSqlDatabases.Single(c => new SqlConnectionStringBuilder(c.ConnectionString).InitialCatalog == resourceName && c.ApplicationId == tempApplicationId);
                }

                // The entry's application is replaced with the posted applicationId, so a save can
                // move the database to another application. The thresholds and evaluation type are
                // set on its nested SizeCheck.
                sizeCheck.ApplicationId = applicationId;
                sizeCheck.SizeCheck.Description = description;
                sizeCheck.SizeCheck.WarningSize = warningSize;
                sizeCheck.SizeCheck.ErrorSize = errorSize;
                sizeCheck.SizeCheck.SizeEvaluationType = sizeEvaluationType;

                // Until this call the changes exist only in the settings copy read above; an
                // exception before it leaves the file unchanged.
                SaveSettingsAndClearCache(settings);
            }
            catch (Exception ex)
            {
                executedActionMessage.Message = string.Format("Action failed for resource '{0}'.\r\n{1}",
                    resourceName, ex.Message);
                executedActionMessage.StatusOk = false;

                return
                    Response_InternalServerError("500", "Exception", executedActionMessage.Message, null);
            }
            // The response holds only the message item, with StatusOk true and no text.
            return Response_Ok(collection);
	    }

        /// <summary>
        /// Builds the edit form for an Azure SQL database size check. It uses the same entry lookup
        /// and the same missing-application handling as SaveSizeCheckAzure.
        /// </summary>
        public ApiCollection EditSizeCheckAzure(string resourceName, string categoryName, string applicationName)
        {
            //Validate url-params
            var validationResult = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
            if (validationResult != null)
                return validationResult;

            //Generic collection_json for result
            var collection = new Collection { Items = new List<Item>() };

            var executedActionMessage = new ExecutedActionMessage { StatusOk = true };
            var viewModel = new AzureSqlSizeCheckEditViewModel();

            collection.Items.Add(new Item { Data = viewModel });

            try
            {
                var settings = ReadFromSettingsFileJson<SettingsModel>();
                var azureSqlDatabaseHelper = new AzureSqlDatabaseHelper(ref _settings);
                int tempApplicationId = GetApplicationIdFromName(applicationName, settings);
                AzureSqlDatabase sizeCheck = null;

                if (tempApplicationId == -1)
                {
                    try
                    {
                        sizeCheck = settings.AzureSqlDatabases.Single(c => new SqlConnectionStringBuilder(c.ConnectionString).InitialCatalog == resourceName && c.ApplicationId == 0);
                    }
                    catch
                    {
                        executedActionMessage.Message = "The Azure SQL Database must have an Application defined and used in order for control center configuration. Set an Application using the Remote Configuration.";
                        executedActionMessage.StatusOk = false;

                        collection.Items.Clear();
                        collection.Items.Add(new Item() { Data = executedActionMessage });

                        collection.Template = GetTemplate("Exception");
                        return Response_Ok(collection);
                    }
                }
                else
                {
                    sizeCheck = settings.AzureSqlDatabases.Single(c => new SqlConnectionStringBuilder(c.ConnectionString).InitialCatalog == resourceName && c.ApplicationId == tempApplicationId);
                }

                // Skappa fram Connection-details
                var cs = new SqlConnectionStringBuilder(sizeCheck.ConnectionString);
                viewModel.DatabaseConnection = new DatabaseConnection()
                {
                    Database = cs.InitialCatalog,
                    Server = cs.DataSource
                };

                // Takes the description from the entry itself, not from its nested SizeCheck.
                viewModel.Description = sizeCheck.Description;

                // Fetch database size
                viewModel.DatabaseSize = azureSqlDatabaseHelper.GetDatabaseSize(resourceName, sizeCheck);

                // The application list is preselected with the id resolved from applicationName,
                // not with the entry's stored ApplicationId.
                viewModel.Applications = CreateViewModelApplicationsList(settings, tempApplicationId, true);

                viewModel.SizeCheck = sizeCheck.SizeCheck;
                // Each option's value is the enum's number as text. Only the option matching the
                // stored evaluation type gets the "selected" attribute, so the form opens on the
                // current setting.
                viewModel.SizeEvaluationTypes.Add(new FormSelectValue() { DisplayValue = "Percent", Value = ((int)SizeEvaluationType.Percent).ToString(), Title = "Percent", Attributes = sizeCheck.SizeCheck.SizeEvaluationType == SizeEvaluationType.Percent ? "selected" : "" });
                viewModel.SizeEvaluationTypes.Add(new FormSelectValue() { DisplayValue = "Megabyte", Value = ((int)SizeEvaluationType.Megabyte).ToString(), Title = "Megabyte", Attributes = sizeCheck.SizeCheck.SizeEvaluationType == SizeEvaluationType.Megabyte ? "selected" : "" });
            }
            catch (Exception ex)
            {
                executedActionMessage.Message = string.Format("Action failed for resource '{0}'.\r\n{1}",
                    resourceName, ex.Message);
                executedActionMessage.StatusOk = false;

                return
                    Response_InternalServerError("500", "Exception", executedActionMessage.Message, null);
            }

            //Set template with data
            collection.Template =
                GetTemplate("AzureSqlSizeCheckEdit");

            //Return formated result as one single collection
            return Response_Ok(collection);
        }

        /// <summary>
        /// Returns instance details for the "SQL Instance" category. Any other category leaves the
        /// try block without a match and returns an empty collection under the "Details" template.
        /// The settings are read before validation, so a failed read throws here and is not caught.
        /// </summary>
        public ApiCollection Details(string resourceName, string categoryName, string applicationName)
        {
            var settings = ReadFromSettingsFileJson<SettingsModel>();

            //Validate url-params
            var validationResult = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
            if (validationResult != null)
                return validationResult;

            //Generic collection_json for result
            var collection = new Collection { Items = new List<Item>() };

            int tempApplicationId = GetApplicationIdFromName(applicationName, settings);

            // Looked up outside the try block, so a missing match only gives a null connection
            // here. What then happens to it is up to SQLInstanceDetails.
            var connection = settings.Connections.Where(t => t.ApplicationId == tempApplicationId).FirstOrDefault();

            try
            {
                switch (categoryName)
                {
                    case "SQL Instance":
                        var helper = new SqlSourceHelper(ref _settings);
                        var viewMode =
                            helper.SQLInstanceDetails(connection);

                        collection.Template = GetTemplate("InstanceDetails");

                        collection.Items.Add(new Item
                        {
                            Data = viewMode
                        });

                        return base.Response_Ok(collection);
                }

            }
            catch (Exception ex)
            {
                // A null category or application name is logged as an empty string, so the message
                // can still be formatted.
                LogError(string.Format("Failed to retrieve details Resource: {0}, Category: {1} Application: {2}", resourceName, categoryName ?? "", applicationName ?? ""), ex);
                return
                    Response_InternalServerError("500", "Exception", string.Format("Failed to retrieve details for resource '{0}'.\r\n{1}", resourceName, ex.Message), null);
            }

            collection.Template = GetTemplate("Details");

            //Return formated result as one single collection
            return Response_Ok(collection);
        }

        /// <summary>
        /// Returns one page of the SQL Server log, 25 entries per page. Unlike the size-check
        /// methods, the connection is matched by its Name against resourceName.
        /// </summary>
        public ApiCollection ViewSqlServerLog(string resourceName, string categoryName, string applicationName, int page)
        {
            //Validate url-params
            var validationResult = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
            if (validationResult != null)
                return validationResult;

            var pageSize = 25;

            try
            {
                var currentSettings = ReadFromSettingsFileJson<SettingsModel>();

                var sqlSourceHelper = new SqlSourceHelper(ref _settings);
                var connection = currentSettings.Connections.FirstOrDefault(c => c.Name == resourceName);
                // Pages count from 1, so page 0 is treated as page 1 and both requests return the
                // same entries.
                if(page == 0)
                    page++;
                if (connection != null)
                {
                    var jobHistoryLogList = new List<object>();
                    var serverLogs = sqlSourceHelper.ServerLog(connection,page, pageSize, "");
                    
                    foreach (var log in serverLogs)
                    {
                                 // Each log entry is shown two ways: LogDate is a sortable
                                 // timestamp with milliseconds and UTC offset, and Date is
                                 // formatted with the culture from the settings.
                                 jobHistoryLogList.Add(new
                                 {
                                     LogDate = log.LogDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffzzz"),
                                     Date = Gallerel.Libraries.Common.Generic.DateTimes.ToFormattedDateTime(log.LogDateTime, currentSettings.CultureInfo),
                                     ProcessInfo = log.ProcessInfo,
                                     Status = log.Text
                                 });
                    }

                    // The total record count, with the current page and page size, drives the
                    // pager. Both calls pass the same filter argument so the count matches the
                    // listed entries.
                    var recordCount = sqlSourceHelper.ServerLogCount(connection, "");

                    var pageModel = new PaginationViewModel(recordCount, page, pageSize);

                    pageModel.GeneratePages(); //Force creation of "pages" (like the nice symbols « < 1 2 3 4 > » and so on..

                    var jobHistoryModel = new
                    {
                        Page = page,
                        ResourceName = resourceName,
                        Logs = jobHistoryLogList,
                        Pagination = pageModel
                    };

                    var jobHistoryModelLog = CreateCollection_SingleOk(jobHistoryModel);
                    jobHistoryModelLog.Template = GetTemplate("SqlInstanceViewServerLog");
                    return Response_Ok(jobHistoryModelLog);
                }
                // No connection with that name gives a 500 response, not an empty page.
                var emptyInfo = new ExecutedActionMessage() { Message = string.Format("Job not found '{0}'.", resourceName), StatusOk = false};
                return Response_InternalServerError("500", "Exception", emptyInfo.Message, null);
            }
            catch (Exception ex)
            {
                var executedActionMessage = new ExecutedActionMessage() { Message = string.Format("Action failed for resource '{0}'.\r\n{1}", resourceName, ex.Message), StatusOk = false};
                return
                    Response_InternalServerError("500", "Exception", executedActionMessage.Message, null);
            }
        }
        /// <summary>
        /// Lists the partial intervals set for one SSIS project. resourceName is a slash-separated
        /// path, and applicationName is used as the server (connection) name. It runs no argument
        /// validation and has no try block, so every exception here reaches the caller.
        /// </summary>
        public ApiCollection EditPartialInterval(string resourceName, string categoryName, string applicationName, int page)
        {
      

            SettingsModel currentSettings = ReadFromSettingsFileJson<SettingsModel>();

            // For example, "Finance/Loads/Daily.dtsx" with category "SSIS Package" gives folder
            // "Finance", project "Loads" and package "Daily.dtsx". A path with fewer parts than
            // the category needs throws IndexOutOfRangeException.
            string[] child = resourceName.Split('/');

            string serverName = applicationName;
            string folderName = child[0];
            string projectName = null; 
            string packageName = null;
            // For any other category projectName stays null, so only a project whose ProjectName
            // is null can match below.
            if (categoryName == "SSIS Package" || categoryName == "SSIS Master Package")
            {
                projectName = child[1];
                packageName = child[2];


            }
            else if (categoryName == "SSIS Project")
            {
                projectName = child[1];
 
            }
            Connection connection = null;
            // The first connection whose Name equals the server name is used. Any later
            // connections with the same name are ignored.
            foreach (var item in currentSettings.Connections)
            {
                if(item.Name == serverName )
                {
                    connection = item;
                    break;
                }
            }

            if (connection == null)
            {
                throw new Exception(string.Format("Could not find the server name: {0}", serverName));
            }

            // FirstOrDefault gives null when no project has this folder and project name, and that
            // null is passed on to GetPartialIntervals as is.
            var project =
            connection.SSIS.SSISProjects.Where(
                x => x.FolderName == folderName && x.ProjectName == projectName).FirstOrDefault();

            List<object> partialIntervals = GetPartialIntervals(project);

            // Message and Count exclude each other so the template shows exactly one of them. With
            // 3 intervals, Message is null and Count is "3". With none, Count is null and the
            // message is shown.
            var model = new
            {
                Message = partialIntervals.Count() > 0 ? null : "No Partial Intervals configured",
                ResourceName = resourceName,
                Count = partialIntervals.Count() > 0 ? partialIntervals.Count().ToString() : null,
                PartialIntervals = partialIntervals
            };
            var collection = base.CreateCollection_SingleOk(model);
            collection.Template = GetTemplate("EditPartialInterval");


            return base.Response_Ok(collection);
        }


	}
}
