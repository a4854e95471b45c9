/*
 * Processing states with explicit numbers from 0 to 3. The default value is Unprocessed, and the
 * explicit numbers keep each state's value fixed regardless of member order.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;

namespace Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models
{
    public enum ProcessingState
    {
        Unprocessed = 0,
        Processed = 1,
        CompletedWithWarnings = 2,
        Failed = 3
    }
}
