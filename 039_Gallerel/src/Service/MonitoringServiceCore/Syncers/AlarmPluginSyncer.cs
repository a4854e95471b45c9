/*
 * Keeps the configuration database in step with the alarm plugins loaded into the process, then
 * reports database entries whose plugin was not loaded. RegisterAlarmPlugins reads the default
 * plugin rows once and inserts rows for plugins whose PluginGUID is absent. For known plugins it
 * copies the name and stylesheet flag, and on a version change also the schema and migrated
 * settings. Stylesheets go through CreateOrUpdateOrGetStylesheetByUniqueName, which finds or
 * creates a catalog entry by name, while StylesheetActionOnVersionBump and IsPluginOwnStylesheet
 * decide whether a stored template is replaced after an upgrade. Each loaded plugin finally
 * receives its database AlarmId, and the email plugin row is deleted or restored according to the
 * authentication type.
 */
using Gallerel.Libraries.Authorization.Authentication;
using Gallerel.Libraries.Authorization.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Plugins.Core.Alarms;
using Gallerel.Libraries.Plugins.Core.Alarms.Interfaces;
using Gallerel.Libraries.Utils.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Service.MonitoringServiceCore.Syncers
{
	public class AlarmPluginSyncer
	{
		private readonly AlarmManager _alarmManager;
		private readonly AuditManager _auditManager;
		private readonly StylesheetManager _stylesheetManager;
		private readonly IEnumerable<IAlarmPluginBase> _alarmPlugins;

		/// <summary>
		/// Fixed at construction: true only when the authentication type is ExternalIdPKCE. It
		/// decides whether the email plugin row is deleted or restored at the end of each
		/// registration pass.
		/// </summary>
		private bool isOauth;

		public AlarmPluginSyncer(AlarmManager alarmManager, AuditManager auditManager, StylesheetManager stylesheetManager, IEnumerable<IAlarmPluginBase> alarmPlugins, AuthenticationTypeHelper authTypeHelper)
		{
			_alarmManager = alarmManager;
			_auditManager = auditManager;
			_stylesheetManager = stylesheetManager;
			_alarmPlugins = alarmPlugins;
			isOauth = (authTypeHelper.GetAuthenticationType() == GallerelAuthenticationType.OAuth);
		}

		/// <summary>
		/// Only the correlation id is taken from the helper, so every insert, save and audit entry
		/// in the pass shares it.
		/// </summary>
		public void Run(LogAuditHelper logAuditHelper)
		{
			// Register plugins
			RegisterAlarmPlugins(logAuditHelper.CorrelationId);
		}

		public void RegisterAlarmPlugins(Guid correlationId)
		{
			if (_alarmPlugins == null)
			{
				throw new ArgumentNullException("alarmPlugin");
			}

			var anyUpdate = false;

			// Read once and used by both loops below; rows inserted in this pass are not in it
			// until the reload after the loops.
			var dbItems = _alarmManager.GetDefaultPlugins(true);
			if (_alarmPlugins != null && _alarmPlugins.Count() > 0)
			{
				// Register new plugins
				var pluginsToAddToDatabase = _alarmPlugins.Where(t => !dbItems.Any(d => d.Assembly.PluginGUID == t.PluginGUID));
				if (pluginsToAddToDatabase.Count() > 0)
				{
					System.Diagnostics.Trace.WriteLine($"Found {pluginsToAddToDatabase.Count()} plugin(s) that are not in the database!");

					foreach (var plugin in pluginsToAddToDatabase)
					{
						System.Diagnostics.Trace.WriteLine($"Adding plugin to database. Name: {plugin.Name}, Description: {plugin.Description}, PluginId: {plugin.PluginGUID}");

						var alarm = new Alarm();
						alarm.Assembly.PluginGUID = plugin.PluginGUID;
						alarm.IsDefault = true;
						alarm.Name = plugin.Name;
						alarm.Description = plugin.Description;
						alarm.Settings = plugin.Settings;
						alarm.SettingsSchema = plugin.SettingsSchema;
						alarm.Assembly.Version = plugin.Version;
						alarm.UsingStylesheet = plugin.UsingStylesheet;

						if (plugin.UsingStylesheet && plugin.Stylesheet is not null)
						{
							alarm.Stylesheet = CreateOrUpdateOrGetStylesheetByUniqueName(plugin, correlationId);
						}

						var type = plugin.GetType();

						var PluginBaseClass = typeof(AlarmPluginSpecificOptions);

						// Exact BaseType comparison: only a direct subclass of
						// AlarmPluginSpecificOptions or AlarmPluginSpecificOptionsDistribution has
						// its specific options copied. This happens only at insertion; later
						// passes never refresh them.
						if (type.BaseType == PluginBaseClass)
						{
							alarm.SpecificOptions = (plugin as IAlarmPluginSpecificOptions).SpecificOptions;
							alarm.SpecificOptionsSchema = (plugin as IAlarmPluginSpecificOptions).SpecificOptionsSchema;
						}

						var DistributionPluginBaseClass = typeof(AlarmPluginSpecificOptionsDistribution);
						if (type.BaseType == DistributionPluginBaseClass)
						{
							alarm.SpecificOptions = (plugin as IAlarmPluginSpecificOptionsDistribution).SpecificOptions;
							alarm.SpecificOptionsSchema = (plugin as IAlarmPluginSpecificOptionsDistribution).SpecificOptionsSchema;
						}

						_alarmManager.Insert(alarm, correlationId);

						anyUpdate = true;
					}
				}

				// Read already loaded plugins.
				var pluginsLoadedFromDatabase = _alarmPlugins.Where(t => dbItems.Any(d => d.Assembly.PluginGUID == t.PluginGUID));
				if (pluginsLoadedFromDatabase.Count() > 0)
				{
					foreach (var ap in pluginsLoadedFromDatabase)
					{
						// First cannot fail here because the plugin was selected by the same GUID
						// match.
						var dbItem = dbItems.Where(d => d.Assembly.PluginGUID == ap.PluginGUID).First();

						var save = false;

						if (string.Compare(dbItem.Name, ap.Name) != 0)
						{
							dbItem.Name = ap.Name;
							save = true;
						}

						if (dbItem.UsingStylesheet != ap.UsingStylesheet)
						{
							dbItem.UsingStylesheet = ap.UsingStylesheet;
							save = true;
						}

						var versionChanged = false;

						// Schema and settings are refreshed only when the version string differs.
						// The version change has already set save, so the inner comparisons need
						// no flag of their own. UpdateSettings receives the stored settings so the
						// plugin can carry existing values over to its new format.
						if (string.Compare(dbItem.Assembly.Version, ap.Version) != 0)
						{
							dbItem.Assembly.Version = ap.Version;
							save = true;

							versionChanged = true;

							if (string.Compare(dbItem.SettingsSchema, ap.SettingsSchema) != 0)
							{
								dbItem.SettingsSchema = ap.SettingsSchema;
							}

							var updatedSettings = ap.UpdateSettings(dbItem.Settings);
							if (string.Compare(dbItem.Settings, updatedSettings) != 0)
							{
								dbItem.Settings = updatedSettings;
							}
						}

						if (ap.UsingStylesheet)
						{
							if (dbItem.Stylesheet == null)
							{
								if (ap.Stylesheet is not null)
								{
									dbItem.Stylesheet = CreateOrUpdateOrGetStylesheetByUniqueName(ap, correlationId);

									save = true;
								}
							}
							else if (ap.Stylesheet is not null && versionChanged)
							{
								// Runs only after an upgrade when a template is already linked.
								// Own-named or deleted templates are fetched again through the
								// catalog lookup, and any other template is kept. Example: plugin
								// "Pager" with stored "Pager Alarm Plugin (1)" gives RefreshOwn.
								var stylesheetAction = StylesheetActionOnVersionBump(dbItem.Stylesheet, ap.Name);

								var newStylesheet =
									stylesheetAction is VersionBumpStylesheetAction.RefreshOwn or VersionBumpStylesheetAction.UseBuiltIn
										? CreateOrUpdateOrGetStylesheetByUniqueName(ap, correlationId)
										: dbItem.Stylesheet;

								// Compare by StylesheetId only and assign when it differs.
								if (dbItem.Stylesheet.StylesheetId != newStylesheet.StylesheetId)
								{
									dbItem.Stylesheet = newStylesheet;
									save = true;
								}
							}
						}
						else
						{
							// A plugin that no longer uses a stylesheet has its stored link
							// cleared.
							if (dbItem.Stylesheet != null)
							{
								dbItem.Stylesheet = null;

								save = true;
							}
						}

						if (ap.UsingStylesheet && ap.Stylesheet is not null)
						{
							// Called on every pass for each plugin that ships a stylesheet,
							// whether or not its row changed.
							MarkPluginStylesheetShipped(ap, correlationId);
						}

						// Both manager calls run only when at least one field differed, so an
						// unchanged plugin causes no database write.
						if (save)
						{
							_alarmManager.Save(dbItem, correlationId);

							_alarmManager.UpdatePlugin(dbItem, correlationId);

							anyUpdate = true;
						}
					}
				}

				if (anyUpdate)
				{
					// Reloaded so rows inserted above carry their generated AlarmId for the
					// assignment below.
					dbItems = _alarmManager.GetDefaultPlugins(true);
				}

				// Every loaded plugin is expected to have a row by now, matched or inserted above
				// by GUID.
				foreach (var plugin in _alarmPlugins)
				{
					plugin.AlarmPluginId = dbItems.FirstOrDefault(d => d.Assembly.PluginGUID == plugin.PluginGUID).AlarmId.Value;
				}

				// Only this plugin GUID is handled here. With ExternalIdPKCE authentication an
				// active email row is deleted; otherwise a deleted one is restored. Both checks
				// test isOauth in opposite ways, so at most one of them acts in a pass.
				var possibleDBAlarm = dbItems.FirstOrDefault(p => p.Assembly.PluginGUID == PluginGuids.Email);
				if (possibleDBAlarm is not null)
				{
					if (possibleDBAlarm.IsDeleted && !isOauth) // MWA supported email localy, will delete it for OAuth (=true).
					{
						if (possibleDBAlarm.AlarmId.HasValue)
						{
							_alarmManager.Restore(possibleDBAlarm.AlarmId.Value, correlationId);
						}
					}

					if (!possibleDBAlarm.IsDeleted && isOauth) // MWA supported email localy, will delete it for OAuth (=true).
					{
						_alarmManager.Delete(possibleDBAlarm, correlationId);
					}
				}
			}

			// Verify that the existing DB plugins also have a loaded plugin
			// Inform error log if missing plugin
			var dbPluginsMissingDLLs = dbItems.Except(dbItems.Join(_alarmPlugins, d => d.Assembly.PluginGUID, p => p.PluginGUID, (d, p) => d)).ToList();
			if (dbPluginsMissingDLLs is not null && dbPluginsMissingDLLs.Count > 0)
			{
				foreach (var p in dbPluginsMissingDLLs)
				{
					var errorText = $"Missing plugin. There is an alarm plugin registered in the database but the custom plugin for it was not loaded from the plugins folder set by a system parameter, either it is not accessible or it does not exist. Alarms will not be executed. Name='{p.Name}', Description='{p.Description}', PluginGuid='{p.Assembly.PluginGUID}', AlarmId='{p.AlarmId}'.";

					// Written once per missing plugin on every pass; the row itself is left
					// untouched.
					_auditManager.Save(errorText, LogAuditLevel.Error);
				}
			}
		}

		/// <summary>
		/// Result of StylesheetActionOnVersionBump; only RefreshOwn and UseBuiltIn lead to a
		/// catalog lookup in RegisterAlarmPlugins.
		/// </summary>
		public enum VersionBumpStylesheetAction
		{
			Keep,        // The stored template is neither the plugin's own nor deleted; reuse it.
			RefreshOwn,  // The stored template is the plugin's own template; refresh it from the new plugin build.
			UseBuiltIn,  // The stored template was soft-deleted; use the plugin's built-in template instead.
		}

		/// <summary>
		/// Decides what to do with the stored stylesheet when the plugin version changes. Looks only at the stored template name, its deleted flag and the plugin name.
		/// </summary>
		public static VersionBumpStylesheetAction StylesheetActionOnVersionBump(Stylesheet stored, string pluginName)
		{
			ArgumentNullException.ThrowIfNull(stored);

			// The name check comes first, so a deleted template that carries the plugin's own name
			// still yields RefreshOwn, not UseBuiltIn.
			if (IsPluginOwnStylesheet(stored.Name, pluginName))
			{
				return VersionBumpStylesheetAction.RefreshOwn;
			}

			if (stored.IsDeleted)
			{
				return VersionBumpStylesheetAction.UseBuiltIn;
			}

			return VersionBumpStylesheetAction.Keep;
		}

		/// <summary>
		/// True when <paramref name="stylesheetName"/> matches one of the plugin-template names: "{pluginName} Alarm Plugin" exactly, or "{pluginName} Alarm Plugin ({N})" where N is a positive integer. Comparison is case-insensitive.
		/// </summary>
		public static bool IsPluginOwnStylesheet(string stylesheetName, string pluginName)
		{
			if (string.IsNullOrEmpty(stylesheetName) || string.IsNullOrEmpty(pluginName))
			{
				return false;
			}

			var basePrefix = pluginName + " Alarm Plugin";

			if (string.Equals(stylesheetName, basePrefix, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			var numberedPrefix = basePrefix + " (";

			// The prefix check ignores case; EndsWith with a char compares the closing parenthesis
			// ordinally.
			if (!stylesheetName.StartsWith(numberedPrefix, StringComparison.OrdinalIgnoreCase) ||
				!stylesheetName.EndsWith(')'))
			{
				return false;
			}

			// Takes the text between the opening parenthesis and the final one. Example: plugin
			// "Pager" and name "Pager Alarm Plugin (2)" give a prefix length of 20 and inner "2",
			// so the result is true.
			var inner = stylesheetName.Substring(numberedPrefix.Length, stylesheetName.Length - numberedPrefix.Length - 1);

			// NumberStyles.None allows digits only. "(0)" fails the number > 0 test, and "(-1)",
			// "( 3)" and "(2a)" fail to parse.
			return int.TryParse(inner, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var number) && number > 0;
		}

		private void MarkPluginStylesheetShipped(IAlarmPluginBase ap, Guid correlationId)
		{
			// Marks the plugin's catalog entry, named exactly "{ap.Name} Alarm Plugin", as shipped unless it is already a system stylesheet.

			var existing = _stylesheetManager.GetByName(ap.Name + " Alarm Plugin");

			// System stylesheets and entries without an id are left alone.
			if (existing is not null && !existing.IsSystem)
			{
				if (existing.StylesheetId.HasValue)
				{
					_stylesheetManager.MarkShipped(existing.StylesheetId.Value, correlationId);
				}
			}
		}

		/// <summary>
		/// Creates the plugin's stylesheet in the Stylesheet Catalog (if missing), or updates it when it is deleted, not a system stylesheet, or its content has drifted from what the plugin contains.
		///
		/// Candidate names are "{PluginName} Alarm Plugin", then "{PluginName} Alarm Plugin (N)" with an increasing counter. A name held by a stylesheet of another template type is skipped.
		/// </summary>
		public Stylesheet CreateOrUpdateOrGetStylesheetByUniqueName(IAlarmPluginBase ap, Guid correlationId)
		{
			Stylesheet existing = null;

			// attempt 0 tries the base name, and each later attempt appends the counter, for
			// example "Pager Alarm Plugin (1)", then "(2)".
			var attempt = 0;
			do
			{
				string candidateName;
				if (attempt == 0)
				{
					candidateName = ap.Name + " Alarm Plugin";
				}
				else
				{
					candidateName = $"{ap.Name} Alarm Plugin ({attempt})";
				}

				existing = _stylesheetManager.GetByName(candidateName);
				// The first free name is used, so a new entry gets the lowest candidate name not
				// held by another stylesheet.
				if (existing is null)
				{
					var newStylesheet = new Stylesheet
					{
						Name = candidateName,
						Description = ap.Stylesheet.Description,
						IsDeleted = false,
					};

					// Liquid is preferred when the plugin supplies it; otherwise the XSLT text is
					// stored and rendered as HTML.
					if (ap.Stylesheet.Liquid is not null)
					{
						newStylesheet.Template = ap.Stylesheet.Liquid;
						newStylesheet.TemplateType = StylesheetTemplateType.Liquid;
					}
					else
					{
						newStylesheet.Template = ap.Stylesheet.XSLT;
						newStylesheet.TemplateType = StylesheetTemplateType.XSLT;
						newStylesheet.RenderAsHTML = true;
					}

					// What SaveShipped returns is what the caller links to the alarm row.
					return _stylesheetManager.SaveShipped(newStylesheet, correlationId);
				}

				if (existing.TemplateType == StylesheetTemplateType.XSLT)
				{
					// Rewritten when the entry is deleted, is not a system stylesheet, is not set
					// to render as HTML, or has a description or template that differs from the
					// plugin's. Otherwise the existing entry is returned without a write.
					if (existing.IsDeleted || existing.IsSystem == false || existing.RenderAsHTML == false || Libraries.Common.Generic.Strings.Compare(existing.Description, ap.Stylesheet.Description, true) == false || Libraries.Common.Generic.Strings.Compare(existing.Template, ap.Stylesheet.XSLT, false) == false)
					{
						existing.Description = ap.Stylesheet.Description;
						existing.Template = ap.Stylesheet.XSLT;
						existing.RenderAsHTML = true;
						existing.IsDeleted = false;

						existing = _stylesheetManager.SaveShipped(existing, correlationId);
					}

					return existing;
				}
				else if (existing.TemplateType == StylesheetTemplateType.Liquid)
				{
					// Same rule as the XSLT branch but without the HTML flag, compared against the
					// plugin's Liquid text.
					if (existing.IsDeleted || existing.IsSystem == false || Libraries.Common.Generic.Strings.Compare(existing.Description, ap.Stylesheet.Description, true) == false || Libraries.Common.Generic.Strings.Compare(existing.Template, ap.Stylesheet.Liquid, false) == false)
					{
						existing.Description = ap.Stylesheet.Description;
						existing.Template = ap.Stylesheet.Liquid;
						existing.IsDeleted = false;

						existing = _stylesheetManager.SaveShipped(existing, correlationId);
					}

					return existing;
				}
				// Name taken by a stylesheet of another template type. Try the next candidate.
				attempt++;
			}
			while (existing is not null);

			return null;
		}
	}
}
