using Gallerel.Libraries.Contracts.DataContracts;

namespace Gallerel.MonitoringAgent.SQL.Extensions
{
    /// <summary>
    /// Contains code that adds extensions to the Resource class
    /// </summary>
    public static class ResourceStatusCodeExtensions
    {
        /// <summary>
        /// Evaluates where to raise the StatusCode or not
        /// </summary>
        /// <param name="resourceStatusCode"></param>
        /// <param name="newResourceStatusCode"></param>
        /// <returns></returns>
        public static Resource RaiseStatusCode(this Resource resourceStatusCode, ResourceStatusCode newResourceStatusCode)
        {
            // Only ever raises the code, never lowers it, so checks can be applied in any order
            // and the most severe code remains. The same instance is returned for chaining.
            if (resourceStatusCode.StatusCode < newResourceStatusCode)
            {
                resourceStatusCode.StatusCode = newResourceStatusCode;
            }

            return resourceStatusCode;
        }
    }
}
