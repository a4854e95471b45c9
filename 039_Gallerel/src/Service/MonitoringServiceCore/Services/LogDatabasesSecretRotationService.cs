using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Providers;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Service.MonitoringServiceCore.Services
{
    /// <summary>
    /// Handles secret rotation of the log database connection strings when the encryption certificate changes.
    /// </summary>
    public class LogDatabasesSecretRotationService : IDataRotationService
    {
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly ILogger<LogDatabasesSecretRotationService> _logger;

        /// <summary>
        /// LogDatabases Manager.
        /// </summary>
        private readonly LogDatabasesManager _logDatabasesManager;

        /// <summary>
        /// Initializes a new instance of the LogDatabasesSecretRotationService class.
        /// </summary>
        /// <param name="serviceScopeFactory">Factory used to create service scopes.</param>
        /// <param name="logger">Logger.</param>
        /// <param name="logDatabasesManager">Log databases manager.</param>
        public LogDatabasesSecretRotationService(
            IServiceScopeFactory serviceScopeFactory,
            ILogger<LogDatabasesSecretRotationService> logger,
            LogDatabasesManager logDatabasesManager)
        {
            _serviceScopeFactory = serviceScopeFactory;
            _logger = logger;
            _logDatabasesManager = logDatabasesManager;
        }

        /// <summary>
        /// Always reports that rotation is needed. RotateDataAsync itself skips databases that
        /// already hold the current thumbprint.
        /// </summary>
        public async Task<bool> IsDataRotationNeededAsync(CancellationToken cancellationToken)
        {
            return true;
        }

        /// <summary>
        /// Activate data rotation for all logdatabases not encrypted with the current certificate.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        public async Task RotateDataAsync(CancellationToken cancellationToken)
        {
            // A fresh scope is made per run, so the certificate store provider and SecretManager
            // are resolved here and disposed when the method returns.
            using var scope = _serviceScopeFactory.CreateScope();

            // Resolve dependencies from the new scope
            var encryptionCertificateStore = scope.ServiceProvider
                .GetRequiredService<CertificateStoreProvider>()
                .GetEncryptionCertificateStore();

            var encryptionCertificate = await encryptionCertificateStore.GetEncryptionCertificateAsync();

            // Without a certificate, nothing is changed and the run ends after a warning.
            if (encryptionCertificate == null)
            {
                _logger.LogWarning("No encryption certificate available. Data rotation cannot proceed.");
                return;
            }

            string currentCertificateThumbprint = encryptionCertificate.Thumbprint;

            var secretManager = scope.ServiceProvider.GetRequiredService<SecretManager>();

            // One correlation id is shared by every save in this run.
            SequentialGuid correlationId = SequentialGuid.NewSequentialGuid();

            List<Gallerel.Libraries.Model.Config.LogDatabase> logDatabases = _logDatabasesManager.GetAll();

            foreach (var logDatabase in logDatabases)
            {
                // Empty or whitespace strings are skipped. A string that contains the current
                // thumbprint is left as it is.
                if (!string.IsNullOrWhiteSpace(logDatabase.ConnectionString) && !logDatabase.ConnectionString.Contains(currentCertificateThumbprint))
                {
                    logDatabase.ConnectionString = await secretManager.EncryptAsync(logDatabase.ConnectionString);

                    // Each database is saved as soon as it is encrypted. If a later one throws,
                    // the earlier ones stay saved.
                    _logDatabasesManager.Save(logDatabase, correlationId);
                }
            }
        }
    }
}
