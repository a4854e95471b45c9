/*
 * Runs a one-off test of an alarm configuration against its plugin. It loads the stored alarm by
 * the caller's AlarmId and finds the registered plugin whose GUID matches the caller's assembly,
 * throwing if either is missing. It then builds a sample alarm object for the requested status
 * from the customer name, environment name and version system parameters. DistributeAlarmHelper
 * applies inheritance rules to the caller's alarm using the default plugins keyed by GUID. The
 * stored alarm then takes either its own or the caller's stylesheet and settings, and
 * DistributeAlarmHelper.TestAlarm runs it; its AlarmDistribution is what the method returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Plugins.Core.Alarms;
using Gallerel.Libraries.Plugins.Core.Alarms.Interfaces;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using Gallerel.Service.MonitoringServiceCore.Helpers;

namespace Gallerel.Service.MonitoringServiceCore.Helpers;

public class TestAlarmPluginHelper
{
	#region Declarations

	private readonly ILogger<TestAlarmPluginHelper> _logger;
	/// <summary>
	/// Holds every plugin registered under IAlarmPluginBase; the GUID lookup takes the first match
	/// in registration order.
	/// </summary>
	private readonly IEnumerable<IAlarmPluginBase> _alarmPlugins;
	private readonly DistributeAlarmHelper _distributeAlarmHelper;
	private readonly AlarmManager _alarmManager;
	private readonly SystemParameterManager _systemParameterManager;
	private readonly StylesheetManager _stylesheetManager;
	#endregion
	
	public TestAlarmPluginHelper(
		ILogger<TestAlarmPluginHelper> logger,
		IEnumerable<IAlarmPluginBase> alarmPlugins,
		DistributeAlarmHelper distributeAlarmHelper,
		AlarmManager alarmManager,
		SystemParameterManager systemParameterManager,
		StylesheetManager stylesheetManager)
	{
		this._logger = logger;
		this._alarmPlugins = alarmPlugins;
		this._distributeAlarmHelper = distributeAlarmHelper;
		this._alarmManager = alarmManager;
		this._systemParameterManager = systemParameterManager;
		this._stylesheetManager = stylesheetManager;
	}

	public AlarmDistribution TestAlarmPlugin(Alarm alarmIn, MonitorStatusCode status,
		CancellationToken cancellationToken = default)
	{
		this._logger.LogDebug("Entered TestAlarmPlugin");

		// Get alarm from database
		var alarmToTest = this._alarmManager.GetById(alarmIn.AlarmId.Value, true);

		// If the alarm does not exist, return an error
		if (alarmToTest is null)
		{
			this._logger.LogError($"The specified AlarmId '{alarmIn.AlarmId}' does not match any existing Alarm Configuration");
			// A missing alarm ends the test with a thrown exception, not with a failed
			// AlarmDistribution.
			throw new Exception($"The provided AlarmId '{alarmIn.AlarmId}' does not match any existing Alarm Configuration");
		}

		// Get plugin by GUID
		var alarmPlugin = this._alarmPlugins.FirstOrDefault(ap => ap.PluginGUID == alarmIn.Assembly.PluginGUID);

		// If the plugin does not exist, return an error
		if (alarmPlugin is null)
		{
			this._logger.LogError($"The specified Alarm GUID '{alarmIn.Assembly?.PluginGUID}' does not match any existing Alarm Plugin");
			throw new Exception($"The provided Alarm GUID '{alarmIn.Assembly?.PluginGUID}' does not match any existing Alarm Plugin");
		}

		this._logger.LogInformation($"Alarm Plugin test AlarmId=" +
									$"{alarmToTest.AlarmId}, " +
									$"Name=" +
									$"{alarmToTest.Name}, " +
									$"Description={alarmToTest.Description}");
		
		// Get customer name, environment name and product version
		SystemParameter customerNameParameter = this._systemParameterManager.GetByKey(SystemParameterKeys.CustomerName);
		SystemParameter environmentNameParameter = this._systemParameterManager.GetByKey(SystemParameterKeys.EnvironmentName);
		SystemParameter productVersion = this._systemParameterManager.GetByKey(SystemParameterKeys.Version);

		// The Value of each parameter feeds the builder chosen below. Error, Source_Error,
		// Unreachable and Warning each have their own builder, and any other status, OK for
		// example, falls through to the OK alarm.
		this._logger.LogInformation($"Plugin test CustomerName={customerNameParameter}, EnvironmentName={environmentNameParameter}, Version={productVersion}");

		// Create a new alarm object based on the status
		AlarmObject alarm = status switch
		{
			MonitorStatusCode.Error => AlarmObjectHelper.GetErrorAlarm(environmentNameParameter.Value, customerNameParameter.Value, productVersion.Value),
			MonitorStatusCode.Source_Error => AlarmObjectHelper.GetSourceErrorAlarm(environmentNameParameter.Value, customerNameParameter.Value, productVersion.Value),
			MonitorStatusCode.Unreachable => AlarmObjectHelper.GetUnavailableAlarm(environmentNameParameter.Value, customerNameParameter.Value, productVersion.Value),
			MonitorStatusCode.Warning => AlarmObjectHelper.GetWarningAlarm(environmentNameParameter.Value, customerNameParameter.Value, productVersion.Value),
			_ => AlarmObjectHelper.GetOkAlarm(environmentNameParameter.Value, customerNameParameter.Value, productVersion.Value),
		};

		this._logger.LogDebug("Plugin test An alarm object has been initialized.");

		// Product Status is a trial or not
		var productStatus = new ProductStatus { IsTrial = false };

		// Add product status to alarm
		alarm.ProductStatus = productStatus;

		// Starts as null and is assigned on every path below.
		AlarmDistribution alarmDistribution = null;

		// If we have a plugin, run it
		if (alarmPlugin != null)
		{
			// Create a dictionary of available default alarms alarm.PluginGUID as key
			var availablePluginsAsDictionary = this._alarmManager.GetDefaultPlugins(true).ToDictionary(p => p.Assembly.PluginGUID);

			// Apply Inheritance Rules for Settings, Severity Threshold, and Stylesheet
			this._distributeAlarmHelper.SettingsInheritance(alarmIn, availablePluginsAsDictionary);

			// Check if the alarm has a stylesheet
			if (alarmIn.Stylesheet is null && alarmToTest.Stylesheet is not null || alarmIn.Settings is null && alarmToTest.Settings is not null)
			{
				// Because && binds tighter than ||, this branch runs when the caller omits a
				// stylesheet that the stored alarm has, or omits settings that the stored alarm
				// has. For example, a null caller Stylesheet against a stored stylesheet tests the
				// stored alarm with its own stylesheet and settings untouched.
				alarmDistribution = this._distributeAlarmHelper.TestAlarm(alarmPlugin, 
					alarmToTest,
					alarm, 
					this._distributeAlarmHelper.CreateLightStylesheet(alarmToTest.Stylesheet), 
					cancellationToken);
			}
			else
			{
				// Use the alarm stylesheet and settings, if it is null, then use the one from the plugin
				alarmToTest.Stylesheet = alarmIn.Stylesheet is null ? null : this._stylesheetManager.GetById(alarmIn.Stylesheet.StylesheetId.Value);
				// The stored alarm takes the caller's settings exactly as given, null included, so
				// a caller without settings leaves it with none. The change is made on the loaded
				// object only.
				alarmToTest.Settings = alarmIn.Settings ?? null;

				// The light stylesheet comes from the stylesheet just reloaded by the caller's
				// StylesheetId, so only that id is taken from the caller's stylesheet, not its
				// other fields.
				alarmDistribution = this._distributeAlarmHelper.TestAlarm(alarmPlugin, 
					alarmToTest,
					alarm, 
					this._distributeAlarmHelper.CreateLightStylesheet(alarmToTest.Stylesheet), 
					cancellationToken);
			}
		}
		else
		{
			alarmDistribution = new AlarmDistribution { Exception = new Exception("Could not find the alarm plugin") };
		}

		// A missing alarm or plugin has already thrown above, so this holds whatever TestAlarm
		// produced.
		return alarmDistribution;
	}
}
