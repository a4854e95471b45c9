/*
 * Provides the update service's authenticated API, which answers database and SQL Server
 * questions: whether a connection works, whether a database or path exists, the default data and
 * log paths, linked-server prerequisites, and directory or drive suggestions for path
 * autocompletion. The database endpoints follow one order: check authentication, validate the
 * incoming Database or ServerPath, validate any supplied Account, then call DatabaseHelper and
 * wrap its result in a Collection_Json response, with an ETag on success. Each of them catches
 * exceptions, logs them and turns them into an exception response. Several helper calls get the
 * shared settings by reference, and two endpoints run their helper work under Windows
 * impersonation of the supplied account.
 */
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Common.Windows.Security;
using Gallerel.Libraries.Models.Generic.Api;
using Gallerel.Libraries.Models.Update;
using Gallerel.Libraries.Models.Update.Types;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using LazyCache;
using Gallerel.Service.UpdateService.Contracts;
using Gallerel.Service.UpdateService.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.ServiceModel;
using System.ServiceModel.Web;
using DatabaseServer = Gallerel.Libraries.Models.Update.DatabaseServer;
using Collection_Json = Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.Service.UpdateService
{
	[ServiceBehavior(IncludeExceptionDetailInFaults = true, AddressFilterMode = AddressFilterMode.Any)]
	public partial class ServiceApi : ServiceApiBase, IUpdateServiceContract
	{
		/// <summary>
		/// Settings handed in by the host. They are passed by ref to the DatabaseHelper existence
		/// and listing calls, so if the helper reassigns the reference, the new one is kept in this
		/// field.
		/// </summary>
		private IServiceSettings _settings;
#pragma warning disable VALRITO11 // LazyCache is installed but not used in this Service
		private CachingService _cache;
#pragma warning restore VALRITO11 // LazyCache is installed but not used in this Service

		/// <summary>
		/// Forwards version, connection, user and settings to the base class together with
		/// typeof(Core), keeping both ref parameters as ref, and keeps the settings reference for
		/// later endpoint calls.
		/// </summary>
		public ServiceApi(string version,
			ref ApiConnection apiConnection,
			string currentUser,
#pragma warning disable VALRITO12 // Open Source Default Implementation found
			ref IServiceSettings settings) : base(version, ref apiConnection, currentUser, ref settings, typeof(Core))
#pragma warning restore VALRITO12 // Open Source Default Implementation found
		{
			_settings = settings;
			_cache = new CachingService();
		}

		// The update service runs no actions and keeps no settings file of its own.
		public override Collection_Json.ApiCollection Actions(string filter = "")
		{
			// Authenticated callers get a success response with zero items, and everyone else gets
			// the unauthorized response.
			return IsAuthenticated() ? Response_Ok(new Collection_Json.Collection { Items = new List<Collection_Json.Item>() }) : Response_Unauthorized();
		}

		public override Collection_Json.ApiCollection Configuration()
		{
			// Returns the settings object held since construction as a single-item collection.
			return IsAuthenticated() ? Response_Ok(CreateCollection_SingleOk(_settings)) : Response_Unauthorized();
		}

		public override Collection_Json.ApiCollection SaveConfiguration(string configuration)
		{
			// Authentication is still checked first, so an anonymous caller sees unauthorized
			// rather than this 400.
			return IsAuthenticated() ? Response_BadRequest("400", "Not supported", "The update service has no configuration to save") : Response_Unauthorized();
		}

		/// <summary>
		/// Lists every ArtifactInformation the helper reports for the named database on the given
		/// server, as one Collection_Json item per entry.
		/// </summary>
		public Collection_Json.ApiCollection DatabaseAllInformations(Database database)
		{
			try
			{
				if (!IsAuthenticated())
				{
					LogInformation($"DatabaseAllInformations Response_Unauthorized");
					return Response_Unauthorized();
				}

				List<Collection_Json.Error> errorList = new List<Collection_Json.Error>();

				// A null database ends validation at once, because the Server and Name checks
				// below would dereference it.
				if (database == null)
				{
					errorList.Add(new Collection_Json.Error { Title = "Missing parameter 'database'", Message = "The string parameter 'database' must be set" });
					return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
				}

				// Server and Name are both checked before returning, so a request missing both
				// still produces a single 400.
				if (string.IsNullOrWhiteSpace(database.Server))
					errorList.Add(new Collection_Json.Error { Title = "Missing parameter 'Server'", Message = "The database parameter 'Server' must be set" });
				if (string.IsNullOrWhiteSpace(database.Name))
					errorList.Add(new Collection_Json.Error { Title = "Missing parameter 'Name'", Message = "The database parameter 'Name' must be set" });
				if (errorList.Count > 0)
					return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");

				// An Account is optional. When one is present it must pass IsValid, and its error
				// text is echoed in the 400 message.
				if (database.Account != null && !database.Account.IsValid(out string error))
					return Response_BadRequest("400", "Account is not valid", $"The Account is not valid error: '{error}'");

				List<Gallerel.Libraries.Models.Generic.Artifacts.ArtifactInformation> result_ = DatabaseHelper.GetAllInformation(database);
				Collection_Json.Collection result = new Collection_Json.Collection() { Items = new List<Collection_Json.Item>() };

				// Items keep the helper's order, and an empty helper list yields a successful
				// empty collection.
				foreach (Gallerel.Libraries.Models.Generic.Artifacts.ArtifactInformation item in result_)
				{
					result.Items.Add(new Collection_Json.Item() { Data = item });
				}

				return Response_Ok_WithEtag(result);
			}
			catch (Exception ex)
			{
				LogError($"DatabaseAllInformations Response_Exception", ex);
				return Response_Exception(ex);
			}
		}

		/// <summary>
		/// Reports whether the server can be reached and, when it belongs to an Always On
		/// availability group, adds details about that group.
		/// </summary>
		public Collection_Json.ApiCollection DatabaseTestConnection(Database database)
		{
			try
			{
				LogDebug($"Start DatabaseTestConnection");

				if (!IsAuthenticated())
				{
					LogInformation($"DatabaseTestConnection Response_Unauthorized");
					return Response_Unauthorized();
				}

				// Only Server is checked here, whereas DatabaseExists also requires Name.
				if (database == null || string.IsNullOrWhiteSpace(database.Server))
				{
					LogInformation($"DatabaseTestConnection Response_BadRequest The database parameter 'Server' is missing");
					return Response_BadRequest("400", "Missing parameter", "The database parameter 'Server' must be set!");
				}

				if (database.Account != null && !database.Account.IsValid(out string error))
				{
					return Response_BadRequest("400", "Account is not valid", $"The Account is not valid error: '{error}'");
				}

				// IsValid records the helper's connection result. The availability-group lookup
				// below runs whatever that result is.
				DatabaseServer.TestConnection result = new DatabaseServer.TestConnection
				{
					IsValid = DatabaseHelper.TestConnection(database)
				};

				Gallerel.Libraries.Models.Generic.Base.SQL.AvailabilityGroups.AvailabilityGroup availabilityGroup = DatabaseHelper.GetAlwaysOnAvailabilityGroup(database);

				// For a server in an availability group, the response also carries the group name,
				// the default backup path and the seeding flag. Otherwise those fields keep their
				// defaults.
				if (availabilityGroup != null)
				{
					result.IsAvailabilityGroup = true;
					result.AvailabilityGroupName = availabilityGroup.Name;
					result.BackupPath = DatabaseHelper.GetDefaultBackup(database);
					// All returns true for an empty replica list, so a group with no replicas
					// reports fully automatic seeding. A single replica with a different mode
					// makes the flag false.
					result.SeedingModeFullyAutomatic = availabilityGroup.Replicas.All(r => r.SeedingMode == Gallerel.Libraries.Models.Generic.Base.SQL.AvailabilityGroups.SeedingMode.AUTOMATIC);
				}

				LogDebug($"DatabaseTestConnection Response_Ok_WithEtag true");
				return Response_Ok_WithEtag(CreateCollection_SingleOk(result));
			}
			catch (Exception ex)
			{
				LogError($"DatabaseTestConnection Response_Exception", ex);
				return Response_Exception(ex);
			}
		}

		/// <summary>
		/// Returns the path from DatabaseHelper.DefaultDataPath as a single string item.
		/// </summary>
		public Collection_Json.ApiCollection DatabaseDefaultDataPath(Database database)
		{
			try
			{
				LogDebug($"Start DatabaseDefaultDataPath");

				if (!IsAuthenticated())
				{
					LogInformation($"DatabaseDefaultDataPath Response_Unauthorized");
					return Response_Unauthorized();
				}

				if (string.IsNullOrWhiteSpace(database.Server))
				{
					LogInformation($"DatabaseDefaultDataPath Response_BadRequest The database parameter 'Server' is missing");
					return Response_BadRequest("400", "Missing parameter", "The database parameter 'Server' must be set!");
				}

				// The account check runs before the helper call, so an invalid account never
				// reaches the server query.
				if (database.Account != null && !database.Account.IsValid(out string error))
				{
					return Response_BadRequest("400", "Account is not valid", $"The Account is not valid error: '{error}'");
				}

				string dataPath = DatabaseHelper.DefaultDataPath(database);
				LogDebug($"DatabaseDefaultDataPath Response_Ok_WithEtag {dataPath}");
				return Response_Ok_WithEtag(CreateCollection_SingleOk(dataPath));
			}
			catch (Exception ex)
			{
				LogError($"DatabaseDefaultDataPath Response_Exception", ex);
				return Response_Exception(ex);
			}
		}

		/// <summary>
		/// Follows the same steps as DatabaseDefaultDataPath but asks the helper for the default
		/// log path. The error message wording differs slightly from the other endpoints.
		/// </summary>
		public Collection_Json.ApiCollection DatabaseDefaultLogPath(Database database)
		{
			try
			{
				LogDebug($"Start DatabaseDefaultLogPath");

				if (!IsAuthenticated())
				{
					LogInformation($"DatabaseDefaultLogPath Response_Unauthorized");
					return Response_Unauthorized();
				}

				if (string.IsNullOrWhiteSpace(database.Server))
				{
					LogInformation($"DatabaseDefaultLogPath Response_BadRequest The database parameter 'Server' is missing");
					return Response_BadRequest("400", "Missing parameter", "The database parameter 'Server' must be set!");
				}

				if (database.Account != null && !database.Account.IsValid(out string error))
				{
					return Response_BadRequest("400", "Account is not valid", $"The Account is not valid. Error: '{error}'");
				}

				string dataPath = DatabaseHelper.DefaultLogPath(database);
				LogDebug($"DatabaseDefaultLogPath Response_Ok_WithEtag {dataPath}");
				return Response_Ok_WithEtag(CreateCollection_SingleOk(dataPath));
			}
			catch (Exception ex)
			{
				LogError($"DatabaseDefaultLogPath Response_Exception", ex);
				return Response_Exception(ex);
			}
		}

		/// <summary>
		/// Answers whether the named database exists. Both true and false come back as a success
		/// response, so callers must read the item value and not the status.
		/// </summary>
		public Collection_Json.ApiCollection DatabaseExists(Database database)
		{
			try
			{
				LogDebug($"Start DatabaseExists");

				if (!IsAuthenticated())
				{
					LogInformation($"DatabaseExists Response_Unauthorized");
					return Response_Unauthorized();
				}

				List<Collection_Json.Error> errorList = new List<Collection_Json.Error>();

				if (database == null)
				{
					errorList.Add(new Collection_Json.Error { Title = "Missing parameter 'database'", Message = "The string parameter 'database' must be set" });
					return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
				}

				if (string.IsNullOrWhiteSpace(database.Server))
				{
					errorList.Add(new Collection_Json.Error { Title = "Missing parameter 'Server'", Message = $"The database parameter 'Server' must be set" });
				}

				if (string.IsNullOrWhiteSpace(database.Name))
				{
					errorList.Add(new Collection_Json.Error { Title = "Missing parameter 'Name'", Message = $"The database parameter 'Name' must be set" });
				}

				if (errorList.Count > 0)
				{
					return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
				}

				if (database.Account != null && !database.Account.IsValid(out string error))
				{
					return Response_BadRequest("400", "Account is not valid", $"The Account is not valid error: '{error}'");
				}

				// Settings go in by ref, so the helper may read or replace the shared settings
				// reference.
				bool result = DatabaseHelper.Exists(database, ref _settings);

				if (result)
				{
					LogDebug($"DatabaseExists Response_Ok_WithEtag true");
					return Response_Ok_WithEtag(CreateCollection_SingleOk(true));
				}
				else
				{
					LogDebug($"DatabaseExists Response_Ok_WithEtag false");
					return Response_Ok_WithEtag(CreateCollection_SingleOk(false));
				}
			}
			catch (Exception ex)
			{
				LogError($"DatabaseExists Response_Exception", ex);
				return Response_Exception(ex);
			}
		}

		/// <summary>
		/// Tests a path on the server through DatabaseHelper.PathExists. Its log lines carry the
		/// DatabaseExists labels, so log searches for this endpoint need that text.
		/// </summary>
		public Collection_Json.ApiCollection DatabaseDefaultPathExists(Database database)
		{
			try
			{
				LogDebug($"Start DatabaseExists");

				if (!IsAuthenticated())
				{
					LogInformation($"DatabaseExists Response_Unauthorized");
					return Response_Unauthorized();
				}

				List<Collection_Json.Error> errorList = new List<Collection_Json.Error>();

				if (database == null)
				{
					errorList.Add(new Collection_Json.Error { Title = "Missing parameter 'database'", Message = "The string parameter 'database' must be set" });
					return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
				}

				if (string.IsNullOrWhiteSpace(database.Server))
				{
					errorList.Add(new Collection_Json.Error { Title = "Missing parameter 'Server'", Message = $"The database parameter 'Server' must be set" });
				}

				// At least one of BackupPath, DefaultPath or DefaultPathLog must be non-blank. For
				// example, setting only BackupPath passes, and leaving all three blank fails. Name
				// is not required here.
				if (string.IsNullOrWhiteSpace(database.BackupPath) && string.IsNullOrWhiteSpace(database.DefaultPath) && string.IsNullOrWhiteSpace(database.DefaultPathLog))
				{
					errorList.Add(new Collection_Json.Error { Title = "Missing parameter 'BackupPath', 'DefaultPath' or 'DefaultPathLog'", Message = $"The database parameter 'BackupPath', 'DefaultPath' or 'DefaultPathLog' must be set" });
				}

				if (errorList.Count > 0)
				{
					return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
				}

				if (database.Account != null && !database.Account.IsValid(out string error))
				{
					return Response_BadRequest("400", "Account is not valid", $"The Account is not valid error: '{error}'");
				}

				bool result = DatabaseHelper.PathExists(database, ref _settings);

				if (result)
				{
					LogDebug($"DatabaseExists Response_Ok_WithEtag true");
					return Response_Ok_WithEtag(CreateCollection_SingleOk(true));
				}
				else
				{
					LogDebug($"DatabaseExists Response_Ok_WithEtag false");
					return Response_Ok_WithEtag(CreateCollection_SingleOk(false));
				}
			}
			catch (Exception ex)
			{
				LogError($"DatabaseExists Response_Exception", ex);
				return Response_Exception(ex);
			}
		}

		/// <summary>
		/// Returns autocomplete entries for a path on a SQL Server host, built by GetSqlServerPaths
		/// as directory or fixed-drive listings.
		/// </summary>
		public Collection_Json.ApiCollection SqlServerPath(ServerPath serverPath)
		{
			try
			{
				LogDebug($"Start SqlServerPath");

				if (!IsAuthenticated())
				{
					LogInformation($"SqlServerPath Response_Unauthorized");
					return Response_Unauthorized();
				}

				#region Validate

				List<Collection_Json.Error> errorList = new List<Collection_Json.Error>();

				if (serverPath == null)
				{
					errorList.Add(new Collection_Json.Error { Title = "Missing parameter 'serverPath'", Message = "The string parameter 'serverPath' must be set" });
					return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
				}

				if (string.IsNullOrWhiteSpace(serverPath.Server))
				{
					errorList.Add(new Collection_Json.Error { Title = "Missing service parameter 'Server'", Message = "The string parameter 'Server' must be set" });
				}

				if (errorList.Count > 0)
				{
					return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
				}

				#endregion Validate

				// Without an Account the listing runs under the service's own identity. With one,
				// the account is validated first and the listing then runs inside an impersonation
				// scope.
				if (serverPath.Account == null)
				{
					return GetSqlServerPaths(serverPath);
				}
				else
				{
					if (!serverPath.Account.IsValid(out string error))
					{
						return Response_BadRequest("400", "Account is not valid", $"The Account is not valid error: '{error}'");
					}

					// The using block disposes the impersonation scope when GetSqlServerPaths
					// returns or throws into the outer catch.
					using (Impersonation.WithAccountv2(serverPath.Account.Name, serverPath.Account.Password))
					{
						// Logs the Windows identity actually in effect, which confirms that
						// impersonation took hold.
						LogDebug($"Run with impersonation as user: {System.Security.Principal.WindowsIdentity.GetCurrent().Name}");
						return GetSqlServerPaths(serverPath);
					}
				}
			}
			catch (Exception ex)
			{
				LogError($"SqlServerPath Response_Exception", ex);
				return Response_Exception(ex);
			}
		}

		/// <summary>
		/// Builds the suggestion list. If the root of the requested path is reachable, it lists
		/// subdirectories of the path, or of the path's parent when the path itself is missing. If
		/// the root is not reachable, it lists the server's fixed drives. It rewrites
		/// serverPath.Path along the way.
		/// </summary>
		private Collection_Json.ApiCollection GetSqlServerPaths(ServerPath serverPath)
		{
			// A null or blank path becomes empty, so IndexOf and the Path calls below always
			// receive a string.
			if (string.IsNullOrWhiteSpace(serverPath.Path))
			{
				serverPath.Path = "";
			}

			// database takes the path before the drive-separator fix below. Because strings are
			// immutable, its existence check sees the caller's original text.
			Database database = new Database
			{
				Account = serverPath.Account,
				DefaultPath = serverPath.Path,
				Server = serverPath.Server
			};

			Collection_Json.Collection result = new Collection_Json.Collection() { Items = new List<Collection_Json.Item>() };

			bool isLocalPath = ServiceHelper.IsServerLocalhost(serverPath.Server);

			if (isLocalPath || !isLocalPath)
			{
				bool validNetworkPath;

				try
				{
					// Ensure the path is correctly formatted
					int colonIndex = serverPath.Path.IndexOf(':');
					// Inserts a backslash after the first colon when the next character is not
					// one. For example, "C:Temp" becomes "C:\Temp" and "C:\Temp" stays as it is.
					// "C:" alone is also unchanged, because the length check needs a character
					// after the colon.
					if (colonIndex != -1 && serverPath.Path.Length >= colonIndex + 2 && serverPath.Path[colonIndex + 1] != '\\')
					{
						serverPath.Path = serverPath.Path.Insert(colonIndex + 1, "\\");
					}

					// GetPathRoot reduces the path to its drive root, for example "C:\" for
					// "C:\Temp\Logs".
					string defaultDrive = $"{Path.GetPathRoot(serverPath.Path)}";

					Database testDatabase = new Database
					{
						Account = serverPath.Account,
						DefaultPath = defaultDrive,
						Server = serverPath.Server
					};

					// Only the drive root is tested at this point, so a wrong drive letter leads
					// to drive suggestions instead of directory suggestions.
					validNetworkPath = DatabaseHelper.PathExists(testDatabase, ref _settings);
				}
				catch
				{
					// Any failure while formatting or testing the root is treated the same as an
					// unreachable root.
					validNetworkPath = false;
				}

				if (!validNetworkPath)
				{
					// When the root is unreachable, the caller gets the server's fixed drives as
					// suggestions.
					foreach (AutocompleteInformation driveInformation in DatabaseHelper.GetFixedDrives(database, ref _settings))
					{
						Collection_Json.Item item = new Collection_Json.Item() { Data = driveInformation };
						result.Items.Add(item);
					}
				}
				else
				{
					try
					{
						// The root exists, so the full path is tested next. A failure here again
						// counts as a missing path.
						validNetworkPath = DatabaseHelper.PathExists(database, ref _settings);
					}
					catch
					{
						validNetworkPath = false;
					}

					if (!validNetworkPath)
					{
						// A missing path such as "C:\Temp\Lo" falls back to its parent "C:\Temp",
						// so a partly typed folder name still gets sibling suggestions.
						database.DefaultPath = Directory.GetParent(serverPath.Path).FullName;
					}

					// Directories are listed for database.DefaultPath, which is either the
					// caller's original path or the parent set just above.
					foreach (AutocompleteInformation directoryInformation in DatabaseHelper.GetDirectories(database, ref _settings))
					{
						Collection_Json.Item item = new Collection_Json.Item() { Data = directoryInformation };
						result.Items.Add(item);
					}
				}
			}
			else
			{
				bool validNetworkPath;

				if (serverPath.Path.Contains(':'))
				{
					string convertedToNetworkPath = StringHelper.ConvertToNetworkPath(serverPath.Server, Path.GetPathRoot(serverPath.Path));
					serverPath.Path = convertedToNetworkPath;
				}

				try
				{
					string defaultDrive = $"{Path.GetPathRoot(serverPath.Path)}";

					Database testDatabase = new Database
					{
						Account = serverPath.Account,
						DefaultPath = defaultDrive,
						Server = serverPath.Server
					};

					validNetworkPath = DatabaseHelper.PathExists(testDatabase, ref _settings);
					if (validNetworkPath)
					{
						foreach (AutocompleteInformation directoryInformation in DatabaseHelper.GetDirectories(database, ref _settings))
						{
							Collection_Json.Item item = new Collection_Json.Item() { Data = directoryInformation };
							result.Items.Add(item);
						}
					}
				}
				catch
				{
					validNetworkPath = false;
				}

				if (!validNetworkPath)
				{
					foreach (AutocompleteInformation driveInformation in DatabaseHelper.GetFixedDrives(database, ref _settings))
					{
						Collection_Json.Item item = new Collection_Json.Item() { Data = driveInformation };
						result.Items.Add(item);
					}
				}
			}

			// Returns the collected suggestions, which may be empty, with an ETag.
			LogDebug($"SqlServerPath Response_Ok_WithEtag");
			return Response_Ok_WithEtag(result);
		}

		/// <summary>
		/// Checks the linked-server prerequisites on the given server. Success is a single true
		/// item, and a missing linked server is answered with a 404 that names it.
		/// </summary>
		public Collection_Json.ApiCollection DatabaseCheckRequirements(Database database)
		{
			try
			{
				LogDebug($"Start DatabaseCheckRequirements");

				if (!IsAuthenticated())
				{
					LogInformation($"DatabaseCheckRequirements Response_Unauthorized");
					return Response_Unauthorized();
				}

				#region Validate

				if (database == null || string.IsNullOrWhiteSpace(database.Server))
				{
					// The message names what is missing: "database" when the object is null,
					// "server" when Server is blank.
					string parameterName = database == null ? "database" : "server";
					return Response_BadRequest("400", $"Missing parameter '{parameterName}'", $"The string parameter '{parameterName}' must be set");
				}

				#endregion Validate

				bool requirementsFulfilled;
				string missingLinkedServer;
				Gallerel.Libraries.Service.Loggers.Log4NetLogger logger = new Gallerel.Libraries.Service.Loggers.Log4NetLogger(ref _settings);

				if (database.Account == null)
				{
					requirementsFulfilled = DatabaseHelper.IsRequirementsFulfilled(database, out missingLinkedServer);
				}
				else
				{
					// An invalid Account is rejected with 400 before any prerequisite check runs.
					if (!database.Account.IsValid(out string error))
					{
						return Response_BadRequest("400", "Account is not valid", $"The Account is not valid error: '{error}'");
					}

					requirementsFulfilled = DatabaseHelper.IsRequirementsFulfilled(database, out missingLinkedServer);
				}

				// missingLinkedServer is only read on the false path, where it goes into the 404
				// text.
				return requirementsFulfilled
					? Response_Ok_WithEtag(CreateCollection_SingleOk(true))
					: Response_NotFound("404", "Missing linked server", $"The prerequisites are not met, the linked server '{missingLinkedServer}' is missing");
			}
			catch (Exception ex)
			{
				LogError($"DatabaseCheckRequirements Response_Exception", ex);
				return Response_Exception(ex);
			}
		}

		/// <summary>
		/// Calls DatabaseHelper.SetLinkedServerForGallerelCore, under impersonation when an Account
		/// is given, and answers true once the helper returns.
		/// </summary>
		public Collection_Json.ApiCollection DatabaseSetLinkedServers(Database database)
		{
			try
			{
				LogDebug($"Start DatabaseSetLinkedServers");

				if (!IsAuthenticated())
				{
					LogInformation($"DatabaseSetLinkedServers Response_Unauthorized");
					return Response_Unauthorized();
				}

				#region Validate

				if (string.IsNullOrWhiteSpace(database.Server))
					return Response_BadRequest("400", "Missing parameter 'server'", "The string parameter 'server' must be set");

				#endregion Validate

				if (database.Account == null)
				{
					DatabaseHelper.SetLinkedServerForGallerelCore(database);
				}
				else
				{
					// The account is validated before impersonation is attempted, so bad
					// credentials come back as a 400 and never reach the impersonation call.
					if (!database.Account.IsValid(out string error))
					{
						return Response_BadRequest("400", "Account is not valid", $"The Account is not valid error: '{error}'");
					}

					// The helper runs inside the impersonation scope, which is disposed when the
					// call finishes or throws.
					using (Impersonation.WithAccountv2(database.Account.Name, database.Account.Password))
					{
						LogDebug($"Run with impersonation as user: {System.Security.Principal.WindowsIdentity.GetCurrent().Name}");
						DatabaseHelper.SetLinkedServerForGallerelCore(database);
					}
				}

				// True is sent only when the helper completes without throwing. Helper failures go
				// to the catch and come back as an exception response.
				return Response_Ok_WithEtag(CreateCollection_SingleOk(true));
			}
			catch (Exception ex)
			{
				LogError($"Response_Exception DatabaseSetLinkedServers", ex);
				return Response_Exception(ex);
			}
		}
	}
}
