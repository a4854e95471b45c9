/*
 * Identity, settings and stylesheet members shared by all alarm plugin kinds. Only AlarmPluginId
 * is settable, and UpdateSettings takes a settings string and returns one.
 */
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using System;

namespace Gallerel.Libraries.Plugins.Core.Alarms.Interfaces
{
    public interface IAlarmPluginBase
    {
        int AlarmPluginId { get; set; }
        Guid PluginGUID { get; }
        string Version { get; }
        string Name { get; }
        string Description { get; }
        string Settings { get; }
        string SettingsSchema { get; }
        bool UsingStylesheet { get; }
        LightStylesheet Stylesheet { get; }
        string UpdateSettings(string settings);
    }
}
