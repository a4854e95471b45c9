/*
 * Filters suspended-instance records read through dynamic binding.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    public partial class InstanceHelper : BaseHelper
    {
        private static bool ShouldSkipSuspendedInfo(dynamic info)
        {
            // Whitespace-only values count as blank; both members are resolved at run time.
            return string.IsNullOrWhiteSpace(info.ErrorCode) && string.IsNullOrWhiteSpace(info.ServiceName);
        }
    }
}
