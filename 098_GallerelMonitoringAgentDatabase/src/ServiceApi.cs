/*
 * Serves the database monitoring agent's remote API: it lists the actions each monitored category
 * offers, runs those actions against SQL Server, Azure SQL and PostgreSQL connections, and reads,
 * saves, imports and exports the agent's JSON settings. Most action endpoints build a
 * RemoteActionExecution with the categories they accept and record whether the caller is
 * authenticated. They then pass Process an ActionManager or SSISHelper delegate plus
 * GetConfiguration or GetEditConfiguration, and Response_RemoteActionExecution turns the resulting
 * status into an API reply. The remaining endpoints check their own arguments through
 * ValidateArgsAndConnection and read or edit the settings file directly. Each settings write shown
 * here first merges the model into the shared ExtendedServiceSettings through
 * UpdateServiceSettingsFromModel; saves through SaveSettingsAndClearCache also reload the three
 * partial managers and remove the cached configuration.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Flurl;
using LazyCache;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.Database.Contracts;
using Gallerel.MonitoringAgent.Database.Helpers;
using Gallerel.MonitoringAgent.Database.Managers;
using Gallerel.MonitoringAgent.Database.Models;
using Gallerel.MonitoringAgent.Database.Models.Settings;
using Gallerel.MonitoringAgent.Database.Models.Settings.AzureSqlDatabase;
using Gallerel.MonitoringAgent.Database.Models.Settings.Comparers;
using Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces;
using Gallerel.MonitoringAgent.Database.Models.Settings.PostgreSql;
using Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.MonitoringAgent.Database
{
	/// <summary>
	/// API implementation for SQL Agent Monitoring Service
	/// </summary>
	public class ServiceApi : ServiceApiBase,
		IDatabaseContract
	{

		#region Fields
		/// <summary>
		/// Per-instance key, a new GUID made in the constructor, under which
		/// GetCollectionConfiguration caches the serialized configuration and which
		/// SaveSettingsAndClearCache removes after a save, so separate ServiceApi instances use
		/// separate keys.
		/// </summary>
		private readonly string _configurationCacheKey;
		/// <summary>
		/// The settings object the constructor received, cast to ExtendedServiceSettings.
		/// UpdateServiceSettingsFromModel changes it in place, and its DefaultCacheTime sets how
		/// long cached entries live; the LazyCache expiries read it as seconds.
		/// </summary>
		private readonly ExtendedServiceSettings _settings;
		/// <summary>
		/// LazyCache store created per instance. It holds the Source result under the key
		/// "api/Source" and server info keyed by connection string, each expiring DefaultCacheTime
		/// seconds after it is added.
		/// </summary>
		readonly internal IAppCache _cache;
		/// <summary>
		/// Supplies Source and the three partial managers below; SaveSettingsAndClearCache reloads
		/// those managers with the merged connection lists after a successful save.
		/// </summary>
		readonly SourceManager _sourceManager;
		readonly AzureSqlDatabasePartialManager _azureSqlDatabasePartialManager;
		readonly PostgreSqlPartialManager _postgreSqlPartialManager;
		readonly SqlServerPartialManager _sqlServerPartialManager;

		/// <summary>
		/// Static log4net logger shared by every instance; SaveConfiguration writes its failures
		/// here, while other handlers call LogError or Trace instead.
		/// </summary>
		protected static readonly log4net.ILog _log = log4net.LogManager.GetLogger("Service API");
		#endregion

		#region SqlServer
		/// <summary>
		/// Returns the actions the client may offer for one category name. The filter arrives
		/// URL-encoded and is decoded with Flurl, leaving plus signs as they are, before
		/// authentication is checked; an empty filter skips decoding and yields an empty action
		/// list.
		/// </summary>
		public override ApiCollection Actions(string filter = "")
		{
			if (!string.IsNullOrEmpty(filter))
				filter = Url.Decode(filter, false);

			if (!IsAuthenticated())
				return Response_Unauthorized();

			var result = GetActions(filter);

			return Response_Ok_WithEtag(CreateCollection_MultipleOk(result));
		}

		/// <summary>
		/// Builds the action list for a category display name by an exact, case-sensitive match in
		/// the switch below, so a name such as "sql jobs" or an empty filter returns an empty list.
		/// The three hidden fields are attached to every action, so the client sends resourceName,
		/// categoryName and applicationName back with each call. The ActionIds are fixed literals,
		/// so a given action keeps its ID across calls.
		/// </summary>
		public static List<Libraries.Models.Generic.Mustache.Actions.Action> GetActions(string filter)
		{
			// Hidden fields are created once per call and shared by reference among all actions
			// returned; changing one of these field objects changes it for every action in the
			// list.
			var resourceNameField = new Field
			{
				Name = "resourceName",
				FieldType = FieldType.HiddenField,
				Description = "Name of the resource",
			};

			var categoryNameField = new Field
			{
				Name = "categoryName",
				FieldType = FieldType.HiddenField,
				Description = "Name of the category",
			};

			var applicationNameField = new Field
			{
				Name = "applicationName",
				FieldType = FieldType.HiddenField,
				Description = "Name of the application",
			};

			List<Libraries.Models.Generic.Mustache.Actions.Action> actions = new()
			{
			};

			// Each case appends a fixed set of actions. GET actions return a view or form, such as
			// Details, Edit or Select; POST actions change state on the server or in the settings,
			// such as Start, Stop, Clear and Shrink.
			switch (filter)
			{
				case "SQL Statements":
				case "Azure - SQL Statements":
				case "PostgreSQL - SQL Statements":
					Guid viewMonitorStatementActionId;
					Guid executeActionScriptActionId;

					// The three statement categories share the same Details and ListActionScripts
					// actions and differ only in their ActionIds, which this branch picks by
					// filter.
					if (Strings.Compare(filter, "SQL Statements", true))
					{
						viewMonitorStatementActionId = Guid.Parse("364150D9-D3F2-42FE-9EA4-CC6D00E2076A");
						executeActionScriptActionId = Guid.Parse("E3C277D7-6910-4BE5-9AB1-9249064A7DB5");
					}
					else if (filter.Compare("Azure - SQL Statements"))
					{
						viewMonitorStatementActionId = Guid.Parse("4F0BA9DE-7F1D-4614-AC25-9361A83DA53D");
						executeActionScriptActionId = Guid.Parse("229F6B00-6A04-49E7-8A87-6D08F790D6B0");
					}
					else if (filter.Compare("PostgreSQL - SQL Statements"))
					{
						viewMonitorStatementActionId = Guid.Parse("245CE684-5D36-47DE-BD40-D28570FCAE7F");
						executeActionScriptActionId = Guid.Parse("DAF1F70E-9776-4B2A-BFB4-6962CCFB55C7");
					}
					else
					{
						throw new NotImplementedException();
					}

					actions.AddRange(new List<Libraries.Models.Generic.Mustache.Actions.Action>
						{
							new() {
								// This Name matches the Details method, and the second action's
								// Name matches ListActionScripts, the public methods of the same
								// names in this class.
								ActionId = viewMonitorStatementActionId,
								DisplayName = "Details",
								Name = "Details",
								Description = "Details about this monitoring statement",
								Method = "GET",
								Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
							},
							new()
							{
								ActionId = executeActionScriptActionId,
								DisplayName = "Show Action Scripts",
								Name = "ListActionScripts",
								Description = "Show a list of SQL Action Scripts that can be used to execute control commands",
								Method = "GET",
								Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
							},
						});
					break;
				// Nine job actions. Their Names match the public methods List, Details, Clear,
				// Start, Select, Stop, Enable, Disable and Edit, each of which has a
				// SQLSERVER_JOBS path that passes a job delegate from ActionManager to Process.
				case "SQL Jobs":
					actions.AddRange(new List<Libraries.Models.Generic.Mustache.Actions.Action>
					{
						new ()
						{
							ActionId = Guid.Parse("C178F64E-D006-4F63-91F9-AC66645E3578"),
							DisplayName = "View history",
							Name = "List",
							Description = "View SQL Job history",
							Method = "GET",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						},
						new ()
						{
							ActionId = Guid.Parse("B361E8CB-B8A9-41B7-9BB0-5488A3A689BA"),
							DisplayName = "Details",
							Name = "Details",
							Description = "Jobs details",
							Method = "GET",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						},
						new ()
						{
							ActionId = Guid.Parse("809EF780-A3EA-420A-B3AE-EDA7B0D426C7"),
							DisplayName = "Ignore job failure",
							Name = "Clear",
							Description = "Ignore the last failed run until the next time it executes",
							Method = "POST",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						},
						new()
						{
							ActionId = Guid.Parse("CD2BC254-787D-4D14-8580-BF2E06D4E8D2"),
							DisplayName = "Start",
							Name = "Start",
							Description = "Start the SQL Job",
							Method = "POST",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						},
						new ()
						{
							ActionId = Guid.Parse("D077CA61-BCAA-44C3-823D-C07EB8FEE695"),
							DisplayName = "Start at step",
							Name = "Select",
							Description = "Starts the SQL Job at selected step",
							Method = "GET",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						},
						new()
						{
							ActionId = Guid.Parse("477AE2C7-9EDE-494C-8F9D-5BB0008E017A"),
							DisplayName = "Stop",
							Name = "Stop",
							Description = "Stop the SQL Job",
							Method = "POST",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						},
						new()
						{
							ActionId = Guid.Parse("8544EF98-BBCF-4D73-9FB5-1CA79DB88584"),
							DisplayName = "Enable",
							Name = "Enable",
							Description = "Enable the SQL Job",
							Method = "POST",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						},
						new()
						{
							ActionId = Guid.Parse("F3393477-2201-400F-97EA-06935BC7F961"),
							DisplayName = "Disable",
							Name = "Disable",
							Description = "Disable the SQL Job",
							Method = "POST",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						},
						new()
						{
							ActionId = Guid.Parse("17F0F341-9847-4472-826B-F915B8824106"),
							DisplayName = "Edit thresholds",
							Name = "Edit",
							Description = "Edit the SQL Job configuration",
							Method = "GET",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						},
					});
					break;
				// The SSIS cases use nameof, so renaming ViewSSISExecutions, SSISPackageClear or
				// SSISProjectLog_Clear changes the action Name with it. Packages and entry
				// packages clear through SSISPackageClear, projects through SSISProjectLog_Clear.
				case "SSIS Package":
					actions.AddRange(new List<Libraries.Models.Generic.Mustache.Actions.Action>
					{
						new ()
						{
							ActionId = Guid.Parse("B7BE1A35-84A7-47CD-B1E1-83CA4909EBC2"),
							DisplayName = "View executions",
							Name = nameof(ViewSSISExecutions),
							Description = "List all executions for this SSIS package",
							Method = "GET",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						},
						new ()
						{
							ActionId = Guid.Parse("1182F7FD-011E-4965-8066-142E0D602233"),
							DisplayName = "Clear",
							Name = nameof(SSISPackageClear),
							Description = "Clears the error state",
							Method = "POST",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						},
					});
					break;
				case "SSIS Entry Package":
					actions.AddRange(new List<Libraries.Models.Generic.Mustache.Actions.Action>
					{
						new ()
						{
							ActionId = Guid.Parse("F3DBC58F-0054-4963-8D86-795FE0528C7B"),
							DisplayName = "View executions",
							Name = nameof(ViewSSISExecutions),
							Description = "List all executions for this SSIS package",
							Method = "GET",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						},
						new ()
						{
							ActionId = Guid.Parse("9237F0F4-FC09-4AAA-AB3F-93CAD8FFCC7A"),
							DisplayName = "Clear",
							Name = nameof(SSISPackageClear),
							Description = "Clears the error state",
							Method = "POST",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						},
					});
					break;
				case "SSIS Project":
					actions.AddRange(new List<Libraries.Models.Generic.Mustache.Actions.Action>
					{
						new ()
						{
							ActionId = Guid.Parse("B7BE1A35-84A7-47CD-B1E1-83CA4909EBC4"),
							DisplayName = "View executions",
							Name = nameof(ViewSSISExecutions),
							Description = "List all executions for this SSIS project",
							Method = "GET",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						},
						new ()
						{
							ActionId = Guid.Parse("2C08DB71-51B4-4FF0-8462-3E39DE02CF8E"),
							DisplayName = "Clear",
							Name = nameof(SSISProjectLog_Clear),
							Description = "Clears the error state",
							Method = "POST",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						}
					});
					break;
				// SQL Server size checks add a Shrink action besides Edit; the Azure size check
				// case below offers Edit only.
				case "SQL Size Checks":
					actions.AddRange(new List<Libraries.Models.Generic.Mustache.Actions.Action>
					{
						new ()
						{
							ActionId = Guid.Parse("11B0768F-2369-41A3-9E6E-2D23E784DDCB"),
							DisplayName = "Edit thresholds",
							Name = "Edit",
							Description = "Edit the SQL database size check configuration",
							Method = "GET",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						},
						new ()
						{
							ActionId = Guid.Parse("556ABB73-6970-4FC6-A173-5E2D946BA7BF"),
							DisplayName = "Shrink",
							Name = "Shrink",
							Description = "Start a background task and try to perform a 'DBCC SHRINKDATABASE' operation. NOTE: To be operational, the Service account in use must be part of the built in sysadmin role.",
							Method = "POST",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						}
					});
					break;
				case "Azure - SQL Size Checks":
					actions.AddRange(new List<Libraries.Models.Generic.Mustache.Actions.Action>
					{
						new ()
						{
							ActionId = Guid.Parse("2EB83359-0C0F-40E4-925E-22C25110A214"),
							DisplayName = "Edit thresholds",
							Name = "Edit",
							Description = "Edit the database size check configuration",
							Method = "GET",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						}
					});
					break;
				// Backups offer a thresholds editor, which Edit and Save handle through their
				// SQLSERVER_BACKUPS cases.
				case "SQL Backups":
					actions.AddRange(new List<Libraries.Models.Generic.Mustache.Actions.Action>
					{
						new ()
						{
							ActionId = Guid.Parse("BB210908-3056-4398-8433-7463F08DF7E0"),
							DisplayName = "Edit thresholds",
							Name = "Edit",
							Description = "Edit the backup configuration",
							Method = "GET",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						},
					});
					break;
				// View instance log is handled by ViewSqlServerLog, which takes a page number
				// besides the three hidden fields.
				case "SQL Instance":
					actions.AddRange(new List<Libraries.Models.Generic.Mustache.Actions.Action>
					{
						new()
						{
							ActionId = Guid.Parse("751BDF96-3A79-4531-8C3E-06FF228C3C66"),
							DisplayName = "View instance log",
							Name = nameof(ViewSqlServerLog),
							Description = "View SQL Server Log",
							Method = "GET",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						},
						new()
						{
							ActionId = Guid.Parse("C4A868F1-8EFF-4760-AE4F-D64F1853067F"),
							DisplayName = "Details",
							Name = "Details",
							Description = "Details for SQL instance",
							Method = "GET",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						},
					});
					break;
				case "SQL Blocking":
					actions.AddRange(new List<Libraries.Models.Generic.Mustache.Actions.Action>
					{
						new ()
						{
							ActionId = Guid.Parse("39B9C12C-6AD5-4441-90BB-34A1B38E429F"),
							DisplayName = "List blocked processes",
							Name = "List",
							Description = "List of SQL blocked processes",
							Method = "GET",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						},
						new()
						{
							ActionId = Guid.Parse("69874669-5AFC-45BD-831B-EEE652216ACF"),
							DisplayName = "Edit thresholds",
							Name = "Edit",
							Description = "Edit SQL Server Blocked processes threshold",
							Method = "GET",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						},
					});
					break;
				case "SQL Server Agent":
					actions.AddRange(new List<Libraries.Models.Generic.Mustache.Actions.Action>
					{
						new()
						{
							ActionId = Guid.Parse("31A92F63-D95E-4305-9964-C0BC9669868E"),
							DisplayName = "Details",
							Name = "Details",
							Description = "View SQL Server Properties",
							Method = "GET",
							Fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField }
						},
					});
					break;
			}

			// Filters that match no case fall through the switch and return the empty list.
			return actions;
		}

		/// <summary>
		/// Saves edited details of a monitoring statement. Unlike the read-only actions, it passes
		/// GetEditConfiguration, which also yields the loaded SettingsModel, and
		/// SaveSettingsAndClearCache, the same routine SaveConfiguration uses to validate, merge
		/// and write settings.
		/// </summary>
		public ApiCollection SaveDescription(string resourceName, string categoryName, string applicationName, string data)
		{
			// Validations
			var actionType = new RemoteActionExecution(this, _settings, resourceName, categoryName, applicationName, data)
			{
				AcceptedCategories = new HashSet<DatabaseCategoryId>()
				{
					DatabaseCategoryId.SQLSERVER_STATEMENTS,
						DatabaseCategoryId.AZURESQL_STATEMENTS,
						DatabaseCategoryId.POSTGRESQL_STATEMENTS,
				}
			};

			// The authentication result is handed over before Process runs;
			// Response_RemoteActionExecution answers an Unauthorized status with
			// Response_Unauthorized.
			actionType.IsAuthenticated(IsAuthenticated());

			actionType.Process(ActionManager.StatementSaveDetails,
				GetEditConfiguration,
				SaveSettingsAndClearCache);

			return Response_RemoteActionExecution(actionType);
		}

		/// <summary>
		/// Lists blocked processes or job history, depending on the category the execution object
		/// resolved. Categories outside the two cases are not processed here and get no Cancel, so
		/// the reply follows whatever status the execution already holds.
		/// </summary>
		public ApiCollection List(string resourceName, string categoryName, string applicationName, string data)
		{
			var actionType = new RemoteActionExecution(this, _settings, resourceName, categoryName, applicationName, data)
			{
				AcceptedCategories = new HashSet<DatabaseCategoryId>()
				{
					DatabaseCategoryId.SQLSERVER_BLOCKING,
					DatabaseCategoryId.SQLSERVER_JOBS,
				}
			};

			actionType.IsAuthenticated(IsAuthenticated());

			switch (actionType.DatabaseCategory)
			{
				case DatabaseCategoryId.SQLSERVER_BLOCKING:
					actionType.Process(ActionManager.BlockingListSpid,
						GetConfiguration);
					break;
				case DatabaseCategoryId.SQLSERVER_JOBS:
					actionType.Process(ActionManager.SqlJobHistory,
						GetConfiguration);
					break;
				default:
					break;
			}

			return Response_RemoteActionExecution(actionType);
		}

		/// <summary>
		/// Opens a thresholds editor for one of five categories. Only GetConfiguration is passed,
		/// because showing the form needs a connection but no settings model; Save is where a
		/// changed model is stored.
		/// </summary>
		public ApiCollection Edit(string resourceName, string categoryName, string applicationName)
		{
			var actionType = new RemoteActionExecution(this, _settings, resourceName, categoryName, applicationName)
			{
				AcceptedCategories = new HashSet<DatabaseCategoryId>()
				{
					DatabaseCategoryId.SQLSERVER_BLOCKING,
					DatabaseCategoryId.SQLSERVER_BACKUPS,
					DatabaseCategoryId.SQLSERVER_SIZECHECKS,
					DatabaseCategoryId.SQLSERVER_JOBS,
					DatabaseCategoryId.AZURESQL_SIZECHECKS,
				}
			};

			actionType.IsAuthenticated(IsAuthenticated());

			switch (actionType.DatabaseCategory)
			{
				case DatabaseCategoryId.SQLSERVER_BLOCKING:
					actionType.Process(ActionManager.BlockingEdit,
						GetConfiguration);
					break;
				case DatabaseCategoryId.SQLSERVER_BACKUPS:
					actionType.Process(ActionManager.SqlServerBackupEdit,
						GetConfiguration);
					break;
				case DatabaseCategoryId.SQLSERVER_SIZECHECKS:
					actionType.Process(ActionManager.SqlServerSizeCheckEdit,
						GetConfiguration);
					break;
				case DatabaseCategoryId.SQLSERVER_JOBS:
					actionType.Process(ActionManager.SqlServerJobEdit,
						GetConfiguration);
					break;
				case DatabaseCategoryId.AZURESQL_SIZECHECKS:
					actionType.Process(ActionManager.AzureSizeCheckEdit,
						GetConfiguration);
					break;
				default:
					// Cancels with a Bad Category error that names the category and this method.
					actionType.Cancel(new RemoteActionExecutionResponse.CommonTemplateError("Bad Category", $"Contact Gallerel support - Category [{actionType.CategoryName}] is not implemented in -> Edit"));
					break;
			}

			return Response_RemoteActionExecution(actionType);
		}

		/// <summary>
		/// Accepts the same five categories as Edit. Each case pairs GetEditConfiguration with
		/// SaveSettingsAndClearCache, so the loaded model is available to change and a routine to
		/// store it is supplied.
		/// </summary>
		public ApiCollection Save(string resourceName, string categoryName, string applicationName, string data)
		{
			var actionType = new RemoteActionExecution(this, _settings, resourceName, categoryName, applicationName, data)
			{
				AcceptedCategories = new HashSet<DatabaseCategoryId>()
				{
					DatabaseCategoryId.SQLSERVER_BLOCKING,
					DatabaseCategoryId.SQLSERVER_BACKUPS,
					DatabaseCategoryId.SQLSERVER_SIZECHECKS,
					DatabaseCategoryId.SQLSERVER_JOBS,
					DatabaseCategoryId.AZURESQL_SIZECHECKS,
					}
			};

			actionType.IsAuthenticated(IsAuthenticated());

			switch (actionType.DatabaseCategory)
			{
				case DatabaseCategoryId.SQLSERVER_BLOCKING:
					actionType.Process(ActionManager.BlockingSaveThresholds,
						GetEditConfiguration,
						SaveSettingsAndClearCache);
					break;
				case DatabaseCategoryId.SQLSERVER_BACKUPS:
					actionType.Process(ActionManager.SqlServerBackupSave,
						GetEditConfiguration,
						SaveSettingsAndClearCache);
					break;
				case DatabaseCategoryId.SQLSERVER_SIZECHECKS:
					actionType.Process(ActionManager.SqlServerSizeCheckSave,
						GetEditConfiguration,
						SaveSettingsAndClearCache);
					break;
				case DatabaseCategoryId.SQLSERVER_JOBS:
					actionType.Process(ActionManager.SqlServerJobSave,
						GetEditConfiguration,
						SaveSettingsAndClearCache);
					break;
				case DatabaseCategoryId.AZURESQL_SIZECHECKS:
					actionType.Process(ActionManager.AzureSizeCheckSave,
						GetEditConfiguration,
						SaveSettingsAndClearCache);
					break;
				default:
					actionType.Cancel(new RemoteActionExecutionResponse.CommonTemplateError("Bad Category", $"Contact Gallerel support - Category [{actionType.CategoryName}] is not implemented in -> Save"));
					break;
			}

			return Response_RemoteActionExecution(actionType);
		}

		/// <summary>
		/// Ends a blocking process; AcceptedCategory takes a single category instead of a set.
		/// </summary>
		public ApiCollection Terminate(string resourceName, string categoryName, string applicationName, string data)
		{
			var actionType = new RemoteActionExecution(this, _settings, resourceName, categoryName, applicationName, data)
			{
				AcceptedCategory = DatabaseCategoryId.SQLSERVER_BLOCKING,
			};

			actionType.IsAuthenticated(IsAuthenticated());

			actionType.Process(ActionManager.BlockingTerminateSpid,
				GetConfiguration);

			return Response_RemoteActionExecution(actionType);
		}

		/// <summary>
		/// Adapter for actions that need only a connection: it runs the full GetEditConfiguration
		/// check and discards the SettingsModel, so both delegates apply the same validation and
		/// lookup.
		/// </summary>
		RemoteActionExecutionResponse GetConfiguration(RemoteActionExecution x, out ConnectionBase connection)
		{
			return GetEditConfiguration(x, out SettingsModel _, out connection);
		}

		/// <summary>
		/// Resolves the connection for an action. It checks the three names, maps the category name
		/// to a DatabaseCategoryId, reads the settings file, then looks the connection up by
		/// application name in the SQL Server, SSIS, Azure or PostgreSQL part of the model. It
		/// returns null when a connection is found and the result of x.Cancel otherwise. For
		/// example, a category in CategoriesForAzure calls TryGetAzureDatabase with
		/// ApplicationName, and a null result ends in the Bad Application cancellation at the end.
		/// </summary>
		RemoteActionExecutionResponse GetEditConfiguration(RemoteActionExecution x, out SettingsModel settingsModel, out ConnectionBase connection)
		{
			// resourceName is rejected when null, empty or whitespace, while the two checks below
			// use IsNullOrEmpty, so whitespace-only category or application names pass on to the
			// lookups.
			if (string.IsNullOrWhiteSpace(x.ResourceName))
			{
				connection = null;
				settingsModel = null;
				return x.Cancel(new RemoteActionExecutionResponse.CommonTemplateError("Argument for 'resourceName' is missing.", "The name of the Resource must be provided."));
			}

			// Cannot be null
			if (string.IsNullOrEmpty(x.CategoryName))
			{
				connection = null;
				settingsModel = null;
				return x.Cancel(new RemoteActionExecutionResponse.CommonTemplateError("Argument for 'categoryName' is missing.", "The name of the Category must be provided."));
			}

			// Cannot be null
			if (string.IsNullOrEmpty(x.ApplicationName))
			{
				connection = null;
				settingsModel = null;
				return x.Cancel(new RemoteActionExecutionResponse.CommonTemplateError("Argument for 'applicationName' is missing.", "The name of the Application must be provided."));
			}

			// An unknown category name is reported as a Bad Application error that asks the user
			// to link the resource to an Application, not as a bad category.
			if (CategoriesHelper.Categories.TryGetValue(x.CategoryName, out DatabaseCategoryId category))
			{
				// The model is read with ReadFromSettingsFileJson on each call rather than taken
				// from _settings.
				settingsModel = ReadFromSettingsFileJson<SettingsModel>();

				if (CategoriesHelper.CategoriesForSqlServer.Contains(category))
				{
					// SSIS categories in the SQL Server set resolve through TryGetSqlServerSSIS,
					// which receives the whole ApplicationName; other SQL Server categories use
					// TryGetSqlServer.
					if (category == DatabaseCategoryId.SSIS_ENTRY_POINT_PACKAGE ||
						category == DatabaseCategoryId.SSIS_PACKAGE ||
						category == DatabaseCategoryId.SSIS_PROJECT)
					{
						connection = settingsModel.TryGetSqlServerSSIS(x.ApplicationName);
					}
					else
					{
						connection = settingsModel.TryGetSqlServer(x.ApplicationName);
					}

				}
				else if (CategoriesHelper.CategoriesForAzure.Contains(category))
				{
					connection = settingsModel.TryGetAzureDatabase(x.ApplicationName);
				}
				else if (CategoriesHelper.CategoriesForPostgreSql.Contains(category))
				{
					connection = settingsModel.TryGetPostgreSql(x.ApplicationName);
				}
				else
				{
					// A known category that belongs to none of the three platform sets is
					// cancelled as not implemented, with both outputs cleared.
					settingsModel = null;
					connection = null;
					return x.Cancel(new RemoteActionExecutionResponse.CommonTemplateError("Bad Category", $"Contact Gallerel support - Category [{x.CategoryName}] is not implemented or not one of the available Categories"));
				}

				// When a connection is found, both outputs are set and null tells the caller there
				// is nothing to report. A null connection drops to the final Bad Application
				// cancellation, with settingsModel still holding the loaded model; that message is
				// the same for all three platforms.
				if (connection != null)
				{
					return null;
				}
			}
			else
			{
				settingsModel = null;
				connection = null;
				return x.Cancel(new RemoteActionExecutionResponse.CommonTemplateError("Bad Application", "To use remote actions, make sure to associate the configuration '" + x.ResourceName + "' with one of the existing Applications by using the 'Remote Configuration'"));
			}

			return x.Cancel(new RemoteActionExecutionResponse.CommonTemplateError("Bad Application", $"The Application name could not match any SQL Server configurations"));
		}

		/// <summary>
		/// Maps the execution status to an API reply. The checks run in order: the HttpError flag,
		/// then exact Succeeded and Failed, then the Canceled flag, then exact Unauthorized.
		/// Anything else, including HttpError without a common view model, ends in the not-found
		/// reply at the bottom.
		/// </summary>
		private ApiCollection Response_RemoteActionExecution(RemoteActionExecution x)
		{
			if (x.Status.HasFlag(RemoteActionExecutionStatus.HttpError))
			{
				if (x.Response.ViewModel is RemoteActionExecutionResponse.Template_CommonViewModel viewModel)
				{
					List<Error> errors = null;

					// Particulars become Error entries, one per heading and paragraph; without
					// particulars, errors stays null.
					if (viewModel.HasParticulars)
					{
						errors = viewModel.Particulars.Select(p => new Error()
						{
							Title = p.Heading,
							Message = p.Paragraph
						}).ToList();
					}

					return Response_InternalServerError("", viewModel.Heading, viewModel.Paragraph, errors);
				}
			}
			else if (x.Status == RemoteActionExecutionStatus.Succeeded)
			{
				// On success the view model becomes a single item, and a named template is
				// combined with _CommonScripts; an empty or whitespace template leaves the
				// collection without one.
				var collection = CreateCollection_SingleOk(x.Response.ViewModel);

				if (!string.IsNullOrWhiteSpace(x.Response.Template))
				{
					collection.Template = GetTemplates(new List<string>() { "_CommonScripts", x.Response.Template});
				}

				return Response_Ok(collection);
			}
			else if (x.Status == RemoteActionExecutionStatus.Failed)
			{
				// A failed action that names a template still answers OK with that template alone,
				// without _CommonScripts. Without a template, a common view model becomes a server
				// error and any other model an OK reply.
				var collection = CreateCollection_SingleOk(x.Response.ViewModel);

				if (!string.IsNullOrWhiteSpace(x.Response.Template))
				{
					collection.Template = GetTemplate(x.Response.Template);
					return Response_Ok(collection);
				}

				if (x.Response.ViewModel is RemoteActionExecutionResponse.Template_CommonViewModel viewModel)
				{
					List<Error> errors = null;

					if (viewModel.HasParticulars)
					{
						errors = viewModel.Particulars.Select(p => new Error()
						{
							Title = p.Heading,
							Message = p.Paragraph
						}).ToList();
					}
					return Response_InternalServerError("", viewModel.Heading, viewModel.Paragraph, errors);
				}

				return Response_Ok(collection);
			}
			else if (x.Status.HasFlag(RemoteActionExecutionStatus.Canceled))
			{
				var resource = CreateCollection_SingleOk(x.Response.ViewModel);

				if (!string.IsNullOrWhiteSpace(x.Response.Template))
				{
					resource.Template = GetTemplate(x.Response.Template);
				}

				// A cancellation, tested as a flag, answers as a bad request carrying the
				// cancellation message and no error list.
				return Response_BadRequest("401"
					, "Bad Request"
					, x.Response.Message
					, null);
			}
			else if (x.Status == RemoteActionExecutionStatus.Unauthorized)
			{
				// Unauthorized is compared exactly, so it applies only when no earlier check
				// matched.
				return Response_Unauthorized();
			}

			return Response_NotFound("401", "Bad Request", $"Failed to perform action {x.ActionName} for Resource: {x.ResourceName}, Category: {x.CategoryName} Application: {x.ApplicationName}");
		}

		/// <summary>
		/// Shows details for statements, jobs, the instance or the agent; the three statement
		/// categories share StatementDetails.
		/// </summary>
		public ApiCollection Details(string resourceName, string categoryName, string applicationName)
		{
			var actionType = new RemoteActionExecution(this, _settings, resourceName, categoryName, applicationName)
			{
				AcceptedCategories = new HashSet<DatabaseCategoryId>()
				{
					DatabaseCategoryId.SQLSERVER_STATEMENTS,
						DatabaseCategoryId.AZURESQL_STATEMENTS,
						DatabaseCategoryId.POSTGRESQL_STATEMENTS,
						DatabaseCategoryId.SQLSERVER_JOBS,
						DatabaseCategoryId.SQLSERVER_INSTANCE,
						DatabaseCategoryId.SQLSERVER_AGENT,
				}
			};

			actionType.IsAuthenticated(IsAuthenticated());

			switch (actionType.DatabaseCategory)
			{
				case DatabaseCategoryId.SQLSERVER_STATEMENTS:
				case DatabaseCategoryId.AZURESQL_STATEMENTS:
				case DatabaseCategoryId.POSTGRESQL_STATEMENTS:
					actionType.Process(ActionManager.StatementDetails,
						GetConfiguration);
					break;
				case DatabaseCategoryId.SQLSERVER_JOBS:
					actionType.Process(ActionManager.SqlJobDetails,
						GetConfiguration);
					break;
				case DatabaseCategoryId.SQLSERVER_INSTANCE:
					actionType.Process(ActionManager.SqlInstanceDetails,
						GetConfiguration);
					break;
				case DatabaseCategoryId.SQLSERVER_AGENT:
					actionType.Process(ActionManager.SqlAgentDetails,
						GetConfiguration);
					break;
				default:
					actionType.Cancel(new RemoteActionExecutionResponse.CommonTemplateError("Bad Category", $"Contact Gallerel support - Category [{actionType.CategoryName}] is not implemented in -> Details"));
					break;
			}

			return Response_RemoteActionExecution(actionType);
		}

		/// <summary>
		/// Pages through the SQL Server log of the connection named resourceName. Authentication
		/// and argument checks run in ValidateArgsAndConnection, whose reply is returned as is when
		/// it is not null. The page and the 25-row size go both to the log query and to
		/// PaginationViewModel, so the rows shown and the page links use the same size.
		/// </summary>
		public ApiCollection ViewSqlServerLog(string resourceName, string categoryName, string applicationName, int page)
		{
			var validationRespnose = ValidateArgsAndConnection(ref resourceName, ref categoryName, ref applicationName);
			if (validationRespnose != null)
				return validationRespnose;

			var rowCount = 25;

			try
			{
				var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
				var partialManager = new SqlSourceHelper(_settings);

				// The connection is matched by exact Name against resourceName, not resolved from
				// applicationName as in GetEditConfiguration.
				var connection = settingsModel.Connections.FirstOrDefault(c => c.Name == resourceName);

				// Page 0 is treated as the first page; other values, including negatives, pass
				// through unchanged.
				if (page == 0)
					page++;

				if (connection != null)
				{
					var list = new List<object>();

					foreach (var item in partialManager.ServerLog(connection, page, rowCount, ""))
					{
						// Log times are converted with ToUniversalTime, which treats a value of
						// unspecified kind as local time.
						list.Add(new ServerLogEntry()
						{
							LogDateTime = item.LogDateTime.ToUniversalTime(),
							ProcessInfo = item.ProcessInfo,
							Text = item.Text
						});
					}

					// The count uses the same empty filter as the page query, so the pagination
					// total matches the rows being paged.
					var serverLogCount = partialManager.ServerLogCount(connection, "");

					// Server info is cached per connection string for DefaultCacheTime seconds;
					// the factory runs only on a miss, so paging through the log does not fetch
					// the server info again until the entry expires.
					var serverInfo = _cache.GetOrAdd((string)connection.ConnectionString, () => SqlSourceHelper.GetServerInfo(connection), DateTimeOffset.Now.AddSeconds(_settings.DefaultCacheTime));

					var pageViewModel = new PaginationViewModel(serverLogCount, page, rowCount);
					pageViewModel.GeneratePages();

					// Anonymous view data for the two templates; its property names are what the
					// client receives, so renaming one changes the data the template sees.
					var object1 = new
					{
						SqlDatabaseServerInfo = serverInfo,
						CategoryName = categoryName,
						ApplicationName = applicationName,
						Page = page,
						Resource = resourceName,
						Records = list,
						Pagination = pageViewModel,
					};

					var resource = CreateCollection_SingleOk(object1);
					resource.Template = GetTemplates(new List<string>() { "_CommonScripts", "SqlInstanceViewServerLog" });

					return Response_Ok(resource);
				}
				else
				{
					// Server not found (available)
					ExecutedActionMessage testResult = new()
					{
						Message = $"Job not found '{resourceName}'.",
						StatusOk = false
					};
					// A missing connection is answered with a server error whose message names
					// resourceName.
					return Response_InternalServerError("500", "Exception", testResult.Message);
				}
			}
			catch (Exception ex)
			{
				// Any exception, including one from the log query or count, is logged and answered
				// with a server error that includes the exception message.
				var result = new ExecutedActionMessage()
				{
					Message = $"Action failed for resource '{resourceName}'.\r\n{ex.Message}",
					StatusOk = false
				};

				LogError(result.Message, ex);
				return Response_InternalServerError("500", "Exception", result.Message);
			}
		}

		/// <summary>
		/// The three SSIS view methods share this shape: they accept the three SSIS categories and
		/// use GetConfiguration, which looks the connection up with TryGetSqlServerSSIS for these
		/// categories.
		/// </summary>
		public ApiCollection ViewSSISExecutions(string resourceName, string categoryName, string applicationName, string data)
		{
			var actionType = new RemoteActionExecution(this, _settings, resourceName, categoryName, applicationName, data)
			{
				AcceptedCategories = new HashSet<DatabaseCategoryId>()
				{
					DatabaseCategoryId.SSIS_PACKAGE,
					DatabaseCategoryId.SSIS_ENTRY_POINT_PACKAGE,
					DatabaseCategoryId.SSIS_PROJECT
				}
			};

			actionType.IsAuthenticated(IsAuthenticated());

			actionType.Process(SSISHelper.SSISViewExecutions,
				GetConfiguration);

			return Response_RemoteActionExecution(actionType);
		}

		public ApiCollection GetSSISEventOverview(string resourceName, string categoryName, string applicationName, string data)
		{
			var actionType = new RemoteActionExecution(this, _settings, resourceName, categoryName, applicationName, data)
			{
				AcceptedCategories = new HashSet<DatabaseCategoryId>()
				{
					DatabaseCategoryId.SSIS_PACKAGE,
					DatabaseCategoryId.SSIS_ENTRY_POINT_PACKAGE,
					DatabaseCategoryId.SSIS_PROJECT
				}
			};

			actionType.IsAuthenticated(IsAuthenticated());

			actionType.Process(SSISHelper.SSISGetEventOverview,
				GetConfiguration);

			return Response_RemoteActionExecution(actionType);
		}

		public ApiCollection GetSSISEventMessages(string resourceName, string categoryName, string applicationName, string data)
		{
			var actionType = new RemoteActionExecution(this, _settings, resourceName, categoryName, applicationName, data)
			{
				AcceptedCategories = new HashSet<DatabaseCategoryId>()
				{
					DatabaseCategoryId.SSIS_PACKAGE,
					DatabaseCategoryId.SSIS_ENTRY_POINT_PACKAGE,
					DatabaseCategoryId.SSIS_PROJECT
				}
			};

			actionType.IsAuthenticated(IsAuthenticated());

			actionType.Process(SSISHelper.SSISGetEventMessages,
				GetConfiguration);

			return Response_RemoteActionExecution(actionType);
		}

		/// <summary>
		/// Marks a failed SSIS project as cleared. TryParseSSISNames splits applicationName into
		/// configuration, folder and project names. The matching project entry in that
		/// configuration's SSIS settings gets ClearDateTime set to the current local time; a
		/// missing entry is first created, enabled. The model is then merged into the live settings
		/// and written to the file directly, without the validation, partial manager reload and
		/// cache removal of SaveSettingsAndClearCache.
		/// </summary>
		public ApiCollection SSISProjectLog_Clear(string resourceName, string categoryName, string applicationName)
		{
			var validationRespnose = ValidateArgsAndConnection(ref resourceName, ref categoryName, ref applicationName);
			if (validationRespnose != null)
				return validationRespnose;

			try
			{
				if (SSISHelper.TryParseSSISNames(applicationName, out string configurationName, out string folderName, out string projectName))
				{
					// The stored value is local time in the "O" round-trip format, which keeps the
					// offset; the reply shows the same instant formatted with the model's
					// CultureInfo.
					var clearTime = DateTime.Now;
					var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
					// First throws when no connection has the parsed configuration name; the catch
					// below turns that into a server error.
					var ssisSettings = settingsModel.Connections.First(l => l.Name == configurationName).SSIS;

					var ssisProject = ssisSettings.SSISProjects
						.FirstOrDefault(l => l.ProjectName == projectName &&
						l.FolderName == folderName);

					if (ssisProject == null)
					{
						ssisProject = new SSISProject()
						{
							Enabled = true,
							FolderName = folderName,
							ProjectName = projectName,
						};

						ssisSettings.SSISProjects.Add(ssisProject);
					}

					ssisProject.ClearDateTime = $"{clearTime:O}";

					UpdateServiceSettingsFromModel(_settings, settingsModel);
					WriteToSettingsFileJson(settingsModel);

					// The reply uses the Error type as a title and message for the Execute
					// template and is sent as OK; the reply below for names that cannot be parsed
					// is sent as OK too.
					var returnResponse = CreateCollection_SingleOk(new Libraries.Models.Generic.Api.Collection_Json.Error()
					{
						Title = $"Clearing SSIS Project Status",
						Message = $"SSIS Project '{resourceName}' will no longer show failure runs older than {clearTime.ToFormattedDateTime(settingsModel.CultureInfo)}"
					});

					returnResponse.Template = GetTemplate("Execute");
					return Response_Ok(returnResponse);
				}
				else
				{

					var returnResponse = CreateCollection_SingleOk(new Libraries.Models.Generic.Api.Collection_Json.Error()
					{
						Title = $"Failed Clearing SSIS Project Status",
						Message = $"Failed to get application name for SSIS Project {resourceName}"
					});

					returnResponse.Template = GetTemplate("Execute");
					return Response_Ok(returnResponse);
				}
			}
			catch (Exception ex)
			{
				var result = new ExecutedActionMessage()
				{
					Message = $"Failed to clear SSIS Project alarm '{resourceName}'.\r\n{ex.Message}",
					StatusOk = false
				};

				LogError(result.Message, ex);
				return Response_InternalServerError("500", "Exception", result.Message);
			}
		}

		/// <summary>
		/// Marks a failed SSIS package as cleared inside its project entry, finding the package by
		/// a case-sensitive name equal to resourceName. Three shapes are handled. A missing project
		/// entry is created holding a default package. A project with no package list gets a new
		/// list. An existing list either gains a default package or has the matching package's
		/// ClearDateTime updated.
		/// </summary>
		public ApiCollection SSISPackageClear(string resourceName, string categoryName, string applicationName)
		{
			var validationRespnose = ValidateArgsAndConnection(ref resourceName, ref categoryName, ref applicationName);
			if (validationRespnose != null)
				return validationRespnose;

			try
			{
				if (SSISHelper.TryParseSSISNames(applicationName, out string configurationName, out string folderName, out string projectName))
				{
					var clearTime = DateTime.Now;

					var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
					var ssisSettings = settingsModel.Connections.First(l => l.Name == configurationName).SSIS;

					var ssisProject = ssisSettings.SSISProjects
						.FirstOrDefault(l => l.ProjectName == projectName &&
						l.FolderName == folderName);

					if (ssisProject == null)
					{
						// New package entries come from SSISProjectPackage.DefaultSettings with
						// resourceName and the same clearTime used elsewhere in this call.
						ssisProject = new SSISProject()
						{
							Enabled = true,
							FolderName = folderName,
							ProjectName = projectName,
							Packages = new List<SSISProjectPackage>()
							{
								SSISProjectPackage.DefaultSettings(resourceName, clearTime),
							},
						};

						ssisSettings.SSISProjects.Add(ssisProject);
					}
					else
					{
						if (ssisProject.Packages == null)
						{
							ssisProject.Packages = new List<SSISProjectPackage>()
							{
								SSISProjectPackage.DefaultSettings(resourceName, clearTime)
							};
						}
						else
						{
							var ssisPackage = ssisProject.Packages
								.FirstOrDefault(p => string.Equals(p.PackageName, resourceName));

							if (ssisPackage == null)
							{
								ssisProject.Packages.Add(SSISProjectPackage.DefaultSettings(resourceName, clearTime));
							}
							else
							{
								// Same "O" format as the project clear, so both clear times are
								// stored alike.
								ssisPackage.ClearDateTime = clearTime.ToString("O");
							}
						}
					}

					// The live settings are updated first and then the file is written; this path
					// neither reloads the partial managers nor removes the cached configuration.
					UpdateServiceSettingsFromModel(_settings, settingsModel);
					WriteToSettingsFileJson(settingsModel);

					var returnResponse = CreateCollection_SingleOk(new Libraries.Models.Generic.Api.Collection_Json.Error()
					{
						Title = $"Clearing SSIS Package Status",
						Message = $"SSIS Package '{resourceName}' will no longer show failure runs older than {clearTime.ToFormattedDateTime(settingsModel.CultureInfo)}"
					});
					returnResponse.Template = GetTemplate("Execute");
					return Response_Ok(returnResponse);
				}
				else
				{

					var returnResponse = CreateCollection_SingleOk(new Libraries.Models.Generic.Api.Collection_Json.Error()
					{
						Title = $"Failed Clearing SSIS Project Status",
						Message = $"Failed to get application name for SSIS Project {resourceName}"
					});
					returnResponse.Template = GetTemplate("Execute");
					return Response_Ok(returnResponse);
				}
			}
			catch (Exception ex)
			{
				var result = new ExecutedActionMessage()
				{
					Message = $"Failed to clear SSIS Project alarm '{resourceName}'.\r\n{ex.Message}",
					StatusOk = false
				};

				LogError(result.Message, ex);
				return Response_InternalServerError("500", "Exception", result.Message);
			}
		}

		/// <summary>
		/// Ignores a job's last failure. GetEditConfiguration and SaveSettingsAndClearCache are
		/// passed, so the loaded model and the routine that stores it are both available to the
		/// delegate.
		/// </summary>
		public ApiCollection Clear(string resourceName, string categoryName, string applicationName)
		{
			var actionType = new RemoteActionExecution(this, _settings, resourceName, categoryName, applicationName)
			{
				AcceptedCategories = new HashSet<DatabaseCategoryId>()
				{
					DatabaseCategoryId.SQLSERVER_JOBS,
				}
			};

			actionType.IsAuthenticated(IsAuthenticated());

			actionType.Process(ActionManager.SqlJobClear,
				GetEditConfiguration,
				SaveSettingsAndClearCache);

			return Response_RemoteActionExecution(actionType);
		}

		/// <summary>
		/// Lists the action scripts of a statement; ExecuteActionScript below accepts the same
		/// three categories and also takes a data argument.
		/// </summary>
		public ApiCollection ListActionScripts(string resourceName, string categoryName, string applicationName)
		{
			var actionType = new RemoteActionExecution(this, _settings, resourceName, categoryName, applicationName)
			{
				AcceptedCategories = new HashSet<DatabaseCategoryId>()
				{
						DatabaseCategoryId.SQLSERVER_STATEMENTS,
						DatabaseCategoryId.AZURESQL_STATEMENTS,
						DatabaseCategoryId.POSTGRESQL_STATEMENTS,
				}
			};

			actionType.IsAuthenticated(IsAuthenticated());

			actionType.Process(ActionManager.StatementListActionScripts,
				GetConfiguration);

			return Response_RemoteActionExecution(actionType);
		}

		public ApiCollection ExecuteActionScript(string resourceName, string categoryName, string applicationName, string data)
		{
			var actionType = new RemoteActionExecution(this, _settings, resourceName, categoryName, applicationName, data)
			{
				AcceptedCategories = new HashSet<DatabaseCategoryId>()
				{
					DatabaseCategoryId.SQLSERVER_STATEMENTS,
						DatabaseCategoryId.AZURESQL_STATEMENTS,
						DatabaseCategoryId.POSTGRESQL_STATEMENTS,
				}
			};

			actionType.IsAuthenticated(IsAuthenticated());

			actionType.Process(ActionManager.StatementExecuteActionScript,
				GetConfiguration);

			return Response_RemoteActionExecution(actionType);
		}

		/// <summary>
		/// Select and StartSqlJobAt pass SqlJobSelectStep and SqlJobStartAtStep to Process for
		/// SQLSERVER_JOBS; only the second receives the data argument.
		/// </summary>
		public ApiCollection Select(string resourceName, string categoryName, string applicationName)
		{
			var actionType = new RemoteActionExecution(this, _settings, resourceName, categoryName, applicationName)
			{
				AcceptedCategories = new HashSet<DatabaseCategoryId>()
				{
					DatabaseCategoryId.SQLSERVER_JOBS,
				}
			};

			actionType.IsAuthenticated(IsAuthenticated());

			actionType.Process(ActionManager.SqlJobSelectStep,
				GetConfiguration);

			return Response_RemoteActionExecution(actionType);
		}

		public ApiCollection StartSqlJobAt(string resourceName, string categoryName, string applicationName, string data)
		{
			var actionType = new RemoteActionExecution(this, _settings, resourceName, categoryName, applicationName, data)
			{
				AcceptedCategories = new HashSet<DatabaseCategoryId>()
				{
					DatabaseCategoryId.SQLSERVER_JOBS,
				}
			};

			actionType.IsAuthenticated(IsAuthenticated());

			actionType.Process(ActionManager.SqlJobStartAtStep,
				GetConfiguration);

			return Response_RemoteActionExecution(actionType);
		}

		/// <summary>
		/// Start, Stop, Enable and Disable pass GetConfiguration and no save delegate, so no
		/// settings model is handed over. Start lists its category in a set, while the other three
		/// use the single AcceptedCategory form.
		/// </summary>
		public ApiCollection Start(string resourceName, string categoryName, string applicationName)
		{
			var actionType = new RemoteActionExecution(this, _settings, resourceName, categoryName, applicationName)
			{
				AcceptedCategories = new HashSet<DatabaseCategoryId>()
				{
					DatabaseCategoryId.SQLSERVER_JOBS,
				}
			};

			actionType.IsAuthenticated(IsAuthenticated());

			actionType.Process(ActionManager.SqlJobStart,
				GetConfiguration);

			return Response_RemoteActionExecution(actionType);
		}

		public ApiCollection Stop(string resourceName, string categoryName, string applicationName)
		{
			var actionType = new RemoteActionExecution(this, _settings, resourceName, categoryName, applicationName)
			{
				AcceptedCategory = DatabaseCategoryId.SQLSERVER_JOBS,
			};

			actionType.IsAuthenticated(IsAuthenticated());

			actionType.Process(ActionManager.SqlJobStop,
				GetConfiguration);

			return Response_RemoteActionExecution(actionType);
		}

		public ApiCollection Enable(string resourceName, string categoryName, string applicationName)
		{
			var actionType = new RemoteActionExecution(this, _settings, resourceName, categoryName, applicationName)
			{
				AcceptedCategory = DatabaseCategoryId.SQLSERVER_JOBS,
			};

			actionType.IsAuthenticated(IsAuthenticated());

			actionType.Process(ActionManager.SqlJobEnable,
				GetConfiguration);

			return Response_RemoteActionExecution(actionType);
		}

		public ApiCollection Disable(string resourceName, string categoryName, string applicationName)
		{
			var actionType = new RemoteActionExecution(this, _settings, resourceName, categoryName, applicationName)
			{
				AcceptedCategory = DatabaseCategoryId.SQLSERVER_JOBS,
			};

			actionType.IsAuthenticated(IsAuthenticated());


			actionType.Process(ActionManager.SqlJobDisable,
				GetConfiguration);

			return Response_RemoteActionExecution(actionType);
		}

		/// <summary>
		/// Starts a shrink for a size-checked database. Only a Succeeded status goes through
		/// Response_RemoteActionExecution; any other status, unauthorized or cancelled included,
		/// becomes a 400 reply with the execution's message.
		/// </summary>
		public ApiCollection Shrink(string resourceName, string categoryName, string applicationName)
		{
			var actionType = new RemoteActionExecution(this, _settings, resourceName, categoryName, applicationName)
			{
				AcceptedCategory = DatabaseCategoryId.SQLSERVER_SIZECHECKS,
			};

			actionType.IsAuthenticated(IsAuthenticated());

			actionType.Process(ActionManager.SqlSizeShrink,
				GetConfiguration);

			if (actionType.Status == RemoteActionExecutionStatus.Succeeded)
			{
				return Response_RemoteActionExecution(actionType);
			}
			else
			{
				return Response_BadRequest("400", "Error", actionType.Response.Message, null);
			}
		}

		/// <summary>
		/// Shared guard for the handlers that do not use RemoteActionExecution. It returns the
		/// reply to send on failure and null when the call may go on. The three names are passed by
		/// ref, so StandardUrlEncoded can rewrite the caller's values. applicationName is not
		/// checked here; the SSIS clear handlers test it with TryParseSSISNames.
		/// </summary>
		private ApiCollection ValidateArgsAndConnection(ref string resourceName, ref string categoryName, ref string applicationName)
		{
			if (!IsAuthenticated())
				return Response_Unauthorized();

			StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

			if (string.IsNullOrWhiteSpace(resourceName))
			{
				return Response_BadRequest("-1", "Argument for 'resourceName' is missing.", "The name of the resource must be provided.");
			}

			// Cannot be null
			if (string.IsNullOrEmpty(categoryName))
			{
				return Response_BadRequest("-1", "Argument for 'categoryName' is missing.", "The name of the category must be provided.");
			}
			return null;
		}

		private static Template GetTemplate(string name)
		{
			// Template names map to embedded resources, for example "Execute" becomes
			// "Gallerel.MonitoringAgent.Database.Templates.Execute.html" in this assembly.
			return EmbeddedResources.GetTemplate($"Gallerel.MonitoringAgent.Database.Templates.{name}.html", Assembly.GetAssembly(typeof(ServiceApi)));
		}

		/// <summary>
		/// Same naming rule as GetTemplate for a list. The names keep their order, so in the
		/// callers _CommonScripts comes before the view template.
		/// </summary>
		private static Template GetTemplates(List<string> names)
		{
			return EmbeddedResources.GetTemplates(names.Select(n => $"Gallerel.MonitoringAgent.Database.Templates.{n}.html").ToList(), Assembly.GetAssembly(typeof(ServiceApi)));
		}
		#endregion

		#region Service Actions
		/// <summary>
		/// Fetch all available actions that can be triggered
		/// </summary>
		/// <param name="filter">Filtered on this SensorType (optional)</param>
		/// <returns>An Collection+Json wrapped list of possible actions to be triggered</returns>

		public ApiCollection Metrics(string filter = "")
		{
			if (!IsAuthenticated())
				return Response_Unauthorized();

			// The list comes from GetMetrics, which returns its actions list without adding to it,
			// so the reply holds no items for any filter.
			var result = GetMetrics(filter);

			return Response_Ok_WithEtag(CreateCollection_MultipleOk(result));
		}

		private static List<System.Action> GetMetrics(string filter = "")
		{
			List<System.Action> actions = new();

			var resourceNameField = new Field
			{
				Name = "resourceName",
				FieldType = FieldType.HiddenField,
				Description = "Name of the resource",
			};

			var categoryNameField = new Field
			{
				Name = "categoryName",
				FieldType = FieldType.HiddenField,
				Description = "Name of the category",
			};

			var applicationNameField = new Field
			{
				Name = "applicationName",
				FieldType = FieldType.HiddenField,
				Description = "Name of the application",
			};

			List<Field> questions = new()
			{
				resourceNameField,
				categoryNameField,
				applicationNameField
			};

			return actions;
		}
		#endregion

		/// <summary>
		/// The partial managers are taken from the source manager once. The settings are cast to
		/// ExtendedServiceSettings, which throws for any other IServiceSettings type. Each instance
		/// gets its own configuration cache key and LazyCache store.
		/// </summary>
		public ServiceApi(ref SourceManager sourceManager, string version, ref ApiConnection apiConnection, string currentUser, ref IServiceSettings settings) : base(version, ref apiConnection, currentUser, ref settings, typeof(ServiceApi))
		{
			_sourceManager = sourceManager;
			_azureSqlDatabasePartialManager = sourceManager.GetPartialManager<AzureSqlDatabasePartialManager>();
			_postgreSqlPartialManager = sourceManager.GetPartialManager<PostgreSqlPartialManager>();
			_sqlServerPartialManager = sourceManager.GetPartialManager<SqlServerPartialManager>();

			_settings = (ExtendedServiceSettings)settings;

			_configurationCacheKey = Guid.NewGuid().ToString();

			_cache = new CachingService();
		}

		/// <summary>
		/// Gets the source.
		/// </summary>
		/// <returns>Source</returns>
		public Source Source()
		{
			if (!IsAuthenticated())
				return Source_Unauthorized();

			// The source is cached under a fixed key, so GetSource runs at most once per
			// DefaultCacheTime window in this instance.
			var result = _cache.GetOrAdd("api/Source", () => _sourceManager.GetSource(), DateTimeOffset.Now.AddSeconds(_settings.DefaultCacheTime));

			return Source_Ok_WithEtag(result);
		}

		#region Configuration

		/// <summary>
		/// Gets the configuration for this monitoring Agent Service
		/// </summary>
		/// <returns>Returns a configuration settings for the <seealso cref="SourceManager"/></returns>
		public override ApiCollection Configuration()
		{
			// Exceptions are written to Trace and turned into a 500 reply; the configuration
			// itself comes from the per-instance cache entry in GetCollectionConfiguration.
			try
			{
				if (!IsAuthenticated())
					return Response_Unauthorized();

				return Response_Ok_WithEtag(GetCollectionConfiguration());
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString(), "SQL Monitoring Agent");
				return Response_Exception(ex, @"Error during configuration", "500");
			}
		}

		/// <summary>
		/// Save the configuration for this monitoring Agent Service
		/// </summary>
		/// <returns>Returns a configuration settings for the <seealso cref="SourceManager"/></returns>
		public override ApiCollection SaveConfiguration(string settings)
		{
			// The settings are checked twice: here, to answer invalid input with a 400 and its
			// error list, and again inside SaveSettingsAndClearCache, which throws. Other
			// failures, malformed JSON included, land in the catch, which logs and replies with a
			// server error using code "400".
			try
			{
				if (!IsAuthenticated())
					return Response_Unauthorized();

				var settingsModel = LoadSettings(settings);

				if (!settingsModel.IsValidConfiguration(out List<Libraries.Models.Generic.Api.Collection_Json.Error> errors))
				{
					return Response_BadRequest("400", "Error in configuration detected", "Correct the configuration to be able to save", errors);
				}

				SaveSettingsAndClearCache(settingsModel);

				return Response_Ok(GetCollectionConfiguration());
			}
			catch (Exception ex)
			{
				var message = "There is a problem to save the Configuration. Please review the input and try again.";
				_log.Error(message, ex);
				return Response_InternalServerError("400", "Bad Request", $"{message}. There is additional information in the diagnostics file. Message: {ex.Message}.");
			}
		}

		/// <summary>
		/// Validates, merges and stores a settings model. The live settings are merged first so the
		/// partial managers reload from the merged lists; then the file is written and the cached
		/// configuration key is removed. On invalid input it throws before anything changes, with
		/// the errors joined by ". ", so errors "A" and "B" give "A. B. One or more problems was
		/// detected".
		/// </summary>
		private void SaveSettingsAndClearCache(SettingsModel settingsModel)
		{
			if (!settingsModel.IsValidConfiguration(out List<Libraries.Models.Generic.Api.Collection_Json.Error> errors))
			{
				throw new Exception($"{errors.Select(e => e.ToString(", ")).Aggregate((current, next) => current + ". " + next)}. One or more problems was detected. The proposed configuration contains errors and was not saved. Update your configuration and retry the save operation again");
			}

			UpdateServiceSettingsFromModel(_settings, settingsModel);

			ExtendedServiceSettings useSettings = _settings;
			// The managers receive the merged lists from _settings, not the lists in
			// settingsModel.
			_azureSqlDatabasePartialManager.Reload(useSettings.AzureSqlDatabases);
			_postgreSqlPartialManager.Reload(useSettings.PostgreSqls);
			_sqlServerPartialManager.Reload(useSettings.SqlServers);

			WriteToSettingsFileJson(settingsModel);
			// Removes the key GetCollectionConfiguration stores under, so that cached
			// configuration is not reused after this save.
			new Cache().Remove(_configurationCacheKey);
		}

		/// <summary>
		/// Copies a model into live settings. Environment, debug output and culture are
		/// overwritten, then the Azure, PostgreSQL and SQL Server lists are merged in that order.
		/// The cast throws InvalidCastException for a settings object that is not
		/// ExtendedServiceSettings.
		/// </summary>
		public static void UpdateServiceSettingsFromModel(IServiceSettings inSettings, SettingsModel settingsModel)
		{
			ExtendedServiceSettings settings = (ExtendedServiceSettings)inSettings;

			settings.Environment = settingsModel.Environment;
			settings.EnableDebugOutput = settingsModel.Debug;
			settings.CultureInfo = settingsModel.CultureInfo;

			UpdateAzureSqlDatabaseSettings(settingsModel, settings);
			UpdatePostgreSqlSettings(settingsModel, settings);
			UpdateSqlServerSettings(settingsModel, settings);
		}

		/// <summary>
		/// Merges the SQL Server connections in three steps, matching entries with
		/// UniqueIdentifierComparer. Live entries absent from the model are removed, matched
		/// entries are updated in place, and unmatched model entries are added as the same objects.
		/// For example, live {A, B} and model {B', C} leave {B updated from B', C}. A null
		/// Connections list empties the live list, and two live entries matching one model item
		/// make SingleOrDefault throw.
		/// </summary>
		private static void UpdateSqlServerSettings(SettingsModel settingsModel, ExtendedServiceSettings settings)
		{
			if (settingsModel.Connections != null)
			{
				UniqueIdentifierComparer comparer = new();
				// ToList copies the entries to remove first, so the list is not changed while
				// Where is still enumerating it.
				foreach (var item in settings.SqlServers.Where(s => !settingsModel.Connections.Any(sm => comparer.Equals(sm, s))).ToList())
				{
					settings.SqlServers.Remove(item);
				}

				foreach (var item in settingsModel.Connections)
				{
					SqlServerSettings selectedSettings = settings.SqlServers.SingleOrDefault(s => comparer.Equals(item, s));

					if (selectedSettings != null)
					{
						UpdateConnectionBaseSettings(item, selectedSettings);
						// Beyond the base fields, SQL Server entries take the model's Backup, Job,
						// Lock, Agent, SizeCheck and SSIS objects by reference.
						selectedSettings.Backup = item.Backup;
						selectedSettings.Job = item.Job;
						selectedSettings.Lock = item.Lock;
						selectedSettings.Agent = item.Agent;
						selectedSettings.SizeCheck = item.SizeCheck;
						selectedSettings.SSIS = item.SSIS;
					}
					else
					{
						settings.SqlServers.Add(item);
					}
				}
			}
			else
			{
				settings.SqlServers = [];
			}
		}

		/// <summary>
		/// Same remove, update and add merge as for SQL Server; PostgreSQL entries copy only the
		/// base connection fields.
		/// </summary>
		private static void UpdatePostgreSqlSettings(SettingsModel settingsModel, ExtendedServiceSettings settings)
		{
			if (settingsModel.PostgreSqlDatabases != null)
			{
				UniqueIdentifierComparer comparer = new();
				foreach (var item in settings.PostgreSqls.Where(s => !settingsModel.PostgreSqlDatabases.Any(sm => comparer.Equals(sm, s))).ToList())
				{
					settings.PostgreSqls.Remove(item);
				}

				foreach (var item in settingsModel.PostgreSqlDatabases)
				{
					PostgreSqlSettings selectedSettings = settings.PostgreSqls.SingleOrDefault(s => comparer.Equals(item, s));

					if (selectedSettings != null)
					{
						UpdateConnectionBaseSettings(item, selectedSettings);
					}
					else
					{
						settings.PostgreSqls.Add(item);
					}
				}
			}
			else
			{
				settings.PostgreSqls = [];
			}
		}

		/// <summary>
		/// Same merge for Azure; matched entries keep their own SizeCheck object and copy its four
		/// fields from the model into it.
		/// </summary>
		private static void UpdateAzureSqlDatabaseSettings(SettingsModel settingsModel, ExtendedServiceSettings settings)
		{
			if (settingsModel.AzureSqlDatabases != null)
			{
				UniqueIdentifierComparer comparer = new();
				foreach (var item in settings.AzureSqlDatabases.Where(s => !settingsModel.AzureSqlDatabases.Any(sm => comparer.Equals(sm, s))).ToList())
				{
					settings.AzureSqlDatabases.Remove(item);
				}

				foreach (var item in settingsModel.AzureSqlDatabases)
				{
					AzureSqlDatabaseSettings selectedSettings = settings.AzureSqlDatabases.SingleOrDefault(s => comparer.Equals(item, s));

					if (selectedSettings != null)
					{
						UpdateConnectionBaseSettings(item, selectedSettings);
						selectedSettings.SizeCheck.Enabled = item.SizeCheck.Enabled;
						selectedSettings.SizeCheck.ErrorSize = item.SizeCheck.ErrorSize;
						selectedSettings.SizeCheck.WarningSize = item.SizeCheck.WarningSize;
						selectedSettings.SizeCheck.SizeEvaluationType = item.SizeCheck.SizeEvaluationType;
					}
					else
					{
						settings.AzureSqlDatabases.Add(item);
					}
				}
			}
			else
			{
				settings.AzureSqlDatabases = [];
			}
		}

		/// <summary>
		/// Copies the five shared connection fields; SqlStatements is assigned as the same list,
		/// not copied.
		/// </summary>
		private static void UpdateConnectionBaseSettings(ConnectionBase sm, ConnectionBase selectedSettings)
		{
			selectedSettings.Enabled = sm.Enabled;
			selectedSettings.Name = sm.Name;
			selectedSettings.Description = sm.Description;
			selectedSettings.ConnectionString = sm.ConnectionString;
			selectedSettings.SqlStatements = sm.SqlStatements;
		}

		/// <summary>
		/// Parses the posted JSON straight into SettingsModel and passes it through
		/// Core.RefreshToLatestVersion before any validation.
		/// </summary>
		private SettingsModel LoadSettings(string jsonSettings)
		{
			return Core.RefreshToLatestVersion(JsonConvert.DeserializeObject<SettingsModel>(jsonSettings)); // On purpose do not use Settings Manager
		}

		/// <summary>
		/// Builds the configuration reply. On a cache miss it reads the settings file, sorts
		/// connections and their nested lists by name, serializes the model to compact JSON,
		/// attaches the schema from RemoteConfigJsonHelper and caches the result under this
		/// instance's key. The sorting changes only this in-memory copy; the file is not written
		/// here.
		/// </summary>
		private Libraries.Models.Generic.Api.Collection_Json.Collection GetCollectionConfiguration()
		{
			Cache cache = new();
			RemoteConfiguration remoteSettings = (RemoteConfiguration)cache.Get(_configurationCacheKey);

			if (remoteSettings is null)
			{
				remoteSettings = new RemoteConfiguration();

				// On purpose do not use Settings Manager
				var settings = ReadFromSettingsFileJson<SettingsModel>();

				if (settings.Connections != null)
				{
					// Lists with fewer than two items are left as they are; the sorts use string
					// CompareTo, which compares with the current culture.
					if (settings.Connections.Count > 1)
					{
						settings.Connections.Sort((a, b) => a.Name.CompareTo(b.Name));
					}

					foreach (var v in settings.Connections)
					{
						if (v.Backup != null && v.Backup.SpecificBackups != null && v.Backup.SpecificBackups.Count > 1)
						{
							v.Backup.SpecificBackups.Sort((a, b) => a.DatabaseName.CompareTo(b.DatabaseName));
						}

						if (v.SizeCheck != null && v.SizeCheck.SpecificSizeChecks != null && v.SizeCheck.SpecificSizeChecks.Count > 1)
						{
							v.SizeCheck.SpecificSizeChecks.Sort((a, b) => a.DatabaseName.CompareTo(b.DatabaseName));
						}

						if (v.Job != null && v.Job.SpecificJobs != null && v.Job.SpecificJobs.Count > 1)
						{
							v.Job.SpecificJobs.Sort((a, b) => a.JobName.CompareTo(b.JobName));
						}

						if (v.SSIS != null && v.SSIS.SSISProjects != null && v.SSIS.SSISProjects.Count > 1)
						{
							v.SSIS.SSISProjects.Sort((a, b) => a.ProjectName.CompareTo(b.ProjectName));
						}

						// Statements are sorted by DisplayName, then the scripts inside each
						// statement by DisplayName as well.
						if (v.SqlStatements != null)
						{
							if (v.SqlStatements.Count > 1)
							{
								v.SqlStatements.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));
							}

							foreach (SqlStatement statement in v.SqlStatements)
							{
								if (statement.SqlScripts != null && statement.SqlScripts.Count > 1)
								{
									statement.SqlScripts.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));
								}
							}
						}
					}
				}

				if (settings.AzureSqlDatabases != null && settings.AzureSqlDatabases.Count > 0)
				{
					if (settings.AzureSqlDatabases.Count > 1)
					{
						settings.AzureSqlDatabases.Sort((a, b) => a.Name.CompareTo(b.Name));
					}

					foreach (AzureSqlDatabaseSettings settingsAzureSqlDatabase in settings.AzureSqlDatabases)
					{
						if (settingsAzureSqlDatabase.SqlStatements != null && settingsAzureSqlDatabase.SqlStatements.Count > 1)
						{
							settingsAzureSqlDatabase.SqlStatements.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));
						}
					}
				}

				if (settings.PostgreSqlDatabases != null && settings.PostgreSqlDatabases.Count > 0)
				{
					if (settings.PostgreSqlDatabases.Count > 1)
					{
						settings.PostgreSqlDatabases.Sort((a, b) => a.Name.CompareTo(b.Name));
					}

					foreach (PostgreSqlSettings settingsPostgreSqlDatabases in settings.PostgreSqlDatabases)
					{
						if (settingsPostgreSqlDatabases.SqlStatements != null && settingsPostgreSqlDatabases.SqlStatements.Count > 1)
						{
							settingsPostgreSqlDatabases.SqlStatements.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));
						}
					}
				}

				var jsonObject = JObject.FromObject(settings);

				// The settings travel as a compact JSON string inside RemoteConfiguration, next to
				// the schema.
				remoteSettings.Settings = jsonObject.ToString(Newtonsoft.Json.Formatting.None);

				remoteSettings.Schema = RemoteConfigJsonHelper.GetSchema();
				cache.Add(_configurationCacheKey, remoteSettings, Libraries.Api.Extensions.CachePriority.Default, _settings.DefaultCacheTime);
			}

			// A single item wraps the RemoteConfiguration, and the collection carries the API
			// version.
			Libraries.Models.Generic.Api.Collection_Json.Collection collection = new()
			{
				Version = _version,
				Items =
				[
					new() {
						Data = remoteSettings
					}
				]
			};

			return collection;
		}

		/// <summary>
		/// Exports the settings file as indented JSON, without the sorting and caching that
		/// Configuration applies.
		/// </summary>
		public ApiCollection ExportConfiguration()
		{
			try
			{
				if (!IsAuthenticated())
					return Response_Unauthorized();

				// On purpose do not use Settings Manager
				string jsonObject = JObject.FromObject(ReadFromSettingsFileJson<SettingsModel>()).ToString(Newtonsoft.Json.Formatting.Indented);
				return Response_Ok_WithEtag(CreateCollection_SingleOk(jsonObject));
			}
			catch (Exception ex)
			{
				LogError("Failed to get export configuration", ex);
				return Response_InternalServerError("500", "Error", ex.Message);
			}
		}

		public ApiCollection ImportConfiguration(string settings)
		{
			try
			{
				if (!IsAuthenticated())
					return Response_Unauthorized();

				// Invalid input is returned as a 400 with the error list. Otherwise the reply
				// carries what the settings file holds after the save.
				var settingsModel = LoadSettings(settings);

				if (!settingsModel.IsValidConfiguration(out List<Libraries.Models.Generic.Api.Collection_Json.Error> errors))
				{
					return Response_BadRequest("400", "Error in configuration detected", "Correct the configuration to be able to save", errors);
				}

				SaveSettingsAndClearCache(settingsModel);

				// On purpose do not use Settings Manager
				string jsonObject = JObject.FromObject(ReadFromSettingsFileJson<SettingsModel>()).ToString(Newtonsoft.Json.Formatting.Indented);
				return Response_Ok_WithEtag(CreateCollection_SingleOk(jsonObject));
			}
			catch (Exception ex)
			{
				// Failures, including the exception SaveSettingsAndClearCache throws, are logged
				// and answered with a 500 carrying the exception message.
				LogError("Failed to get import configuration", ex);
				return Response_InternalServerError("500", "Error", ex.Message);
			}
		}

		#endregion
	}
}
