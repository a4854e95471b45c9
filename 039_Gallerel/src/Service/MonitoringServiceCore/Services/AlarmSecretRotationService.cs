/*
 * Re-encrypts the authentication secrets in stored alarm settings so they use the current
 * encryption certificate. RotateDataAsync resolves the certificate store and secret manager from a
 * fresh DI scope, and stops with a warning when there is no certificate. It then builds two JSON
 * settings: one whose converter passes strings through unchanged, and one wired to the secret
 * manager. RotateSettings pages through the non-deleted alarms and reads only the Authentication
 * of Email, EmailOptions and Webhook alarms. Alarms that need it are round-tripped through the
 * encrypting settings and saved under one shared correlation id.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Providers;

using SettingsModelEmail = Gallerel.Plugin.Alarm.Email.Models.SettingsModel;
using SettingsModelEmailOptions = Gallerel.Plugin.Alarm.EmailOptions.Models.SettingsModel;
using SettingsModelWebhook = Gallerel.Plugin.Alarm.Webhook.Models.SettingsModel;

using Gallerel.Libraries.Model.Config.SystemParameters;

namespace Gallerel.Service.MonitoringServiceCore.Services;

public class AlarmSecretRotationService : IDataRotationService
{
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly ILogger<AlarmSecretRotationService> _logger;
    private readonly AlarmManager _alarmManager;

    public AlarmSecretRotationService(IServiceScopeFactory serviceScopeFactory, ILogger<AlarmSecretRotationService> logger, AlarmManager alarmManager)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _logger = logger;
        _alarmManager = alarmManager;
    }

    public async Task<bool> IsDataRotationNeededAsync(CancellationToken cancellationToken)
    {
        // Always reports rotation as needed; the thumbprint and IsEncryptionNeeded checks in
        // RotateSettings decide what actually changes.
        return true; // Always check...
    }
        
    public async Task RotateDataAsync(CancellationToken cancellationToken)
    {
        // The scope owns the secret manager behind the encrypting converter, and RotateSettings is
        // awaited inside it, so those delegates stay usable until every alarm is processed.
        using var scope = _serviceScopeFactory.CreateScope();

        var certificateStore = scope.ServiceProvider.GetRequiredService<CertificateStoreProvider>().GetEncryptionCertificateStore();
            
        var encryptionCertificate = await certificateStore.GetEncryptionCertificateAsync();

        // Without a certificate there is no thumbprint to rotate to, so no alarm is touched.
        if (encryptionCertificate is null)
        {
            _logger.LogWarning("No encryption certificate available. Data rotation cannot proceed.");

            return;
        }

        var thumbprint = encryptionCertificate.Thumbprint;

        var secretManager = scope.ServiceProvider.GetRequiredService<SecretManager>();

        var correlationId = SequentialGuid.NewSequentialGuid();
            
        // Settings
        var jsonSettings = new JsonSerializerSettings
        {
            Converters = [new AuthenticationConverter(async (s) => s, async (s) => s)] // No decryption...            
        };
        
        // Built with the secret manager's EncryptAsync and DecryptAsync, unlike jsonSettings,
        // whose identity lambdas leave secret strings exactly as stored; only this one rewrites
        // settings.
        var jsonSettingsEncryption = new JsonSerializerSettings
        {
            Converters = [new AuthenticationConverter(secretManager.EncryptAsync, secretManager.DecryptAsync)] // Have to be explicit here in order to apply encryption...            
        };

        await RotateSettings(thumbprint, correlationId, jsonSettings, jsonSettingsEncryption);
    }
    
    // This wrapper is needed because the Authentication within Settings is an abstract base class...
    // and Newtonsoft.Json doesn't natively know which concrete type to deserialize into.    
    private class AuthWrapper
    {
        public Authentication Authentication { get; set; }
    }
    
    /// <summary>
    /// With count 60 and PAGESIZE 25, offsets 0, 25 and 50 fetch pages 1, 2 and 3, and the loop
    /// ends at offset 75; the count is taken once, before paging starts.
    /// </summary>
    private async Task RotateSettings(string thumbprint, SequentialGuid correlationId, JsonSerializerSettings jsonSettings, JsonSerializerSettings jsonSettingsEncryption)
    {
        // 1. Count all Alarms to process
        int count = _alarmManager.CountAll(false, "", false);

        // 2. Define paging variables
        int PAGESIZE = 25;
        int PAGE = 0;
        int offset = 0;

        // 3. Loop through all Alarms, applying rotation as needed
        while (offset < count)
        {
            // Page numbers start at 1, so the increment comes before the first fetch.
            PAGE = PAGE + 1;

            // 3.2) Get batch of Alarms
            var alarms = _alarmManager.GetAll(
                includeDeleted: false,
                numberOfItems: PAGESIZE,
                page: PAGE,
                orderBy: "",
                onlyDefaults: false);

            // 3.3) Process each Alarm
            foreach (var alarm in alarms)
            {
                // 3.3.1) Skip if already using the new thumbprint
                if (alarm.Settings.Contains(thumbprint))
                {
                    // This is a plain text check: JSON that already contains the thumbprint
                    // anywhere is treated as rotated and is never deserialized.
                    continue;
                }

                // Stays null for any other plugin, which leaves that alarm unchanged.
                Authentication auth = null;

                // 3.3.2) Deserialize with Authentication only, for plugins that support rotation
                if (alarm.Assembly.PluginGUID == PluginGuids.Email || 
                    alarm.Assembly.PluginGUID == PluginGuids.EmailOptions ||
                    alarm.Assembly.PluginGUID == PluginGuids.Webhook)
                {
                    // The wrapper reads only Authentication, using the pass-through converter so
                    // nothing is decrypted for the check; JSON null yields null through ?. instead
                    // of throwing.
                    auth = JsonConvert.DeserializeObject<AuthWrapper>(alarm.Settings, jsonSettings)?.Authentication;
                }

                if (auth is not null)
                {
                    // 3.3.3) Check if encryption is needed based on the provided thumbprint
                    var isEncryptionNeeded = await AuthenticationConverter.IsEncryptionNeeded(thumbprint, auth);

                    // 3.3.4) Encrypt if needed
                    if (isEncryptionNeeded)
                    {
                        // Reserialize the settings with the new encryption
                        if (alarm.Assembly.PluginGUID == PluginGuids.Email)
                        {

                            // The full plugin model is used so Settings is rewritten as a whole
                            // document, with Authentication passing through the secret manager's
                            // converter on read and write.
                            SettingsModelEmail modelWithAuth = JsonConvert.DeserializeObject<SettingsModelEmail>(alarm.Settings, jsonSettingsEncryption);

                            alarm.Settings = JsonConvert.SerializeObject(modelWithAuth, jsonSettingsEncryption);

                        }
                        else if(alarm.Assembly.PluginGUID == PluginGuids.EmailOptions)
                        {
                            var modelWithAuth = JsonConvert.DeserializeObject<SettingsModelEmailOptions>(alarm.Settings, jsonSettingsEncryption);

                            alarm.Settings = JsonConvert.SerializeObject(modelWithAuth, jsonSettingsEncryption);
                        }
                        else if (alarm.Assembly.PluginGUID == PluginGuids.Webhook)
                        {
                            var modelWithAuth = JsonConvert.DeserializeObject<SettingsModelWebhook>(alarm.Settings, jsonSettingsEncryption);

                            alarm.Settings = JsonConvert.SerializeObject(modelWithAuth, jsonSettingsEncryption);
                        }

                        // Saved only when re-encryption happened.
                        _alarmManager.Save(alarm, correlationId);
                    }
                }
            }

            // 3.4) Update offset for next batch
            offset += PAGESIZE;
        }
    }
}
