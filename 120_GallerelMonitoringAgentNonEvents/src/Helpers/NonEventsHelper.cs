/*
 * Builds authenticated WebClient instances for a view and decides whether a view's scheduled check
 * should run now. CreateWebClient picks NTLM credentials, a bearer token from OAuthTokenService,
 * or the process's default credentials, according to the view's authentication type.
 * IsScheduledNow checks two things for each schedule interval: enough time has passed since the
 * last run, and now falls inside the interval's day-and-time window, which depends on the interval
 * type. The remaining helpers resolve ignore-date patterns against the current date and parse
 * timestamps as UTC.
 */
using log4net;
using Gallerel.MonitoringAgent.NonEvents.Models;
using Gallerel.MonitoringAgent.NonEvents.Models.Settings;
using Gallerel.MonitoringAgent.NonEvents.Models.Settings.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;

namespace Gallerel.MonitoringAgent.NonEvents.Helpers
{
    public static class NonEventsHelper
    {
        /// <summary>
        /// Returns null unless impersonation is enabled and both DomainUser and Password are
        /// non-blank; user and domain come from DomainUser through GetUser and GetDomain.
        /// </summary>
        internal static NetworkCredential GetNetworkCredential(Impersonation impersonation)
        {
            NetworkCredential networkCredential = null;

            if (impersonation != null && impersonation.Enabled
                && !string.IsNullOrWhiteSpace(impersonation.DomainUser)
                && !string.IsNullOrWhiteSpace(impersonation.Password))
            {
                networkCredential = new NetworkCredential(
                    impersonation.DomainUser.GetUser(),
                    impersonation.Password,
                    impersonation.DomainUser.GetDomain());
            }

            return networkCredential;
        }

        /// <summary>
        /// The caller owns and disposes the returned client. Any authentication type other than
        /// Impersonation or OAuth uses default credentials. Either of those two also falls back to
        /// default credentials when its settings are incomplete.
        /// </summary>
        public static WebClient CreateWebClient(IBaseView view, string additionalURI = null)
        {
            var webClient = new WebClient();

            switch (view.AuthenticationType)
            {
                case (int)AuthenticationType.Impersonation:
                    // This branch only requires user and password to be non-empty;
                    // Impersonation.Enabled is not consulted here.
                    if (view.Impersonation != null &&
                        !string.IsNullOrEmpty(view.Impersonation.DomainUser) &&
                        !string.IsNullOrEmpty(view.Impersonation.Password))
                    {
                        NetworkCredential networkCredential = new(
                            view.Impersonation.DomainUser.GetUser(),
                            view.Impersonation.Password,
                            view.Impersonation.DomainUser.GetDomain());

                        // The cache offers the credential only to NTLM challenges from requests
                        // under the registered URIs.
                        var localCredentialCash = new CredentialCache();

                        if (!string.IsNullOrWhiteSpace(additionalURI))
                        {
                            localCredentialCash.Add(new Uri(additionalURI), "NTLM", networkCredential);
                        }

                        // new Uri throws UriFormatException when view.URI is not an absolute URI.
                        localCredentialCash.Add(new Uri(view.URI), "NTLM", networkCredential);
                        webClient.Credentials = localCredentialCash;
                    }
                    else
                    {
                        webClient.UseDefaultCredentials = true;
                    }

                    break;

                case (int)AuthenticationType.OAuth:
                    if (view.OAuthSettings != null
                        && !string.IsNullOrWhiteSpace(view.OAuthSettings.TokenUrl)
                        && !string.IsNullOrWhiteSpace(view.OAuthSettings.ClientId)
                        && !string.IsNullOrWhiteSpace(view.OAuthSettings.ClientSecret?.ToString()))
                    {
                        // Runs synchronously and may return a cached token; a failed token request
                        // throws out of this method rather than falling back to default
                        // credentials.
                        var accessToken = OAuthTokenService.GetAccessToken(view.OAuthSettings);
                        webClient.Headers.Add(HttpRequestHeader.Authorization, $"Bearer {accessToken}");
                    }
                    else
                    {
                        webClient.UseDefaultCredentials = true;
                    }

                    break;

                default:
                    webClient.UseDefaultCredentials = true;
                    break;
            }

            return webClient;
        }

        /// <summary>
        /// True when any interval is both due since lastRun and covers now; no intervals yields
        /// false. Sorting leaves the Any result unchanged, but it parses Start.Time, so an
        /// unparsable start time can throw FormatException.
        /// </summary>
        internal static bool IsScheduledNow(this BaseView locationConfiguration, DateTime now, DateTime lastRun)
        {
            return locationConfiguration.SchedulingIntervals
                .OrderBy(t => { return t.Start.DayOfWeek; }, new DayOfWeekComparer())
                .ThenBy(t => TimeSpan.Parse(t.Start.Time, CultureInfo.InvariantCulture))
                .Any(scheduleInterval => IsIntervalDue(now, lastRun, scheduleInterval) && IsWithinScheduledTime(now, scheduleInterval));
        }

        private static bool IsIntervalDue(DateTime now, DateTime lastRun, ScheduleInterval scheduleInterval)
        {
            // Strictly later: with Interval "00:15:00" and lastRun 10:00, a check at exactly 10:15
            // is not due. An unparsable Interval throws.
            return now > lastRun.Add(TimeSpan.Parse(scheduleInterval.Interval, CultureInfo.InvariantCulture));
        }

        private static bool IsWithinScheduledTime(DateTime now, ScheduleInterval scheduleInterval)
        {
            // An unknown schedule type never matches, so that interval never triggers a run.
            return scheduleInterval.Type switch
            {
                ScheduleType.SingleRange => CheckSingleRangeSchedule(now, scheduleInterval),
                ScheduleType.MultipleDays => CheckMultipleDaysSchedule(now, scheduleInterval),
                _ => false
            };
        }

        private static bool CheckSingleRangeSchedule(DateTime now, ScheduleInterval scheduleInterval)
        {
            // The weekday range gates the days, and time bounds apply only on the start and end
            // days. For example, Monday 08:00 to Friday 18:00 covers all of Tuesday through
            // Thursday.
            return now.DayOfWeek.WeekDayIsBetweenInclusive(scheduleInterval.Start.DayOfWeek, scheduleInterval.End.DayOfWeek) &&
                   CheckIfTimeOfDayIsBetween(now, scheduleInterval.Start, scheduleInterval.End);
        }

        private static bool CheckMultipleDaysSchedule(DateTime now, ScheduleInterval scheduleInterval)
        {
            // Every selected day gets the same daily window; a null DaysOfWeek matches no day.
            return CheckIfDayOfWeekWithinSelectedDaysOfWeek(now.DayOfWeek, scheduleInterval.DaysOfWeek) &&
                   CheckIfTimeOfDayWithinStartAndEndDayTime(now.TimeOfDay, scheduleInterval.Start, scheduleInterval.End);
        }

        /// <summary>
        /// DayOfWeek runs from Sunday=0 to Saturday=6. When start is after end, the range wraps the
        /// week: Friday(5) to Monday(1) includes Sunday(0) but excludes Wednesday(3).
        /// </summary>
        public static bool WeekDayIsBetweenInclusive(this DayOfWeek weekday, DayOfWeek inclusiveStart, DayOfWeek inclusiveEnd)
        {
            if (inclusiveStart <= inclusiveEnd)
            {
                return weekday >= inclusiveStart && weekday <= inclusiveEnd;
            }

            return weekday >= inclusiveStart || weekday <= inclusiveEnd;
        }

        private static bool CheckIfDayOfWeekWithinSelectedDaysOfWeek(DayOfWeek dayOfWeek, DaysOfWeek daysOfWeek)
        {
            if (daysOfWeek == null)
            {
                return false;
            }

            return dayOfWeek switch
            {
                DayOfWeek.Monday => daysOfWeek.Monday,
                DayOfWeek.Tuesday => daysOfWeek.Tuesday,
                DayOfWeek.Wednesday => daysOfWeek.Wednesday,
                DayOfWeek.Thursday => daysOfWeek.Thursday,
                DayOfWeek.Friday => daysOfWeek.Friday,
                DayOfWeek.Saturday => daysOfWeek.Saturday,
                DayOfWeek.Sunday => daysOfWeek.Sunday,
                _ => false
            };
        }

        /// <summary>
        /// Both bounds are inclusive and the window does not cross midnight, so 22:00 to 06:00
        /// matches no time. An unparsable bound yields false.
        /// </summary>
        private static bool CheckIfTimeOfDayWithinStartAndEndDayTime(TimeSpan timeOfTheDay, DayTime start, DayTime end)
        {
            bool isMonitoringTimeOfTheDay = false;

            if (TimeSpan.TryParse(start.Time, CultureInfo.InvariantCulture, out TimeSpan startTimeOfTheDay) &&
                TimeSpan.TryParse(end.Time, CultureInfo.InvariantCulture, out TimeSpan endTimeOfTheDay))
            {
                if (startTimeOfTheDay <= timeOfTheDay && timeOfTheDay <= endTimeOfTheDay)
                {
                    isMonitoringTimeOfTheDay = true;
                }
            }

            return isMonitoringTimeOfTheDay;
        }


        /// <summary>
        /// Callers check the weekday range first, so a day that is neither the start day nor the
        /// end day lies inside the range and is covered all day.
        /// </summary>
        private static bool CheckIfTimeOfDayIsBetween(DateTime now, DayTime start, DayTime end)
        {
            bool isMonitoringTimeOfTheDay = false;
            var timeOfTheDay = now.TimeOfDay;
            var nowsDayOfWeek = now.DayOfWeek;

            if (nowsDayOfWeek != start.DayOfWeek && nowsDayOfWeek != end.DayOfWeek)
            {
                isMonitoringTimeOfTheDay = true;
            }
            else if (nowsDayOfWeek == start.DayOfWeek && nowsDayOfWeek == end.DayOfWeek)
            {
                isMonitoringTimeOfTheDay = CheckIfTimeOfDayWithinStartAndEndDayTime(timeOfTheDay, start, end);
            }
            else if (nowsDayOfWeek == start.DayOfWeek)
            {
                isMonitoringTimeOfTheDay = CheckIfTimeOfDayIsAfterStartTimeInclusive(start, isMonitoringTimeOfTheDay, timeOfTheDay);
            }
            else if (nowsDayOfWeek == end.DayOfWeek)
            {
                isMonitoringTimeOfTheDay = CheckIfTimeOfDayIsBeforeEndTimeInclusive(end, isMonitoringTimeOfTheDay, timeOfTheDay);
            }

            return isMonitoringTimeOfTheDay;
        }

        /// <summary>
        /// The incoming flag is returned unchanged when the time is before start or start.Time does
        /// not parse; the only caller passes false.
        /// </summary>
        private static bool CheckIfTimeOfDayIsAfterStartTimeInclusive(DayTime start, bool isMonitoringTimeOfTheDay, TimeSpan timeOfTheDay)
        {
            if (TimeSpan.TryParse(start.Time, CultureInfo.InvariantCulture, out TimeSpan startTimeOfTheDay))
            {
                if (timeOfTheDay >= startTimeOfTheDay)
                {
                    isMonitoringTimeOfTheDay = true;
                }
            }

            return isMonitoringTimeOfTheDay;
        }

        private static bool CheckIfTimeOfDayIsBeforeEndTimeInclusive(DayTime end, bool isMonitoringTimeOfTheDay, TimeSpan timeOfTheDay)
        {
            if (TimeSpan.TryParse(end.Time, CultureInfo.InvariantCulture, out TimeSpan endTimeOfTheDay))
            {
                if (timeOfTheDay <= endTimeOfTheDay)
                {
                    isMonitoringTimeOfTheDay = true;
                }
            }

            return isMonitoringTimeOfTheDay;
        }

        /// <summary>
        /// A null or empty list never skips. Each pattern is resolved against now and compared with
        /// firstEventDateTime by calendar year, month and day only, using each value's own offset.
        /// The ordering does not change the result, and a pattern DateTime.Parse rejects throws.
        /// </summary>
        internal static bool SkipIfStartsOnThisDate(List<IgnoreDate> ignoreDates, DateTimeOffset now, DateTimeOffset firstEventDateTime)
        {
            if (ignoreDates == null)
            {
                return false;
            }

            return ignoreDates.Select(igd => GetIgnoredDate(igd, now))
                .OrderBy(igd => igd)
                .Any(igDate => firstEventDateTime.Day == igDate.Day && firstEventDateTime.Month == igDate.Month && firstEventDateTime.Year == igDate.Year);
        }

        /// <summary>
        /// YYYY, MM and DD are replaced by unpadded numbers from utcTimeNow. So "YYYY-MM-01" gives
        /// the first of the current month, and "YYYY-12-25" recurs every year. Parsing uses the
        /// invariant culture and throws on failure.
        /// </summary>
        public static DateTime GetIgnoredDate(IgnoreDate ignoredDate, DateTimeOffset utcTimeNow)
        {
            return DateTime.Parse(ignoredDate.Date
                .Replace("YYYY", utcTimeNow.Year.ToString())
                .Replace("MM", utcTimeNow.Month.ToString())
                .Replace("DD", utcTimeNow.Day.ToString()), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Text without an offset is taken as UTC and text with one is converted, so a successful
        /// result has Utc kind; on failure utcDate is default.
        /// </summary>
        public static bool TryParseDate(string dateString, out DateTime utcDate)
        {
            return DateTime.TryParse(dateString, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out utcDate);
        }
    }
}
