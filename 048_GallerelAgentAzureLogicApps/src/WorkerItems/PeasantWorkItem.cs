/*
 * Abstract work item base that adds an Update method, through which derived items take a setting
 * as a long key with an object value.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;

namespace Gallerel.Agent.AzureLogicApps.WorkerItems
{
    public abstract class PeasantWorkItem : WorkItem
    {
        protected PeasantWorkItem(double interval, string currentUser, ref IServiceSettings settings, string log4NetLoggerName = null) : base(interval, currentUser, ref settings, log4NetLoggerName)
        {
        }

        public abstract void Update(KeyValuePair<long, object> tSetting);
    }
}
