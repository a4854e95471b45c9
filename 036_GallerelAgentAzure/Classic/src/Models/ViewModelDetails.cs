/*
 * Wraps a LogicApp for display. The constructor copies its fields into this derived object, and
 * read-only properties add a portal link and timestamps formatted as text.
 */
using Gallerel.Libraries.Azure.Models.LogicApps;

namespace Gallerel.Agent.Azure.Models
{
    [System.Serializable]
    public class ViewModelDetails : LogicApp
    {
        /// <summary>
        /// Passing null throws a NullReferenceException at the first assignment, before any field
        /// is set.
        /// </summary>
        public ViewModelDetails(LogicApp logicApp)
        {
            this.name = logicApp.name;
            this.id = logicApp.id;
            this.state = logicApp.state;
            this.location = logicApp.location;
            this.type = logicApp.type;
            this.resourceGroup = logicApp.resourceGroup;
            this.subscriptionId = logicApp.subscriptionId;
            this.tenantId = logicApp.tenantId;
            this.createdTime = logicApp.createdTime;
            this.changedTime = logicApp.changedTime;
            this.runs = logicApp.runs;
            this.lastRun = logicApp.lastRun;
            this.subscriptionName = logicApp.subscriptionName;
        }
        public string LinkToLogicApp
        {
            get
            {
                // The three values go into the path as given, without escaping, and a null value
                // leaves its segment empty.
                return string.Format("https://portal.azure.com/#resource/subscriptions/{0}/resourceGroups/{1}/providers/Microsoft.Logic/workflows/{2}", subscriptionId, resourceGroup, name);
            }
        }
        public string createdTimeFormatted
        {
            get
            {
                // HH gives a 24-hour clock, and seven f digits show fractions down to one
                // ten-millionth of a second. The colon takes the current culture's time separator.
                return this.createdTime.ToString("yyyy-MM-dd HH:mm:ss.fffffff");
            }
        }

        public string changedTimeFormatted
        {
            get
            {
                // This uses the same pattern as createdTimeFormatted, so the two strings line up
                // and compare alike.
                return this.changedTime.ToString("yyyy-MM-dd HH:mm:ss.fffffff");
            }
        }
    }
}
