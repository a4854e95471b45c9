/*
 * Checks whether the settings file still holds secrets that were not protected under the current
 * encryption certificate, and rewrites the settings when asked. IsDataRotationNeededAsync reads
 * the file from disk as stored and returns true at the first non-blank secret whose text lacks the
 * current certificate's thumbprint. RotateDataAsync passes the configuration-bound SettingsRoot to
 * the save service. Each method opens its own DI scope, so scoped services such as SettingsRoot,
 * which is built from options snapshots, reflect configuration at the time of the call.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Providers;


namespace Gallerel.Libraries.SettingsProtection
{
  /// <summary>
  /// Resolves every dependency except the logger through a scope it creates per call, rather than
  /// through the constructor.
  /// </summary>
  public class SettingsDataRotationService(ILogger<SettingsDataRotationService> logger, IServiceScopeFactory serviceScopeFactory) : IDataRotationService
  {
    public async Task<bool> IsDataRotationNeededAsync(CancellationToken cancellationToken)
    {
      using (var serviceScope = serviceScopeFactory.CreateScope())
      {
        var certificateStore = serviceScope.ServiceProvider.GetRequiredService<CertificateStoreProvider>().GetEncryptionCertificateStore();
        var currentCertificate = await certificateStore.GetEncryptionCertificateAsync();

        // With no current certificate there is no thumbprint to compare against, so no rotation is
        // reported.
        if (currentCertificate is null)
          return false;

        // The thumbprint is the marker. A stored secret counts as current only if its text
        // contains this value as a substring.
        var encryptionCertificateThumbprint = currentCertificate.Thumbprint;

        var webHostEnvironment = serviceScope.ServiceProvider.GetRequiredService<IWebHostEnvironment>();
        // Reads the file on disk rather than IConfiguration, so secrets are seen in their stored
        // form. SettingFileName.Value is resolved against the content root.
        var encryptedSettingsSource = await File.ReadAllTextAsync(Path.Combine(webHostEnvironment.ContentRootPath, SettingFileName.Value));
        var settingsRoot = System.Text.Json.JsonSerializer.Deserialize<SettingsRoot>(encryptedSettingsSource);

        // Deserialize returns null when the file holds a JSON null. Malformed JSON throws instead,
        // and the exception reaches the caller.
        if (settingsRoot is null)
          return false; // No data to rotate or validate against

        // Blank keys are skipped. A null key makes the ?. chain yield null, which is not equal to
        // false, so it never triggers. Example: with thumbprint AB12, an ApiKey whose text lacks
        // AB12 returns true.
        if (!string.IsNullOrWhiteSpace(settingsRoot?.AiDiagnostics?.ApiKey) && settingsRoot?.AiDiagnostics?.ApiKey?.Contains(encryptionCertificateThumbprint) == false)
        {
          logger.LogDebug("Data rotation needed for settingsRoot?.AiDiagnostics?.ApiKey");
          return true;
        }

        // Missing sections fall back to empty collections, so their loops simply do nothing.
        foreach (var item in settingsRoot?.ConnectionStrings ?? new Dictionary<string, string>())
        {
          if (!string.IsNullOrWhiteSpace(item.Value) && !item.Value.Contains(encryptionCertificateThumbprint))
          {
            logger.LogDebug("Data rotation needed for settingsRoot?.ConnectionStrings");
            return true;
          }
        }

        // For each monitoring connection, the connection's own string is checked before its
        // statements' strings and passwords. The first mismatch anywhere ends the scan, so later
        // entries are neither inspected nor logged.
        foreach (var connection in settingsRoot?.Settings?.Monitoring?.Connections ?? new List<Gallerel.Agent.Database.Settings.Database.SqlServer.SqlServerSettings>())
        {
          if (!string.IsNullOrWhiteSpace(connection.ConnectionString))
          {
            if (connection.ConnectionString?.Contains(encryptionCertificateThumbprint) == false)
            {
              logger.LogDebug("Data rotation needed for connections.ConnectionString");
              return true;
            }
          }

          foreach (var sqlStatement in connection.SqlStatements ?? new List<Gallerel.Agent.Database.Settings.Database.SqlStatement>())
          {
            if (!string.IsNullOrWhiteSpace(sqlStatement.ConnectionString))
            {
              if (sqlStatement.ConnectionString?.Contains(encryptionCertificateThumbprint) == false)
              {
                logger.LogDebug("Data rotation needed for sqlStatements.ConnectionString");
                return true;
              }
            }

            if (!string.IsNullOrWhiteSpace(sqlStatement.Password))
            {
              if (sqlStatement.Password?.Contains(encryptionCertificateThumbprint) == false)
              {
                logger.LogDebug("Data rotation needed for sqlStatements.Password");
                return true;
              }
            }
          }
        }

        // These are the same checks as for Connections, applied to Azure SQL database entries and
        // their statements.
        foreach (var azureSqlDatabase in settingsRoot?.Settings?.Monitoring?.AzureSqlDatabases ?? new List<Gallerel.Agent.Database.Settings.Database.AzureSqlDatabase.AzureSqlDatabaseSettings>())
        {
          if (!string.IsNullOrWhiteSpace(azureSqlDatabase.ConnectionString))
          {
            if (azureSqlDatabase.ConnectionString?.Contains(encryptionCertificateThumbprint) == false)
            {
              logger.LogDebug("Data rotation needed for azureSqlDatabases.ConnectionString");
              return true;
            }
          }

          foreach (var sqlStatement in azureSqlDatabase.SqlStatements ?? new List<Gallerel.Agent.Database.Settings.Database.SqlStatement>())
          {
            if (!string.IsNullOrWhiteSpace(sqlStatement.ConnectionString))
            {
              if (sqlStatement.ConnectionString?.Contains(encryptionCertificateThumbprint) == false)
              {
                logger.LogDebug("Data rotation needed for sqlStatements.ConnectionString");
                return true;
              }
            }

            if (!string.IsNullOrWhiteSpace(sqlStatement.Password))
            {
              if (sqlStatement.Password?.Contains(encryptionCertificateThumbprint) == false)
              {
                logger.LogDebug("Data rotation needed for sqlStatements.Password");
                return true;
              }
            }
          }
        }

        // These are the same checks again, applied to PostgreSQL entries and their statements.
        foreach (var item in settingsRoot?.Settings?.Monitoring?.PostgreSqlDatabases ?? new List<Gallerel.Agent.Database.Settings.Database.PostgreSql.PostgreSqlSettings>())
        {
          if (!string.IsNullOrWhiteSpace(item.ConnectionString))
          {
            if (item.ConnectionString?.Contains(encryptionCertificateThumbprint) == false)
            {
              logger.LogDebug("Data rotation needed for postgreSqlDatabases.ConnectionString");
              return true;
            }
          }

          foreach (var sqlStatement in item.SqlStatements ?? new List<Gallerel.Agent.Database.Settings.Database.SqlStatement>())
          {
            if (!string.IsNullOrWhiteSpace(sqlStatement.ConnectionString))
            {
              if (sqlStatement.ConnectionString?.Contains(encryptionCertificateThumbprint) == false)
              {
                logger.LogDebug("Data rotation needed for sqlStatements.ConnectionString");
                return true;
              }
            }

            if (!string.IsNullOrWhiteSpace(sqlStatement.Password))
            {
              if (sqlStatement.Password?.Contains(encryptionCertificateThumbprint) == false)
              {
                logger.LogDebug("Data rotation needed for sqlStatements.Password");
                return true;
              }
            }
          }
        }
      }

      // Reached only when every non-blank secret checked above already contains the thumbprint.
      return false;
    }

    /// <summary>
    /// Rewrites the settings unconditionally. Any decision to rotate happens in the caller, using
    /// the check above.
    /// </summary>
    public async Task RotateDataAsync(CancellationToken cancellationToken)
    {
      using (var serviceScope = serviceScopeFactory.CreateScope())
      {
        var settingsFileService = serviceScope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();
        // This SettingsRoot comes from options snapshots of the loaded configuration, not from the
        // file read by the check. The save service decides how values are protected and written.
        var settingsRoot = serviceScope.ServiceProvider.GetRequiredService<SettingsRoot>();

        await settingsFileService.SaveAsync(settingsRoot);
      }
    }
  }
}
