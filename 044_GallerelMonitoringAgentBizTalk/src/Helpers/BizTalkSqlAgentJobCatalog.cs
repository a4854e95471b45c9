/*
 * Holds a fixed, in-memory catalog of the SQL Server Agent jobs used for BizTalk maintenance. Each
 * entry records the job's monitoring behavior, its expected enabled state, the minimum database
 * version, and text describing its schedule, purpose, duration and what to watch. Job names read
 * from a server carry decorations such as a trailing parenthetical or a _BizTalk…Db suffix, and
 * Normalize strips them. Match passes the result of Normalize to MatchCanonical, which looks for a
 * case-insensitive CanonicalName hit. All state is static and built during type initialization,
 * and nothing here touches a database.
 */
using System;
using System.Collections.Generic;

using Gallerel.MonitoringAgent.BizTalk.Models;
using System.Text.RegularExpressions;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    /// <summary>
    /// Reference catalog of the SQL Server Agent jobs that BizTalk Server uses for maintenance, based on the
    /// jobs included with BizTalk Server and the included BizTalk SQL Agent job information from Microsoft.
    /// </summary>
    internal static class BizTalkSqlAgentJobCatalog
    {
        /// <summary>
        /// Static field initializers run in textual order, so these three fields must stay above
        /// _definitions; if they were moved below it, every MinDatabaseVersion would be set while
        /// they are still null. Each entry's MinDatabaseVersion is one of these three, matching its
        /// IntroducedInProduct string.
        /// </summary>
        private static readonly Version V2006 = new Version(3, 5);
        private static readonly Version V2009 = new Version(3, 8);
        private static readonly Version V2010 = new Version(3, 9);

        /// <summary>
        /// Thirteen entries, each with a distinct CanonicalName, and MatchCanonical compares only
        /// that name. TypicalName gives the name as it usually appears on a server, and Normalize
        /// reduces it back to CanonicalName. The entry objects are created once and shared by every
        /// caller.
        /// </summary>
        private static readonly List<BizTalkSqlAgentJobDefinition> _definitions = new List<BizTalkSqlAgentJobDefinition>
        {
            new BizTalkSqlAgentJobDefinition
            {
                // ExpectedEnabled is true for most entries and false only for
                // MessageBox_Message_Cleanup. It is null for DTA Purge and Archive and for
                // Operations_OperateOnInstances_OnMaster, where the catalog sets no expected
                // state. Behavior separates the ordinary scheduled jobs from the critical,
                // long-running, triggered, continuous, conditional and health-scanner cases.
                CanonicalName = "Backup BizTalk Server",
                TypicalName = "Backup BizTalk Server (BizTalkMgmtDb)",
                Behavior = MonitoringBehavior.ScheduledCritical,
                ExpectedEnabled = true,
                IntroducedInProduct = "2006",
                MinDatabaseVersion = V2006,
                DefaultSchedule = "Every 15 minutes (log backup each run, full backup normally daily)",
                WhatItDoes = "Backs up the BizTalk databases and transaction logs and maintains the backup/mark history. Also keeps the transaction logs under control.",
                ExpectedDuration = "Seconds to minutes; highly dependent on database size and storage.",
                WhatToMonitor = "Critical. Watch for failures, time since last successful run, and repeated failures. A failing backup job lets database/log files grow significantly over time."
            },
            new BizTalkSqlAgentJobDefinition
            {
                CanonicalName = "CleanupBTFExpiredEntriesJob",
                TypicalName = "CleanupBTFExpiredEntriesJob_BizTalkMgmtDb",
                Behavior = MonitoringBehavior.Scheduled,
                ExpectedEnabled = true,
                IntroducedInProduct = "2006",
                MinDatabaseVersion = V2006,
                DefaultSchedule = "Daily / low-frequency maintenance",
                WhatItDoes = "Removes expired BizTalk Framework (BTF) entries from BizTalkMgmtDb.",
                ExpectedDuration = "Seconds normally.",
                WhatToMonitor = "Failures and unusually long execution. Low operational impact compared with the MessageBox jobs."
            },
            new BizTalkSqlAgentJobDefinition
            {
                CanonicalName = "DTA Purge and Archive",
                TypicalName = "DTA Purge and Archive (BizTalkDTADb)",
                Behavior = MonitoringBehavior.ScheduledLongRunning,
                ExpectedEnabled = null,
                IntroducedInProduct = "2006",
                MinDatabaseVersion = V2006,
                DefaultSchedule = "Disabled by default until configured; commonly every minute once enabled.",
                WhatItDoes = "Archives and purges old tracking data from BizTalkDTADb, preventing the tracking database from growing indefinitely.",
                ExpectedDuration = "Highly variable - seconds to potentially hours.",
                WhatToMonitor = "Critical once enabled. Do not use a fixed duration threshold; watch the duration trend, failures, BizTalkDTADb growth, and whether a run overlaps the next scheduled run."
            },
            new BizTalkSqlAgentJobDefinition
            {
                CanonicalName = "MessageBox_DeadProcesses_Cleanup",
                TypicalName = "MessageBox_DeadProcesses_Cleanup_BizTalkMsgBoxDb",
                Behavior = MonitoringBehavior.Scheduled,
                ExpectedEnabled = true,
                IntroducedInProduct = "2006",
                MinDatabaseVersion = V2006,
                DefaultSchedule = "Every 1 minute",
                WhatItDoes = "Detects stopped/dead BizTalk host instances and releases the work associated with them so another host can process it.",
                ExpectedDuration = "Usually seconds.",
                WhatToMonitor = "High priority. Watch failures and execution duration. If it stops working, work can remain associated with a dead host and processing can stall."
            },
            new BizTalkSqlAgentJobDefinition
            {
                CanonicalName = "MessageBox_Message_Cleanup",
                TypicalName = "MessageBox_Message_Cleanup_BizTalkMsgBoxDb",
                Behavior = MonitoringBehavior.Triggered,
                ExpectedEnabled = false,
                IntroducedInProduct = "2006",
                MinDatabaseVersion = V2006,
                DefaultSchedule = "None - started internally by MessageBox_Message_ManageRefCountLog. Must not be enabled, scheduled, or started manually.",
                WhatItDoes = "Deletes messages whose MessageBox reference count has reached zero.",
                ExpectedDuration = "Variable; potentially continuously active.",
                WhatToMonitor = "Disabled/unscheduled is the expected, healthy state. Alert if it is enabled. Monitor the parent ManageRefCountLog job and MessageBox growth instead."
            },
            new BizTalkSqlAgentJobDefinition
            {
                CanonicalName = "MessageBox_Message_ManageRefCountLog",
                TypicalName = "MessageBox_Message_ManageRefCountLog_BizTalkMsgBoxDb",
                Behavior = MonitoringBehavior.Continuous,
                ExpectedEnabled = true,
                IntroducedInProduct = "2006",
                MinDatabaseVersion = V2006,
                DefaultSchedule = "Every 1 minute, but the stored procedure is designed to run continuously.",
                WhatItDoes = "Processes MessageBox reference-count logs and invokes the message cleanup mechanism. Microsoft states the procedure runs continually by design.",
                ExpectedDuration = "Long-running / effectively continuous.",
                WhatToMonitor = "Special case: do NOT alert because the job appears to run forever. Monitor whether it is executing, blocked, or has actually stopped, plus MessageBox growth."
            },
            new BizTalkSqlAgentJobDefinition
            {
                CanonicalName = "MessageBox_Parts_Cleanup",
                TypicalName = "MessageBox_Parts_Cleanup_BizTalkMsgBoxDb",
                Behavior = MonitoringBehavior.Scheduled,
                ExpectedEnabled = true,
                IntroducedInProduct = "2006",
                MinDatabaseVersion = V2006,
                DefaultSchedule = "Every 1 minute",
                WhatItDoes = "Removes message parts no longer referenced by messages in the MessageBox.",
                ExpectedDuration = "Usually seconds, potentially longer under load.",
                WhatToMonitor = "Failures, duration, and growth of the relevant MessageBox tables. Long execution can indicate contention or heavy load."
            },
            new BizTalkSqlAgentJobDefinition
            {
                CanonicalName = "MessageBox_UpdateStats",
                TypicalName = "MessageBox_UpdateStats_BizTalkMsgBoxDb",
                Behavior = MonitoringBehavior.Scheduled,
                ExpectedEnabled = true,
                IntroducedInProduct = "2006",
                MinDatabaseVersion = V2006,
                DefaultSchedule = "Periodic maintenance; commonly daily.",
                WhatItDoes = "Updates statistics on the MessageBox database.",
                ExpectedDuration = "Seconds to minutes.",
                WhatToMonitor = "Failures and excessive duration. Less critical than the cleanup jobs, but repeated failure can eventually affect query performance."
            },
            new BizTalkSqlAgentJobDefinition
            {
                CanonicalName = "Operations_OperateOnInstances_OnMaster",
                TypicalName = "Operations_OperateOnInstances_OnMaster_BizTalkMsgBoxDb",
                Behavior = MonitoringBehavior.Conditional,
                ExpectedEnabled = null,
                IntroducedInProduct = "2006",
                MinDatabaseVersion = V2006,
                DefaultSchedule = "Periodic; relevant primarily to multiple-MessageBox deployments.",
                WhatItDoes = "Propagates operational actions (such as bulk termination) to the master MessageBox after they are applied to subordinate MessageBoxes.",
                ExpectedDuration = "Usually seconds.",
                WhatToMonitor = "Failures, particularly in multi-MessageBox environments. In a single-MessageBox deployment this is considerably less interesting operationally."
            },
            new BizTalkSqlAgentJobDefinition
            {
                CanonicalName = "PurgeSubscriptionsJob",
                TypicalName = "PurgeSubscriptionsJob_BizTalkMsgBoxDb",
                Behavior = MonitoringBehavior.Scheduled,
                ExpectedEnabled = true,
                IntroducedInProduct = "2006",
                MinDatabaseVersion = V2006,
                DefaultSchedule = "Periodic maintenance",
                WhatItDoes = "Removes unused subscription predicates from the MessageBox.",
                ExpectedDuration = "Usually seconds.",
                WhatToMonitor = "Failures and duration. More important over the long term than on a per-run basis."
            },
            new BizTalkSqlAgentJobDefinition
            {
                CanonicalName = "Rules_Database_Cleanup",
                TypicalName = "Rules_Database_Cleanup_BizTalkRuleEngineDb",
                Behavior = MonitoringBehavior.Scheduled,
                ExpectedEnabled = true,
                IntroducedInProduct = "2009",
                MinDatabaseVersion = V2009,
                DefaultSchedule = "Purges audit data older than 90 days and deployment/undeployment history older than 3 days.",
                WhatItDoes = "Maintains the Business Rule Engine database by deleting old audit/history data. Introduced in BizTalk Server 2009.",
                ExpectedDuration = "Seconds normally.",
                WhatToMonitor = "Failures and database growth. Relatively low criticality unless the Rule Engine database is large."
            },
            new BizTalkSqlAgentJobDefinition
            {
                CanonicalName = "TrackedMessages_Copy",
                TypicalName = "TrackedMessages_Copy_BizTalkMsgBoxDb",
                Behavior = MonitoringBehavior.ScheduledCritical,
                ExpectedEnabled = true,
                IntroducedInProduct = "2006",
                MinDatabaseVersion = V2006,
                DefaultSchedule = "Every 1 minute",
                WhatItDoes = "Copies tracked message bodies from BizTalkMsgBoxDb to BizTalkDTADb.",
                ExpectedDuration = "Seconds to minutes, workload dependent.",
                WhatToMonitor = "Very important. Watch failures, duration, and backlog. If it cannot keep up, tracked message data accumulates in the MessageBox and can contribute to throttling/storage problems."
            },
            new BizTalkSqlAgentJobDefinition
            {
                CanonicalName = "Monitor BizTalk Server",
                TypicalName = "Monitor BizTalk Server (BizTalkMgmtDb)",
                Behavior = MonitoringBehavior.HealthScanner,
                ExpectedEnabled = true,
                IntroducedInProduct = "2010",
                MinDatabaseVersion = V2010,
                DefaultSchedule = "Periodic health check",
                WhatItDoes = "Scans BizTalkMgmtDb, BizTalkMsgBoxDb and BizTalkDTADb for known consistency/health problems such as orphaned instances, missing references and invalid reference counts. Detects but does not fix problems.",
                ExpectedDuration = "Usually seconds to minutes.",
                WhatToMonitor = "Monitor the job and its findings. A successful run only means the scan completed; the Gallerel agent surfaces the underlying findings through its dedicated health checks."
            }
        };

        /// <summary>
        /// Callers can list the catalog in declaration order, and the items are the same instances
        /// that Match and MatchCanonical return.
        /// </summary>
        public static IReadOnlyList<BizTalkSqlAgentJobDefinition> Definitions => _definitions;

        // Compiled once at class init.
        private static readonly Regex ParentheticalSuffix = new Regex(@"\s*\([^)]*\)\s*$", RegexOptions.Compiled);
        /// <summary>
        /// The pattern is anchored at the end and ignores case, and \w* spans any letters, digits
        /// or underscores between BizTalk and Db. So _BizTalkMsgBoxDb, _BizTalkMgmtDb,
        /// _BizTalkDTADb and _BizTalkRuleEngineDb all match. The parenthetical pattern above
        /// removes only the last group: A (b) (c) becomes A (b).
        /// </summary>
        private static readonly Regex DatabaseSuffix = new Regex(@"_BizTalk\w*Db$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Strips instance decorations that may be appended to a JobName (e.g. a trailing parenthetical or
        /// a BizTalk database suffix) so the raw catalog name can be matched.
        /// </summary>
        public static string Normalize(string jobName)
        {
            // Null, empty and whitespace-only names all become an empty string, which
            // MatchCanonical turns into null, so Match does not throw on a missing name.
            if (string.IsNullOrWhiteSpace(jobName))
                return string.Empty;

            // Trimming here matters for the database suffix pattern, which allows no trailing
            // whitespace before its end anchor.
            string normalized = jobName.Trim();

            // Remove a trailing parenthetical, e.g. " (BizTalkMgmtDb)"
            normalized = ParentheticalSuffix.Replace(normalized, string.Empty);

            // Remove a BizTalk database suffix, e.g. "_BizTalkMsgBoxDb"
            normalized = DatabaseSuffix.Replace(normalized, string.Empty);

            // The parenthetical goes first, so X_BizTalkMsgBoxDb (note) loses both decorations; in
            // the reverse order the end-anchored database pattern would not reach its suffix. The
            // final Trim removes whitespace left in front of a removed suffix. Traces: Backup
            // BizTalk Server (BizTalkMgmtDb) becomes Backup BizTalk Server, and
            // MessageBox_Parts_Cleanup_BizTalkMsgBoxDb becomes MessageBox_Parts_Cleanup.
            return normalized.Trim();
        }

        /// <summary>
        /// Returns the catalog definition for a JobName, or null when the job is not part of the known
        /// BizTalk maintenance set. Comparison is case-insensitive.
        /// </summary>
        public static BizTalkSqlAgentJobDefinition Match(string jobName)
        {
            // A job that is not in the catalog, such as a custom job, gives null. A hit is the
            // catalog's own shared object, so setting its properties changes what every later
            // lookup sees.
            return MatchCanonical(Normalize(jobName));
        }

        /// <summary>
        /// Matches an already normalized canonical name (see <see cref="Normalize"/>) against the
        /// catalog, case-insensitively.
        /// </summary>
        public static BizTalkSqlAgentJobDefinition MatchCanonical(string canonicalName)
        {
            // Unlike Match, this method strips no decorations, so passing Backup BizTalk Server
            // (BizTalkMgmtDb) here returns null.
            if (string.IsNullOrWhiteSpace(canonicalName))
                return null;

            string name = canonicalName.Trim();
            // A linear scan over the thirteen entries. Canonical names are distinct, so at most
            // one entry can match, and backup biztalk server finds the first entry.
            for (int i = 0; i < _definitions.Count; i++)
            {
                if (string.Equals(_definitions[i].CanonicalName, name, StringComparison.OrdinalIgnoreCase))
                {
                    return _definitions[i];
                }
            }
            // Reached only when no entry's CanonicalName equals the trimmed name under
            // OrdinalIgnoreCase.
            return null;
        }
    }
}
