/*
 * Exposes SQL Server maintenance operations through the service API. They cover reading a server's
 * version, storing uploaded DACPAC files, creating or updating a database from those files,
 * locating SqlPackage and checking Windows credentials. Each public endpoint logs, checks
 * authentication, validates its input, and converts any exception into Response_Exception. Create
 * and update read the DACPAC from upload/<Version>/<Filename> under the entry assembly's folder,
 * the same path DatabaseUpload writes to, so the upload has to happen first with matching Version
 * and Filename. Update reads the deployed DAC version from msdb, taking the lowest across
 * availability group replicas, and deploys only when that version is below the requested one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Timers;
using Gallerel.Libraries.Common.Windows.Security;
using Gallerel.Libraries.Contracts;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Base.SQL.AvailabilityGroups;
using Gallerel.Libraries.Models.Update.Types;
using Gallerel.Libraries.Models.Update.Types.Abstract;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.Service.UpdateService.Helpers;
using Gallerel.Libraries.Utils;
using LazyCache;
using Microsoft.Data.SqlClient;
using Database = Gallerel.Libraries.Models.Update.Types.Database;

namespace Gallerel.Service.UpdateService
{
  public partial class ServiceApi : ServiceApiBase, Contracts.IUpdateServiceContract, IBaseContract
  {
    /// <summary>
    /// Returns the SQL Server version text for database.Server. It connects to master with
    /// integrated security, either as the service's own identity or, when an Account is supplied,
    /// inside an impersonation scope for that account.
    /// </summary>
    public ApiCollection DatabaseServerVersion(Database database)
    {
      try
      {
        LogDebug("Start DatabaseServerVersion");

                #region Authentication

                // Authentication is checked before any input is inspected, so an unauthenticated
                // caller gets the unauthorized response whatever the payload holds.
                if (!IsAuthenticated())
                {
                    LogInformation("DatabaseServerVersion Response_Unauthorized");
                    return Response_Unauthorized();
                }
                #endregion

                var errors = new List<Error>();

        // A null database and a blank Server both end up in the 400 below, so the code after that
        // check can dereference database and database.Server.
        if (database == null || string.IsNullOrWhiteSpace(database.Server))
        {
          errors.Add(new Error
          {
            Title = "Missing parameter 'server'",
            Message = "The string parameter 'server' must be set"
          });
        }

        if (errors.Count > 0)
        {
          return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
        }

        string serverVersion;

        // With no Account, Trusted_Connection authenticates as the Windows identity the service
        // process runs under.
        if (database.Account == null)
        {
          // Server is inserted verbatim, so a named instance such as "HOST\INST" produces
          // "Server=HOST\INST;Database=master;Trusted_Connection=True;".
          var connectionString =
            string.Format("Server={0};Database=master;Trusted_Connection=True;",
              database.Server);
          serverVersion = IMDatabase.GetSqlServerVersion(connectionString);
        }
        else
        {
          string message = null;

          // IsValid reports its reason through message, and that text is echoed in the 400
          // response.
          if (!database.Account.IsValid(out message))
          {
            return Response_BadRequest("400", "Account is not valid",
              $@"The Account is not valid error: '{message}'");
          }

          // The connection string is built and the query run inside the using block, so integrated
          // security is evaluated while the Interactive impersonation for the account is in place.
          using (Impersonation.WithAccountv2(database.Account.Name, database.Account.Password, Impersonation.LogonTypes.Interactive))
          {
            LogDebug("Run with impersonation as user: " + WindowsIdentity.GetCurrent()?.Name);

            var connectionString =
              string.Format("Server={0};Database=master;Trusted_Connection=True;",
                database.Server);

            serverVersion = IMDatabase.GetSqlServerVersion(connectionString);
          }
        }

        // A null or whitespace version result becomes 404 rather than an exception.
        if (!string.IsNullOrWhiteSpace(serverVersion)) return Response_Ok_WithEtag(CreateCollection_SingleOk(serverVersion));

        return Response_NotFound("404", "Could not get the server version of the SQL server",
          $@"Could not get the server version of the SQL server instance: '{database.Server}'");
      }
      catch (Exception exc)
      {
        // Any failure is logged and returned through Response_Exception, including impersonation
        // failures and connection errors.
        LogError("Response_Exception DatabaseServerVersion", exc);
        return Response_Exception(exc);
      }
    }

    /// <summary>
    /// Upload DacPac File
    /// </summary>
    /// <param name="dacPacFile"></param>
    /// <returns></returns>
    public ApiCollection DatabaseUpload(Gallerel.Libraries.Models.Update.Upload.DacPacFile dacPacFile)
    {
      // Stores a base64-encoded DACPAC at <entry assembly folder>/upload/<Version>/<Filename>,
      // which is the location InstallDatabase and UpdateDatabase later read.
      try
      {
        LogDebug($"Start upload of DACPAC file: {dacPacFile?.Filename}");

                #region Authentication

                if (!IsAuthenticated())
                {
                    LogInformation("DatabaseUpload Response_Unauthorized");
                    return Response_Unauthorized();
                }
                #endregion

                var errors = new List<Error>();

        // A null payload returns at once, because every check below dereferences dacPacFile.
        if (dacPacFile == null)
        {
          errors.Add(new Error
          {
            Title = "Missing parameter 'dacPacFile'",
            Message = "The string parameter 'dacPacFile' must be set"
          });

          return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
        }

        // Version is needed both as a non-null value and as non-blank text, since its string form
        // names the subfolder.
        if (dacPacFile.Version == null ||
            string.IsNullOrWhiteSpace(dacPacFile.Version.ToString()))
        {
          errors.Add(new Error
          {
            Title = "Missing dacPacFile parameter 'Version'",
            Message = "The string parameter 'Version' must be set"
          });
        }

        if (string.IsNullOrWhiteSpace(dacPacFile.Filename))
        {
          errors.Add(
            new Error
            {
              Title = "Missing dacPacFile parameter 'Filename'",
              Message = "The string parameter 'Filename' must be set"
            });
        }

        if (string.IsNullOrWhiteSpace(dacPacFile.File))
        {
          errors.Add(
            new Error
            {
              Title = "Missing dacPacFile parameter 'File'",
              Message = "The string parameter 'File' must be set"
            });
        }

        if (errors.Count > 0)
        {
          return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
        }

        // Get installation folder, from where the service is running!
        var path = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location);

        var destinationFile = Path.Combine(path, @"upload", dacPacFile.Version.ToString(), dacPacFile.Filename);

        // The containment check runs before any directory is created. A Filename such as
        // "..\x.dacpac" or an absolute path resolves outside the version folder and is rejected
        // with 400 without touching the disk.
        if (!IsInUploadFolder(Path.Combine(path, @"upload", dacPacFile.Version.ToString()), destinationFile))
        {
          return Response_BadRequest("400", "Invalid parameter", "The dacPacFile parameter 'Filename' must be a file name");
        }

        // Both the upload root and the version subfolder have to exist before WriteAllBytes, which
        // does not create directories.
        if (!Directory.Exists(Path.Combine(path, @"upload")))
        {
          Directory.CreateDirectory(Path.Combine(path, @"upload"));
        }

        if (!Directory.Exists(Path.Combine(path, @"upload", dacPacFile.Version.ToString())))
        {
          Directory.CreateDirectory(Path.Combine(path, @"upload", dacPacFile.Version.ToString()));
        }

        // WriteAllBytes replaces any existing file of the same name. Malformed base64 makes
        // Convert.FromBase64String throw, and the outer catch turns that into Response_Exception.
        File.WriteAllBytes(destinationFile, Convert.FromBase64String(dacPacFile.File));

        LogDebug($"The Database file is uploaded to: '{destinationFile}'");

        return Response_Ok_WithEtag(CreateCollection_SingleOk(true));
      }
      catch (Exception exc)
      {
        LogError("DatabaseUpload Response_Exception", exc);
        return Response_Exception(exc);
      }
    }


    /// <summary>
    /// Create Database
    /// </summary>
    /// <param name="database">DTO Database as json.</param>
    /// <returns>HTTP 200 With ETag on Success, HTTP Status code depending on failure.</returns>
    public ApiCollection DatabaseCreate(Database database)
    {
      // Creates a new database. It validates the input, refuses if the database already exists,
      // checks the linked server prerequisite, and then calls InstallDatabase with databaseExist
      // false.
      try
      {
        LogDebug("Start DatabaseCreate");

                #region Authentication

                if (!IsAuthenticated())
                {
                    LogInformation("DatabaseTestConnection Response_Unauthorized");
                    return Response_Unauthorized();
                }
                #endregion

                var errors = new List<Error>();

        // A null database returns immediately, because the field checks below dereference it.
        if (database == null)
        {
          errors.Add(
            new Error
            {
              Title = "Missing parameter 'database'",
              Message = "The string parameter 'database' must be set"
            });
          return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
        }

        if (database.Version == null)
        {
          errors.Add(
            new Error
            {
              Title = "Missing database parameter 'Version'",
              Message = "The string parameter 'Version' must be set"
            });
        }

        if (string.IsNullOrWhiteSpace(database.Server))
        {
          errors.Add(
            new Error
            {
              Title = "Missing database parameter 'Server'",
              Message = "The string parameter 'Server' must be set"
            });
        }

        if (string.IsNullOrWhiteSpace(database.Name))
        {
          errors.Add(
            new Error
            {
              Title = "Missing database parameter 'Name'",
              Message = "The string parameter 'Name' must be set"
            });
        }

        if (errors.Count > 0)
        {
          return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
        }

        // _settings is passed by ref, so the helper can replace the shared settings field that
        // GetVersionOfDeployedDacPac later reads. An existing database returns 500 and points the
        // caller to PUT.
        if (DatabaseHelper.Exists(database, ref _settings))
        {
          return Response_InternalServerError("500", "Error",
            @"Cannot create new database. Database already exists. Use HTTP PUT to update an existing database");
        }

        ApiCollection installationResult;

        // The logger is built from the same settings and handed to InstallDatabase, which uses it
        // to log the impersonated identity during cleanup.
        var l4Nl = new Log4NetLogger(ref _settings);

        LogDebug("CheckForLinkedServer");

        // missingLinkedServer names the absent linked server, and it is reported in the 404
        // message.
        if (!DatabaseHelper.IsRequirementsFulfilled(database, out var missingLinkedServer))
        {
          return Response_NotFound("404", "Missing linked server",
            $@"The prerequisites are not met, the linked server '{missingLinkedServer}' is missing");
        }

        // Both branches call InstallDatabase the same way. The Account branch only adds the
        // account validation, which returns 400 when it fails.
        if (database.Account == null)
        {
          installationResult = InstallDatabase(database, l4Nl, false);
        }
        else
        {
          string message = null;

          if (!database.Account.IsValid(out message))
          {
            return Response_BadRequest("400", "Account is not valid",
              $@"The Account is not valid error: '{message}'");
          }

          installationResult = InstallDatabase(database, l4Nl, false);
        }

        return installationResult;
      }
      catch (Exception exc)
      {
        LogError("Response_Exception", exc);
        return Response_Exception(exc);
      }
    }

    /// <summary>
    /// Update database
    /// </summary>
    /// <param name="database">DTO Database as json.</param>
    /// <returns>HTTP 200 With ETag on Success, HTTP Status code depending on failure.</returns>
    public ApiCollection DatabaseUpdate(Database database)
    {
      // Updates an existing database. It requires the database to exist and the active log
      // databases to be reachable, then calls UpdateDatabase with databaseExists true.
      try
      {
        LogDebug("Start DatabaseUpdate");

                #region Authentication

                if (!IsAuthenticated())
                {
                    LogInformation("DatabaseTestConnection Response_Unauthorized");
                    return Response_Unauthorized();
                }
                #endregion

                var errors = new List<Error>();

        if (database == null)
        {
          errors.Add(
            new Error
            {
              Title = "Missing parameter 'database'",
              Message = "The string parameter 'database' must be set"
            });
          return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
        }

        // Update checks both a null Version and a blank string form of it before the version is
        // used as a folder name and compared.
        if (database.Version == null ||
            string.IsNullOrWhiteSpace(database.Version.ToString()))
        {
          errors.Add(
            new Error
            {
              Title = "Missing database parameter 'Version'",
              Message = "The string parameter 'Version' must be set"
            });
        }

        if (string.IsNullOrWhiteSpace(database.Server))
        {
          errors.Add(
            new Error
            {
              Title = "Missing database parameter 'Server'",
              Message = "The string parameter 'Server' must be set"
            });
        }

        if (string.IsNullOrWhiteSpace(database.Name))
        {
          errors.Add(
            new Error
            {
              Title = "Missing database parameter 'Name'",
              Message = "The string parameter 'Name' must be set"
            });
        }

        if (errors.Count > 0)
        {
          return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
        }

        // This is the mirror of the create precondition: a missing database returns 500 and points
        // the caller to POST.
        if (!DatabaseHelper.Exists(database, ref _settings))
        {
          return Response_InternalServerError("500", "Database is missing",
            @"Cannot update the database. Database does not exist. Use HTTP POST to create the database");
        }

        var l4nl = new Log4NetLogger(ref _settings);

        if (!DatabaseHelper.IsRequirementsFulfilled(database, out var missingLinkedServer))
        {
          return Response_NotFound("404", "Missing linked server",
            $@"The prerequisites are not met, the linked server '{missingLinkedServer}' is missing");
        }

        // missingLogDatabase supplies the Database and Server values shown in the 404 message when
        // a log database cannot be reached.
        if (!DatabaseHelper.IsActiveLogDatabasesAvailable(database, out var missingLogDatabase))
        {
          return Response_NotFound("404", "The active Log Database is not available",
            $@"The active Log Database '{missingLogDatabase.Database}' must be available to perform an update of the Configuration Database. Tested availability for database '{missingLogDatabase.Database}' on server '{missingLogDatabase.Server}'");
        }

        ApiCollection installationResult;

        if (database.Account == null)
        {
          // As in create, the Account branch below differs only in first checking that the account
          // is valid.
          installationResult = UpdateDatabase(database, l4nl, true);
        }
        else
        {
          string message = null;

          if (!database.Account.IsValid(out message))
          {
            return Response_BadRequest("400", "Account is not valid",
              $@"The Account is not valid error: '{message}'");
          }

          installationResult = UpdateDatabase(database, l4nl, true);
        }

        return installationResult;
      }
      catch (Exception exc)
      {
        LogError("Response_Exception", exc);
        return Response_Exception(exc);
      }
    }


    /// <summary>
    /// Deploys the uploaded DACPAC for a new database. If the deployment fails, it tries to drop
    /// the database so that a partly created one is not left behind.
    /// </summary>
    private ApiCollection InstallDatabase(Database database, Log4NetLogger l4nl, bool databaseExist)
    {
      // Get installation folder, from where the service is running!
      var path = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location);

      // Path.GetDirectoryName yields null when the entry assembly is unavailable or its location
      // has no directory part, and that case is answered with 400 here.
      if (string.IsNullOrEmpty(path))
      {
        return Response_BadRequest("400", "Failed to create/install database", "Path is null");
      }

      // This follows the same upload/<Version>/<Filename> layout as DatabaseUpload. Filename comes
      // from the Database DTO and has not been validated earlier, so an empty value resolves to
      // the folder itself and fails the containment check.
      var dacFilePath = Path.Combine(path, @"upload", database.Version.ToString(), database.Filename);

      if (!IsInUploadFolder(Path.Combine(path, @"upload", database.Version.ToString()), dacFilePath))
      {
        return Response_BadRequest("400", "Failed to create/install database", "The database parameter 'Filename' must be a file name");
      }

      LogDebug($"Start DeployDatabase");

      // The availability group, which may be null, is passed through to DeployDatabase together
      // with the file path.
      var availabilityGroup = DatabaseHelper.GetAlwaysOnAvailabilityGroup(database);

      // result holds the deployment output text. It is logged on both outcomes and becomes the 500
      // message on failure.
      if (DatabaseHelper.DeployDatabase(availabilityGroup, database, dacFilePath, databaseExist,
        out var result))
      {
        LogInformation("Created database\r\n" + result);

        // CleanupUploadFolder is called with the deployed file path only after a successful
        // deployment.
        CleanupUploadFolder(dacFilePath);

        return Response_Ok_WithEtag(CreateCollection_SingleOk(true));
      }

      //  Failed to deploy database change
      LogError("Failed to create database\r\n" + result);

      // Remove the database
      try
      {
        // The rollback drop runs as the service identity with no Account, and under Interactive
        // impersonation when an Account is given.
        if (database.Account == null)
        {
          IMDatabase.Delete(database.Name, database.Server, true);
        }
        else
        {
          using (Impersonation.WithAccountv2(database.Account.Name, database.Account.Password, Impersonation.LogonTypes.Interactive))
          {
            l4nl.LogDebug("Run with impersonation as user: " + WindowsIdentity.GetCurrent()?.Name);

            IMDatabase.Delete(database.Name, database.Server, true);
          }
        }
      }
      catch (Exception exc)
      {
        // A failed drop is only logged, and the caller still receives the 500 carrying the
        // deployment output.
        LogError("Could not remove created database", exc);
      }

      return Response_InternalServerError("500", "Failed to create/install database", result);
    }

    /// <summary>
    /// Deploys the DACPAC only when the version already deployed is lower than database.Version,
    /// and returns 200 without deploying otherwise.
    /// </summary>
    private ApiCollection UpdateDatabase(Database database, Log4NetLogger l4nl, bool databaseExists)
    {
      // Get installation folder, from where the service is running!
      var path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

      var dacFilePath = Path.Combine(path, @"upload", database.Version.ToString(), database.Filename);

      // The same containment check as in upload and install keeps Filename inside the version
      // folder.
      if (!IsInUploadFolder(Path.Combine(path, @"upload", database.Version.ToString()), dacFilePath))
      {
        return Response_BadRequest("400", "Failed to update the database", "The database parameter 'Filename' must be a file name");
      }

      // When an availability group is found, every replica is queried and the lowest deployed
      // version decides. Otherwise the version is read from the single server.
      var availabilityGroup = DatabaseHelper.GetAlwaysOnAvailabilityGroup(database);

      string result;

      // Get Version of config database from Database
      Version configDatabaseVersion = new Version(0, 0, 0, 0);

      if (availabilityGroup != null)
      {
        if (database.Account == null)
        {
          configDatabaseVersion = ProcessReplicas(database, availabilityGroup.Replicas, configDatabaseVersion);
        }
        else
        {
          // Reading replica versions uses the NewCredentials logon type, whereas
          // DatabaseServerVersion and the install rollback use Interactive.
          using (Impersonation.WithAccountv2(database.Account.Name, database.Account.Password, Impersonation.LogonTypes.NewCredentials))
          {
            LogDebug("Run with impersonation as user: " + WindowsIdentity.GetCurrent()?.Name);

            configDatabaseVersion = ProcessReplicas(database, availabilityGroup.Replicas, configDatabaseVersion);
          }
        }

      }
      else
      {
        if (database.Account == null)
        {
          configDatabaseVersion = GetVersionOfDeployedDacPac(database);
        }
        else
        {
          // When both UseAzureSqlManagedInstance and SqlAuthentication are set, the version is
          // read without impersonation even though an Account is present.
          if (database.UseAzureSqlManagedInstance && (database.SqlAuthentication != null))
          {
            configDatabaseVersion = GetVersionOfDeployedDacPac(database);
          }
          else
          {
            using (Impersonation.WithAccountv2(database.Account.Name, database.Account.Password, Impersonation.LogonTypes.NewCredentials))
            {
              LogDebug("Run with impersonation as user: " + WindowsIdentity.GetCurrent()?.Name);

              configDatabaseVersion = GetVersionOfDeployedDacPac(database);
            }

          }
        }
      }

      LogDebug($"Version of deployed Configuration Database : {configDatabaseVersion}");
      LogDebug($"Version of uploaded Configuration Database : {database.Version}");

      // Check if we should upgrade
      if (configDatabaseVersion < database.Version)
      {
        LogDebug("Start to update the Configuration Database");

        // Upgrade the database schema
        if (DatabaseHelper.DeployDatabase(availabilityGroup, database, dacFilePath, databaseExists, out result))
        {
          LogDebug("Updated database\r\n" + result);

          CleanupUploadFolder(dacFilePath);

          return Response_Ok_WithEtag(CreateCollection_SingleOk(true));
        }
      }
      else
      {
        // When no deployment is needed, the method returns 200 without calling
        // CleanupUploadFolder.
        LogDebug("No need to update the Configuration Database");

        return Response_Ok_WithEtag(CreateCollection_SingleOk(true));
      }

      //  Failed to deploy database change
      LogError("Failed to update the database\r\n" + result);

      // Reached only when DeployDatabase returned false. result then carries its output.
      return Response_InternalServerError("500", "Failed to update the database", result);
    }

    /// <summary>
    /// Reads the type_version that msdb.dbo.sysdac_instances records for database.Name. If several
    /// rows match, the last one read wins, and no row leaves 0.0.0.0.
    /// </summary>
    private Version GetVersionOfDeployedDacPac(Database database, Replica replica = null)
    {
      var sqlCommand = "SELECT [type_version] FROM [msdb].[dbo].[sysdac_instances] WHERE [database_name]=@databaseName";

      Version version = new Version(0, 0, 0, 0);

      // Get version from database.

      try
      {
        // A connection string from the service settings takes precedence over the one built from
        // the request. When a replica is given, its server replaces the data source so each
        // replica is queried on its own server.
        var connectionString =
            string.IsNullOrWhiteSpace(_settings.ConnectionString) ? database.GetConnectionString(false) : _settings.ConnectionString;

        // For example, a settings connection string that points at a listener, combined with a
        // replica whose ServerName is "NODE2", becomes the same string with Data Source=NODE2. A
        // blank replica ServerName keeps the original data source.
        if (replica != null && !string.IsNullOrWhiteSpace(connectionString) && !string.IsNullOrWhiteSpace(replica.ServerName))
        {
          connectionString = new SqlConnectionStringBuilder(connectionString) { DataSource = replica.ServerName }.ConnectionString;
        }

        // This exception is caught by the catch below and wrapped like any other failure.
        if (string.IsNullOrWhiteSpace(connectionString))
        {
          throw new ArgumentNullException(nameof(connectionString));
        }

        using (var cnn = new SqlConnection(connectionString))
        {
          cnn.Open();
          using (var command = new SqlCommand(sqlCommand, cnn))
          {
            // A null Name is sent as DBNull, so the equality filter matches no row and the method
            // returns 0.0.0.0.
            command.Parameters.AddWithValue("@databaseName", (object)database.Name ?? DBNull.Value);

            using (var reader = command.ExecuteReader())
            {
              // Version.Parse throws on text that is not a version, and that error is wrapped with
              // the context message below.
              while (reader.Read())
                version = Version.Parse(reader.GetString(0));
            }
          }
        }
      }
      catch (Exception exc)
      {
        // The wrapped exception names the database, server and replica, and keeps the original as
        // InnerException. UpdateDatabase does not catch it, so it reaches DatabaseUpdate's catch
        // and becomes Response_Exception.
        string serverName = replica != null ? replica.ServerName : "N/A";

        throw new Exception(
          $@"Get DACPAC version of database '{database.Name}' on server '{database.Server}'. Replica: '{serverName}'. Ensure the user has the db_datareader permission assigned on the MSDB database",
          exc);
      }

      return version;
    }

    /// <summary>
    /// Both paths are normalised to full paths, and the base gets exactly one trailing separator.
    /// Without that separator, "upload\1.0x\a.dacpac" would match the prefix "upload\1.0". The
    /// comparison ignores case, as Windows paths do.
    /// </summary>
    private static bool IsInUploadFolder(string uploadFolder, string filePath)
    {
      var baseFolder = Path.GetFullPath(uploadFolder)
        .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

      return Path.GetFullPath(filePath).StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns the lowest deployed version across all replicas. For example, versions 2.1, 2.0 and
    /// 2.1 yield 2.0. An empty list returns the configDatabaseVersion passed in, and one failing
    /// replica throws and stops the loop.
    /// </summary>
    private Version ProcessReplicas(Database database, List<Replica> replicas, Version configDatabaseVersion)
    {
      bool isFirst = false;
      Version lowestVersion = new Version(0, 0, 0, 0);

      foreach (var replica in replicas)
      {
        configDatabaseVersion = GetVersionOfDeployedDacPac(database, replica);

        // isFirst becomes true after the first replica, whose version seeds lowestVersion. Each
        // later replica can only lower it.
        if (isFirst)
        {
          if (lowestVersion > configDatabaseVersion)
          {
            lowestVersion = configDatabaseVersion;
          }
        }
        else
        {
          lowestVersion = configDatabaseVersion;
          isFirst = true;
        }
      }

      return isFirst ? lowestVersion : configDatabaseVersion;
    }

    /// <summary>
    /// Find SQLPackage in system
    /// </summary>
    /// <param name="server">Name of SQL Server</param>
    /// <returns></returns>
    public ApiCollection FindSqlPackage(string server)
    {
      // Looks for SqlPackage on the host part of server. A local host is mapped to "localhost"
      // before the lookup, and the path is returned when one is found, 404 otherwise.
      try
      {
        LogDebug("Start FindSqlPackage");

                #region Authentication

                if (!IsAuthenticated())
                {
                    LogInformation("FindSqlPackage Response_Unauthorized");
                    return Response_Unauthorized();
                }

                #endregion

                if (string.IsNullOrWhiteSpace(server)) return Response_BadRequest("400", "Missing parameter 'server'", "The string parameter 'server' must be set");

        // Only the text before the first backslash is kept, so "HOST\INST" becomes "HOST". server
        // is non-blank at this point, so Split yields at least one element and First does not
        // throw.
        var sqlServer = server.Split('\\').ToList().First();

        var isServerLocalhost = ServiceHelper.IsServerLocalhost(sqlServer);

        if (isServerLocalhost)
        {
          sqlServer = "localhost";
        }

        // The lookup result is treated as not found when it is null or whitespace.
        var path = IMDatabase.FindSqlPackage(sqlServer, 200);

        if (!string.IsNullOrWhiteSpace(path))
        {
          LogDebug("SQL Package path: " + path);
          return Response_Ok_WithEtag(CreateCollection_SingleOk(path));
        }

        LogDebug($@"The file SqlPackage.exe was not found on the server '{sqlServer}', server '{server}' , IsServerLocalhost: {isServerLocalhost}");

        return Response_NotFound("404", @"Missing SQL package",
          $@"The file SqlPackage.exe was not found on the parsed server '{sqlServer}', server '{server}' , IsServerLocalhost: {isServerLocalhost}");

      }
      catch (Exception exc)
      {
        LogError("FindSqlPackage Response_Exception", exc);
        return Response_Exception(exc);
      }
    }

    /// <summary>
    /// Test credentials
    /// </summary>
    /// <param name="account"></param>
    /// <returns></returns>
    public ApiCollection TestAccount(Gallerel.Libraries.Models.Update.Account account)
    {
      // Checks that account.Name and account.Password can log on with the Interactive logon type,
      // without running any further work as that account.
      try
      {
        LogDebug("Start TestAccount");

                #region Authentication

                if (!IsAuthenticated())
                {
                    LogInformation("TestAccount Response_Unauthorized");
                    return Response_Unauthorized();
                }

                #endregion

                var errors = new List<Error>();

        // A null account returns immediately, because the field checks below dereference it.
        if (account == null)
        {
          errors.Add(new Error
          {
            Title = "Missing parameter 'account'",
            Message = "The string parameter 'account' must be set"
          });

          return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
        }

        if (string.IsNullOrWhiteSpace(account.Name))
        {
          errors.Add(new Error
          {
            Title = "Missing account parameter 'Name'",
            Message = "The string parameter 'Name' must be set"
          });
        }

        if (string.IsNullOrWhiteSpace(account.Password))
        {
          errors.Add(new Error
          {
            Title = "Missing account parameter 'Password'",
            Message = "The string parameter 'Password' must be set"
          });
        }

        if (errors.Count > 0)
        {
          return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
        }

        var result = Impersonation.TestAccount(account.Name, account.Password, Impersonation.LogonTypes.Interactive);

        // A result of 0 means success. Any other value is treated as a Win32 error code.
        if (result == 0)
        {
          LogDebug("TestAccount Response_Ok_WithEtag true");

          return Response_Ok_WithEtag(CreateCollection_SingleOk(true));
        }

        // Win32Exception turns that code into the system's error text. The numeric code itself is
        // placed in the first field of the 500 response.
        var win32Exc = new System.ComponentModel.Win32Exception(result);

        return Response_InternalServerError($"{result}", "Failed to login with account", win32Exc.Message);
      }
      catch (Exception exc)
      {
        LogError("TestAccount Response_Exception", exc);
        return Response_Exception(exc);
      }
    }
  }
}
