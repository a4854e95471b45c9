using Gallerel.Libraries.Common.Generic;

namespace Gallerel.MonitoringAgent.BizTalk
{
    /// <summary>
    /// Extension form of <see cref="Strings.Compare(string, string, bool)"/> that the agent's
    /// helpers call (name.Compare(other, true)).
    /// </summary>
    internal static class StringExtensions
    {
        internal static bool Compare(this string firstString, string secondString, bool ignoreCase) =>
            Strings.Compare(firstString, secondString, ignoreCase);
    }
}
