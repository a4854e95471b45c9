/*
 * Combines specific options with distribution results. The plugin carries options with their own
 * schema and an update call, and its send and test calls take the options string next to the
 * settings and return an AlarmDistribution with history and any exception.
 */
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using System.Threading;

namespace Gallerel.Libraries.Plugins.Core.Alarms.Interfaces
{
	public interface IAlarmPluginSpecificOptionsDistribution : IAlarmPluginBase
	{
		bool UsingSpecificOptions { get; }
		string SpecificOptions { get; }
		string SpecificOptionsSchema { get; }
		string UpdateSpecificOptions(string specificOptions);
        AlarmDistribution ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, string specificOptions, CancellationToken cancellationToken);

		AlarmDistribution ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, string specificOptions, CancellationToken cancellationToken);
	}
}
