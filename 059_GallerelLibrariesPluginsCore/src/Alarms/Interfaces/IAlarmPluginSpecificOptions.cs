/*
 * An alarm plugin that, besides its settings, has specific options with their own schema.
 * UpdateSpecificOptions takes and returns the options string, and both send calls receive the
 * options string next to the settings and return nothing.
 */
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using System.Threading;

namespace Gallerel.Libraries.Plugins.Core.Alarms.Interfaces
{
    public interface IAlarmPluginSpecificOptions : IAlarmPluginBase
    {
        bool UsingSpecificOptions { get; }
        string SpecificOptions { get; }
        string SpecificOptionsSchema { get; }
        string UpdateSpecificOptions(string specificOptions);
        void ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, string specificOptions, CancellationToken cancellationToken);
        void ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, string specificOptions, CancellationToken cancellationToken);
    }
}
