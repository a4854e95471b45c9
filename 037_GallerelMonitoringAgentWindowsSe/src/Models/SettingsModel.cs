/*
 * Checks the agent's settings tree in one pass and reports every problem it finds as a coded
 * Error, rather than stopping at the first one. IsValidConfiguration first runs checks that span
 * all groups: duplicate group names, duplicate server names, and certificate store options enabled
 * in more than one group. It then walks each non-null group to check servers, disks, filters, exit
 * codes, event logs, uptime spans, restart duration and PowerShell collections. Certificate and
 * IIS checks for a group are handed to private helpers that append to the same errors list they
 * receive. The result is true only when that list ends empty, so a null Groups list yields true
 * with no errors.
 */
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.RegEx;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.MonitoringAgent.WindowsServer.Helpers;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Gallerel.MonitoringAgent.WindowsServer.Models
{

    /// <summary>
    /// Root of the agent settings. Only Groups is inspected by validation; Environment, Debug,
    /// Version and DiagnosticsOptions are carried without any checks here.
    /// </summary>
    public class SettingsModel
    {
        public string Environment { get; set; }
        public bool Debug { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// Every loop in IsValidConfiguration skips null entries in this list, and a null list
        /// means no checks run at all.
        /// </summary>
        public List<GroupConfiguration> Groups { get; set; }
        public DiagnosticsOptions DiagnosticsOptions { get; set; }

        /// <summary>
        /// Validates the configuration settings of all groups.
        /// </summary>
        public bool IsValidConfiguration(out List<Error> errors)
        {
            // One flag is reused by each first-duplicate scan. It is reset to false before every
            // later scan so that a finding from one scan never triggers the error of the next.
            bool isInvalidConfiguration = false;
            // The out list is always assigned a new instance, so callers get an empty list rather
            // than null when there is nothing to report.
            errors = new List<Error>();

            // Validate Group Name Uniqueness (WIN-001)
            if (Groups != null)
            {
                // Check for GroupConfiguration names that are not unique (case-insensitive).
                HashSet<string> nameSet = new HashSet<string>();
                // Names are lower-cased before insertion, so 'Web' and 'WEB' collide. HashSet.Add
                // returning false marks the first repeat, and the break ends the scan there, so at
                // most one error is added however many duplicates exist. Null groups and empty
                // names are ignored, so two unnamed groups are not duplicates.
                for (int i = 0; i < Groups.Count; i++)
                {
                    GroupConfiguration monitor = Groups[i];

                    if (monitor != null && !string.IsNullOrEmpty(monitor.Name))
                    {
                        // ToLower follows the current culture's casing rules, so the
                        // case-insensitive match depends on the culture the agent runs under.
                        string lowerName = monitor.Name.ToLower();
                        if (!nameSet.Add(lowerName))
                        {
                            isInvalidConfiguration = true;
                            break;
                        }
                    }
                }

                if (isInvalidConfiguration)
                {
                    errors.Add(new Error
                    {
                        Code = "WIN-001",
                        Title = "Duplicate Group Name",
                        Message = "Each group configuration requires a unique name. Ensure all group names are distinct."
                    });
                }

                // Validate Server Name Uniqueness Across Groups (WIN-002)
                HashSet<string> serverNameSet = new HashSet<string>();
                // Server names must be unique across all groups, not just within one, so a single
                // set spans every group. The outer loop condition stops visiting further groups
                // once the inner break has set the flag.
                isInvalidConfiguration = false;

                for (int groupIndex = 0; groupIndex < Groups.Count && !isInvalidConfiguration; groupIndex++)
                {
                    GroupConfiguration group = Groups[groupIndex];
                    // A null group, or a group without a Servers list, adds nothing to the
                    // cross-group set.
                    if (group?.Servers == null) continue;

                    for (int serverIndex = 0; serverIndex < group.Servers.Count; serverIndex++)
                    {
                        WindowsServerEntry server = group.Servers[serverIndex];

                        if (server != null && !string.IsNullOrEmpty(server.Name))
                        {
                            string lowerServerName = server.Name.ToLower();
                            if (!serverNameSet.Add(lowerServerName))
                            {
                                isInvalidConfiguration = true;
                                break;
                            }
                        }
                    }
                }

                // This finding carries the same code as the duplicate group name finding and is
                // told apart only by its Title and Message.
                if (isInvalidConfiguration)
                {
                    errors.Add(new Error
                    {
                        Code = "WIN-001",
                        Title = "Duplicate Server Name",
                        Message = "Each Windows Server requires a unique display name across all groups. Ensure all server display names are distinct."
                    });
                }

                // Validate the agent service account store and impersonation settings are not enabled in multiple groups (CERT-UA-001, CERT-UA-002)
                // Both only work on the LOCAL machine, so each can only be enabled in one group per agent instance.
                List<GroupConfiguration> groupsWithCurrentUser = Groups.Where(g => g?.CertificateUsage?.StoreLocationCurrentUser == true).ToList();
                // A group counts toward CERT-UA-002 only when the option is on and at least one
                // other user is listed, because a null count compared with 0 is false. A group
                // with the flag set but no users is left to CERT-IMP-002 in
                // OtherUsersCertificateConfigValidation.
                List<GroupConfiguration> groupsWithImpersonation = Groups.Where(g => g?.CertificateUsage?.StoreLocationOtherUsers == true
                    && g?.CertificateUsage?.OtherUsers?.Count > 0).ToList();

                // One group with the current-user store is allowed. Example: groups A and B both
                // enabling it produce the list 'A', 'B' in the message.
                if (groupsWithCurrentUser.Count > 1)
                {
                    string currentUserGroupNames = string.Join(", ", groupsWithCurrentUser.Select(g => $"'{g.Name}'"));
                    errors.Add(new Error
                    {
                        Code = "CERT-UA-001",
                        Title = "Agent Service Account Enabled in Multiple Groups",
                        Message = $"The 'Monitor Agent Service Account Personal Store' option can only be enabled in ONE group because it only works on the LOCAL machine where the agent is installed. Currently enabled in the following groups: {currentUserGroupNames}."
                    });
                }

                if (groupsWithImpersonation.Count > 1)
                {
                    string groupNames = string.Join(", ", groupsWithImpersonation.Select(g => $"'{g.Name}'"));
                    errors.Add(new Error
                    {
                        Code = "CERT-UA-002",
                        Title = "Impersonated Users Enabled in Multiple Groups",
                        Message = $"The 'Impersonated users' option can only be enabled in ONE group because impersonation only works on the LOCAL machine where the agent is installed. Currently enabled in the following groups: {groupNames}."
                    });
                }

                // Validate each group for regex patterns in names and applications
                foreach (GroupConfiguration group in Groups.Where(g => g != null))
                {
                    // Validate Group Name for backslashes (GRP-001-REGEX)
                    if (IsInvalidNamePattern(group.Name, @"\\"))
                    {
                        // Reached when the group name contains a backslash anywhere, since the
                        // pattern @"\\" matches one literal backslash. Null or empty names never
                        // reach this because IsInvalidNamePattern returns false for them.
                        errors.Add(new Error
                        {
                            Code = "GRP-001-REGEX",
                            Title = "Invalid Group Name",
                            Message = $"Remove the backslash '\\' from Windows Server Group name '{group.Name}'. Backslashes are reserved characters and cannot be used in group names."
                        });
                    }

                    // Validate Server Names and Usernames (SRV-001-REGEX, SRV-010, SRV-011, SRV-012)
                    if (group.Servers != null)
                    {
                        // Null server entries are filtered out. The checks below are independent,
                        // so one server can add several errors at once.
                        foreach (WindowsServerEntry server in group.Servers.Where(s => s != null))
                        {
                            if (IsInvalidNamePattern(server.Name, @"\\"))
                            {
                                errors.Add(new Error
                                {
                                    Code = "SRV-001-REGEX",
                                    Title = "Invalid Server Name",
                                    Message = $"Remove the backslash '\\' from Windows Server name '{server.Name}' (Group: '{group.Name}'). Backslashes are reserved characters and cannot be used in server names."
                                });
                            }

                            // The optional per-server account must be DOMAIN\User and is only for remote servers.
                            int backslashIndex = server.UserName?.IndexOf('\\') ?? -1;

                            // backslashIndex is -1 when UserName is null or holds no backslash,
                            // and 0 when it starts with one; a trailing backslash leaves no user
                            // part, and all three cases fail. Because a null name yields -1, the
                            // || short-circuits before Length is read. Example: CORP\svc has index
                            // 4 and length 8 and passes, while CORP\ has index 4, equal to length
                            // 5 minus 1, and fails.
                            if (server.UseAuthentication && (backslashIndex <= 0 || backslashIndex == server.UserName.Length - 1))
                            {
                                errors.Add(new Error
                                {
                                    Code = "SRV-010",
                                    Title = "Account User Name Not DOMAIN\\User",
                                    Message = $"Enter the user name as DOMAIN\\User (for a local account on the server: SERVERNAME\\User) for Windows Server '{server.Name}' (Group: '{group.Name}'), or clear 'Use a different account for this server'."
                                });
                            }

                            // When SecurityValidationHelper.IsLocalAddress returns true for the
                            // server's Address, the per-server account is rejected. This check is
                            // independent of SRV-010, so a local server with a malformed user name
                            // gets both errors.
                            if (server.UseAuthentication && Helpers.SecurityValidationHelper.IsLocalAddress(server.Address))
                            {
                                errors.Add(new Error
                                {
                                    Code = "SRV-011",
                                    Title = "Account Not For Local Server",
                                    Message = $"A different account is only for remote servers. Clear 'Use a different account for this server' for Windows Server '{server.Name}' (Group: '{group.Name}'); the agent monitors its own server with its own account."
                                });
                            }

                            // Only a null or empty result from GetPassword is rejected, so a
                            // whitespace-only password passes here. The collection password check
                            // below uses IsNullOrWhiteSpace instead.
                            if (server.UseAuthentication && string.IsNullOrEmpty(server.GetPassword()))
                            {
                                errors.Add(new Error
                                {
                                    Code = "SRV-012",
                                    Title = "Account Password Missing",
                                    Message = $"Enter the password for the account '{server.UserName}' on Windows Server '{server.Name}' (Group: '{group.Name}'), or clear 'Use a different account for this server'."
                                });
                            }
                        }
                    }

                    // Validate FreeDiskSpecific Name Uniqueness within Group (WIN-003)
                    if (group.FreeDiskSpecifics != null)
                    {
                        // A fresh set per group makes disk names unique only within the group, so
                        // the same disk name may appear in different groups without error.
                        HashSet<string> diskNameSet = new HashSet<string>();
                        // Without this reset, a duplicate server name found earlier would leave
                        // the flag true and wrongly add WIN-003 for this group.
                        isInvalidConfiguration = false;

                        for (int i = 0; i < group.FreeDiskSpecifics.Count; i++)
                        {
                            SpecificFreeLimit disk = group.FreeDiskSpecifics[i];

                            if (disk != null && !string.IsNullOrEmpty(disk.Name))
                            {
                                string lowerDiskName = disk.Name.ToLower();
                                if (!diskNameSet.Add(lowerDiskName))
                                {
                                    isInvalidConfiguration = true;
                                    break;
                                }
                            }
                        }

                        if (isInvalidConfiguration)
                        {
                            errors.Add(new Error
                            {
                                Code = "WIN-003",
                                Title = "Duplicate Disk Name",
                                Message = $"Each disk configuration requires a unique name within group '{group.Name}'. Ensure all disk names are distinct within this group."
                            });
                        }
                    }

                    // Certificate-related validations
                    CurrentUseCertificateConfigValidation(errors, group);
                    // Each helper appends to the shared errors list and returns nothing. None
                    // reads what another added, so their order only decides the order of the
                    // reported errors.
                    OtherUsersCertificateConfigValidation(errors, group);
                    PrivateKeyHealthConfigValidation(errors, group);
                    IISBindingConfigValidation(errors, group);

                    // Validate WindowsScheduledTask filters (-1)
                    if (group.WindowsScheduledTaskFilters != null)
                    {
                        // Every task filter is passed to RegExValidator.IsRegExValid with no empty
                        // check first, unlike the service filters below. The code -1 marks each
                        // failing filter.
                        foreach (WindowsScheduledTaskFilter windowsScheduledTaskFilter in group.WindowsScheduledTaskFilters)
                        {
                            if (!RegExValidator.IsRegExValid(windowsScheduledTaskFilter.Filter))
                            {
                                errors.Add(new Error
                                {
                                    Code = "-1",
                                    Title = "Invalid Filter Expression",
                                    Message = $"Correct the Windows Scheduled Task filter '{windowsScheduledTaskFilter.Filter}' in group '{group.Name}'. The filter pattern is not a valid regular expression."
                                });
                            }
                        }
                    }

                    // Validate Ping Configuration Name Uniqueness within Group (WIN-006)
                    if (group.PingOptions != null && group.PingOptions.Count > 1)
                    {
                        // Runs only with at least two entries, since one entry cannot repeat.
                        // Names compare by lower-casing, only the first repeat is reported, and
                        // the set is fresh per group.
                        HashSet<string> pingNameSet = new HashSet<string>();
                        isInvalidConfiguration = false;

                        for (int i = 0; i < group.PingOptions.Count; i++)
                        {
                            PingOptions ping = group.PingOptions[i];

                            if (ping != null && !string.IsNullOrEmpty(ping.Name))
                            {
                                string lowerPingName = ping.Name.ToLower();
                                if (!pingNameSet.Add(lowerPingName))
                                {
                                    isInvalidConfiguration = true;
                                    break;
                                }
                            }
                        }

                        if (isInvalidConfiguration)
                        {
                            errors.Add(new Error
                            {
                                Code = "WIN-006",
                                Title = "Duplicate Ping Configuration",
                                Message = $"Each ping configuration requires a unique name within group '{group.Name}'. Ensure all ping configuration names are distinct within this group."
                            });
                        }
                    }

                    // Validate WindowsServiceFilters regex fields (REGEX-001A and REGEX-001B)
                    if (group.WindowsServicesOptions != null && group.WindowsServicesOptions.WindowsServiceFilters != null
                        && group.WindowsServicesOptions.WindowsServiceFilters.Count > 0)
                    {
                        // Empty service and display name filters are skipped, so only patterns
                        // with content reach IsRegExValid. Each field reports under its own code:
                        // A for the service name, B for the display name.
                        foreach (WindowsServiceFilter windowsServiceFilter in group.WindowsServicesOptions.WindowsServiceFilters)
                        {
                            // Validate ServiceNameFilter if it has content
                            if (!string.IsNullOrEmpty(windowsServiceFilter.ServiceNameFilter))
                            {
                                if (!RegExValidator.IsRegExValid(windowsServiceFilter.ServiceNameFilter))
                                {
                                    errors.Add(new Error
                                    {
                                        Code = "REGEX-001A",
                                        Title = "Invalid Service Name Filter",
                                        Message = $"Correct the Windows Service name filter '{windowsServiceFilter.ServiceNameFilter}' in group '{group.Name}'. The filter pattern is not a valid regular expression."
                                    });
                                }
                            }

                            // Validate DisplayNameFilter if it has content
                            if (!string.IsNullOrEmpty(windowsServiceFilter.DisplayNameFilter))
                            {
                                if (!RegExValidator.IsRegExValid(windowsServiceFilter.DisplayNameFilter))
                                {
                                    errors.Add(new Error
                                    {
                                        Code = "REGEX-001B",
                                        Title = "Invalid Display Name Filter",
                                        Message = $"Correct the Windows Service display name filter '{windowsServiceFilter.DisplayNameFilter}' in group '{group.Name}'. The filter pattern is not a valid regular expression."
                                    });
                                }
                            }
                        }
                    }

                    // Validate WindowsScheduledTaskSpecifics ExitCodes (ECS-001)
                    if (group.WindowsScheduledTaskSpecifics != null && group.WindowsScheduledTaskSpecifics.Count > 0)
                    {
                        foreach (WindowsScheduledTaskSpecific task in group.WindowsScheduledTaskSpecifics)
                        {
                            foreach (ExitCode exitCode in task.ExpectedExitCodes)
                            {
                                try
                                {
                                    // ParseExitCode is called only to see whether it throws; its
                                    // return value is discarded. Any exception type becomes
                                    // ECS-001, so one task with three bad values adds three
                                    // errors.
                                    WindowsScheduledTaskHelper.ParseExitCode(exitCode.Value);
                                }
                                catch (Exception)
                                {
                                    errors.Add(new Error
                                    {
                                        Code = "ECS-001",
                                        Title = "Invalid Exit Code",
                                        Message = $"Enter a valid hexadecimal or decimal value. The value '{exitCode.Value}' is invalid for Windows Server Group configuration '{group.Name}'."
                                    });
                                }
                            }
                        }
                    }

                    // Validate EventLogOptions Name Uniqueness in Group (EVT-001)
                    if (group.EventLogOptions != null && group.EventLogOptions.Count > 0)
                    {
                        // Duplicates are found by grouping lower-cased names and looking for a
                        // group with more than one member. When any exist, the else branch is
                        // skipped, so clear settings are only examined once all event log names in
                        // the group are distinct.
                        bool hasDuplicateName = group.EventLogOptions
                            .Where(e => !string.IsNullOrEmpty(e.Name))
                            .GroupBy(x => x.Name.ToLower())
                            .Any(g => g.Count() > 1);

                        if (hasDuplicateName)
                        {
                            errors.Add(new Error
                            {
                                Code = "EVT-001",
                                Title = "Duplicate Configuration",
                                Message = $"Each EventLog configuration requires a unique name in Windows Server configuration '{group.Name}'. Remove duplicate names to continue."
                            });
                        }
                        else
                        {
                            // Validate EventLogClearSetting Address Uniqueness within each EventLogOptions
                            foreach (EventLogOptions eventLog in group.EventLogOptions)
                            {
                                if (eventLog.ClearSettings != null)
                                {
                                    // Addresses must be distinct within one event log's clear
                                    // settings, compared by lower-casing. The same address may
                                    // appear under different event logs.
                                    bool hasDuplicateAddress = eventLog.ClearSettings
                                        .Where(e => !string.IsNullOrEmpty(e.Address.ToLower()))
                                        .GroupBy(x => x.Address.ToLower())
                                        .Any(g => g.Count() > 1);

                                    if (hasDuplicateAddress)
                                    {
                                        errors.Add(new Error
                                        {
                                            Code = "EVT-002",
                                            Title = "Duplicate Configuration",
                                            Message = $"Each EventLog Clear Setting requires a unique address in Windows Server configuration '{group.Name}'. Remove duplicate addresses to continue."
                                        });
                                    }
                                    else
                                    {
                                        // Validate ClearDateTime and Address against known Server Addresses
                                        foreach (EventLogClearSetting clearSetting in eventLog.ClearSettings)
                                        {
                                            // Validate ClearDateTime - must be a parseable datetime (EVT-003)
                                            if (!DateTime.TryParse(clearSetting.ClearDateTime, out DateTime parsedClearDateTime))
                                            {
                                                // DateTime.TryParse reads the string with the
                                                // current culture, so which formats are accepted
                                                // depends on that culture. The parsed value itself
                                                // is never used afterward.
                                                errors.Add(new Error
                                                {
                                                    Code = "EVT-003",
                                                    Title = "Invalid Clear Date Time",
                                                    Message = $"Provide a valid date and time in ISO 8601 format for address '{clearSetting.Address}' in Event Log configuration '{eventLog.Name}' (group '{group.Name}')."
                                                });
                                                // Both this break and the one after EVT-004 stop
                                                // checking the remaining clear settings of this
                                                // event log. Each event log therefore contributes at
                                                // most one EVT-003 or EVT-004 error.
                                                break;
                                            }

                                            // Validate that Address matches one of the configured Server Addresses (EVT-004)
                                            if (group.Servers == null || !group.Servers.Any(s => Strings.Compare(s.Address, clearSetting.Address)))
                                            {
                                                // The address passes when Strings.Compare reports a
                                                // match with the Address of any server in this same
                                                // group. Servers in other groups do not count.
                                                errors.Add(new Error
                                                {
                                                    Code = "EVT-004",
                                                    Title = "Invalid Server Address",
                                                    Message = $"Address '{clearSetting.Address}' in Event Log configuration '{eventLog.Name}' (group '{group.Name}') does not match any configured server addresses."
                                                });
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Validate Reboot Alert Timespans
                    VerifyReboootAlertTimeSpan(errors, group, group.UptimeErrorTimeSpan, "Error");
                    // Both uptime thresholds go through the same check and differ only in the word
                    // Error or Warning placed in the message.
                    VerifyReboootAlertTimeSpan(errors, group, group.UptimeWarningTimeSpan, "Warning");

                    // Validate RestartDuration is between 0-10000 (WIN-101)
                    if (group.RestartDuration < 0 || group.RestartDuration > 10000)
                    {
                        // The range is inclusive on both ends: 0 and 10000 pass, while -1 and
                        // 10001 fail.
                        errors.Add(new Error
                        {
                            Code = "WIN-101",
                            Title = "Invalid Duration",
                            Message = $"Enter a duration between 0-10000 for Windows Server configuration '{group.Name}'. The value {group.RestartDuration} is outside the valid range."
                        });
                    }

                    // Validate PowerShell script collections
                    if (group.PowerShellScriptCollections != null)
                    {
                        // Blank names are left out of the duplicate scan because they are reported
                        // separately as WIN-004B below. Names compare by lower-casing, so 'Daily'
                        // and 'DAILY' clash, and only one WIN-004A is added per group.
                        bool hasDuplicateName = group.PowerShellScriptCollections
                            .Where(c => !string.IsNullOrWhiteSpace(c.Name))
                            .GroupBy(c => c.Name.ToLower())
                            .Any(g => g.Count() > 1);

                        if (hasDuplicateName)
                        {
                            errors.Add(new Error
                            {
                                Code = "WIN-004A",
                                Title = "Duplicate collection name",
                                Message = $"Duplicates of PowerShell Script Collection names are not allowed for Windows Server configuration '{group.Name}'. Make sure to set unique names."
                            });
                        }

                        // Collections are grouped by trimmed user name with ordinal
                        // case-insensitive comparison, so a leading space or different casing
                        // still counts as the same account. Unlike the name check, this adds one
                        // WIN-011 per repeated user name. Each message shows the spelling of the
                        // first collection in that group.
                        var scriptsWithDuplicateUserNameInCollections = group.PowerShellScriptCollections
                            .Where(c => c?.Authentication != null
                                && !string.IsNullOrWhiteSpace(c.Authentication.UserName))
                            .GroupBy(c => c.Authentication.UserName.Trim(), StringComparer.OrdinalIgnoreCase)
                            .Where(g => g.Count() > 1);

                        foreach (var duplicateGroup in scriptsWithDuplicateUserNameInCollections)
                        {
                            errors.Add(new Error
                            {
                                Code = "WIN-011",
                                Title = "Duplicate collection authentication username",
                                Message = $"The authentication username '{duplicateGroup.Key}' is used by more than one PowerShell Script Collection in Windows Server configuration '{group.Name}'. Each service account should have a single collection - move the scripts into one collection."
                            });
                        }

                        // Each non-null collection is checked on its own. A disabled collection
                        // skips the account checks, but its scripts are still checked for
                        // duplicate names and for a missing remote address.
                        foreach (PowerShellScriptCollection collection in group.PowerShellScriptCollections.Where(c => c != null))
                        {
                            if (string.IsNullOrWhiteSpace(collection.Name))
                            {
                                errors.Add(new Error
                                {
                                    Code = "WIN-004B",
                                    Title = "PowerShell collection name required",
                                    Message = $"Provide a Name for each PowerShell Script Collection in Windows Server configuration '{group.Name}'."
                                });
                            }

                            if (collection.Enabled)
                            {
                            // When a collection is enabled the runner requires collection-level
                            // authentication (service account username + password).
                            if (string.IsNullOrWhiteSpace(collection.Authentication?.UserName))
                            {
                                errors.Add(new Error
                                {
                                    Code = "WIN-010",
                                    Title = "Authentication Username Required",
                                    Message = $"Provide a username for authentication in PowerShell Script Collection '{collection.Name}' (Windows Server configuration '{group.Name}')."
                                });
                            }

                            // GetPowerShellCollectionPassword returns empty when Authentication is
                            // null. A collection with no authentication block at all therefore
                            // gets both WIN-010 and WIN-009.
                            if (string.IsNullOrWhiteSpace(GetPowerShellCollectionPassword(collection.Authentication)))
                            {
                                errors.Add(new Error
                                {
                                    Code = "WIN-009",
                                    Title = "Authentication Password Required",
                                    Message = $"Provide a password for authentication in PowerShell Script Collection '{collection.Name}' (Windows Server configuration '{group.Name}')."
                                });
                            }
                        }

                            if (collection.PowerShells != null)
                            {
                                // Script display names are compared exactly, with case, unlike the
                                // collection names above. Null display names fall into one group
                                // and count as duplicates of each other.
                                bool hasDuplicateScriptName = collection.PowerShells
                                    .GroupBy(ps => ps.DisplayName)
                                    .Any(g => g.Count() > 1);

                                if (hasDuplicateScriptName)
                                {
                                    errors.Add(new Error
                                    {
                                        Code = "WIN-004",
                                        Title = "Duplicate error",
                                        Message = $"Duplicates of PowerShell Scripts (Name) are not allowed for collection '{collection.Name}' in Windows Server configuration '{group.Name}'. Make sure to set unique names."
                                    });
                                }

                                // One script whose user actions repeat a display name is enough to
                                // add WIN-005, and it is added once for the whole collection.
                                bool hasDuplicateUserActionScriptName = collection.PowerShells
                                    .Any(ps => ps.UserActions != null
                                        && ps.UserActions.GroupBy(psu => psu.DisplayName).Any(g => g.Count() > 1));

                                if (hasDuplicateUserActionScriptName)
                                {
                                    errors.Add(new Error
                                    {
                                        Code = "WIN-005",
                                        Title = "Duplicate error",
                                        Message = $"Duplicates of PowerShell User Action Scripts (Name) are not allowed for collection '{collection.Name}' in Windows Server configuration '{group.Name}'. Make sure to set unique names."
                                    });
                                }

                                // Remote execution needs a target server address per collection.
                                if (collection.Authentication?.IsRemote == true && string.IsNullOrWhiteSpace(collection.Authentication.Address))
                                {
                                    // An address is required only when IsRemote is true; a null
                                    // Authentication skips this check. This finding shares the
                                    // code WIN-006 with the duplicate ping name check and is told
                                    // apart by its Title.
                                    errors.Add(new Error
                                    {
                                        Code = "WIN-006",
                                        Title = "Remote Server Required",
                                        Message = $"Specify the remote server address for PowerShell Script Collection '{collection.Name}' (Windows Server configuration '{group.Name}')."
                                    });
                                }
                            }
                        }
                    }
                }
            }

            // Success is judged from the list, not from the reused flag, so every check, including
            // the helpers, decides the result.
            return errors.Count == 0;
        }

        /// <summary>
        /// Returns empty when there is no authentication block and null when Password is missing;
        /// otherwise it returns the password's Value. Callers treat empty and null alike through
        /// IsNullOrWhiteSpace.
        /// </summary>
        private static string GetPowerShellCollectionPassword(PowerShellAuthentication authentication)
        {
            if (authentication == null)
            {
                return string.Empty;
            }

            return authentication.Password?.Value;
        }

        /// <summary>
        /// A null or blank span counts as unset and passes; anything else must parse with
        /// TimeSpan.TryParse, and the parsed value is discarded. Example: '365.00:00:00' parses as
        /// 365 days, while '365 days' fails and adds WIN-100 naming the alert type.
        /// </summary>
        private static void VerifyReboootAlertTimeSpan(List<Error> errors, GroupConfiguration group, string alertTimeSpanString, string alertType)
        {
            TimeSpan timeSpan;
            if (!string.IsNullOrWhiteSpace(alertTimeSpanString))
            {
                if (!TimeSpan.TryParse(alertTimeSpanString, out timeSpan))
                {
                    errors.Add(new Error
                    {
                        Code = "WIN-100",
                        Title = "Invalid timespan",
                        Message = $"Uptime alert Timespan: '{alertTimeSpanString}' is not a valid {alertType} timespan for the Windows Server configuration '{group.Name}'. Make sure to enter a valid time span (days.hours:minutes:seconds e.g 365.00:00:00)"
                    });
                }
            }
        }

        /// <summary>
        /// Runs only when the other-users store is on and can add five errors: no enabled user,
        /// more than one enabled server, duplicate user display names, a clash with the
        /// current-user display name, and a backslash in a user display name.
        /// </summary>
        private void OtherUsersCertificateConfigValidation(List<Error> errors, GroupConfiguration group)
        {
            // Validate OtherUsers are Enabled
            if (group.CertificateUsage != null && group.CertificateUsage.StoreLocationOtherUsers)
            {
                // Fires when the list is null, empty, or holds only disabled users, because Any
                // finds no enabled entry in each of those cases.
                if (group.CertificateUsage.OtherUsers == null || !group.CertificateUsage.OtherUsers.Any(t => t.Enabled))
                {
                    errors.Add(new Error
                    {
                        Code = "CERT-IMP-002",
                        Title = "No Active Users Configured",
                        Message = $"Group '{group.Name}' has OtherUsers enabled but no active users are configured. At least one active user must be configured for impersonation. Otherwise, disable this feature completely"
                    });
                }

                // Validate that only ONE server is enabled when OtherUsers impersonation is configured
                // Impersonation only works on the LOCAL machine, so it doesn't make sense to have multiple servers
                if (group.CertificateUsage.OtherUsers != null && group.CertificateUsage.OtherUsers.Count > 0 && group.Servers != null)
                {
                    // Only enabled servers are counted, so a group may keep extra disabled server
                    // entries alongside the one local server.
                    int enabledServerCount = group.Servers.Where(s => s.Enabled).Count();
                    if (enabledServerCount > 1)
                    {
                        errors.Add(new Error
                        {
                            Code = "CERT-IMP-001",
                            Title = "Multiple Servers with Impersonation Detected",
                            Message = $"Group '{group.Name}' has {group.Servers.Count} servers configured with certificate impersonation enabled. Impersonation ONLY works on the LOCAL machine where the agent is installed - remote certificate access for user stores is not supported by the .NET Framework. When impersonation is enabled, the group can only contain ONE server (the local machine). To monitor impersonated accounts on other servers, install separate agent instances on those servers."
                        });
                    }
                }

                // Validate other user display names
                if (group.CertificateUsage.OtherUsers != null)
                {
                    // Display names are compared by lower-casing. The finding is reported under
                    // WIN-004, the same code used for duplicate script names within a collection.
                    bool hasDuplicateDisplayNameOtherUsers = group.CertificateUsage.OtherUsers
                        .Where(t => !string.IsNullOrEmpty(t.DisplayName))
                        .GroupBy(x => x.DisplayName.ToLower())
                        .Any(g => g.Count() > 1);

                    if (hasDuplicateDisplayNameOtherUsers)
                    {
                        errors.Add(new Error
                        {
                            Code = "WIN-004",
                            Title = "Duplicate Certificate Users",
                            Message = $"Each certificate user requires a unique display name in Windows Server configuration '{group.Name}'. Remove duplicate display names to continue."
                        });
                    }

                    // These lower-cased names feed both the current-user clash check and the
                    // backslash check below. The current-user display name is compared against
                    // them even when the current-user store option is off.
                    List<string> otherUserNames = group.CertificateUsage.OtherUsers.Where(t => !string.IsNullOrEmpty(t.DisplayName)).Select(c => c.DisplayName.ToLower()).ToList();
                    if (otherUserNames.Contains(group.CertificateUsage.CurrentUserDisplayName?.ToLower()))
                    {
                        errors.Add(new Error
                        {
                            Code = "WIN-005",
                            Title = "Duplicate Certificate Display Names",
                            Message = $"Current user and other user certificate configurations require unique display names in Windows Server configuration '{group.Name}'. Ensure all display names are unique."
                        });
                    }

                    // Check for invalid name patterns (backslashes) in user display names - WIN-OU-REGEX
                    string invalidUserName = otherUserNames.FirstOrDefault(name => IsInvalidNamePattern(name, @"\\"));
                    // FirstOrDefault returns only the first offending name, so each group gets at
                    // most one WIN-OU-REGEX error. The name is shown lower-cased, as collected
                    // above.
                    if (!string.IsNullOrEmpty(invalidUserName))
                    {
                        errors.Add(new Error
                        {
                            Code = "WIN-OU-REGEX",
                            Title = "Invalid Display Name",
                            Message = $"Remove the backslash '\\' from the Other User display name '{invalidUserName}' in configuration '{group.Name}'. Backslashes are reserved characters for Application Names."
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Applies only when the current-user store is on. An empty display name gives WIN-CER-DS;
        /// otherwise a backslash gives WIN-002-REGEX, so the two never appear together.
        /// </summary>
        private static void CurrentUseCertificateConfigValidation(List<Error> errors, GroupConfiguration group)
        {
            if (group.CertificateUsage != null && group.CertificateUsage.StoreLocationCurrentUser)
            {
                if (string.IsNullOrEmpty(group.CertificateUsage.CurrentUserDisplayName))
                {
                    errors.Add(new Error
                    {
                        Code = "WIN-CER-DS",
                        Title = "Display Name Required",
                        Message = $"Provide a display name for the current user certificate in Windows Server configuration '{group.Name}'."
                    });
                }
                else if (IsInvalidNamePattern(group.CertificateUsage.CurrentUserDisplayName, @"\\"))
                {
                    errors.Add(new Error
                    {
                        Code = "WIN-002-REGEX",
                        Title = "Invalid Display Name",
                        Message = $"Remove the backslash '\\' from the Current User display name '{group.CertificateUsage.CurrentUserDisplayName}' in configuration '{group.Name}'. Backslashes are reserved characters for Application Names."
                    });
                }
            }
        }

        /// <summary>
        /// Applies only when both the health and missing-key flags are true. Example: with only the
        /// local-machine store on and My off, CERT-PKH-001 is added, while turning on the
        /// current-user store alone clears it. Impersonated users count only when at least one is
        /// listed.
        /// </summary>
        private static void PrivateKeyHealthConfigValidation(List<Error> errors, GroupConfiguration group)
        {
            if (group.CertificateUsage?.MonitorPrivateKeyHealth == true && group.CertificateUsage?.AlertOnMissingPrivateKey == true)
            {
                // Check if any PK health monitoring is actually configured for a store that matters:
                // AlertOnMissingPrivateKey=true is only meaningful where PK files exist on disk (i.e. Personal/My stores).
                bool hasPersonalStoreMonitoring =
                    (group.CertificateUsage.StoreLocationLocalMachine &&
                     group.CertificateUsage.My) ||
                    group.CertificateUsage.StoreLocationCurrentUser ||
                    (group.CertificateUsage.StoreLocationOtherUsers &&
                     group.CertificateUsage.OtherUsers?.Count > 0);

                // If none have enabled stores, this is a MISCONFIGURATION
                // User clearly wants PK monitoring (MonitorPrivateKeyHealth=true) but no stores are enabled to monitor
                if (!hasPersonalStoreMonitoring)
                {
                    errors.Add(new Error
                    {
                        Code = "CERT-PKH-001",
                        Title = "Missing Private Key Alert Configuration Error",
                        Message = $"'Alert on Missing Private Key' is enabled in group '{group.Name}', but no Personal (My) certificate stores are being monitored. This alert only applies to Personal/My stores where private keys are stored. Enable at least one of: (1) Local Machine → Personal (My) store, (2) Agent Service Account Personal store, or (3) Impersonated Users Personal stores."
                    });
                }
            }
        }

        /// <summary>
        /// Certificate monitoring is required only when IIS binding monitoring is enabled. A null
        /// IISOptions or Bindings means no check, but a null CertificateUsage counts as disabled
        /// and adds IISB-001.
        /// </summary>
        private static void IISBindingConfigValidation(List<Error> errors, GroupConfiguration group)
        {
            if (group.IISOptions?.Bindings?.Enabled == true)
            {
                if (group.CertificateUsage?.Enabled != true)
                {
                    errors.Add(new Error
                    {
                        Code = "IISB-001",
                        Title = "IIS Binding Monitoring Requires Certificate Monitoring",
                        Message = $"IIS HTTPS binding monitoring is enabled in group '{group.Name}', but Certificate monitoring is disabled. IIS binding monitoring cross-references bindings against the certificate store. Enable Certificate monitoring for this group, or disable IIS binding monitoring."
                    });
                }
            }
        }

        /// <summary>
        /// Returns false for a null or empty name; otherwise returns true when the regex pattern
        /// matches anywhere in it. Callers pass @"\\", which matches one literal backslash.
        /// </summary>
        private static bool IsInvalidNamePattern(string name, string invalidPattern)
        {
            // Check if name matches with a given pattern (eg backslash).
            return string.IsNullOrEmpty(name) ? false : Regex.Matches(name, invalidPattern).Count > 0;
        }
    }
}
