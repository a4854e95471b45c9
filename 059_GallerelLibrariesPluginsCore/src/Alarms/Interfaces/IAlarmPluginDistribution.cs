/*
 * An alarm plugin variant whose send and test calls return an AlarmDistribution, so the caller
 * receives history entries and any exception instead of nothing.
 */
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using System.Threading;

namespace Gallerel.Libraries.Plugins.Core.Alarms.Interfaces
{
	public interface IAlarmPluginDistribution : IAlarmPluginBase
	{
		AlarmDistribution ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, CancellationToken cancellationToken);

		AlarmDistribution ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, CancellationToken cancellationToken);
	}
}
