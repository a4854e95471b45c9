/*
 * Runs an on-demand test of one alarm configuration. It loads the stored alarm by the incoming
 * AlarmId and finds the registered plugin whose PluginGUID matches. It then builds a sample alarm
 * object for the chosen status and hands both to DistributeAlarmHelper.TestAlarm. Settings
 * inheritance from the default alarm of the same plugin is applied to the incoming alarm before
 * the code decides whether to test with the stored or the incoming stylesheet and settings. On the
 * incoming-values path the stored alarm object is changed in place. A missing alarm or plugin
 * surfaces as an exception, not as an AlarmDistribution.
 */
using Microsoft.AspNetCore.Authentication;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Plugins.Core.Alarms;
using Gallerel.Libraries.Plugins.Core.Alarms.Interfaces;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;

namespace Gallerel.Service.MonitoringServiceCore.Helpers
{
    /// <summary>
    /// Service for testing alarm plugins to ensure they are properly configured.
    /// </summary>
    public class TestAlarmPluginHelper
    {
        /// <summary>
        /// All collaborators come from dependency injection; RegisterHelpers registers this class
        /// as scoped, so one instance serves one scope.
        /// </summary>
        private readonly ILogger<TestAlarmPluginHelper> _logger;
        /// <summary>
        /// Holds every registered IAlarmPluginBase in registration order; the event log plugin is
        /// in it only on Windows.
        /// </summary>
        private readonly IEnumerable<IAlarmPluginBase> _alarmPlugins;
        private readonly DistributeAlarmHelper _distributeAlarmHelper;
        private readonly AlarmManager _alarmManager;
        private readonly SystemParameterManager _systemParameterManager;
        private readonly StylesheetManager _stylesheetManager;

        public TestAlarmPluginHelper(ILogger<TestAlarmPluginHelper> logger, IEnumerable<IAlarmPluginBase> alarmPlugins, DistributeAlarmHelper distributeAlarmHelper, AlarmManager alarmManager, SystemParameterManager systemParameterManager, StylesheetManager stylesheetManager)
        {
            _logger = logger;
            _alarmPlugins = alarmPlugins;
            _distributeAlarmHelper = distributeAlarmHelper;
            _alarmManager = alarmManager;
            _systemParameterManager = systemParameterManager;
            _stylesheetManager = stylesheetManager;
        }

        /// <summary>
        /// Returns the plugin's test result. Throws InvalidOperationException when alarmIn.AlarmId
        /// is null, because Nullable.Value is read. Throws Exception when no stored alarm has that
        /// id or no plugin matches the GUID.
        /// </summary>
        public AlarmDistribution TestAlarmPlugin(Alarm alarmIn, MonitorStatusCode status, CancellationToken cancellationToken = default)
        {
            _logger.LogDebug("Entered TestAlarmPlugin");

            var storedAlarm = _alarmManager.GetById(alarmIn.AlarmId!.Value, true);
            if (storedAlarm is null)
            {
                _logger.LogError($"The specified AlarmId '{alarmIn.AlarmId!.Value}' does not match any existing Alarm Configuration");
                throw new Exception($"The provided AlarmId '{alarmIn.AlarmId!.Value}' does not match any existing Alarm Configuration");
            }

            // FirstOrDefault returns the first matching plugin in registration order if several
            // share a GUID.
            var alarmPlugin = _alarmPlugins.FirstOrDefault(ap => ap.PluginGUID == alarmIn.Assembly.PluginGUID);
            if (alarmPlugin is null)
            {
                _logger.LogError($"The specified Alarm GUID '{alarmIn.Assembly?.PluginGUID}' does not match any existing Alarm Plugin");
                throw new Exception($"The provided Alarm GUID '{alarmIn.Assembly?.PluginGUID}' does not match any existing Alarm Plugin");
            }

            _logger.LogInformation($"Alarm Plugin test AlarmId={storedAlarm.AlarmId!.Value}, Name={storedAlarm.Name}, Description={storedAlarm.Description}");

            // If GetByKey returns null for either key, the .Value access in the switch below
            // throws NullReferenceException; the log line only prints the objects.
            var customerNameSysParameter = _systemParameterManager.GetByKey(SystemParameterKeys.CustomerName);
            var environmentNameSysParameter = _systemParameterManager.GetByKey(SystemParameterKeys.EnvironmentName);
            var gallerelVersion = ProductVersionHelper.Current;

            _logger.LogInformation($"Plugin test CustomerName={customerNameSysParameter}, EnvironmentName={environmentNameSysParameter}, Version={gallerelVersion}");

            // Error, SourceError, Unavailable and Warning each get their own sample alarm; every
            // other status, OK included, falls through to the OK sample.
            var alarmObject = status switch
            {
                MonitorStatusCode.ERROR => AlarmObjectHelper.GetErrorAlarm(environmentNameSysParameter.Value, customerNameSysParameter.Value, gallerelVersion),
                MonitorStatusCode.CONNECTION_ERROR => AlarmObjectHelper.GetSourceErrorAlarm(environmentNameSysParameter.Value, customerNameSysParameter.Value, gallerelVersion),
                MonitorStatusCode.UNAVAILABLE => AlarmObjectHelper.GetUnavailableAlarm(environmentNameSysParameter.Value, customerNameSysParameter.Value, gallerelVersion),
                MonitorStatusCode.WARNING => AlarmObjectHelper.GetWarningAlarm(environmentNameSysParameter.Value, customerNameSysParameter.Value, gallerelVersion),
                _ => AlarmObjectHelper.GetOkAlarm(environmentNameSysParameter.Value, customerNameSysParameter.Value, gallerelVersion)
            };

            _logger.LogDebug("Plugin test An alarm object has been initialized.");

            // The sample alarm is always marked as not being a trial.
            var productStatus = new ProductStatus()
            {
                IsTrial = false
            };

            alarmObject.ProductStatus = productStatus;

            AlarmDistribution? alarmDistribution = null;

            if (alarmPlugin is not null)
            {
                // ---------------------------------------------------------------
                // Inherit from PARENT (Stylesheet + Settings).
                // ---------------------------------------------------------------
                var defaultAlarms = _alarmManager
                    .GetDefaultPlugins(true)
                    .ToDictionary(p => p.Assembly.PluginGUID);

                // Runs before the branch below, so that check sees alarmIn as inheritance left it;
                // nothing is applied when the stored alarm is itself the default.
                ApplySettingsInheritance(alarmIn, storedAlarm, defaultAlarms);

                // Use incoming Stylesheet if provided (UI typing), else use stored Stylesheet
                if ((alarmIn.Stylesheet is null && storedAlarm.Stylesheet is not null) ||
                    (alarmIn.Settings is null && storedAlarm.Settings is not null))
                {
                    // Stored path, taken when the incoming alarm lacks a stylesheet or settings
                    // that the stored alarm has. Example: incoming Stylesheet null, stored
                    // Stylesheet set → the stored alarm is tested unchanged, and any incoming
                    // settings are ignored.
                    alarmDistribution = _distributeAlarmHelper.TestAlarm(alarmPlugin, storedAlarm, alarmObject, _distributeAlarmHelper.CreateLightStylesheet(storedAlarm.Stylesheet), cancellationToken);
                }
                else
                {
                    // The stylesheet is reloaded by the incoming StylesheetId rather than used as
                    // sent, and a null incoming stylesheet clears the stored one. Example:
                    // incoming id 7 with settings S → the stored alarm is tested with stylesheet 7
                    // and settings S.
                    storedAlarm.Stylesheet = alarmIn.Stylesheet is null ? null : _stylesheetManager.GetById(alarmIn.Stylesheet.StylesheetId!.Value);

                    // Use incoming Settings if provided (UI typing), else use stored Settings
                    storedAlarm.Settings = alarmIn.Settings ?? null;
                    // CreateLightStylesheet gets the stylesheet just assigned, which can be null
                    // on this path.
                    alarmDistribution = _distributeAlarmHelper.TestAlarm(alarmPlugin, storedAlarm, alarmObject, _distributeAlarmHelper.CreateLightStylesheet(storedAlarm.Stylesheet), cancellationToken);
                }
            }
            else
            {
                alarmDistribution = new AlarmDistribution
                {
                    Exception = new Exception($"Could not find the alarm plugin")
                };
            }

            return alarmDistribution;
        }

        #region Settings Inheritance

        /// <summary>
        /// Applies settings inheritance from the default (parent) alarm.
        /// For non-default alarms, empty settings inherit from the parent.
        /// </summary>
        /// <param name="alarmIn">The incoming alarm to modify.</param>
        /// <param name="storedAlarm">The stored alarm to check.</param>
        public static void ApplySettingsInheritance(Alarm alarmIn, Alarm storedAlarm, Dictionary<Guid, Alarm> defaultAlarms)
        {
            // Default alarms are the parents, so they never inherit and alarmIn is left as it came
            // in.
            if (storedAlarm.IsDefault)
            {
                return;
            }

            DistributeAlarmHelper.SettingsInheritance(alarmIn, defaultAlarms);
        }

        #endregion
    }
}
