/*
 * Shared base for the agent's BizTalk helpers, built on the Log4Net logger. The constructor keeps
 * the service settings cast to the extended type. The instance members read those settings to gate
 * debug logging, to decide resource filtering and, when a monitor agent database is configured, to
 * add the last audit entry to overview items. The static members convert a UTC time into local
 * time and an offset string, build a filter string for endpoint queries, and point SQL at a
 * management database whose name is not the default.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.Libraries.Models.Generic.Diagnostics;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Gallerel.MonitoringAgent.BizTalk.Models;
using System.Timers;
using Gallerel.MonitoringAgent.BizTalk.DAL;
using System.Text.RegularExpressions;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    public abstract class BaseHelper : Log4NetLogger
    {
        protected ExtendedServiceSettings _settings = null;

        protected BaseHelper(ref IServiceSettings settings, string helperName)
            : base(ref settings, helperName)
        {
            // The cast throws InvalidCastException unless the settings object is an
            // ExtendedServiceSettings, and every setting read in this class goes through this
            // field.
            _settings = (ExtendedServiceSettings)settings;
        }

        protected void LogDebug(string msg)
        {
            if (DebugFlag.DebugMode)
                Log(msg);
        }

        protected static void ComputeLocalAndUtc(DateTime utcDateTime, out DateTime localDateTime, out DateTime utcOut, out string utcOffset)
        {
            var tz = TimeZoneInfo.Local;

            // ConvertTimeFromUtc throws ArgumentException when utcDateTime has Kind Local, so
            // callers must pass a UTC or unspecified value.
            localDateTime = TimeZoneInfo.ConvertTimeFromUtc(utcDateTime, tz);
            utcOut = utcDateTime;

            // The offset is taken at that instant, so daylight saving time is applied and one zone
            // can give different strings at different times of year.
            var offset = tz.GetUtcOffset(utcOut);
            var hours = offset.Hours;
            // Hours and minutes of the offset are both kept, so a +05:30 zone is written as
            // "+05:30" and an offset of -0:30 as "-00:30".
            utcOffset = (offset < TimeSpan.Zero ? "-" : "+") + Math.Abs(hours).ToString("00") + ":" + Math.Abs(offset.Minutes).ToString("00");
        }

        protected static string BuildEndpointsHrefQuery(string resourceName)
        {
            // Backslashes are doubled first; if they were doubled after the quote escaping, the
            // backslashes added there would be doubled again. Example: a'b becomes a\'b, giving
            // {'filter':'a\'b'}.
            var safe = resourceName
                .Replace("\\", "\\\\")
                .Replace("'", "\\'")
                .Replace("\"", "&quot;");

            return "{'filter':'" + safe + "'}";
        }

        protected void AddLastModifiedFromAudits(ref List<BizTalkOverviewItem> resources)
        {
            // Get last modified Audit information
            if (!_settings.UseMonitorAgentDatabase)
                return;

            AuditsDataAccess da = new AuditsDataAccess(_settings.MonitorAgentConnectionString);
            List<Gallerel.MonitoringAgent.BizTalk.DAL.TableTypes.AuditsTableType> items = da.SelectWhenMatchAsync(resources, _settings.SqlCommandTimeoutSeconds).GetAwaiter().GetResult();

            // Add last modified information to the resources
            foreach (var resource in resources)
            {
                // All three of Name, Type and ApplicationName must be equal under case-sensitive
                // ordinal ==, and when several rows match, the first one in the query result is
                // used.
                Gallerel.MonitoringAgent.BizTalk.DAL.TableTypes.AuditsTableType item = items.FirstOrDefault(d => d.Name == resource.Name && d.Type == resource.Type && d.ApplicationName == resource.ApplicationName);

                if (item != null)
                {
                    resource.LastOperation = item.Operation;
                    resource.LastModifiedBy = item.CreatedBy;
                }
            }
        }

        protected bool IsResourceFiltered(string name)
        {
            try
            {
                // Returns true when any pattern matches anywhere in the name, because no anchors
                // are added. Any exception, such as a bad pattern or a null name, makes the
                // resource count as not filtered.
                return _settings.ResourceFilters.Any(f =>
                    Regex.IsMatch(name, f.Filter));
            }
            catch
            {
                return false;
            }
        }

        // -----------------------------
        // Helper functions etc
        // -----------------------------
        internal static string ToBracketedIdentifier(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Identifier cannot be null or whitespace", nameof(name));
            // Closing brackets are doubled, as SQL Server quoted identifiers require, so My]Db
            // becomes [My]]Db].
            string inner = name.Replace("]", "]]");
            return "[" + inner + "]";
        }

        internal static string ReplaceMgmtDbPlaceholder(string sql, string databaseName)
        {
            if (string.IsNullOrEmpty(sql))
                return sql;

            // If the BizTalk management database is (default) the same then no need to replace. 
            if (string.Equals(databaseName, "[BizTalkMgmtDb]", StringComparison.OrdinalIgnoreCase) || string.Equals(databaseName, "BizTalkMgmtDb", StringComparison.OrdinalIgnoreCase))
                return sql;

            // A name that is already bracketed is used as is, and any other name is wrapped, so
            // Prod becomes [Prod].
            string replacement = databaseName.StartsWith("[") && databaseName.EndsWith("]") ? databaseName : ToBracketedIdentifier(databaseName);

            // Replace occurrences (bracketed and unbracketed) 
            sql = sql.Replace("[BizTalkMgmtDb]", replacement);
            // The bracketed form has already been replaced, so this pass catches only bare names.
            // Word boundaries leave BizTalkMgmtDbOld unchanged, while BizTalkMgmtDb.dbo.adm_Group
            // becomes [Prod].dbo.adm_Group.
            sql = Regex.Replace(sql, @"\bBizTalkMgmtDb\b", replacement, RegexOptions.CultureInvariant);

            return sql;
        }
    }
}
