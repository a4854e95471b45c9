/*
 * Runs a polling loop that keeps the state holder's per-account services in step with the settings
 * and refreshes their data. Each pass rereads the settings, drops accounts that are no longer
 * enabled, and creates or reuses a service for each enabled account. It rereads metadata only when
 * the account is new, its connection values changed, or the global interval has passed, and it
 * refreshes process and cluster status on every pass. An exception in any account ends the pass
 * early; it is logged, and the next pass retries after the delay.
 */
using Gallerel.Agent.Core.Services;
using Gallerel.MonitoringAgent.DellBoomi.App.Helpers;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration;
using Gallerel.MonitoringAgent.DellBoomi.App.Services;

namespace Gallerel.MonitoringAgent.DellBoomi.App.WorkerItems;

/// <summary>
/// Keeps one BoomiService per enabled account of the settings in the BoomiStateHolder and reads
/// the platform into it: executions, schedule states and molecule clusters every
/// ExecutionRecordsRateOfApiRequests minutes, the account, atoms, environments, processes and
/// certificates every GlobalRateOfApiRequests minutes. The actions read what it holds.
/// </summary>
public class TimedHostedService(
    ISettingsService<SettingsModel> settingsService,
    BoomiStateHolder boomiStateHolder,
    IHttpClientFactory httpClientFactory,
    ILogger<TimedHostedService> logger) : BackgroundService
{
    /// <summary>
    /// Keyed by account name, ignoring case: the connection values the service was last built with,
    /// and the time its metadata was last read completely.
    /// </summary>
    private readonly Dictionary<string, (string Credentials, DateTimeOffset MetadataRead)> _accounts = new(StringComparer.OrdinalIgnoreCase);

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            var settings = settingsService.CurrentValue;
            try
            {
                await ReadAccountsAsync(settings);
                // Set to false only after a pass finishes without an exception.
                boomiStateHolder.FirstRun = false;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Reading the Boomi accounts failed");
            }

            // The settings are reread on each pass, so a new interval applies from the next wait;
            // a value of zero or less waits one minute. Stopping cancels the wait by throwing, and
            // that ends the loop.
            await Task.Delay(TimeSpan.FromMinutes(settings.ExecutionRecordsRateOfApiRequests > 0 ? settings.ExecutionRecordsRateOfApiRequests : 1), stoppingToken);
        }
    }

    private async Task ReadAccountsAsync(SettingsModel settings)
    {
        var enabled = (settings.Boomies ?? []).Where(b => b.Enabled && !string.IsNullOrEmpty(b.Name)).ToList();

        // Accounts no longer in the settings, or disabled, are dropped.
        foreach (var name in boomiStateHolder.Boomies.Keys.Where(k => !enabled.Any(b => b.Name == k)).ToList())
        {
            boomiStateHolder.Boomies.Remove(name);
            _accounts.Remove(name);
        }

        foreach (var boomi in enabled)
        {
            // Combines every value that shapes the helper. A change in any of them rebuilds the
            // helper and forces a metadata read.
            var credentials = $"{boomi.AccountId}|{boomi.Username}|{boomi.PasswordToken}|{boomi.UseTokenAuthentication}|{boomi.MaxLookbackTime}";
            var helper = new BoomiApiHelper(boomi.AccountId,
                boomi.UseTokenAuthentication ? new BoomiTokenAuthentication(boomi.Username, boomi.PasswordToken) : new BoomiUserAuthentication(boomi.Username, boomi.PasswordToken),
                boomi.MaxLookbackTime, httpClientFactory);

            var readMetadata = true;
            if (!boomiStateHolder.Boomies.TryGetValue(boomi.Name, out var service))
            {
                service = new BoomiService(helper);
                boomiStateHolder.Boomies[boomi.Name] = service;
            }
            else if (_accounts.TryGetValue(boomi.Name, out var known) && known.Credentials == credentials)
            {
                // With unchanged values, metadata is reread only once GlobalRateOfApiRequests
                // minutes have passed. With 60 minutes and a pass every 5, that is about every
                // twelfth pass.
                readMetadata = DateTimeOffset.UtcNow - known.MetadataRead >= TimeSpan.FromMinutes(settings.GlobalRateOfApiRequests);
            }
            else
            {
                // Reached for a known service whose values changed, or one with no record because
                // its metadata read never completed. The new helper is swapped in, and metadata is
                // read.
                service.ReplaceApiHelper(helper);
            }

            // Errors are cleared first so that the logging below reports this pass only.
            service.ClearErrorsList();
            if (readMetadata)
            {
                await service.UpdateAccount();
                await service.UpdateAtomsAndEnvironments();
                await service.UpdateProcesses();
                await service.UpdateCertificates();
                // Recorded only after all four reads finish. If one of them throws, the pass stops
                // and the next pass reads metadata again.
                _accounts[boomi.Name] = (credentials, DateTimeOffset.UtcNow);
            }

            await service.UpdateProcessStatus();
            await service.UpdateClusterStatus();

            foreach (var error in service.Errors)
            {
                logger.LogError("Boomi account {Account}: {Title}: {Message}", boomi.Name, error.Title, error.Message);
            }

            logger.LogInformation("Boomi account {Account}: {Atoms} atoms, {Processes} processes, {Failed} failed executions, {Calls} API calls",
                boomi.Name, service.Atoms.Count, service.Processes.Count, service.FailedExecutionRecords.Count, service.GetNumberOfApiCalls());
        }
    }
}
