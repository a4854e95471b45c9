/*
 * Holds the agent's local configuration (environment, culture, applications, categories and four
 * lists of monitored locations) and checks it for consistency. IsValidConfiguration first looks
 * for duplicate names and IDs among applications and categories. It then walks the file-system,
 * NFS, SSH and FTP location lists in that order, checking each location's references, time spans
 * and exclusion lists, and hands the location's schedule to SchedulingIntervalValidation. Every
 * problem is appended as an Error with a prefixed code to one shared list, so all checks run and
 * all problems are reported in a single pass. Validation also changes the model: null collections
 * become empty lists and blank interval display names are filled in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.MonitoringAgent.FileFolder.Models.Interfaces;

namespace Gallerel.MonitoringAgent.FileFolder.Models.Settings
{
    /// <summary>
    /// Represents the data structure for the local configuration of the agent.
    /// </summary>
    public class SettingsModel
    {
        /// <summary>
        /// The name of the Environment in which the instance of the Agent or the Agent Shared Services IIS Web Site is running.
        /// </summary>
        public string Environment { get; set; }

        /// <summary>
        /// if set to <c>true</c> [debug].
        /// </summary>
        public bool Debug { get; set; }

        /// <summary>
        /// Sets the version for the Settings.json file.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Defines the Culture Info that the agent should use. Example of a valid string: sv-SE
        /// </summary>
        public string CultureInfo { get; set; }

        /// <summary>
        /// Gets or sets the applications.
        /// </summary>
        /// <value>
        /// The applications.
        /// </value>
        public List<Application> Applications { get; set; }

        /// <summary>
        /// Gets or sets the categories.
        /// </summary>
        /// <value>
        /// The categories.
        /// </value>
        public List<Category> Categories { get; set; }

        /// <summary>
        /// Gets or sets the SMB/File System folders.
        /// </summary>
        /// <value>
        /// The folders.
        /// </value>
        public List<FolderConfiguration> Folders { get; set; }

        /// <summary>
        /// Returns list of FTP locations.
        /// </summary>
        /// <value>
        /// List of FTP locations.
        /// </value>
        public List<FtpLocationConfiguration> FTPLocations { get; set; }

        /// <summary>
        /// Gets or sets the NFS locations.
        /// </summary>
        /// <value>
        /// The NFS locations.
        /// </value>
        public List<NfsLocationConfiguration> NFSLocations { get; set; }

        /// <summary>
        /// Returns list of SSH/SFTP locations.
        /// </summary>
        /// <value>
        /// List of SSH locations.
        /// </value>
        public List<SshLocationConfiguration> SSHLocations { get; set; }

        /// <summary>
        /// Determines whether the configuration <see cref="SettingsModel" /> is a valid configuration.
        /// </summary>
        /// <param name="errors">The errors.</param>
        /// <returns><c>true</c> if the configuration is valid; otherwise, <c>false</c>.</returns>
        public bool IsValidConfiguration(out List<Error> errors)
        {
            // Reused as the outcome of each duplicate check in turn; the method's return value
            // comes from the error count, not from this flag.
            bool result;

            // Always a fresh list, so callers get only the problems found by this call, in the
            // order the checks run.
            errors = new List<Error>();

            // Both null and empty are replaced with a new empty list, so the Any lookups in the
            // location loops below never run against null.
            if (this.Applications == null || this.Applications.Count == 0)
            {
                this.Applications = new List<Application>(); // Reset to empty collection.
            }

            // Entries with a null or empty name are skipped, so several unnamed applications never
            // count as duplicates. Grouping uses the default string comparison, so "Web" and "Web"
            // collide but "Web" and "web" do not.
            result = this.Applications
                         .Where(t => !string.IsNullOrEmpty(t.Name))
                         .GroupBy(x => x.Name)
                         .Any(g => g.Count() > 1);

            if (result)
            {
                errors.Add(new Error
                {
                    Code = "APP-002",
                    Title = "Duplicate error",
                    Message = "Duplicate applications with the same name are not permitted. Please ensure that each application has a unique name"
                });
            }

            // IDs are compared by their string form. A value that formats as an empty string, as a
            // null does, is skipped; two entries whose IDs both format as "5" produce APP-003.
            result = this.Applications
                         .Where(t => !string.IsNullOrEmpty($"{t.ApplicationId}"))
                         .GroupBy(x => $"{x.ApplicationId}")
                         .Any(g => g.Count() > 1);

            if (result)
            {
                errors.Add(new Error
                {
                    Code = "APP-003",
                    Title = "Duplicate error",
                    Message = "Duplicate application IDs are not permitted. Please ensure that each ID is unique"
                });
            }

            // Unlike Applications, only a null list is replaced here; an existing empty list is
            // kept as it is. Either way Categories is non-null for the folder lookups below.
            if (this.Categories == null)
            {
                this.Categories = new List<Category>(); // Reset to empty collection.
            }

            // Same rule as for application names: blank names are ignored and the comparison is
            // case-sensitive.
            result = this.Categories
                         .Where(t => !string.IsNullOrEmpty(t.Name))
                         .GroupBy(x => x.Name)
                         .Any(g => g.Count() > 1);

            if (result)
            {
                errors.Add(new Error
                {
                    Code = "CAT-002",
                    Title = "Duplicate error",
                    Message = "Duplicate categories with the same name are not permitted. Please ensure that each category has a unique name"
                });
            }

            // Category IDs are compared through their string form, so two IDs that format alike
            // count as duplicates.
            result = this.Categories
                         .Where(t => !string.IsNullOrEmpty($"{t.CategoryId}"))
                         .GroupBy(x => $"{x.CategoryId}")
                         .Any(g => g.Count() > 1);

            if (result)
            {
                errors.Add(new Error
                {
                    Code = "CAT-003",
                    Title = "Duplicate error",
                    Message = "Duplicate category IDs are not permitted. Please ensure that each ID is unique"
                });
            }

            // Serves only as the out target for the TimeSpan.TryParse calls below; the parsed
            // values are not kept.
            var dummy = System.TimeSpan.MinValue;

            // File System

            if (this.Folders != null)
            {
                // Each folder is checked independently, so one folder can add several errors
                // (SMB-001 to SMB-006 plus the schedule codes).
                foreach (var folder in this.Folders)
                {
                    // An ApplicationId of 0 means the folder references no application, so no
                    // lookup is done.
                    if (folder.ApplicationId != 0)
                    {
                        // The lookup runs against Applications as normalised above, so it is never
                        // null here.
                        if (!this.Applications.Any(cus => cus.ApplicationId == folder.ApplicationId))
                        {
                            errors.Add(new Error
                            {
                                Code = "SMB-001",
                                Title = "Mismatch",
                                Message = string.Format("SMB Folder configuration '{0}' is configured to use ApplicationId '{1}', which does not exist in the Applications collection", folder.Name, folder.ApplicationId)
                            });
                        }
                    }

                    // The category reference is checked only for file-system folders; the NFS, SSH
                    // and FTP loops have no category check.
                    if (folder.CategoryId != 0)
                    {
                        if (!this.Categories.Any(cus => cus.CategoryId == folder.CategoryId))
                        {
                            errors.Add(new Error
                            {
                                Code = "SMB-002",
                                Title = "Mismatch",
                                Message = string.Format("SMB Folder configuration '{0}' is configured to use CategoryId '{1}', which does not exist in the Categories collection", folder.Name, folder.CategoryId)
                            });
                        }
                    }

                    // TimeSpan.TryParse uses the current culture; "00:30:00" parses as thirty
                    // minutes and "1.02:00:00" as one day and two hours, while null, empty or text
                    // such as "abc" fails and adds SMB-003.
                    if (!System.TimeSpan.TryParse(folder.WarningTimeSpan, out dummy))
                    {
                        errors.Add(new Error
                        {
                            Code = "SMB-003",
                            Title = "Invalid",
                            Message = "SMB Folder configuration '" + folder.Name + "' has invalid 'Warning Timespan' ('" + folder.WarningTimeSpan + "')"
                        });
                    }

                    // Parsed independently of the warning span; nothing here compares the two
                    // spans with each other.
                    if (!System.TimeSpan.TryParse(folder.ErrorTimeSpan, out dummy))
                    {
                        errors.Add(new Error
                        {
                            Code = "SMB-004",
                            Title = "Invalid",
                            Message = "SMB Folder configuration '" + folder.Name + "' has invalid 'Error Timespan' ('" + folder.ErrorTimeSpan + "')"
                        });
                    }

                    // A list with zero or one entry cannot hold duplicates, so the grouping only
                    // runs from two entries up.
                    if (folder.ExcludeChildFolders != null && folder.ExcludeChildFolders.Count > 1)
                    {
                        // Null names become "" and are then filtered out, so blank exclusion
                        // entries never trigger the duplicate error.
                        result = folder.ExcludeChildFolders
                                       .Where(t => !string.IsNullOrEmpty(t.Name ?? ""))
                                       .GroupBy(x => x.Name ?? "")
                                       .Any(g => g.Count() > 1);

                        if (result)
                        {
                            // Exact path strings are compared, so "C:\Logs" and "C:\logs" are not
                            // treated as duplicates.
                            errors.Add(new Error
                            {
                                Code = "SMB-005",
                                Title = "Duplicate error",
                                Message = "Duplicate names for 'Exclude Child Folders' are not allowed. Please ensure all names are unique (paths). SMB Folder configuration: '" + folder.Name + "'"
                            });
                        }
                    }

                    // Same pattern as the name check, keyed on the regular-expression text. Only
                    // identical expression strings collide; the expressions are not compiled or
                    // tested here.
                    if (folder.ExcludeChildFoldersByRegEx != null && folder.ExcludeChildFoldersByRegEx.Count > 1)
                    {
                        result = folder.ExcludeChildFoldersByRegEx
                                       .Where(t => !string.IsNullOrEmpty(t.Expression ?? ""))
                                       .GroupBy(x => x.Expression ?? "")
                                       .Any(g => g.Count() > 1);

                        if (result)
                        {
                            // This uses the same SMB-005 code as the duplicate-name error, so only
                            // the message tells the two cases apart.
                            errors.Add(new Error
                            {
                                Code = "SMB-005",
                                Title = "Duplicate error",
                                Message = "Duplicate expressions for 'Exclude Child Folders by RegEx' are not allowed. Please ensure all names are unique (Expression). SMB Folder configuration: '" + folder.Name + "'"
                            });
                        }
                    }

                    // Adds the schedule errors with an "SMB" prefix (for example SMB-006 or
                    // SMB-STARTTIME-001). It may also write generated display names back into this
                    // folder's intervals.
                    SchedulingIntervalValidation(errors, result, folder, "SMB");
                }
            }

            // NFS

            if (this.NFSLocations != null)
            {
                // NFS locations get the application check, time-span parsing, an impersonation
                // conflict check, exclusion duplicates and schedule checks, but no category check.
                foreach (var folder in this.NFSLocations)
                {
                    // As for SMB folders, 0 means no application reference and skips the lookup.
                    if (folder.ApplicationId != 0)
                    {
                        if (!this.Applications.Any(cus => cus.ApplicationId == folder.ApplicationId))
                        {
                            errors.Add(new Error
                            {
                                Code = "NFS-001",
                                Title = "Mismatch",
                                Message = string.Format("NFS folder configuration '{0}' is set to use Application ID '{1}', which does not exist in the Applications collection", folder.Name, folder.ApplicationId)
                            });
                        }
                    }

                    // A null or unparsable span fails TryParse and is reported with its raw value
                    // in the message.
                    if (!System.TimeSpan.TryParse(folder.WarningTimeSpan, out dummy))
                    {
                        errors.Add(new Error
                        {
                            Code = "NFS-003",
                            Title = "Invalid",
                            Message = "NFS Folder configuration " + folder.Name + " has invalid 'Warning Timespan' ('" + folder.WarningTimeSpan + "')"
                        });
                    }

                    if (!System.TimeSpan.TryParse(folder.ErrorTimeSpan, out dummy))
                    {
                        errors.Add(new Error
                        {
                            Code = "NFS-004",
                            Title = "Invalid",
                            Message = "NFS Folder configuration " + folder.Name + " has invalid 'Error Timespan' ('" + folder.ErrorTimeSpan + "')"
                        });
                    }

                    // Each level is checked in turn, so a missing Impersonation object simply
                    // skips the conflict check.
                    if (folder.Impersonation != null)
                    {
                        if (folder.Impersonation.Enabled)
                        {
                            // Enabling Windows impersonation and enabling the group-/user-id
                            // option at the same time is rejected. Enabling just one of them
                            // passes.
                            if (folder.UseIdEnabled)
                            {
                                // The code NFS-003 is also used for the invalid warning span
                                // above, so the message is what identifies this case.
                                errors.Add(new Error
                                {
                                    Code = "NFS-003",
                                    Title = "Invalid",
                                    Message = "NFS Folder configuration " + folder.Name + " is configured to use both Windows impersonation and group-/user-id which is ambiguous (uncheck one of them)"
                                });
                            }
                        }
                    }

                    // Duplicate exclusion paths are checked with the same blank-skipping,
                    // case-sensitive rule as for SMB folders.
                    if (folder.ExcludeChildFolders != null && folder.ExcludeChildFolders.Count > 1)
                    {
                        result = folder.ExcludeChildFolders
                                       .Where(t => !string.IsNullOrEmpty(t.Name ?? ""))
                                       .GroupBy(x => x.Name ?? "")
                                       .Any(g => g.Count() > 1);

                        if (result)
                        {
                            errors.Add(new Error
                            {
                                Code = "NFS-005",
                                Title = "Duplicate error",
                                Message = "Duplicate names for 'Exclude Child Folders' are not allowed. Please ensure all names are unique (paths). NFS Folder configuration: '" + folder.Name + "'"
                            });
                        }
                    }

                    if (folder.ExcludeChildFoldersByRegEx != null && folder.ExcludeChildFoldersByRegEx.Count > 1)
                    {
                        // Regex exclusions are compared as plain strings; blank expressions are
                        // ignored.
                        result = folder.ExcludeChildFoldersByRegEx
                                       .Where(t => !string.IsNullOrEmpty(t.Expression ?? ""))
                                       .GroupBy(x => x.Expression ?? "")
                                       .Any(g => g.Count() > 1);

                        if (result)
                        {
                            // This shares NFS-005 with the duplicate-name error above.
                            errors.Add(new Error
                            {
                                Code = "NFS-005",
                                Title = "Duplicate error",
                                Message = "Duplicate expressions for 'Exclude Child Folders by RegEx' are not allowed. Please ensure all names are unique (Expression). NFS Folder configuration: '" + folder.Name + "'"
                            });
                        }
                    }

                    // Schedule codes for NFS locations are built from the "NFS" prefix, for
                    // example NFS-ENDTIME-001.
                    SchedulingIntervalValidation(errors, result, folder, "NFS");
                }
            }

            // SSH

            if (this.SSHLocations != null)
            {
                // SSH is the only location type whose authentication settings are checked here.
                foreach (var sshLocation in this.SSHLocations)
                {
                    // At least one of private-key or username/password authentication must be
                    // enabled; both enabled is accepted.
                    if (!sshLocation.UsePrivateKeyEnabled && !sshLocation.UseUsernamePasswordEnabled)
                    {
                        errors.Add(new Error
                        {
                            Code = "SSH-Config-001",
                            Title = "Invalid",
                            Message = "The SFTP (SSH) configuration '" + sshLocation.Name + "' is invalid. Please provide at least one authentication method"
                        });
                    }

                    // A non-zero ApplicationId must match an entry in the normalised Applications
                    // list.
                    if (sshLocation.ApplicationId != 0)
                    {
                        if (!this.Applications.Any(cus => cus.ApplicationId == sshLocation.ApplicationId))
                        {
                            errors.Add(new Error
                            {
                                Code = "SSH-001",
                                Title = "Mismatch",
                                Message = string.Format("SSH configuration {0} is set to use ApplicationId '{1}', which is not present in the Applications collection", sshLocation.Name, sshLocation.ApplicationId)
                            });
                        }
                    }

                    // The warning span is parsed the same way as for the other location types;
                    // failure adds SSH-003.
                    if (!System.TimeSpan.TryParse(sshLocation.WarningTimeSpan, out dummy))
                    {
                        errors.Add(new Error
                        {
                            Code = "SSH-003",
                            Title = "Invalid",
                            Message = "SSH configuration " + sshLocation.Name + " has invalid 'Warning Timespan' ('" + sshLocation.WarningTimeSpan + "')"
                        });
                    }

                    if (!System.TimeSpan.TryParse(sshLocation.ErrorTimeSpan, out dummy))
                    {
                        errors.Add(new Error
                        {
                            Code = "SSH-004",
                            Title = "Invalid",
                            Message = "SSH configuration " + sshLocation.Name + " has invalid 'Error Timespan' ('" + sshLocation.ErrorTimeSpan + "')"
                        });
                    }

                    // Duplicate exclusion names are only looked for when there are two or more
                    // entries.
                    if (sshLocation.ExcludeChildFolders != null && sshLocation.ExcludeChildFolders.Count > 1)
                    {
                        result = sshLocation.ExcludeChildFolders
                                            .Where(t => !string.IsNullOrEmpty(t.Name ?? ""))
                                            .GroupBy(x => x.Name ?? "")
                                            .Any(g => g.Count() > 1);

                        if (result)
                        {
                            errors.Add(new Error
                            {
                                Code = "SSH-005",
                                Title = "Duplicate error",
                                Message = "Duplicate names for 'Exclude Child Folders' are not allowed. Please ensure all names are unique (paths). SSH configuration: '" + sshLocation.Name + "'"
                            });
                        }
                    }

                    if (sshLocation.ExcludeChildFoldersByRegEx != null && sshLocation.ExcludeChildFoldersByRegEx.Count > 1)
                    {
                        // Blank expressions become "" and are dropped before grouping.
                        result = sshLocation.ExcludeChildFoldersByRegEx
                                            .Where(t => !string.IsNullOrEmpty(t.Expression ?? ""))
                                            .GroupBy(x => x.Expression ?? "")
                                            .Any(g => g.Count() > 1);

                        if (result)
                        {
                            // SSH uses its own code here instead of reusing -005.
                            // SchedulingIntervalValidation also builds "SSH-006" for duplicate
                            // interval names, so both cases carry the same code.
                            errors.Add(new Error
                            {
                                Code = "SSH-006",
                                Title = "Duplicate error",
                                Message = "Duplicate expressions for 'Exclude Child Folders by RegEx' are not allowed. Please ensure all names are unique (Expression). SSH configuration: '" + sshLocation.Name + "'"
                            });
                        }
                    }

                    // Runs last for this location, after the exclusion checks, and adds any
                    // schedule errors under the "SSH" prefix.
                    SchedulingIntervalValidation(errors, result, sshLocation, "SSH");
                }
            }

            // FTP

            if (this.FTPLocations != null)
            {
                // FTP locations get the application check, time-span parsing, exclusion duplicates
                // and schedule checks, with no category or authentication checks.
                foreach (var folder in this.FTPLocations)
                {
                    // An ApplicationId of 0 is treated as no reference.
                    if (folder.ApplicationId != 0)
                    {
                        if (!this.Applications.Any(cus => cus.ApplicationId == folder.ApplicationId))
                        {
                            errors.Add(new Error
                            {
                                Code = "FTP-001",
                                Title = "Mismatch",
                                Message = string.Format("FTP configuration {0} is set to use ApplicationId '{1}', which is not present in the Applications collection", folder.Name, folder.ApplicationId)
                            });
                        }
                    }

                    // Invalid or missing spans are reported as FTP-003 or FTP-004 with the
                    // offending value.
                    if (!System.TimeSpan.TryParse(folder.WarningTimeSpan, out dummy))
                    {
                        errors.Add(new Error
                        {
                            Code = "FTP-003",
                            Title = "Invalid",
                            Message = "FTP Folder configuration " + folder.Name + " has invalid 'Warning Timespan' ('" + folder.WarningTimeSpan + "')"
                        });
                    }

                    if (!System.TimeSpan.TryParse(folder.ErrorTimeSpan, out dummy))
                    {
                        errors.Add(new Error
                        {
                            Code = "FTP-004",
                            Title = "Invalid",
                            Message = "FTP Folder configuration " + folder.Name + " has invalid 'Error Timespan' ('" + folder.ErrorTimeSpan + "')"
                        });
                    }

                    // Same duplicate rule as the other location types: two or more entries, blank
                    // names ignored, case-sensitive match.
                    if (folder.ExcludeChildFolders != null && folder.ExcludeChildFolders.Count > 1)
                    {
                        result = folder.ExcludeChildFolders
                                       .Where(t => !string.IsNullOrEmpty(t.Name ?? ""))
                                       .GroupBy(x => x.Name ?? "")
                                       .Any(g => g.Count() > 1);

                        if (result)
                        {
                            errors.Add(new Error
                            {
                                Code = "FTP-005",
                                Title = "Duplicate error",
                                Message = "Duplicate names for 'Exclude Child Folders' are not allowed. Please ensure all names are unique (paths). FTP configuration: '" + folder.Name + "'"
                            });
                        }
                    }

                    if (folder.ExcludeChildFoldersByRegEx != null && folder.ExcludeChildFoldersByRegEx.Count > 1)
                    {
                        result = folder.ExcludeChildFoldersByRegEx
                                       .Where(t => !string.IsNullOrEmpty(t.Expression ?? ""))
                                       .GroupBy(x => x.Expression ?? "")
                                       .Any(g => g.Count() > 1);

                        if (result)
                        {
                            // This shares FTP-005 with the duplicate-name error above.
                            errors.Add(new Error
                            {
                                Code = "FTP-005",
                                Title = "Duplicate error",
                                Message = "Duplicate expressions for 'Exclude Child Folders by RegEx' are not allowed. Please ensure all names are unique (Expression). FTP configuration: '" + folder.Name + "'"
                            });
                        }
                    }

                    // Schedule errors for FTP use the "FTP" prefix.
                    SchedulingIntervalValidation(errors, result, folder, "FTP");
                }
            }

            // Valid means no check added an error. The normalised collections and generated
            // display names stay on the model either way.
            return errors.Count == 0;
        }

        /// <summary>
        /// Validates the scheduling interval.
        /// </summary>
        /// <param name="errors">The errors.</param>
        /// <param name="result">if set to <c>true</c> [result].</param>
        /// <param name="locationConfig">The location configuration.</param>
        /// <param name="errorCodePrefix">The error code prefix.</param>
        private static void SchedulingIntervalValidation(List<Error> errors, bool result, BaseLocationConfiguration locationConfig, string errorCodePrefix)
        {
            // A null schedule list means nothing is checked and no names are generated.
            if (locationConfig.SchedulingIntervals != null)
            {
                // With fewer than two intervals no display name can repeat, so the grouping is
                // skipped.
                if (locationConfig.SchedulingIntervals.Count > 1)
                {
                    // Blank display names are excluded before grouping. This runs before names are
                    // generated further down, so two unnamed intervals never collide here.
                    result = locationConfig.SchedulingIntervals
                                           .Where(t => !string.IsNullOrEmpty(t.DisplayName ?? ""))
                                           .GroupBy(x => x.DisplayName ?? "")
                                           .Any(g => g.Count() > 1);

                    if (result)
                    {
                        // The code is built from the prefix, for example "NFS" gives "NFS-006".
                        errors.Add(new Error
                        {
                            Code = errorCodePrefix + "-006",
                            Title = "Duplicate error",
                            Message = "Duplicates of 'Scheduled Configuration' (Display Name) are not permitted. Ensure unique names for intervals. Configuration: '" + locationConfig.Name + "'"
                        });
                    }
                }

                // Every interval is checked, whatever its schedule type.
                foreach (var interval in locationConfig.SchedulingIntervals)
                {
                    // The start time must parse as a TimeSpan such as "08:00"; the parsed value is
                    // discarded here.
                    if (!System.TimeSpan.TryParse(interval.Start.Time, out _))
                    {
                        errors.Add(new Error
                        {
                            Code = errorCodePrefix + "-STARTTIME-001",
                            Title = "Invalid configuration",
                            Message = "[" + locationConfig.Name + " - " + interval.DisplayName + "] - The configuration parameter 'Start time' does not contain a valid time span (value='" + interval.Start.Time + "')"
                        });
                    }

                    // The end time is checked independently; a failure here does not stop the
                    // checks that follow.
                    if (!System.TimeSpan.TryParse(interval.End.Time, out _))
                    {
                        errors.Add(new Error
                        {
                            Code = errorCodePrefix + "-ENDTIME-001",
                            Title = "Invalid configuration",
                            Message = "[" + locationConfig.Name + " - " + interval.DisplayName + "] - The configuration parameter 'End time' does not contain a valid time span (value='" + interval.End.Time + "')"
                        });
                    }

                    // DaysOfWeek must be non-null for MultipleDays intervals. First() gives null
                    // when no day is checked, which counts as "no day selected".
                    if (interval.Type == ScheduleType.MultipleDays && string.IsNullOrEmpty(interval.DaysOfWeek.First()))
                    {
                        // When the first DaysOfWeek entry is null or empty the interval has no day
                        // selected, which adds the -EMPTY-002 error.
                        errors.Add(new Error
                        {
                            Code = errorCodePrefix + "-EMPTY-002",
                            Title = "Invalid configuration",
                            Message = "[" + locationConfig.Name + " - " + interval.DisplayName + "] - You must select at least one day to be evaluated using 'Multiple days' Schedule configuration"
                        });
                    }

                    // The range check applies only to a MultipleDays interval whose first and last
                    // day entries are equal, that is a single day, and whose times both parse. For
                    // example days ["Monday"] with start 18:00 and end 08:00 fails, and start
                    // 08:00 with end 08:00 also fails because equality is rejected. Start 08:00
                    // with end 18:00 passes. If either time does not parse, this check is skipped
                    // and only the parse error above is reported.
                    if (interval.Type == ScheduleType.MultipleDays && interval.DaysOfWeek.First() != null && interval.DaysOfWeek.First() == interval.DaysOfWeek.Last() &&
                        System.TimeSpan.TryParse(interval.Start.Time, out var startTime) && System.TimeSpan.TryParse(interval.End.Time, out var endTime) &&
                        startTime >= endTime)
                    {
                        // The message quotes the raw strings rather than the parsed values.
                        errors.Add(new Error
                        {
                            Code = errorCodePrefix + "-TIMERANGE-002",
                            Title = "Invalid configuration",
                            Message = "[" + locationConfig.Name + " - " + interval.DisplayName + "] - Start time (" + interval.Start.Time + ") is not allowed to be greater or equal than the end time (" + interval.End.Time + ") for single day monitoring using 'Multiple days' Schedule configuration"
                        });
                    }

                    // This runs after the checks above, so any error added for this interval still
                    // shows the blank name in its message.
                    if (string.IsNullOrWhiteSpace(interval.DisplayName))
                    {
                        // The generated name is written back into the interval, so the model is
                        // changed by validation and later readers see the generated name.
                        interval.DisplayName = "Auto generated name: " + interval.AutoGeneratedNameToDisplay();
                    }
                }
            }
        }
    }
}
