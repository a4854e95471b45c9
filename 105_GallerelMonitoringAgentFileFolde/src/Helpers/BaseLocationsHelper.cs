/*
 * Shared helpers for location evaluation. They mark locations skipped by scheduling as default
 * resources with a fixed log text. They turn a file timestamp into an offset in a chosen time zone
 * and resolve a zone id, falling back to the local zone. They also test a file date against a
 * limit and decide whether a child folder is excluded, either by its whole name or by a regex.
 */
using log4net;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.FileFolder.Models.Interfaces;
using System;
using Gallerel.Libraries.Common.Generic;
using Gallerel.MonitoringAgent.FileFolder.Models.Settings;

namespace Gallerel.MonitoringAgent.FileFolder.Helpers
{
    public class BaseLocationsHelper
    {
        internal const string LOGTEXT_SCHEDULED_NOT_ACTIVE_NOW = "Not evaluated due to scheduling";

        /// <summary>
        /// Each skipped location yields the resource from CreateDefaultResource, overwritten only
        /// in LogText; an empty input gives an empty list.
        /// </summary>
        protected static List<Resource> ProcessScheduledNotActiveNow(IEnumerable<BaseLocationConfiguration> locationsToSkip, int categoryId)
        {
            var resources = new List<Resource>();
            foreach (var location in locationsToSkip)
            {
                var resource = location.CreateDefaultResource(categoryId);
                resource.LogText = LOGTEXT_SCHEDULED_NOT_ACTIVE_NOW;
                resources.Add(resource);
            }

            return resources;
        }

        internal static DateTimeOffset GetFileTimeFromTimeZone(TimeZoneInfo timeZone, TimeZoneInfo localTimeZone, DateTime dateTimeUtc)
        {
            DateTimeOffset fileDate;

            // For the local zone the DateTime is wrapped directly, so its Kind decides the offset
            // (Utc gives +00:00).
            if (timeZone == localTimeZone)
            {
                fileDate = new DateTimeOffset(dateTimeUtc);
            }
            else
            {
                // The value is treated as wall-clock time in timeZone, converted to UTC, then
                // shown with that zone's offset: 12:00 in a +02:00 zone becomes UTC 10:00,
                // returned as 12:00 +02:00.
                DateTime convertedUtc = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dateTimeUtc, DateTimeKind.Unspecified), timeZone);
                TimeSpan offset = timeZone.GetUtcOffset(convertedUtc);
                fileDate = new DateTimeOffset(convertedUtc).ToOffset(offset);
            }

            return fileDate;
        }

        /// <summary>
        /// Try to get out a valid time zone
        /// </summary>
        /// <param name="id">timezone id</param>
        /// <returns>System.TimeZoneInfo</returns>
        internal static TimeZoneInfo TryGetTimeZone(string id)
        {
            // The literal "local" is handled before the lookup, so it never reaches
            // FindSystemTimeZoneById.
            if (Strings.Compare(id, "local"))
            {
                return TimeZoneInfo.Local;
            }

            try
            {
                // Any lookup failure is swallowed, so an unknown id silently falls back to the
                // local zone below.
                return TimeZoneInfo.FindSystemTimeZoneById(id);
            }
            catch
            {
            }

            return TimeZoneInfo.Local;
        }

        internal static bool IsFileOld(DateTime fileDate, DateTime allowedDate)
        {
            // A file dated exactly at the allowed date already counts as old.
            return DateTime.Compare(fileDate, allowedDate) <= 0;
        }

        internal static bool IsChildFolderExcluded(BaseLocationConfiguration location, string dir)
        {
            // Whole-name matches are checked before the regex list, and either one is enough to
            // exclude the folder.
            return IsChildFolderExcludedByFullPath(location, dir)
                   || IsChildFolderExcludedByRegex(location, dir);
        }

        private static bool IsChildFolderExcludedByFullPath(BaseLocationConfiguration location, string dir)
        {
            return location.ExcludeChildFolders.Any(ecf => Strings.Compare(ecf.Name, dir, true));
        }

        private static bool IsChildFolderExcludedByRegex(BaseLocationConfiguration location, string dir)
        {
            return location
                .ExcludeChildFoldersByRegEx
                .Any(exclude => FilterHelper.RegExMatchOnFolderName(dir, exclude));
        }
    }
}
