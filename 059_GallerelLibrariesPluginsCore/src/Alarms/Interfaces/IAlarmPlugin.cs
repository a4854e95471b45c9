/*
 * An alarm plugin that sends alarms and test alarms with a given stylesheet, settings and
 * cancellation token. Both calls return nothing.
 */
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using System.Threading;

namespace Gallerel.Libraries.Plugins.Core.Alarms.Interfaces
{
    public interface IAlarmPlugin: IAlarmPluginBase
    {
        void ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, CancellationToken cancellationToken);

        void ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, CancellationToken cancellationToken);
    }
}
