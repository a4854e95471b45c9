/*
 * Maps the auto-sync mode and the stored and incoming status code to an action and a warn flag.
 * Off ignores the code and PushAll upserts it, both without warning; any other mode creates a
 * missing code and otherwise keeps the stored one, warning only when it differs from the incoming
 * one or is inactive.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.SystemParameters;

namespace Gallerel.Service.LoggingServiceCore.Helpers;

/// <summary>
/// Decides what the auto-sync should do to a LogStatusCode already in the configuration database, given the
/// LogStatusCodeAutoSyncMode system parameter.
/// </summary>
public static class LogStatusCodeAutoSyncBehavior
{
    /// <summary>
    /// What the auto-sync should do with a LogStatusCode and whether the administration users hear about it.
    /// </summary>
    public static LogStatusCodeAutoSyncDecision Resolve(LogStatusCodeAutoSyncMode mode, LogStatusCode? existing, LogStatusCode incoming)
    {
        if (mode == LogStatusCodeAutoSyncMode.Disabled)
        {
            return new LogStatusCodeAutoSyncDecision(LogStatusCodeAutoSyncAction.Ignore, false);
        }

        if (mode == LogStatusCodeAutoSyncMode.Upsert)
        {
            return new LogStatusCodeAutoSyncDecision(LogStatusCodeAutoSyncAction.Upsert, false);
        }

        // Only modes other than Off and PushAll get here; a code that is not stored yet is simply
        // created.
        if (existing is null)
        {
            return new LogStatusCodeAutoSyncDecision(LogStatusCodeAutoSyncAction.CreateMissingOnly, false);
        }

        // The description comparison is ordinal and case-sensitive, so "Error" against "error"
        // warns; an inactive stored code warns even when it is otherwise identical, and the stored
        // code is kept in every case.
        var changed = existing.LogStatusCodeType != incoming.LogStatusCodeType
            || !string.Equals(existing.Description, incoming.Description, System.StringComparison.Ordinal)
            || !((ConfigActiveDeletedItem)existing).IsActive;

        return new LogStatusCodeAutoSyncDecision(LogStatusCodeAutoSyncAction.KeepExisting, changed);
    }
}

/// <summary>
/// What the auto-sync should do with a LogStatusCode and whether the administration users hear about it.
/// </summary>
public record LogStatusCodeAutoSyncDecision(LogStatusCodeAutoSyncAction Action, bool ShouldWarn);
