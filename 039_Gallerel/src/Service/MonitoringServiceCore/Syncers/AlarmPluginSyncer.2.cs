/*
 * Reconciles the alarm plugins loaded at runtime with the default alarm rows stored through
 * AlarmManager, and keeps each plugin's stylesheet in step with StylesheetManager.
 * RegisterAlarmPlugins reads the stored defaults and inserts rows for unknown plugin GUIDs. It
 * refreshes name, stylesheet flag, version, schema and settings on known rows, then reloads the
 * rows if anything was written. It then copies the database AlarmId back onto each loaded plugin
 * and restores or deletes the Email alarm according to the authentication mode. Rows with no
 * loaded plugin are reported as audit warnings. Stylesheets are matched by a generated name and
 * created, updated or undeleted as needed.
 */
using Gallerel.Libraries.Authorization.Authentication;
using Gallerel.Libraries.Authorization.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Plugins.Core.Alarms;
using Gallerel.Libraries.Plugins.Core.Alarms.Interfaces;
using Gallerel.Libraries.Utils.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Gallerel.Service.MonitoringServiceCore.Syncers
{
    /// <summary>
    /// AlarmPluginSyncer
    /// </summary>
    public class AlarmPluginSyncer
    {
        #region Members

        /// <summary>
        /// Collaborators and the plugin set are fixed at construction; the sync reads and writes
        /// alarms, stylesheets and audit entries only through these managers.
        /// </summary>
        private readonly AlarmManager _alarmManager;
        private readonly AuditManager _auditManager;
        private readonly StylesheetManager _stylesheetManager;
        private readonly IEnumerable<IAlarmPluginBase> _alarmPlugins;
        /// <summary>
        /// Computed once in the constructor, so a change of authentication type only takes effect
        /// for a new syncer instance.
        /// </summary>
        private bool isOauth;

        #endregion Members

        #region Constructor

        /// <summary>
        /// AlarmPluginRegister
        /// </summary>
        public AlarmPluginSyncer(AlarmManager alarmManager, AuditManager auditManager, StylesheetManager stylesheetManager, IEnumerable<IAlarmPluginBase> alarmPlugins, AuthenticationTypeHelper authTypeHelper)
        {
            _alarmManager = alarmManager;
            _auditManager = auditManager;
            _stylesheetManager = stylesheetManager;
            _alarmPlugins = alarmPlugins;
            isOauth = authTypeHelper.GetAuthenticationType() == GallerelAuthenticationType.OAuth;
        }

        #endregion Constructor

        #region Sync

        /// <summary>
        /// Run sync of Alarm Plugins
        /// </summary>
        public void Run(LogAuditHelper logAuditHelper)
        {
            // The correlation id of the audit helper is passed to every insert, save, restore and
            // delete made during this sync.
            RegisterAlarmPlugins((Guid)logAuditHelper.CorrelationId);
        }

        #endregion Sync

        #region Methods

        /// <summary>
        /// RegisterAlarmPlugins
        /// </summary>
        public void RegisterAlarmPlugins(Guid correlationId)
        {
            if (_alarmPlugins == null)
            {
                throw new ArgumentNullException("alarmPlugin");
            }

            var updated = false;

            //Read plugin(s)
            //If the plugin is not in the Database, Add it
            IList<Alarm> dbItems = _alarmManager.GetDefaultPlugins(true);

            if (_alarmPlugins != null && _alarmPlugins.Count() > 0)
            {
                // Deferred query: it is re-run by each Count() and by the foreach, which stays
                // consistent because dbItems is not reassigned until after the loops.
                var newItems = _alarmPlugins.Where(t => !dbItems.Any(d => d.Assembly.PluginGUID == t.PluginGUID));
                if (newItems.Count() > 0)
                {
                    Trace.WriteLine($"Found {newItems.Count()} plugin(s) that are not in the database!");

                    foreach (var item in newItems)
                    {
                        Trace.WriteLine($"Adding plugin to database. Name: {item.Name}, Description: {item.Description}, PluginId: {item.PluginGUID}");

                        //Create Entity in DB
                        var alarm = new Alarm();

                        // New rows are flagged as default so that the next GetDefaultPlugins call
                        // returns them and later runs match them by PluginGUID.
                        alarm.Assembly.PluginGUID = item.PluginGUID;
                        alarm.IsDefault = true;
                        alarm.Name = item.Name;
                        alarm.Description = item.Description;
                        alarm.Settings = item.Settings;
                        alarm.SettingsSchema = item.SettingsSchema;
                        alarm.Assembly.Version = item.Version;
                        alarm.UsingStylesheet = item.UsingStylesheet;

                        // Handle Stylesheet
                        if (item.UsingStylesheet && item.Stylesheet != null)
                        {
                            # region Stylesheet

                            alarm.Stylesheet = CreateOrUpdateOrGetStylesheetByUniqueName(item, correlationId);

                            #endregion Stylesheet
                        }

                        // Only the direct base class is checked, so a plugin that derives from
                        // AlarmPluginSpecificOptions through another class gets no specific
                        // options copied.
                        Type alarmPluginType = item.GetType(); // Load early type

                        if (alarmPluginType.BaseType == typeof(AlarmPluginSpecificOptions))
                        {
                            alarm.SpecificOptions = ((IAlarmPluginSpecificOptions)item).SpecificOptions;
                            alarm.SpecificOptionsSchema = ((IAlarmPluginSpecificOptions)item).SpecificOptionsSchema;
                        }
                        else if (alarmPluginType.BaseType == typeof(AlarmPluginSpecificOptionsDistribution))
                        {
                            alarm.SpecificOptions = ((IAlarmPluginSpecificOptionsDistribution)item).SpecificOptions;
                            alarm.SpecificOptionsSchema = ((IAlarmPluginSpecificOptionsDistribution)item).SpecificOptionsSchema;
                        }

                        _alarmManager.Insert(alarm, correlationId);
                        updated = true;
                    }
                }

                //Update plugins needing update
                var legacyItems = _alarmPlugins.Where(t => dbItems.Any(d => d.Assembly.PluginGUID == t.PluginGUID));

                if (legacyItems.Count() > 0)
                {
                    foreach (var plugin in legacyItems)
                    {
                        // A match is guaranteed by the legacyItems filter; if several rows share
                        // the GUID, the first is the one updated.
                        var dbPluginAlarm = dbItems.Where(d => d.Assembly.PluginGUID == plugin.PluginGUID).First();

                        var changed = false;

                        if (String.Compare(dbPluginAlarm.Name, plugin.Name) != 0)
                        {
                            dbPluginAlarm.Name = plugin.Name;
                            changed = true;
                        }

                        if (dbPluginAlarm.UsingStylesheet != plugin.UsingStylesheet)
                        {
                            dbPluginAlarm.UsingStylesheet = plugin.UsingStylesheet;
                            changed = true;
                        }

                        var checkStylesheet = false;

                        // A version change is what triggers schema and settings migration and a
                        // stylesheet template check. Because changed is already true here, the
                        // schema and settings assignments below need not set it themselves.
                        if (String.Compare(dbPluginAlarm.Assembly.Version, plugin.Version) != 0)
                        {
                            dbPluginAlarm.Assembly.Version = plugin.Version;
                            changed = true;
                            checkStylesheet = true;

                            if (String.Compare(dbPluginAlarm.SettingsSchema, plugin.SettingsSchema) != 0)
                            {
                                dbPluginAlarm.SettingsSchema = plugin.SettingsSchema;
                            }

                            // The plugin receives the stored settings and returns its migrated
                            // form, which replaces the stored value only if the text differs.
                            var settings = plugin.UpdateSettings(dbPluginAlarm.Settings);

                            if (String.Compare(dbPluginAlarm.Settings, settings) != 0)
                            {
                                dbPluginAlarm.Settings = settings;
                            }
                        }

                        // Three cases: no stored stylesheet gets one created or found by name; an
                        // existing one is rechecked only after a version change; a plugin that
                        // stopped using stylesheets has its link cleared.
                        if (plugin.UsingStylesheet)
                        {
                            if (dbPluginAlarm.Stylesheet == null)
                            {
                                if (plugin.Stylesheet != null)
                                {
                                    dbPluginAlarm.Stylesheet = CreateOrUpdateOrGetStylesheetByUniqueName(plugin, correlationId);
                                    changed = true;
                                }
                            }
                            else if (plugin.Stylesheet != null && checkStylesheet)
                            {
                                // Lets check if we need to update it.
                                var stylesheetUpdated = UpdateStylesheetByUniqueName((Stylesheet)dbPluginAlarm.Stylesheet, plugin, correlationId);

                                // Only a different StylesheetId counts as a change; in-place
                                // template or undelete saves made by the helper keep the same id
                                // and do not mark the alarm as changed.
                                if (dbPluginAlarm.Stylesheet.StylesheetId != stylesheetUpdated.StylesheetId)
                                {
                                    dbPluginAlarm.Stylesheet = stylesheetUpdated;
                                    changed = true;
                                }
                            }
                        }
                        else if (dbPluginAlarm.Stylesheet != null)
                        {
                            dbPluginAlarm.Stylesheet = null;
                            changed = true;
                        }

                        if (changed)
                        {
                            // Both the save and the plugin update run for every changed row, and
                            // either of them sets updated so the rows are reloaded below.
                            _alarmManager.Save(dbPluginAlarm, correlationId);
                            _alarmManager.UpdatePlugin(dbPluginAlarm, correlationId);
                            updated = true;
                        }
                    }
                }

                if(updated)
                {
                    // Reloading picks up the AlarmId values of rows inserted above, which the loop
                    // below needs.
                    dbItems = _alarmManager.GetDefaultPlugins(true);
                }

                foreach (var plugin in _alarmPlugins)
                {
                    // Relies on each loaded plugin having a row in dbItems, which the insert step
                    // and reload above are meant to ensure; the stored AlarmId is then written
                    // back onto the plugin object.
                    plugin.AlarmPluginId = dbItems.Where(d => d.Assembly.PluginGUID == plugin.PluginGUID).FirstOrDefault().AlarmId!.Value;
                }

                #region Email Alarm Plugin

                // Uses the reloaded rows, so an Email row inserted in this run is also handled.
                var emailAlarmPlugin = dbItems.Where(p => p.Assembly.PluginGUID == PluginGuids.Email).FirstOrDefault();

                if (emailAlarmPlugin != null)
                {
                    // Make sure that the Email Alarm is active or not in OAuth mode.
                    if (emailAlarmPlugin.IsDeleted == true && !isOauth && emailAlarmPlugin.AlarmId.HasValue)
                    {
                        // Restore it, must be restored and then be updated with the new plugin
                        _alarmManager.Restore(emailAlarmPlugin.AlarmId.Value, correlationId);
                    }
                    else if (emailAlarmPlugin.IsDeleted == false && isOauth)
                    {
                        // Delete it if we are in OAuth mode.
                        _alarmManager.Delete(emailAlarmPlugin, correlationId);
                    }
                }

                #endregion Email Alarm Plugin
            }

            #region MissingAlarms

            // Missing plugins in System
            var missingAlarms = dbItems.Except(dbItems.Join(_alarmPlugins, d => d.Assembly.PluginGUID, p => p.PluginGUID, (d, p) => d)).ToList();

            if (missingAlarms != null && missingAlarms.Count > 0)
            {
                // Activity Monitoring in plugins
                foreach (var item in missingAlarms)
                {
                    var entry = $"Missing plugin. There is an alarm plugin registered in the database but the custom plugin for it was not loaded from the plugins folder set by a system parameter, either it is not accessible or it does not exist. Alarms will not be executed. Name='{item.Name}', Description='{item.Description}', PluginGuid='{item.Assembly.PluginGUID}', AlarmId='{item.AlarmId}'.";

                    // One warning audit entry per missing row; the rows themselves are left
                    // untouched.
                    _auditManager.Save(entry, LogAuditLevel.WARNING);
                }
            }
            #endregion MissingAlarms
        }

        /// <summary>
        /// Compares the stored template with the plugin template of the same type. On a difference
        /// it defers to the name-based create-or-update, which may return a different stylesheet.
        /// Otherwise it only undeletes a soft-deleted stylesheet and refreshes its description. It
        /// returns the stylesheet the alarm should point to, and the caller compares ids to detect
        /// a switch.
        /// </summary>
        private Stylesheet UpdateStylesheetByUniqueName(Stylesheet stylesheet, IAlarmPluginBase ap, Guid correlationId)
        {
            if (
                (
                 (stylesheet.TemplateType == StylesheetTemplateType.XSLT && !Strings.Compare(stylesheet.Template, ap.Stylesheet.XSLT, false))
                 ||
                 (stylesheet.TemplateType == StylesheetTemplateType.LIQUID && !Strings.Compare(stylesheet.Template, ap.Stylesheet.Liquid, false))
                 )
                )
            {
                return CreateOrUpdateOrGetStylesheetByUniqueName(ap, correlationId);
            }
            else if (stylesheet.IsDeleted)
            {
                stylesheet.Description = ap.Stylesheet.Description;
                stylesheet.IsDeleted = false;
                // The saved result is discarded because the same instance, with its id unchanged,
                // is returned below.
                _ = _stylesheetManager.Save(stylesheet, correlationId);
            }

            return stylesheet;
        }

        /// <summary>
        /// Create or Update new Stylesheet based on specific Alarm Plugin
        /// </summary>
        /// <param name="ap"></param>
        /// <returns></returns>
        public Stylesheet CreateOrUpdateOrGetStylesheetByUniqueName(IAlarmPluginBase ap, Guid correlationId)
        {
            // Searches names in order, "<Name> Alarm Plugin", then "<Name> Alarm Plugin (1)",
            // "(2)" and so on, until one is free or one is found with an XSLT or LIQUID template
            // type. A free name gets a new stylesheet; a found one is refreshed if deleted or out
            // of date. For plugin "Disk", a stored "Disk Alarm Plugin" with another template type
            // moves the search to "Disk Alarm Plugin (1)".
            StylesheetManager stylesheetManager = _stylesheetManager;
            Stylesheet stylesheet;
            var count = 0;

            do
            {
                // Try to find a existing Stylesheet Stylesheet XSLT template
                // Use unique name for every Alarm Plugin ! Using the same name for different plugins will break the sync!!

                string name;

                if (count == 0)
                {
                    // The generated name is what ties a stylesheet to a plugin, so two plugins
                    // with the same Name would share and overwrite one stylesheet.
                    name = $"{ap.Name} Alarm Plugin";
                }
                else
                {
                    name = $"{ap.Name} Alarm Plugin ({count})";
                }

                stylesheet = stylesheetManager.GetByName(name);

                if (stylesheet == null)
                {
                    // None found, create new
                    stylesheet = new Stylesheet
                    {
                        Name = name,
                        Description = ap.Stylesheet.Description,
                        IsDeleted = false
                    };

                    // When the plugin supplies both templates, Liquid takes precedence and XSLT is
                    // used only if Liquid is null.
                    if (ap.Stylesheet.Liquid != null)
                    {
                        stylesheet.Template = ap.Stylesheet.Liquid;
                        stylesheet.TemplateType = StylesheetTemplateType.LIQUID;
                    }
                    else
                    {
                        stylesheet.Template = ap.Stylesheet.XSLT;
                        stylesheet.TemplateType = StylesheetTemplateType.XSLT;
                    }

                    // The stored instance returned by the manager is handed back, so callers
                    // receive whatever id the save assigned.
                    return stylesheetManager.Save(stylesheet, correlationId);
                }
                else
                {
                    if (stylesheet.TemplateType == StylesheetTemplateType.XSLT)
                    {
                        // Found, make sure it is updated to the latest XSLT using the check descrption and stylesheet 
                        if (stylesheet.IsDeleted || !Strings.Compare(stylesheet.Description, ap.Stylesheet.Description, true) || !Strings.Compare(stylesheet.Template, ap.Stylesheet.XSLT))
                        {
                            stylesheet.Description = ap.Stylesheet.Description;
                            stylesheet.Template = ap.Stylesheet.XSLT;
                            stylesheet.IsDeleted = false;

                            // A soft-deleted stylesheet is revived here as well as being given the
                            // current description and template.
                            stylesheet = stylesheetManager.Save(stylesheet, correlationId);
                        }

                        return stylesheet;
                    }
                    else
                    if (stylesheet.TemplateType == StylesheetTemplateType.LIQUID)
                    {
                        // Found, make sure it is updated to the latest Liquid using the check descrption and stylesheet 
                        if (
                            stylesheet.IsDeleted
                            ||
                            !Strings.Compare(stylesheet.Description, ap.Stylesheet.Description, true)
                            ||
                            !Strings.Compare(stylesheet.Template, ap.Stylesheet.Liquid, false)
                            )
                        {
                            stylesheet.Description = ap.Stylesheet.Description;
                            stylesheet.Template = ap.Stylesheet.Liquid;
                            stylesheet.IsDeleted = false;

                            stylesheet = stylesheetManager.Save(stylesheet, correlationId);
                        }

                        return stylesheet;
                    }
                }

                // Reached only when a stylesheet with this name exists but has neither XSLT nor
                // LIQUID as its template type, so the next suffixed name is tried.
                count++;
            }
            while (stylesheet != null);

            return null;
        }

        #endregion Methods
    }
}
