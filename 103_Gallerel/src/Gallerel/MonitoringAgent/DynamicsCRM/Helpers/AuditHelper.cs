/*
 * Turns the login data stored for one Dynamics CRM instance into monitoring output: a status
 * resource, a daily login grid in two-hour slots, an hourly bar data set, a paged inactive-user
 * grid and a gzip-compressed CSV export. The status, inactive grid and CSV each load per-user
 * last-login rows through SystemUsersDataAccess. They then compare each logon with error and
 * warning cutoffs taken from the instance's InactiveUserOptions, using IsLogonOld. The inactive
 * grid and the CSV classify users in the same way. The CSV text goes to GetCsvFile, which gzips it
 * through CopyTo. No state is shared; each method works only on its arguments.
 */
using System;
using System.IO.Compression;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using CsvHelper.Configuration;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Models.Generic.Metrics.DataSet;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

using Gallerel.MonitoringAgent.DynamicsCRM.DAL.Data;
using Gallerel.MonitoringAgent.DynamicsCRM.Models;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Settings.Interfaces;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.ViewModels;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Helpers
{
    public static class AuditHelper
    {
        #region METHODS

        /// <summary>
        /// Converts the user access state of the specified instance to a resource.
        /// </summary>
        /// <param name="_settings">The settings.</param>
        /// <param name="crm">The instance.</param>
        /// <returns></returns>
        internal static Resource ConvertToResource(ref ExtendedServiceSettings _settings, DynamicsCRMObject crm)
        {
            // Starts as Online, and stays that way with no log text when the inactive-user check
            // is skipped because its options are missing or disabled.
            var ret = new Resource { Name = "User access", CategoryId = DynamicsCRMCategories.Audit, StatusCode = ResourceStatusCode.Online, ApplicationId = crm.ApplicationId, Description = "Subsequent access by users to MS Dynamics CRM may not be logged for the next 4 hours from a previous log post" };

            // Loads one row per system user of the instance, each with its last logon, creation
            // time and licence fields.
            var usersQueries = new SystemUsersDataAccess(_settings.MonitorAgentConnectionString);
            var systemUsers = usersQueries.Select_ActionLastLogin(crm.DynamicsInstance);

            // Runs the check when no login-fetch error is recorded or the recorded one is over an
            // hour old. For example, an error at 10:00 UTC blocks the check until just after 11:00
            // UTC; exactly 11:00 still fails the strict less-than.
            if (crm.AuditLogUserLoginsError == null || crm.AuditLogUserLoginsError.UtcDateTime.Add(TimeSpan.FromHours(1)) < DateTime.UtcNow)
            {
                if (crm.InactiveUserOptions != null && crm.InactiveUserOptions.Enabled)
                {
                    ret.LogText = "";

                    // Drops seconds and sub-seconds, so the cutoffs move in whole-minute steps;
                    // 14:37:52 becomes 14:37:00.
                    var now = DateTimeOffset.Now;
                    now = new DateTimeOffset(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, now.Offset);
                    // A logon at or before errorTimePast counts as error-old. With a 30-day
                    // ErrorTimeSpan, a logon exactly 30 days before the truncated now already
                    // qualifies, because IsLogonOld uses <=.
                    var errorTimePast = now.Subtract(crm.InactiveUserOptions.ErrorTimeSpan);
                    var warningTimePast = now.Subtract(crm.InactiveUserOptions.WarningTimeSpan);
                    var inActive = ResourceStatusCode.Online;

                    // Except drops users listed in InactiveUserSpecifics, matching them through
                    // the username comparer. It also yields each remaining user only once under
                    // that comparer.
                    foreach (var systemUser in systemUsers.Except(crm.InactiveUserSpecifics, new IUsername_Comparer()))
                    {
                        if (systemUser.LastLogon != null)
                        {
                            // The error cutoff is tested first, so one error-old user ends the
                            // scan as Offline even if an earlier user had already set Warning.
                            if (IsLogonOld(systemUser.LastLogon.Value, errorTimePast))
                            {
                                inActive = ResourceStatusCode.Offline; // Bad user exist, and CRM License cost, notify
                                break;// Found inactive user, stop for loop
                            }

                            // Warning is only ever set, never cleared back to Online. The loop
                            // therefore ends holding the worst state seen: Online, then Warning,
                            // then Offline.
                            if (IsLogonOld(systemUser.LastLogon.Value, warningTimePast))
                            {
                                // Set to warning, may be old, but check if another user are inactive that has older stuff
                                inActive = ResourceStatusCode.Warning;
                            }
                        }
                        else
                        {
                            // NULL are interpreted as older than
                            inActive = ResourceStatusCode.Offline; // Bad user exist, and CRM License cost, notify
                            break;// Found inactive user, stop for loop
                        }
                    }

                    // Only Warning or Offline can be assigned in the loop, so any value above
                    // Online means at least one stale or never-logged-in user was found.
                    if (inActive > ResourceStatusCode.Online) // Has found users that are older than time given
                    {
                        if (inActive == ResourceStatusCode.Warning)
                            ret.LogText = "Warning inactive users found, you might be able to optimize license usage";
                        else if (inActive == ResourceStatusCode.Offline)
                            ret.LogText = "Error inactive users found, you might be able to optimize license usage";

                        ret.StatusCode = inActive;
                    }
                }

            }
            else
            {
                // Unknown marks that login data could not be fetched within the last hour, so the
                // inactive check was not attempted.
                ret.StatusCode = ResourceStatusCode.Unknown;
                // Uses an exact type match, so subclasses of MessageSecurityException fall through
                // to the generic message. The inner exception text is appended only when one
                // exists.
                if (crm.AuditLogUserLoginsError != null && crm.AuditLogUserLoginsError.Exception.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) && crm.AuditLogUserLoginsError.Exception.InnerException != null)
                {
                    ret.LogText = "The Monitor Agent could not logon and get user access information from Dynamics CRM. Check the Organization Uri and credentials for instance with name '" + crm.Name + "'.\r\nError : '" + crm.AuditLogUserLoginsError.Exception.InnerException.Message + "', see diagnostic log for more information";
                }
                else
                {
                    ret.LogText = "The Monitor Agent could not logon and get user access information from Dynamics CRM, see diagnostic log for more information";
                }
            }

            return ret;
        }

        /// <summary>
        /// Converts the specified user logins.
        /// </summary>
        /// <param name="_settings">The settings.</param>
        /// <param name="userLogins">The user logins.</param>
        /// <returns></returns>
        internal static List<UserLoginRowViewModel> ConvertToGrid(ref ExtendedServiceSettings _settings, List<DbSystemUserAudit> userLogins)
        {
            // Each row is one user on one local calendar day.
            var ret = new List<UserLoginRowViewModel>();
            // Holds the last day whose label was written, so SDate is filled only on the first row
            // of each day.
            var saveDate = DateTime.MinValue;

            // Groups logins by the local calendar date of CreatedOn, newest day first.
            var res = from u in userLogins
                      group u by u.CreatedOn.LocalDateTime.Date into ds
                      orderby ds.Key descending
                      select ds;

            foreach (var dateGroup in res)
            {
                // Within one day, logins are grouped per system user id in ascending id order.
                var resItem = from i in dateGroup
                              group i by i.SystemUser.SystemUserId into userLoginGrps
                              orderby userLoginGrps.Key
                              select userLoginGrps;

                foreach (var userLogin in resItem)
                {
                    var viewModelRow = new UserLoginRowViewModel();

                    // Each group key is a distinct date, so this holds for the first user row of
                    // every day; later rows leave SDate empty and the day shows once.
                    if (saveDate != dateGroup.Key)
                    {
                        viewModelRow.SDate = DateTimes.ToFormatedShortDate(dateGroup.Key, _settings.CultureInfo);
                        saveDate = dateGroup.Key;
                    }

                    viewModelRow.Date = dateGroup.Key;
                    // Takes the name from the first login in the group; every login is expected to
                    // carry its SystemUser.
                    viewModelRow.FullName = userLogin.First().SystemUser!.FullName;
                    // Twelve half-open two-hour buckets on local time of day, from [00:00, 02:00)
                    // up to [22:00, midnight). Each login lands in exactly one bucket; for
                    // example, 03:15 counts in H02.
                    viewModelRow.H00 = userLogin.Count(l => l.CreatedOn.LocalDateTime.TimeOfDay < new TimeSpan(2, 0, 0));
                    viewModelRow.H02 = userLogin.Count(l => l.CreatedOn.LocalDateTime.TimeOfDay >= new TimeSpan(2, 0, 0) && l.CreatedOn.LocalDateTime.TimeOfDay < new TimeSpan(4, 0, 0));
                    viewModelRow.H04 = userLogin.Count(l => l.CreatedOn.LocalDateTime.TimeOfDay >= new TimeSpan(4, 0, 0) && l.CreatedOn.LocalDateTime.TimeOfDay < new TimeSpan(6, 0, 0));
                    viewModelRow.H06 = userLogin.Count(l => l.CreatedOn.LocalDateTime.TimeOfDay >= new TimeSpan(6, 0, 0) && l.CreatedOn.LocalDateTime.TimeOfDay < new TimeSpan(8, 0, 0));
                    viewModelRow.H08 = userLogin.Count(l => l.CreatedOn.LocalDateTime.TimeOfDay >= new TimeSpan(8, 0, 0) && l.CreatedOn.LocalDateTime.TimeOfDay < new TimeSpan(10, 0, 0));
                    viewModelRow.H10 = userLogin.Count(l => l.CreatedOn.LocalDateTime.TimeOfDay >= new TimeSpan(10, 0, 0) && l.CreatedOn.LocalDateTime.TimeOfDay < new TimeSpan(12, 0, 0));
                    viewModelRow.H12 = userLogin.Count(l => l.CreatedOn.LocalDateTime.TimeOfDay >= new TimeSpan(12, 0, 0) && l.CreatedOn.LocalDateTime.TimeOfDay < new TimeSpan(14, 0, 0));
                    viewModelRow.H14 = userLogin.Count(l => l.CreatedOn.LocalDateTime.TimeOfDay >= new TimeSpan(14, 0, 0) && l.CreatedOn.LocalDateTime.TimeOfDay < new TimeSpan(16, 0, 0));
                    viewModelRow.H16 = userLogin.Count(l => l.CreatedOn.LocalDateTime.TimeOfDay >= new TimeSpan(16, 0, 0) && l.CreatedOn.LocalDateTime.TimeOfDay < new TimeSpan(18, 0, 0));
                    viewModelRow.H18 = userLogin.Count(l => l.CreatedOn.LocalDateTime.TimeOfDay >= new TimeSpan(18, 0, 0) && l.CreatedOn.LocalDateTime.TimeOfDay < new TimeSpan(20, 0, 0));
                    viewModelRow.H20 = userLogin.Count(l => l.CreatedOn.LocalDateTime.TimeOfDay >= new TimeSpan(20, 0, 0) && l.CreatedOn.LocalDateTime.TimeOfDay < new TimeSpan(22, 0, 0));
                    viewModelRow.H22 = userLogin.Count(l => l.CreatedOn.LocalDateTime.TimeOfDay >= new TimeSpan(22, 0, 0));

                    ret.Add(viewModelRow);
                }
            }

            return ret;
        }

        internal static BarIntDataSet ConvertToBarIntDataSet(ref ExtendedServiceSettings _settings, List<DbSystemUserAudit> auditLogUserLogins)
        {
            var ret = new BarIntDataSet { label = "TODO", data = new List<int>() };

            // Builds 24 counts, where index i holds logins whose Changed time of day falls in
            // [i:00, i+1:00). Time of day is read straight from Changed, with no local conversion.
            for (int i = 0; i < 24; i++)
            {
                var hourNext = i + 1;
                // At i = 23 the upper bound is TimeSpan(24,0,0), one full day, which every time of
                // day is below, so 23:xx logins are counted. Count runs at once, so capturing i is
                // safe.
                ret.data.Add(auditLogUserLogins.Count(l => l.Changed.TimeOfDay >= new TimeSpan(i, 0, 0) && l.Changed.TimeOfDay < new TimeSpan(hourNext, 0, 0)));
            }

            return ret;
        }

        /// <summary>
        /// Converts the inactive to grid.
        /// </summary>
        /// <param name="_settings">The settings.</param>
        /// <returns></returns>
        internal static List<UserInactiveRowViewModel> ConvertInactiveToGrid(ref ExtendedServiceSettings _settings, DynamicsCRMObject crm, out PaginationViewModel paginationViewModel, int page, int numberOfItems)
        {
            var ret = new List<UserInactiveRowViewModel>();

            // Converts local now to an offset value and truncates to the minute, as in
            // ConvertToResource. InactiveUserOptions must be set, since it is read without a null
            // check.
            var now = (DateTimeOffset)DateTime.Now;
            now = new DateTimeOffset(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, now.Offset);
            var errorTimePast = now.Subtract(crm.InactiveUserOptions.ErrorTimeSpan);
            var warningTimePast = now.Subtract(crm.InactiveUserOptions.WarningTimeSpan);

            var comparer = new IUsername_Comparer();

            var usersQueries = new SystemUsersDataAccess(_settings.MonitorAgentConnectionString);
            var systemUsers = usersQueries.Select_ActionLastLogin(crm.DynamicsInstance);


            // Non-excluded users come first, because false sorts before true. Then comes oldest
            // LastLogon, with users who never logged on ahead of all dated logons, since null
            // sorts first. CreatedOn and FullName break ties.
            foreach (var systemUser in systemUsers.OrderBy(u => crm.InactiveUserSpecifics.Contains(u, comparer)).ThenBy(u => u.LastLogon).ThenBy(u => u.CreatedOn).ThenBy(u => u.FullName))
            {
                var statusCode = ResourceStatusCode.Online;
                string warningDisplayTime = string.Empty;
                var lastLogon = systemUser.LastLogon;

                // Users listed in InactiveUserSpecifics still appear, but keep Online status and
                // an empty time.
                if (!crm.InactiveUserSpecifics.Contains(systemUser, comparer))
                {

                    if (lastLogon is not null)
                    {
                        // The error cutoff is tested before the warning cutoff, so the older
                        // condition wins.
                        if (IsLogonOld(lastLogon.Value, errorTimePast))
                            statusCode = ResourceStatusCode.Offline;
                        else if (IsLogonOld(lastLogon.Value, warningTimePast))
                            statusCode = ResourceStatusCode.Warning;

                        // Removes the logon's seconds so both ends are minute-aligned. With now
                        // 14:37:00 and a logon at 12:05:48, the span measured is from 12:05:00,
                        // which is 2h32m.
                        warningDisplayTime = TimeSpans.ToReadableString(now.Subtract(lastLogon.Value.AddSeconds(-lastLogon.Value.Second)));
                    }
                    else
                    {
                        // If creae time is old, assume we don't want any logs from a system user, else we are not sure yet v(^_^)v
                        if (IsLogonOld(systemUser.CreatedOn, warningTimePast))
                        {
                            // A user who never logged on and was created before the warning cutoff
                            // is shown as Offline with "-".
                            warningDisplayTime = "-";
                            statusCode = ResourceStatusCode.Offline;
                        }
                        else
                        {
                            // A recently created user with no logon stays Online and is marked
                            // "*new" instead.
                            warningDisplayTime = "*new";
                        }
                    }
                }

                // Dates are formatted in local time with the configured culture; a missing logon
                // shows as "N/A".
                ret.Add(new UserInactiveRowViewModel
                {
                    Username = systemUser.Username,
                    FullName = systemUser.FullName,
                    CreatedOn = systemUser.CreatedOn.LocalDateTime.ToFormattedDateTime(_settings.CultureInfo),
                    LastLogon = lastLogon?.LocalDateTime.ToFormattedDateTime(_settings.CultureInfo) ?? "N/A",
                    StatusCode = statusCode,
                    Time = warningDisplayTime,
                    calType = systemUser.CALType,
                    AccessModeValue = systemUser.AccessMode,
                    IsLicensed = systemUser.IsLicensed,
                });
            }

            // Counted before paging, so the pagination model reflects every user, not just the
            // current page.
            var totalCount = ret.Count;

            // page is 1-based. Page 3 with 20 items skips 40 rows and takes up to 20. A page at or
            // below 1 gives a skip of zero or less, which Skip treats as no skip.
            ret = ret.Skip(numberOfItems * (page - 1)).Take(numberOfItems).ToList();

            // Page links are generated from the full count, the current page and the page size.
            paginationViewModel = new PaginationViewModel(totalCount, page, numberOfItems);
            paginationViewModel.GeneratePages();

            return ret;
        }

        /// <summary>
        /// Converts the inactive to CSV.
        /// </summary>
        /// <param name="_settings">The settings.</param>
        /// <returns></returns>
        internal static Transfer ConvertInactiveToCSV(ref ExtendedServiceSettings _settings, DynamicsCRMObject crm, string delimiter)
        {
            // Same minute-truncated now and the same cutoffs as the grid, so exported statuses
            // match the screen at the same minute.
            var now = DateTimeOffset.Now;
            now = new DateTimeOffset(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, now.Offset);
            var errorTimePast = now.Subtract(crm.InactiveUserOptions.ErrorTimeSpan);
            var warningTimePast = now.Subtract(crm.InactiveUserOptions.WarningTimeSpan);

            string outputData;
            using (var textWriter = new StringWriter())
            {
                // The culture comes from the settings through TryCultureOrCurrent; the field
                // delimiter is chosen by the caller.
                var configuration = new CsvConfiguration(_settings.CultureInfo.TryCultureOrCurrent(), null) { Delimiter = delimiter };
                // The CsvWriter must be disposed before textWriter.ToString() so its buffered
                // fields are flushed into the string.
                using (var csv = new CsvHelper.CsvWriter(textWriter, configuration, false))
                {
                    // Eight header columns, in the same order as the fields written for each user
                    // row below.
                    csv.WriteField("StatusCode");
                    csv.WriteField("User name");
                    csv.WriteField("Full name");
                    csv.WriteField("Time since last login");
                    csv.WriteField("Last Logon");
                    csv.WriteField("User created");

                    csv.WriteField("License Type");
                    csv.WriteField("Access Mode");

                    csv.NextRecord();

                    var usersQueries = new SystemUsersDataAccess(_settings.MonitorAgentConnectionString);
                    var systemUsers = usersQueries.Select_ActionLastLogin(crm.DynamicsInstance);

                    // Users are ordered as in the grid, except that there is no CreatedOn
                    // tiebreak; ties on LastLogon fall straight to FullName.
                    var comparer = new IUsername_Comparer();

                    // Filter removed to be consistent in gui and csv
                    foreach (var systemUsesr in systemUsers.OrderBy(u => crm.InactiveUserSpecifics.Contains(u, comparer)).ThenBy(u => u.LastLogon).ThenBy(u => u.FullName))
                    {
                        var statusCode = ResourceStatusCode.Online;
                        string warningDisplayTime = string.Empty;
                        var lastLogon = systemUsesr.LastLogon;

                        // Applies the same status and time rules as ConvertInactiveToGrid,
                        // including the "-" and "*new" markers for users who never logged on.
                        if (!crm.InactiveUserSpecifics.Contains(systemUsesr, comparer))
                        {
                            if (lastLogon is not null)
                            {
                                if (IsLogonOld(lastLogon.Value, errorTimePast))
                                    statusCode = ResourceStatusCode.Offline;
                                else if (IsLogonOld(lastLogon.Value, warningTimePast))
                                    statusCode = ResourceStatusCode.Warning;

                                warningDisplayTime = TimeSpans.ToReadableString(now.Subtract(lastLogon.Value.AddSeconds(-lastLogon.Value.Second)));
                            }
                            else
                            {
                                if (IsLogonOld(systemUsesr.CreatedOn, warningTimePast))
                                {
                                    warningDisplayTime = "-";
                                    statusCode = ResourceStatusCode.Offline;
                                }
                                else
                                {
                                    warningDisplayTime = "*new";
                                }
                            }
                        }

                        // Written in header order; IsLicensed, shown in the grid, is not exported.
                        csv.WriteField(statusCode);
                        csv.WriteField(systemUsesr.Username);
                        csv.WriteField(systemUsesr.FullName);
                        csv.WriteField(warningDisplayTime);
                        csv.WriteField(lastLogon?.LocalDateTime.ToFormattedDateTime(_settings.CultureInfo) ?? "N/A");
                        csv.WriteField(systemUsesr.CreatedOn.LocalDateTime.ToFormattedDateTime(_settings.CultureInfo));

                        csv.WriteField(systemUsesr.CALType);
                        csv.WriteField(systemUsesr.AccessMode);

                        csv.NextRecord();
                    }
                }

                outputData = textWriter.ToString();
            }


            // The instance name becomes part of the download file name.
            var transferFile = GetCsvFile(outputData, "UserAccess-" + crm.Name + ".csv");
            return transferFile;
        }

        internal static Transfer GetCsvFile(string data, string filename)
        {
            // Size and Content are filled below with the compressed bytes.
            var ret = new Transfer { ContentType = "text/csv", Format = FileFormat.GZip, Name = filename };

            using (var stream = new MemoryStream())
            {
                // The GZipStream must be disposed before ToArray so the gzip footer is written.
                // ToArray still works after disposal has closed the MemoryStream.
                using (var archive = new GZipStream(stream, CompressionMode.Compress))
                {
                    CopyTo(data.GenerateStreamFromString(), archive);
                }

                byte[] zipBuffer = stream.ToArray();

                // Size is the compressed length, not the length of the CSV text.
                ret.Size = zipBuffer.Length;
                ret.Content = zipBuffer;
            }

            return ret;
        }

        private static void CopyTo(Stream src, Stream dest)
        {
            // Copies in 4096-byte chunks until Read returns 0. Only cnt bytes are written, so a
            // short final read adds no stale buffer bytes.
            byte[] bytes = new byte[4096];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }

        private static bool IsLogonOld(DateTimeOffset logonDate, DateTimeOffset allowedDate)
        {
            // True when the logon is at or before the allowed date, so a logon exactly on the
            // cutoff already counts as old.
            return DateTimeOffset.Compare(logonDate, allowedDate) <= 0;
        }

        #endregion
    }
}
