/*
 * Runs the Non-Events monitoring agent as a hosted service. The constructor gives the base class a
 * name, the ServiceApi type and an ExtendedServiceSettings instance. Init then runs a fixed
 * start-up order: check that the settings file exists, verify the environment, read the JSON
 * model, pass it through ServiceApi, write it back, and only then build the API and start the web
 * host. Each failure is logged and rethrown.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using Gallerel.Libraries.Agents.Core;
using Gallerel.Libraries.Service;
using static Gallerel.Libraries.Service.ServiceApiBase;
using Gallerel.MonitoringAgent.NonEvents;
using Gallerel.MonitoringAgent.NonEvents.Models;
using SettingsModel = Gallerel.MonitoringAgent.NonEvents.Models.SettingsModel;

namespace Gallerel.MonitoringAgent.NonEventsHost;

public class NonEventHost : MonitorAgentHostServiceBase
{
    private IContainer components;

    /// <summary>
    /// The ExtendedServiceSettings created here is what Init later casts _settings to.
    /// </summary>
    public NonEventHost() : base("Non-Events", typeof(ServiceApi), new ExtendedServiceSettings())
    {
        InitializeComponent();
    }

    public override void Init()
    {
        try
        {
            LogInformation($"Starting up the Non-Events Monitoring Agent: '{_settings.ServiceName}'");
            VerifyIfSettingsFileExists("SettingsFile");

            // Call Base    
            VerifyEnvironment();

            // Get settings from file
            var modelSettings = ReadFromSettingsFileJson<SettingsModel>();

            // [Optional] Update Settings from Gallerel
            modelSettings = ServiceApi.RefreshToLatestVersion(modelSettings);

            // Update settings depending on selections in Admin Portal.
            var tempSettings = (ExtendedServiceSettings)_settings;
            // The cast depends on _settings holding the ExtendedServiceSettings supplied by the
            // constructor. The model returned here is what gets written back to the file.
            modelSettings = ServiceApi.UpdateServiceSettingsFromModel(ref tempSettings, modelSettings);

            // Step 3. - Update Settings.Json File
            WriteToSettingsFileJson(modelSettings);

            // Initiate API.
            var api = new ServiceApi(_version, ref _apiConnection, _currentUser, ref _settings);

            // Start the WebAPI
            StartWebServiceHost(typeof(ServiceApi), api, true);
        }
        catch (ConfigurationErrorsException confEx)
        {
            // A configuration failure gets its own message pointing at Settings.json, then is
            // rethrown like any other error.
            LogError(
                $"Failed to start the Non-Events Monitoring Agent '{_settings.ServiceName}' due to a configuration error. Check Settings.json file and ensure all required configuration values are present.",
                confEx);
            throw; // Fail fast - configuration error will not be resolved by retrying
        }
        catch (Exception ex)
        {
            LogError(
                $"Failed to start the Non-Events Monitoring Agent '{_settings.ServiceName}' due to an unexpected error. Service version: {_version}. Review diagnostics log for details.",
                ex);
            throw; // Fail fast - unexpected error may indicate code defect or corrupted state
        }
    }

    /// <summary>
    /// A static read-modify-write of the settings file that changes only Environment. It needs no
    /// host instance and does not start the service.
    /// </summary>
    public static void SetEnvironment(string environment)
    {
        var modelSettings = ReadFromSettingsFileJson<SettingsModel>();
        modelSettings.Environment = environment;
        WriteToSettingsFileJson(modelSettings);
    }

    protected override void Dispose(bool disposing)
    {
        // The components container is created by InitializeComponent, so it is disposed only on an
        // explicit dispose and when it exists.
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    #region Component Designer generated code

    private void InitializeComponent()
    {
        components = new Container();
    }

    #endregion
}
