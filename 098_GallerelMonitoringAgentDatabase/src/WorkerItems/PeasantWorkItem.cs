/*
 * Base for worker items that a manager creates per setting and later refreshes in place.
 * Subclasses implement Update, which receives the setting's index and value, and they pass
 * interval, user and settings on to WorkItem.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;

namespace Gallerel.MonitoringAgent.Database.WorkerItems
{
    public abstract class PeasantWorkItem : WorkItem
    {
        /// <summary>
        /// Update yourself from setting
        /// </summary>
        public abstract void Update(KeyValuePair<long, object> tSetting);

        protected PeasantWorkItem(double interval, string currentUser, ref IServiceSettings settings, string log4NetLoggerName = null) : base(interval, currentUser, ref settings, log4NetLoggerName)
        {
        }
    }
}
