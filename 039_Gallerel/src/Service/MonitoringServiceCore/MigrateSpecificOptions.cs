using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.SecretManagement;

using Newtonsoft.Json;

using EmailSettings = Gallerel.Plugin.Alarm.Email.Models.SettingsModel;
using EmailOptionsSettings = Gallerel.Plugin.Alarm.EmailOptions.Models.SettingsModel;
using EmailOptionsOptions = Gallerel.Plugin.Alarm.EmailOptions.Models.OptionsModel;
using EventLogBase = Gallerel.Plugin.Alarm.EventLog.Models.BaseModel;
using EventLogOptions = Gallerel.Plugin.Alarm.EventLog.Models.OptionsModel;
using EventLogSettings = Gallerel.Plugin.Alarm.EventLog.Models.SettingsModel;
using WebhookOptions = Gallerel.Plugin.Alarm.Webhook.Models.OptionsModel;
using WebhookSettings = Gallerel.Plugin.Alarm.Webhook.Models.SettingsModel;

namespace Gallerel.Service.MonitoringServiceCore
{
	/// <summary>
	/// Converts per-view alarm overrides into standalone configurations named "&lt;plugin type&gt;
	/// for &lt;view name&gt;", relinks each view to its configuration and marks the override as
	/// migrated.
	/// </summary>
	public class MigrateSpecificOptions
	{
		private readonly MonitorViewManager _monitorViewManager;
		private readonly StylesheetManager _stylesheetManager;
		private readonly ILogger<MigrateSpecificOptions> _logger;
		private readonly IServiceScopeFactory _servicesFactory;
		private readonly AlarmManager _alarmManager;
		private readonly SecretManager _secretManager;

		/// <summary>
		/// The managers are resolved once here and used by every later call.
		/// </summary>
		public MigrateSpecificOptions(ILogger<MigrateSpecificOptions> logger, IServiceScopeFactory servicesFactory)
		{
			_logger = logger;
			_servicesFactory = servicesFactory;

			using var scope = _servicesFactory.CreateScope();

			_alarmManager = scope.ServiceProvider.GetRequiredService<AlarmManager>();
			_monitorViewManager = scope.ServiceProvider.GetRequiredService<MonitorViewManager>();
			_stylesheetManager = scope.ServiceProvider.GetRequiredService<StylesheetManager>();
			_secretManager = scope.ServiceProvider.GetRequiredService<SecretManager>();
		}

		/// <summary>
		/// Returns true if the Alarm has Specific Options that are migrated and requires an update of the Alarm in the repository.
		/// </summary>
		/// <param name="monitorViewId"> Monitor View Id that the Specific Option Alarm belongs to</param>
		/// <param name="alarm"> Specific Option Alarm to be migrated</param>
		/// <param name="correlationId"> Correlation Id for the migration operation</param>
		/// <param name="forceOverride"> Force override of the existing Alarm if it already exists, default is false</param>
		/// <param name="defaultPlugin"> Optional default plugin to use for migration, if not specified it will be fetched from the Alarm Manager</param>
		/// <param name="monitorView"> Optional Monitor View to use for migration, if not specified it will be fetched from the Monitor View Manager</param>
		/// <param name="jsonConverter"> Optional JSON converter to use for migration, if not specified a new one will be created</param>
		/// <returns></returns>
		public bool MigrateOneSpecificOption(int monitorViewId, Alarm alarm, Guid correlationId, bool forceOverride = false, Alarm? defaultPlugin = null, MonitorView? monitorView = null, AuthenticationConverter? jsonConverter = null)
		{
			// Ensure data is set.
			defaultPlugin ??= _alarmManager.GetDefaultPlugins(true).FirstOrDefault(p => p.Assembly.PluginGUID == alarm.Assembly.PluginGUID);

			monitorView ??= _monitorViewManager.GetAllLightByIds([monitorViewId]).FirstOrDefault();

			jsonConverter ??= new AuthenticationConverter(_secretManager.EncryptAsync, _secretManager.DecryptAsync);

			// Stays false on the early return, for a PluginGUID with no branch below, and when
			// nothing differs from the defaults. In that last case the alarm is still marked as
			// migrated without being saved.
			var migrated = false;

			try
			{
				// Without a view, the name becomes "N/A" followed by the correlation id, so every
				// view-less alarm in one run gets the same name.
				var monitorViewName = monitorView?.Name ?? $"N/A{correlationId}";
				// A plugin type T and a view named V give "T for V". This name is the key used to
				// look for an existing configuration.
				var newName = $"{defaultPlugin.Assembly.Type} for {monitorViewName}";

				alarm.Name = newName;

				alarm.Description = $"{defaultPlugin.Assembly.Type} Alarm configuration created for Monitor View '{monitorViewName}' by the Gallerel migration tool.";

				Alarm? existingAlarm = null;

				// Check if Alarm with this name already exists, if it does, use the existing one.
				existingAlarm = _alarmManager.GetByName(newName);

				// A configuration with the generated name already exists. Unless forceOverride is
				// set, the view is relinked to it and no settings are copied. The method returns
				// false even though the view was changed.
				if (existingAlarm != null && !forceOverride)
				{
					var alarmId = alarm.AlarmId!.Value;

					// Move logically the Alarm if not already done
					if (existingAlarm.AlarmId != alarm.AlarmId)
					{
						_alarmManager.MoveAlarmInMonitorView(alarm.AlarmId!.Value, monitorViewId, existingAlarm.AlarmId!.Value, correlationId);

						alarmId = existingAlarm.AlarmId!.Value;
					}

					// Mark as migrated so hat we don't try to migrate it again.
					_alarmManager.MarkAsMigrated(alarmId, monitorViewId, correlationId);

					return false;
				}

				// defaultPlugin was matched on the same PluginGUID, so the dispatch below still
				// sees the alarm's original plugin.
				alarm.Assembly = defaultPlugin.Assembly;

				// Ensure Plugins are migrated
				if (alarm.Assembly.PluginGUID == PluginGuids.Email)
				{
					migrated = MigrateEmail(alarm, defaultPlugin, jsonConverter);
				}
				else if (alarm.Assembly.PluginGUID == PluginGuids.EmailOptions)
				{
					migrated = MigrateEmailOptions(alarm, defaultPlugin, jsonConverter);
				}
				else if (alarm.Assembly.PluginGUID == PluginGuids.EventLog)
				{
					migrated = MigrateEventLog(alarm, defaultPlugin);
				}
				else if (alarm.Assembly.PluginGUID == PluginGuids.Webhook)
				{
					migrated = MigrateWebhook(alarm, defaultPlugin, jsonConverter);
				}

				// This runs after the plugin step, so the stylesheet loaded here by id replaces
				// any stylesheet set there. A specific stylesheet id alone is enough to save the
				// alarm.
				if (alarm.SpecificStylesheetId != null)
				{
					alarm.Stylesheet = _stylesheetManager.GetById(alarm.SpecificStylesheetId.Value);

					migrated = true;
				}

				// Update Alarm if something was migrated.
				if (migrated)
				{
					// existingAlarm can only be non-null here when forceOverride is set. The
					// existing record is then overwritten under its own id and keeps its own
					// description.
					if (existingAlarm != null)
					{
						alarm.AlarmId = existingAlarm.AlarmId;
						alarm.Description = existingAlarm.Description; // Don't use the generateded MigrationDescription, just re-use Existing one.

						_alarmManager.Save(alarm, correlationId);
					}
					else
					{
						// Save a new Alarm
						var originalAlarmId = alarm.AlarmId!.Value;

						// The id is cleared before Save and the new id is taken from its result.
						// originalAlarmId keeps the override's id for the move below.
						alarm.AlarmId = null;

						var newAlarm = _alarmManager.Save(alarm, correlationId);

						// MarkAsMigrated below must receive the new configuration's id, not the
						// override's.
						alarm.AlarmId = newAlarm.AlarmId;

						// Move logically the Alarm
						_alarmManager.MoveAlarmInMonitorView(originalAlarmId, monitorViewId, newAlarm.AlarmId!.Value, correlationId);
					}

				}

				// Mark as migrated.
				_alarmManager.MarkAsMigrated(alarm.AlarmId!.Value, monitorViewId, correlationId);
			}
			catch (Exception ex)
			{
				// Errors are logged and swallowed, so the batch loops go on with the next alarm.
				migrated = false;

				_logger.LogError(ex, "An error occurred while migrating one Alarm Specific Option to a new instance. MonitorViewId: {monitorViewId}, AlarmId: {alarmId}, CorrelationId: {correlationId}", monitorViewId, alarm.AlarmId, correlationId);
			}

			return migrated;
		}

		public void MigrateMonitorView(int monitorViewId, Guid correlationId, bool forceOverride = false, bool onlyNotMigrated = true, IList<Alarm>? defaultPlugins = null)
		{
			// Only page 1 with 100 items is read, so one call handles at most 100 overrides of the
			// view.
			var alarms = _alarmManager.GetAllSpecificOptions(100, 1, monitorViewId, onlyNotMigrated);

			defaultPlugins ??= _alarmManager.GetDefaultPlugins(true);

			// The view id comes from each returned pair. No view is passed on, so each alarm looks
			// its view up again.
			foreach (var (monitorViewId2, alarm) in alarms)
			{
				var defaultPlugin = defaultPlugins.FirstOrDefault(p => p.Assembly.PluginGUID == alarm.Assembly.PluginGUID);

				// defaultPlugin is null when no default plugin shares the alarm's PluginGUID.
				MigrateOneSpecificOption(monitorViewId2, alarm, correlationId, forceOverride, defaultPlugin);
			}
		}

		/// <summary>
		/// Always runs with forceOverride false, so an existing configuration with the generated
		/// name is reused, never overwritten.
		/// </summary>
		public void MigrateAll(Guid correlationId, bool onlyNotMigrated = true)
		{
			const int pageSize = 25; // Number of items to process per batch

			// Pages are 1-based. The counter is raised before the first fetch, and the loop ends
			// at the first empty page.
			var pageNumber = 0;

			// With onlyNotMigrated, marked items leave the filter, so the same page is read again
			// until it holds nothing that was not already processed.
			var advance = true;

			var processed = new HashSet<string>();

			// Holds the current batch
			var batch = new List<(int monitorViewId, Alarm alarm)>(); 

			var defaultPlugins = _alarmManager.GetDefaultPlugins(true);

			do
			{
				if (advance)
				{
					pageNumber++;
				}

				batch = _alarmManager.GetAllSpecificOptions(pageSize, pageNumber, null, onlyNotMigrated);

				var fresh = batch.Where(kv => processed.Add($"{kv.monitorViewId}:{kv.alarm.AlarmId}")).ToList();

				advance = !onlyNotMigrated || fresh.Count == 0;

				// The views for a whole page are fetched in one call and keyed by id.
				if (batch.Count > 0)
				{
					// Preprocess MonitorViews in batch
					var monitorViews = _monitorViewManager.GetAllLightByIds(batch.Select(kv => kv.monitorViewId).ToList()).ToDictionary(mv => mv.MonitorViewId!.Value);

					foreach (var (monitorViewId, alarm) in fresh)
					{
						var defaultPlugin = defaultPlugins.FirstOrDefault(p => p.Assembly.PluginGUID == alarm.Assembly.PluginGUID);

						// A view missing from the page lookup is passed as null, so
						// MigrateOneSpecificOption looks it up again by id.
						var monitorView = monitorViews.TryGetValue(monitorViewId, out var mv) ? mv : null;

						MigrateOneSpecificOption(monitorViewId, alarm, correlationId, false, defaultPlugin, monitorView);
					}
				}
			}
			while (batch.Count > 0); // Stop when no more items are returned
		}
		/// <summary>
		/// Builds fresh webhook settings from the model defaults and copies in only what the old
		/// override changed. Returns true when anything was copied, and only then is a.Settings
		/// rewritten.
		/// </summary>
		private bool MigrateWebhook(Alarm a, Alarm defaultPlugin, AuthenticationConverter jsonConverter)
		{
			var migrate = false;

			var settingsFromDefaultPlugin = JsonConvert.DeserializeObject<WebhookSettings>(defaultPlugin.Settings, jsonConverter);

			// Construct Specific Options for this plugin.
			var specificSettings = WebhookSettings.DefaultSettingsModel();

			// If the default plugin settings can't be deserialized, nothing is copied and the
			// alarm's override flags are left untouched.
			if (settingsFromDefaultPlugin == null || specificSettings == null)
			{
				return false;
			}

			// Deserialize the pre-existing Specific Options
			if (a.SpecificOptions != null)
			{
				var preExistingSpecificSettings = JsonConvert.DeserializeObject<WebhookOptions>(a.SpecificOptions, jsonConverter);

				if (preExistingSpecificSettings != null)
				{
					// A URL or at least one header counts as a basic override.
					var migrateSpecificBasicOptions = (!string.IsNullOrWhiteSpace(preExistingSpecificSettings.URL) || (preExistingSpecificSettings.HTTPHeaders != null && preExistingSpecificSettings.HTTPHeaders.Count() > 0));

					if (migrateSpecificBasicOptions)
					{
						migrate = true;

						specificSettings.OverrideBasicOptions = true;
						specificSettings.URL = string.IsNullOrWhiteSpace(preExistingSpecificSettings.URL) ? settingsFromDefaultPlugin.URL : preExistingSpecificSettings.URL;
						// Compress follows the URL. An override with headers but no URL takes both
						// URL and Compress from the defaults and only the headers from the
						// override.
						specificSettings.Compress = string.IsNullOrWhiteSpace(preExistingSpecificSettings.URL) ? settingsFromDefaultPlugin.Compress : preExistingSpecificSettings.Compress;
						specificSettings.HTTPHeaders = (preExistingSpecificSettings.HTTPHeaders != null && preExistingSpecificSettings.HTTPHeaders.Count() > 0) ? preExistingSpecificSettings.HTTPHeaders : settingsFromDefaultPlugin.HTTPHeaders;
					}

					// A state-match trigger forces the monitoring-state override even when the old
					// override used the default send-on flags. Those default flags are then
					// copied, so the behaviour stays the same.
					var migrateSpecificSendOn = (!preExistingSpecificSettings.UseDefaultSendOn || a.AlarmTriggerType == AlarmTriggerTypes.MonitorViewState);

					if (migrateSpecificSendOn)
					{
						migrate = true;

						specificSettings.OverrideMonitoringStateOptions = true;

						if (!preExistingSpecificSettings.UseDefaultSendOn)
						{
							specificSettings.SendOnOK = preExistingSpecificSettings.SendOnOK;
							specificSettings.SendOnWarning = preExistingSpecificSettings.SendOnWarning;
							specificSettings.SendOnError = preExistingSpecificSettings.SendOnError;
							specificSettings.SendOnUnavailable = preExistingSpecificSettings.SendOnUnavailable;
							specificSettings.SendOnSourceError = preExistingSpecificSettings.SendOnSourceError;
						}
						else
						{
							specificSettings.SendOnOK = settingsFromDefaultPlugin.SendOnOK;
							specificSettings.SendOnWarning = settingsFromDefaultPlugin.SendOnWarning;
							specificSettings.SendOnError = settingsFromDefaultPlugin.SendOnError;
							specificSettings.SendOnUnavailable = settingsFromDefaultPlugin.SendOnUnavailable;
							specificSettings.SendOnSourceError = settingsFromDefaultPlugin.SendOnSourceError;
						}
					}
				}
			}

			// Recurrence is only copied when allowed. Otherwise the default model's recurrence
			// values stay.
			if (a.AllowRecurrence)
			{
				migrate = true;

				specificSettings.OverrideRecurrenceOptions = true;
				specificSettings.AllowRecurrence = a.AllowRecurrence;
				specificSettings.Recurrence = a.Recurrence;
			}

			// Copied even when nothing was migrated, so the alarm flags always match the settings
			// built here.
			a.OverrideMonitoringStateOptions = specificSettings.OverrideMonitoringStateOptions;
			a.OverrideRecurrenceOptions = specificSettings.OverrideRecurrenceOptions;

			if (migrate)
			{
				// Update Specific Settings JSON
				a.Settings = JsonConvert.SerializeObject(specificSettings);
			}

			return migrate;
		}

		/// <summary>
		/// Same shape as the webhook step, but both JSON values are read with the default
		/// serializer settings.
		/// </summary>
		private bool MigrateEventLog(Alarm a, Alarm defaultPlugin)
		{
			var migrate = false;

			// Deserialize the default plugin settings
			var settingsFromDefaultPlugin = JsonConvert.DeserializeObject<EventLogSettings>(defaultPlugin.Settings);

			// Construct Specific Options for this plugin.
			var specificSettings = EventLogSettings.DefaultSettingsModel();

			if (settingsFromDefaultPlugin == null || specificSettings == null)
			{
				return false;
			}

			// Deserialize the pre-existing Specific Options
			if (a.SpecificOptions != null)
			{
				var preExistingSpecificSettings = JsonConvert.DeserializeObject<EventLogOptions>(a.SpecificOptions);

				if (preExistingSpecificSettings != null)
				{
					// A non-blank EventId or Source counts as a basic override. Whichever one is
					// blank falls back to the default plugin's value.
					var migrateSpecificEventId = !string.IsNullOrWhiteSpace(preExistingSpecificSettings.EventId) || !string.IsNullOrWhiteSpace(preExistingSpecificSettings.Source);

					// EventId & Source overrides
					if (migrateSpecificEventId)
					{
						migrate = true;

						specificSettings.OverrideBasicOptions = true;

						((EventLogOptions)specificSettings).EventId = string.IsNullOrWhiteSpace(preExistingSpecificSettings.EventId) ? ((EventLogOptions)settingsFromDefaultPlugin).EventId : preExistingSpecificSettings.EventId;

						((EventLogOptions)specificSettings).Source = string.IsNullOrWhiteSpace(preExistingSpecificSettings.Source) ? ((EventLogOptions)settingsFromDefaultPlugin).Source : preExistingSpecificSettings.Source;

						// Restore old Specific Options WebClientURL
						specificSettings.WebClientURL = settingsFromDefaultPlugin.WebClientURL;
					}

					// Check with one on Plugins and the Specific Options with Document's Specific Stylesheet
					if (a.SpecificStylesheet != null && a.SpecificStylesheet.StylesheetId != defaultPlugin.Stylesheet.StylesheetId)
					{
						// Only a stylesheet that differs from the default plugin's counts.
						// defaultPlugin.Stylesheet must be set for this comparison.
						migrate = true;

						specificSettings.OverrideStylesheetOptions = true;

						// Use Specific as the Stylesheet in the Alarm
						a.Stylesheet = a.SpecificStylesheet;
					}

					// Triggered by split-by-resource not defaulted, event-log send flags not
					// defaulted, or a state-match trigger. Each value falls back to the default
					// plugin's when its UseDefault flag is set.
					var migrateSpecificSendOn = (!preExistingSpecificSettings.UseDefaultSplitByResource || !preExistingSpecificSettings.UseDefaultSendOnForEventLog || a.AlarmTriggerType == AlarmTriggerTypes.MonitorViewState);

					// Specific MonitorState & SendOn overrides
					if (migrateSpecificSendOn)
					{
						migrate = true;

						specificSettings.OverrideMonitoringStateOptions = true;

						((EventLogBase)specificSettings).SplitByResource = preExistingSpecificSettings.UseDefaultSplitByResource ? ((EventLogBase)settingsFromDefaultPlugin).SplitByResource : ((EventLogBase)preExistingSpecificSettings).SplitByResource;

						if (!preExistingSpecificSettings.UseDefaultSendOnForEventLog)
						{
							((EventLogOptions)specificSettings).SendOnOKForEventLog = preExistingSpecificSettings.SendOnOKForEventLog;
							((EventLogOptions)specificSettings).SendOnWarningForEventLog = preExistingSpecificSettings.SendOnWarningForEventLog;
							((EventLogOptions)specificSettings).SendOnErrorForEventLog = preExistingSpecificSettings.SendOnErrorForEventLog;
							((EventLogOptions)specificSettings).SendOnUnavailableForEventLog = preExistingSpecificSettings.SendOnUnavailableForEventLog;
							((EventLogOptions)specificSettings).SendOnSourceErrorForEventLog = preExistingSpecificSettings.SendOnSourceErrorForEventLog;
						}
						else
						{
							((EventLogOptions)specificSettings).SendOnOKForEventLog = ((EventLogOptions)settingsFromDefaultPlugin).SendOnOKForEventLog;
							((EventLogOptions)specificSettings).SendOnWarningForEventLog = ((EventLogOptions)settingsFromDefaultPlugin).SendOnWarningForEventLog;
							((EventLogOptions)specificSettings).SendOnErrorForEventLog = ((EventLogOptions)settingsFromDefaultPlugin).SendOnErrorForEventLog;
							((EventLogOptions)specificSettings).SendOnUnavailableForEventLog = ((EventLogOptions)settingsFromDefaultPlugin).SendOnUnavailableForEventLog;
							((EventLogOptions)specificSettings).SendOnSourceErrorForEventLog = ((EventLogOptions)settingsFromDefaultPlugin).SendOnSourceErrorForEventLog;
						}
					}
				}
			}

			// Specific Recurrence overrides
			if (a.AllowRecurrence)
			{
				migrate = true;

				specificSettings.OverrideRecurrenceOptions = true;
				specificSettings.AllowRecurrence = a.AllowRecurrence;
				specificSettings.Recurrence = a.Recurrence;
			}

			a.OverrideMonitoringStateOptions = specificSettings.OverrideMonitoringStateOptions;
			a.OverrideRecurrenceOptions = specificSettings.OverrideRecurrenceOptions;

			if (migrate)
			{
				// Update Specific Settings JSON
				a.Settings = JsonConvert.SerializeObject(specificSettings);
			}

			return migrate;
		}

		/// <summary>
		/// Public and static, unlike the other steps. The default settings may be null here, and
		/// subject, body, From and WebClientURL then fall back to null, false or the model default.
		/// </summary>
		public static bool MigrateEmailOptions(Alarm a, Alarm defaultPlugin, AuthenticationConverter jsonConverter)
		{
			var migrate = false;

			// Deserialize the default plugin settings
			var settingsFromDefaultPlugin = JsonConvert.DeserializeObject<EmailOptionsSettings>(defaultPlugin.Settings, jsonConverter);

			// Construct Specific Options for this plugin.
			var specificSettings = EmailOptionsSettings.DefaultSettingsModel();

			if (specificSettings == null) return false;

			// Deserialize the pre-existing Specific Options
			if (a.SpecificOptions != null)
			{
				var preExistingSpecificSettings = JsonConvert.DeserializeObject<EmailOptionsOptions>(a.SpecificOptions, jsonConverter);

				if (preExistingSpecificSettings != null)
				{
					if (preExistingSpecificSettings.OverrideDefaultSubject)
					{
						var migrateSpecificSubject = (preExistingSpecificSettings.OverrideDefaultSubject && (!string.IsNullOrWhiteSpace(preExistingSpecificSettings.Subject) || !string.IsNullOrWhiteSpace(preExistingSpecificSettings.RecurrenceSubject)));

						// Subject overrides
						if (migrateSpecificSubject)
						{
							migrate = true;

							specificSettings.OverrideBasicOptions = true;

							specificSettings.Subject = !string.IsNullOrWhiteSpace(preExistingSpecificSettings.Subject) ? preExistingSpecificSettings.Subject : settingsFromDefaultPlugin?.Subject;

							specificSettings.RecurrenceSubject = !string.IsNullOrWhiteSpace(preExistingSpecificSettings.RecurrenceSubject) ? preExistingSpecificSettings.RecurrenceSubject : settingsFromDefaultPlugin?.RecurrenceSubject;

							// Restore old Specific Options IsBodyText
							specificSettings.IsBodyText = settingsFromDefaultPlugin?.IsBodyText ?? false;

							// Restore old Specific Options WebClientURL
							specificSettings.WebClientURL = settingsFromDefaultPlugin?.WebClientURL ?? specificSettings.WebClientURL;
						}
					}

					// Check with one on Plugins and the Specific Options with Document's Specific Stylesheet
					if (a.SpecificStylesheet != null && a.SpecificStylesheet.StylesheetId != defaultPlugin.Stylesheet.StylesheetId)
					{
						migrate = true;

						specificSettings.OverrideStylesheetOptions = true;

						// Use Specific as the Stylesheet in the Alarm
						a.Stylesheet = a.SpecificStylesheet;
					}

					// Recipients need both the override flag and a non-empty list. From always
					// comes from the default plugin.
					var migrateSpecificRecipientOptions = preExistingSpecificSettings.OverrideDefaultMailTo && preExistingSpecificSettings.MailTo != null && preExistingSpecificSettings.MailTo.Count() > 0;

					// Recipient overrides
					if (migrateSpecificRecipientOptions)
					{
						specificSettings.OverrideRecipientsOptions = true;
						specificSettings.MailTo = preExistingSpecificSettings.MailTo;

						// Restore old Specific Options From
						specificSettings.From = settingsFromDefaultPlugin?.From;

						migrate = true;
					}

					var migrateSpecificSendOn = (!preExistingSpecificSettings.UseDefaultSendOn);

					// SendOn, SendOnOK, SendOnWarning, SendOnError override
					if (migrateSpecificSendOn)
					{
						migrate = true;

						specificSettings.OverrideMonitoringStateOptions = true;

						if (!preExistingSpecificSettings.UseDefaultSendOn)
						{
							specificSettings.SendOnOK = preExistingSpecificSettings.SendOnOK;
							specificSettings.SendOnWarning = preExistingSpecificSettings.SendOnWarning;
							specificSettings.SendOnError = preExistingSpecificSettings.SendOnError;
							specificSettings.SendOnUnavailable = preExistingSpecificSettings.SendOnUnavailable;
							specificSettings.SendOnSourceError = preExistingSpecificSettings.SendOnSourceError;
						}
						else
						{
							specificSettings.SendOnOK = settingsFromDefaultPlugin.SendOnOK;
							specificSettings.SendOnWarning = settingsFromDefaultPlugin.SendOnWarning;
							specificSettings.SendOnError = settingsFromDefaultPlugin.SendOnError;
							specificSettings.SendOnUnavailable = settingsFromDefaultPlugin.SendOnUnavailable;
							specificSettings.SendOnSourceError = settingsFromDefaultPlugin.SendOnSourceError;
						}
					}
				}
			}

			// AlarmTriggerType override
			if (a.AlarmTriggerType == AlarmTriggerTypes.MonitorViewState)
			{
				migrate = true;
				specificSettings.OverrideMonitoringStateOptions = true;
				specificSettings.AlarmTriggerType = a.AlarmTriggerType;
			}

			// Recurrence override
			if (a.AllowRecurrence)
			{
				migrate = true;

				specificSettings.OverrideRecurrenceOptions = true;
				specificSettings.AllowRecurrence = a.AllowRecurrence;
				specificSettings.Recurrence = a.Recurrence;
			}
			else
			{ // Ensure Recurrence is reset.
				specificSettings.Recurrence = null;
			}

			a.OverrideRecurrenceOptions = specificSettings.OverrideRecurrenceOptions;
			a.OverrideMonitoringStateOptions = specificSettings.OverrideMonitoringStateOptions;

			if (migrate)
			{
				// Update Specific Settings JSON
				a.Settings = JsonConvert.SerializeObject(specificSettings);
			}

			return migrate;
		}
		/// <summary>
		/// Reads no old override values. Only a differing stylesheet, a state-match trigger or
		/// allowed recurrence produce a change. The default settings are deserialized only for the
		/// null check below.
		/// </summary>
		private bool MigrateEmail(Alarm a, Alarm defaultPlugin, AuthenticationConverter jsonConverter)
		{
			var migrate = false;

			// Deserialize the default plugin settings
			var settingsFromDefaultPlugin = JsonConvert.DeserializeObject<EmailSettings>(defaultPlugin.Settings, jsonConverter);

			// Construct Specific Options for this plugin.
			var specificSettings = EmailSettings.DefaultSettingsModel();

			if (settingsFromDefaultPlugin == null || specificSettings == null)
			{
				return false;
			}

			// Check with one on Plugins and the Specific Options with Document's Specific Stylesheet
			if (a.SpecificStylesheet != null && a.SpecificStylesheet.StylesheetId != defaultPlugin.Stylesheet.StylesheetId)
			{
				migrate = true;

				specificSettings.OverrideStylesheetOptions = true;

				// Use Specific as the Stylesheet in the Alarm
				a.Stylesheet = a.SpecificStylesheet;
			}

			// AlarmTriggerType override
			if (a.AlarmTriggerType == AlarmTriggerTypes.MonitorViewState)
			{
				migrate = true;

				specificSettings.OverrideMonitoringStateOptions = true;
			}

			// Recurrence override
			if (a.AllowRecurrence)
			{
				migrate = true;

				specificSettings.OverrideRecurrenceOptions = true;
				specificSettings.AllowRecurrence = a.AllowRecurrence;
				specificSettings.Recurrence = a.Recurrence;
			}

			a.OverrideRecurrenceOptions = specificSettings.OverrideRecurrenceOptions;
			a.OverrideMonitoringStateOptions = specificSettings.OverrideMonitoringStateOptions;

			if (migrate)
			{
				// Update Specific Settings JSON
				a.Settings = JsonConvert.SerializeObject(specificSettings);
			}

			return migrate;
		}
	}
}
