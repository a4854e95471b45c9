/*
 * Turns an auto-sync mode and the stored and incoming status codes into a decision. The Ignore and
 * ImportAndUpdate modes decide without looking at the stored code. Any other mode creates a
 * missing code and keeps an existing one.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.SystemParameters;

namespace Gallerel.Service.LoggingServiceCore.Helpers;

public static class LogStatusCodeAutoSyncBehavior
{
    public static LogStatusCodeAutoSyncDecision Resolve(
        LogStatusCodeAutoSyncMode mode,
        LogStatusCode? existing,
        LogStatusCode incoming)
    {
        if (mode == LogStatusCodeAutoSyncMode.Ignore)
        {
            return new LogStatusCodeAutoSyncDecision(LogStatusCodeAutoSyncAction.Ignore, false);
        }

        if (mode == LogStatusCodeAutoSyncMode.ImportAndUpdate)
        {
            return new LogStatusCodeAutoSyncDecision(LogStatusCodeAutoSyncAction.Upsert, false);
        }

        // Only modes other than Ignore and ImportAndUpdate reach this point.
        if (existing == null)
        {
            return new LogStatusCodeAutoSyncDecision(LogStatusCodeAutoSyncAction.CreateMissingOnly, false);
        }

        // True when the stored type or description differs from the incoming one, or the stored
        // code is inactive. The description is compared ordinally, so case counts. For example, an
        // inactive code with equal fields still sets this flag.
        bool reactivateMissingOnly =
            existing.LogStatusCodeType != incoming.LogStatusCodeType ||
            !string.Equals(existing.Description, incoming.Description, StringComparison.Ordinal) ||
            !existing.IsActive;

        return new LogStatusCodeAutoSyncDecision(
            LogStatusCodeAutoSyncAction.KeepExisting,
            reactivateMissingOnly);
    }
}
