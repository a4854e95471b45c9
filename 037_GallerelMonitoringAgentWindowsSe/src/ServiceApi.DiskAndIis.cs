/*
 * Turns one Windows server entry's disk volumes and physical drives into display objects of
 * formatted strings and CSS class names, and saves per-disk free-space thresholds for a group.
 * Disk keys are compared only after normalization, so "c", "c:/" and "C:\" all match the same
 * volume or limit. The IIS actions first resolve the group and server from the application name,
 * then clean old log files by age, build a details, edit or list view of web applications, or
 * describe one application pool with button states derived from its run state. Views are returned
 * as collections paired with named templates, and failures become error responses that carry the
 * resource name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.WindowsServer.Contracts;
using Gallerel.MonitoringAgent.WindowsServer.Helpers;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using Gallerel.MonitoringAgent.WindowsServer.Models.ViewModels;

namespace Gallerel.MonitoringAgent.WindowsServer
{
    public partial class ServiceApi : MonitoringAgentServiceApiBase, IActionsWindowsServer, IActionsWindowsServices, IActionsWindowsScheduledTasks, IActionsEventLog, IActionsNetwork, IActionsPowerShell, IMonitorAgentService_Metrics_DynamicValues, IBaseContract, IMonitorAgentService, IMetrics, IDynamicValues, IActionsCpu, IActionsMemory, IActionsDisk, IActionsPing, IActionsCertificate, IActionsIis, IActionsDiagnostics
    {
        /// <summary>
        /// Maps a threshold evaluation type to an icon CSS class. None and any value outside the
        /// enum's named members share the last branch.
        /// </summary>
        private static string GetDiskEvaluationIcon(FreeEvaluationType evaluationType)
        {
            switch (evaluationType)
            {
                case FreeEvaluationType.Fixed:
                    return "fal fa-database";
                case FreeEvaluationType.Percent:
                    return "fal fa-percentage";
                case FreeEvaluationType.None:
                default:
                    return "fal fa-ban";
            }
        }
        /// <summary>
        /// Builds the display object for the one volume whose drive letter matches diskKey, or
        /// returns null when the server has no volumes or none matches. Callers therefore need a
        /// null check rather than an empty object.
        /// </summary>
        private static object BuildDiskVolumeDetails(WindowsServerEntry windowsServer, string diskKey)
        {
            // A null server, a null list and an empty list are all treated as "no volume" here,
            // before any key normalization runs.
            if (windowsServer?.DiskVolumes == null || windowsServer.DiskVolumes.Count == 0)
            {
                return null;
            }

            // Volumes with a blank drive letter are skipped first, because NormalizeDiskKey turns
            // every blank key into an empty string and would otherwise let a blank diskKey match
            // them. The first match wins when two volumes normalize to the same key.
            var volume = windowsServer.DiskVolumes?.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v.DriveLetter) && DiskKeyEquals(v.DriveLetter, diskKey));
            if (volume == null)
            {
                return null;
            }

            // The normalized display form, for example "C:\" for an input of "c", is only the
            // fallback that FormatValueOrDefault receives for the volume's own drive letter.
            string displayKey = FormatDiskKeyForDisplay(diskKey);

            // A volume that failed to load returns only its error message and drive letter. The
            // view has to branch on HasException before it reads any of the other fields.
            if (volume.HasException)
            {
                return new
                {
                    HasException = true,
                    ExceptionMessage = volume.Exception?.Message,
                    DriveLetter = FormatValueOrDefault(volume.DriveLetter, displayKey)
                };
            }

            // Each nullable flag is emitted twice: once as text (Yes, No or Unknown) and once as a
            // matching CSS class. Sizes and percentages are formatted here, so the view receives
            // strings only.
            return new
            {
                HasException = false,
                DriveLetter = FormatValueOrDefault(volume.DriveLetter, displayKey),
                Label = FormatValueOrDefault(volume.Label, "Not set"),
                FileSystem = FormatValueOrDefault(volume.FileSystem, "Unknown"),
                SerialNumber = FormatValueOrDefault(volume.SerialNumber, "N/A"),
                CapacityBytes = FormatByteSize(volume.CapacityBytes),
                FreeBytes = FormatByteSize(volume.FreeBytes),
                UsedBytes = FormatByteSize(volume.UsedBytes),
                FreePercent = FormatPercent(volume.FreePercent),
                UsedPercent = FormatPercent(volume.UsedPercent),
                BlockSize = FormatBlockSize(volume.BlockSize),
                DriveType = FormatValueOrDefault(volume.DriveType, "Unknown"),
                MaximumFileNameLength = FormatMaxFileNameLength(volume.MaximumFileNameLength),
                SupportsDiskQuotas = FormatBoolean(volume.SupportsDiskQuotas),
                SupportsDiskQuotasClass = FormatBooleanClass(volume.SupportsDiskQuotas),
                SupportsCompression = FormatBoolean(volume.SupportsFileBasedCompression),
                SupportsCompressionClass = FormatBooleanClass(volume.SupportsFileBasedCompression),
                SupportsEncryption = FormatBoolean(volume.SupportsEncryption),
                SupportsEncryptionClass = FormatBooleanClass(volume.SupportsEncryption),
                Compressed = FormatBoolean(volume.Compressed),
                CompressedClass = FormatBooleanClass(volume.Compressed),
                IndexingEnabled = FormatBoolean(volume.IndexingEnabled),
                IndexingEnabledClass = FormatBooleanClass(volume.IndexingEnabled),
                BootVolume = FormatBoolean(volume.BootVolume),
                BootVolumeClass = FormatBooleanClass(volume.BootVolume),
                SystemVolume = FormatBoolean(volume.SystemVolume),
                SystemVolumeClass = FormatBooleanClass(volume.SystemVolume),
                DirtyBitSet = FormatBoolean(volume.DirtyBitSet),
                DirtyBitSetClass = FormatBooleanClass(volume.DirtyBitSet),
                Automount = FormatBoolean(volume.Automount),
                AutomountClass = FormatBooleanClass(volume.Automount)
            };
        }

        /// <summary>
        /// Returns one display item per non-null physical drive, in list order. It always returns a
        /// list, which is empty when the server reports no drives.
        /// </summary>
        private static List<object> BuildDiskHardware(WindowsServerEntry windowsServer)
        {
            var results = new List<object>();

            // A null server or a missing drive list gives an empty list rather than null, so
            // callers can enumerate the result directly.
            if (windowsServer?.DiskDrives == null || windowsServer.DiskDrives.Count == 0)
                return results;

            foreach (var drive in windowsServer.DiskDrives)
            {
                // Null entries are dropped silently, so the result can be shorter than
                // DiskDrives.Count.
                if (drive == null)
                    continue;

                // Failed drives and healthy drives produce objects of different shapes, and
                // HasException tells the view which one it has.
                object item = drive.HasException ? CreateDiskHardwareErrorItem(drive) : CreateDiskHardwareItem(drive);
                results.Add(item);
            }

            return results;
        }

        /// <summary>
        /// The error shape carries only the flag and the exception message, which may itself be
        /// null when the Exception property is null.
        /// </summary>
        private static object CreateDiskHardwareErrorItem(DiskDriveInformation drive)
        {
            return new
            {
                HasException = true,
                ExceptionMessage = drive.Exception?.Message
            };
        }

        /// <summary>
        /// Counts and geometry values go through FormatPositiveInt, so zero or negative shows as
        /// "N/A". DeviceIndex uses &gt;= 0 instead, because index 0 is a real first drive and is
        /// shown as "0".
        /// </summary>
        private static object CreateDiskHardwareItem(DiskDriveInformation drive)
        {
            return new
            {
                HasException = false,
                Model = FormatValueOrDefault(drive.Model, "Unknown"),
                Manufacturer = FormatValueOrDefault(drive.Manufacturer, "Unknown"),
                MediaType = FormatValueOrDefault(drive.MediaType, "Unknown"),
                InterfaceType = FormatValueOrDefault(drive.InterfaceType, "Unknown"),
                Firmware = FormatValueOrDefault(drive.Firmware, "Unknown"),
                SerialNumber = FormatValueOrDefault(drive.SerialNumber, "N/A"),
                Size = FormatByteSize(drive.SizeBytes),
                Partitions = FormatPositiveInt(drive.Partitions),
                BytesPerSector = FormatPositiveInt(drive.BytesPerSector),
                SectorsPerTrack = FormatPositiveInt(drive.SectorsPerTrack),
                TracksPerCylinder = FormatPositiveInt(drive.TracksPerCylinder),
                TotalHeads = FormatPositiveInt(drive.TotalHeads),
                TotalCylinders = FormatPositiveInt(drive.TotalCylinders),
                TotalSectors = FormatPositiveInt(drive.TotalSectors),
                DeviceId = FormatValueOrDefault(drive.DeviceId, "N/A"),
                PnpDeviceId = FormatValueOrDefault(drive.PnpDeviceId, "N/A"),
                DeviceIndex = drive.Index >= 0 ? drive.Index.ToString(CultureInfo.InvariantCulture) : "N/A"
            };
        }

        /// <summary>
        /// Zero and negative values both become "N/A". Positive values use invariant digits with no
        /// grouping separator, for example 512 gives "512".
        /// </summary>
        private static string FormatPositiveInt(int value)
        {
            return value > 0 ? value.ToString(CultureInfo.InvariantCulture) : "N/A";
        }

        /// <summary>
        /// This is the long overload of the same rule, used for values such as TotalSectors that
        /// can exceed the int range.
        /// </summary>
        private static string FormatPositiveInt(long value)
        {
            return value > 0 ? value.ToString(CultureInfo.InvariantCulture) : "N/A";
        }

        /// <summary>
        /// Only negative sizes count as unknown. Zero is passed to the shared converter like any
        /// other size, and 1 is the second argument that the converter receives.
        /// </summary>
        private static string FormatByteSize(long bytes)
        {
            if (bytes < 0)
            {
                return "N/A";
            }

            return Doubles.ConvertByteSizeToString(bytes, 1);
        }

        /// <summary>
        /// Null and NaN both give "N/A". Otherwise at most two decimals are kept and trailing zeros
        /// are dropped, so 40 gives "40 %" and 12.5 gives "12.5 %".
        /// </summary>
        private static string FormatPercent(double? value)
        {
            if (!value.HasValue || double.IsNaN(value.Value))
            {
                return "N/A";
            }

            return string.Format(CultureInfo.InvariantCulture, "{0:0.##} %", value.Value);
        }

        /// <summary>
        /// Three-state text: null means the value was not reported and shows "Unknown" rather than
        /// "No".
        /// </summary>
        private static string FormatBoolean(bool? value)
        {
            if (!value.HasValue)
            {
                return "Unknown";
            }

            return value.Value ? "Yes" : "No";
        }

        /// <summary>
        /// This is the CSS counterpart of FormatBoolean and follows the same three states, so the
        /// text and its colour always agree: null gives text-muted, true gives text-success and
        /// false gives text-danger.
        /// </summary>
        private static string FormatBooleanClass(bool? value)
        {
            if (!value.HasValue)
            {
                return "text-muted";
            }

            return value.Value ? "text-success" : "text-danger";
        }

        /// <summary>
        /// Zero or negative sizes are treated as not reported. For example, 4096 gives "4096
        /// bytes".
        /// </summary>
        private static string FormatBlockSize(long blockSize)
        {
            if (blockSize <= 0)
            {
                return "N/A";
            }

            return string.Format(CultureInfo.InvariantCulture, "{0} bytes", blockSize);
        }

        /// <summary>
        /// A length of zero or below shows "Not reported". Otherwise the number is shown bare, for
        /// example 255 gives "255".
        /// </summary>
        private static string FormatMaxFileNameLength(int length)
        {
            if (length <= 0)
            {
                return "Not reported";
            }

            return length.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns null when the total is zero or negative, which also avoids division by zero, and
        /// when the portion is negative.
        /// </summary>
        private static double? CalculatePercent(long portion, long total)
        {
            if (total <= 0 || portion < 0)
            {
                return null;
            }

            // The result is rounded to two decimals. For example, 250 of 1000 gives 25, and 1 of 3
            // gives 33.33.
            return Math.Round(portion / (double)total * 100d, 2);
        }

        /// <summary>
        /// Produces the canonical key used for every disk comparison. Null or whitespace gives an
        /// empty string, so all blank inputs compare equal to each other.
        /// </summary>
        private static string NormalizeDiskKey(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            // Forward slashes become backslashes, so "c:/" and "c:\" take the same path through
            // the steps below.
            var trimmed = value.Trim().Replace('/', '\\');

            // Trailing backslashes are stripped but one character is always kept. So "C:\\"
            // becomes "C:", and a lone "\" stays as it is.
            while (trimmed.EndsWith("\\", StringComparison.Ordinal) && trimmed.Length > 1)
            {
                trimmed = trimmed.Substring(0, trimmed.Length - 1);
            }

            // A bare letter becomes a drive key, for example "d" gives "D:".
            if (trimmed.Length == 1 && char.IsLetter(trimmed[0]))
            {
                return char.ToUpperInvariant(trimmed[0]) + ":";
            }

            // Only the drive letter is uppercased. Any path after the colon keeps its case, so
            // "c:\data" gives "C:\data", and the ordinal comparison in DiskKeyEquals is
            // case-sensitive on that remainder.
            if (trimmed.Length >= 2 && trimmed[1] == ':')
            {
                char driveLetter = char.ToUpperInvariant(trimmed[0]);
                string remainder = trimmed.Length > 2 ? trimmed.Substring(2) : string.Empty;
                return remainder.Length == 0 ? driveLetter + ":" : driveLetter + ":" + remainder;
            }

            // Keys that are not drive letters, such as volume names, are uppercased whole, for
            // example "vol1" gives "VOL1".
            return trimmed.ToUpperInvariant();
        }

        /// <summary>
        /// Returns the normalized key with a backslash added to bare drive keys. For example, "c"
        /// becomes "C:" and then "C:\", while "c:\data" becomes "C:\data" with no backslash added.
        /// </summary>
        private static string FormatDiskKeyForDisplay(string diskKey)
        {
            var normalized = NormalizeDiskKey(diskKey);

            // When the input is blank, the original value is returned unchanged, which may be
            // null.
            if (string.IsNullOrEmpty(normalized))
            {
                return diskKey;
            }

            // Only the two-character form "X:" gets the trailing backslash. Longer paths are
            // returned as normalized.
            if (normalized.Length == 2 && normalized[1] == ':')
            {
                return normalized + "\\";
            }

            return normalized;
        }

        /// <summary>
        /// Both sides are normalized before an ordinal comparison. For example, "c:\" equals "C",
        /// because both become "C:".
        /// </summary>
        private static bool DiskKeyEquals(string left, string right)
        {
            return string.Equals(NormalizeDiskKey(left), NormalizeDiskKey(right), StringComparison.Ordinal);
        }

        /// <summary>
        /// Converts a collected statistic into a DiskUsage named by the caller's key. A null
        /// statistic gives null, not an empty usage.
        /// </summary>
        private static DiskUsage CreateDiskUsageFromStatistic(DiskUsageStatistic statistic, string diskKey)
        {
            if (statistic == null)
            {
                return null;
            }

            return new DiskUsage
            {
                Name = diskKey,
                TotalSize = NormalizeStatisticSize(statistic.TotalSize),
                TotalFreeSpace = NormalizeStatisticSize(statistic.FreeSpace)
            };
        }

        /// <summary>
        /// NaN and negative sizes become 0. Very large values are clamped to long.MaxValue before
        /// the conversion.
        /// </summary>
        private static long NormalizeStatisticSize(double value)
        {
            if (double.IsNaN(value) || value < 0)
            {
                return 0;
            }

            if (value > long.MaxValue)
            {
                return long.MaxValue;
            }

            // Convert.ToInt64 rounds to the nearest whole number, using banker's rounding at
            // exactly .5. For example, 1023.6 becomes 1024 and 2.5 becomes 2.
            return Convert.ToInt64(value);
        }

        private static bool IsDiskCategory(string categoryName)
        {
            return categoryName.Compare("Disk", true);
        }

        /// <summary>
        /// The caller must pass a resource name at least as long as the "Free space " prefix,
        /// because Substring throws otherwise. For example, "Free space c:\" gives "C:".
        /// </summary>
        private static string ExtractDiskKey(string resourceName)
        {
            return NormalizeDiskKey(resourceName.Substring("Free space ".Length));
        }

        /// <summary>
        /// Upserts a per-disk limit. An existing limit whose name normalizes to the same key is
        /// edited in place, and otherwise a new limit is appended to the group.
        /// </summary>
        private static void SaveDiskThresholdSettings(GroupConfiguration group, string diskKey, DiskThresholds diskThresholds)
        {
            var specificDiskLimit = FindSpecificDiskLimit(group, diskKey);

            if (specificDiskLimit != null)
            {
                UpdateSpecificDiskLimit(specificDiskLimit, diskThresholds);
            }
            else
            {
                CreateSpecificDiskLimit(group, diskKey, diskThresholds);
            }
        }

        /// <summary>
        /// A null group or a null specifics list gives null here. That null sends
        /// SaveDiskThresholdSettings to the create path, which dereferences the group, so the group
        /// must not be null there.
        /// </summary>
        private static FreeQuotaLimit FindSpecificDiskLimit(GroupConfiguration group, string diskKey)
        {
            return group?.FreeDiskSpecifics?.FirstOrDefault(q => DiskKeyEquals(q.Name, diskKey));
        }

        /// <summary>
        /// Only the limit pair that belongs to the new evaluation type is overwritten. The other
        /// pair keeps its earlier values, and for None neither pair changes.
        /// </summary>
        private static void UpdateSpecificDiskLimit(FreeQuotaLimit specificDiskLimit, DiskThresholds diskThresholds)
        {
            if (diskThresholds.EvaluationType == FreeEvaluationType.Fixed)
            {
                specificDiskLimit.ErrorLimit = diskThresholds.ErrorLimit;
                specificDiskLimit.WarningLimit = diskThresholds.WarningLimit;
            }
            else if (diskThresholds.EvaluationType == FreeEvaluationType.Percent)
            {
                specificDiskLimit.ErrorQuota = diskThresholds.ErrorQuota;
                specificDiskLimit.WarningQuota = diskThresholds.WarningQuota;
            }

            // Description and evaluation type are set for every type, after the limit values.
            specificDiskLimit.Description = diskThresholds.Description;
            specificDiskLimit.EvaluationType = diskThresholds.EvaluationType;
        }

        /// <summary>
        /// New limits are stored under the display form of the key, so "c" is saved as "C:\". Later
        /// lookups still match it, because they compare normalized keys.
        /// </summary>
        private static void CreateSpecificDiskLimit(GroupConfiguration group, string diskKey, DiskThresholds diskThresholds)
        {
            var specificDiskLimit = new SpecificFreeLimit
            {
                Name = FormatDiskKeyForDisplay(diskKey),
                EvaluationType = diskThresholds.EvaluationType,
                Description = diskThresholds.Description
            };

            // Fixed and Percent copy their own pair of values from the request. The else branch
            // takes group.FreeDisk, so that must not be null when the type is neither of these.
            if (diskThresholds.EvaluationType == FreeEvaluationType.Fixed)
            {
                specificDiskLimit.WarningLimit = diskThresholds.WarningLimit;
                specificDiskLimit.ErrorLimit = diskThresholds.ErrorLimit;
            }
            else if (diskThresholds.EvaluationType == FreeEvaluationType.Percent)
            {
                specificDiskLimit.WarningQuota = diskThresholds.WarningQuota;
                specificDiskLimit.ErrorQuota = diskThresholds.ErrorQuota;
            }
            else
            {
                // Default to group-level thresholds
                specificDiskLimit.WarningLimit = group.FreeDisk.WarningLimit;
                specificDiskLimit.ErrorLimit = group.FreeDisk.ErrorLimit;
            }

            // The specifics list is created on first use, so a group with no per-disk limits yet
            // can still take one.
            if (group.FreeDiskSpecifics == null)
            {
                group.FreeDiskSpecifics = new List<SpecificFreeLimit>();
            }

            group.FreeDiskSpecifics.Add(specificDiskLimit);
        }

        /// <summary>
        /// Each of these three public wrappers fixes the age in days (4, 7 or 31) and passes it to
        /// IIS_CleanLog.
        /// </summary>
        public ApiCollection IIS_CleanLog4Days(string resourceName, string categoryName, string applicationName)
        {
            return IIS_CleanLog(resourceName, categoryName, applicationName, 4);
        }

        public ApiCollection IIS_CleanLog7Days(string resourceName, string categoryName, string applicationName)
        {
            return IIS_CleanLog(resourceName, categoryName, applicationName, 7);
        }

        public ApiCollection IIS_CleanLog31Days(string resourceName, string categoryName, string applicationName)
        {
            return IIS_CleanLog(resourceName, categoryName, applicationName, 31);
        }

        /// <summary>
        /// Deletes IIS log files older than the given number of days on the server that the
        /// application name resolves to. The server is looked up first, then the group's log-file
        /// monitoring must be enabled, and only then is the log location read and cleaned.
        /// </summary>
        private ApiCollection IIS_CleanLog(string resourceName, string categoryName, string applicationName, int days)
        {
            try
            {
                // The three arguments are passed by ref, so this call can replace them. All later
                // lookups and messages see the values it leaves.
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                // The group and the server come from the application name alone. resourceName is
                // used only in the messages.
                var (group, windowsServer) = GetGroupAndServerFromApplicationName(applicationName);

                if (windowsServer == null)
                {
                    return CreateSafeErrorResponse("Can not find a Windows Server Monitoring configuration entry matching the Application name: '" + applicationName + "'", null, resourceName);
                }

                // Cleaning is refused while log-file monitoring is disabled for the group, even
                // though the server was found.
                if (!group.IISOptions.LogFiles.Enabled)
                {
                    return CreateSafeErrorResponse($"IIS Log Files Monitoring is disabled for the group '{group.Name}'. Please enable IIS Log Files Monitoring in the settings before attempting to clean log files.", null, resourceName);
                }

                string logLocation = IisHelper.GetIISLogLocation(windowsServer);

                // The helper returns the number of deleted files and the bytes freed, and both
                // values are reported back in the success message.
                var (countOfFiles, size) = IisHelper.CleanOldIISLogs(windowsServer, logLocation, days);

                ExecutedActionMessage executedActionMessage = new ExecutedActionMessage()
                {
                    StatusOk = true,
                    Message = $"Successfully removed {countOfFiles} files older than {days} days from the folder '{logLocation}' on the Windows Server '{windowsServer.Address}'. A total of {Doubles.ConvertByteSizeToString(size, 1)} were released."
                };

                return CreateExecuteResponse(executedActionMessage);
            }
            catch (Exception ex)
            {
                // Any failure in the lookup, the location or the deletion ends here. The error
                // response carries the exception together with the resource name.
                return CreateSafeErrorResponse("Cannot clear IIS event log files for configuration '" + resourceName + "'.", ex, resourceName);
            }
        }

        /// <summary>
        /// Builds the details, edit or list view for an IIS site. The category must be one of the
        /// three IIS categories, and the action picks the last template. This method has no try
        /// block, so exceptions from the helpers reach the caller.
        /// </summary>
        private ApiCollection IIS_DetailsListEdit(string resourceName, string categoryName, string applicationName, string action)
        {
            string templateName;
            WebApplicationsWithApplicationPoolViewModel webApplications = null;

            // The category may be plain IIS, a web site or an FTP site. Any other category is
            // rejected in the else branch.
            if (categoryName.Compare("IIS", true) || categoryName.Compare("IIS - Web Site", true) || categoryName.Compare("IIS - FTP Site", true))
            {
                var (group, windowsServer) = GetGroupAndServerFromApplicationName(applicationName);

                if (windowsServer == null)
                {
                    return CreateSafeErrorResponse("Can not find a Windows Server Monitoring configuration entry matching the Application name: '" + applicationName + "'", null, resourceName);
                }

                // The first constructor argument is true only for the "IIS - Web Site" category.
                // Applications are fetched for the named resource, and application pools are
                // fetched for the whole server.
                webApplications = new WebApplicationsWithApplicationPoolViewModel(
                    categoryName.Compare("IIS - Web Site", true),
                    IisHelper.GetIISWebApplications(windowsServer, resourceName),
                    IisHelper.GetIISApplicationPools(windowsServer));

                // Only the exact strings "Details", "Edit" and "List" are accepted. An unsupported
                // action returns before the log folder is measured.
                switch (action)
                {
                    case "Details":
                        templateName = "IIS_Details";
                        break;
                    case "Edit":
                        templateName = "IIS_Edit";
                        break;
                    case "List":
                        templateName = "IIS_Applications_List";
                        break;
                    default:
                        return CreateSafeErrorResponse($"The Action: '{action}' is not supported.", null, resourceName);
                }

                // The log folder is measured on every request, which gives the file count and
                // total bytes shown in the view.
                var (countOfFiles, size) = IisHelper.GetIISLogSize(windowsServer, IisHelper.GetIISLogLocation(windowsServer));

                Collection data = new Collection
                {
                    Items = new List<Item>
                    {
                        new Item
                        {
                            // LogEnabled and LogAgeSettings.Enabled carry "checked" or an empty
                            // string so that they can serve as a checkbox attribute. IsEditable is
                            // true only for the "Edit" action.
                            Data = new
                            {
                                Action = action,
                                GroupName = group.Name,
                                GroupDescription = group.Description,
                                ResourceName = resourceName,
                                ApplicationName = applicationName,
                                CategoryName = categoryName,
                                WindowsServer = windowsServer.Address,
                                HostName = windowsServer.HostName,
                                Description = windowsServer.Description,
                                Webapplications = webApplications.Applications,
                                WebApplicationsCount = webApplications?.Applications.Count,
                                LogLocation = IisHelper.GetIISLogLocation(windowsServer),
                                LogSize = Doubles.ConvertByteSizeToString(size, 1),
                                CountOfFiles = countOfFiles,
                                Info = group.IISOptions.Description,
                                IsEditable = action.Compare("Edit"),
                                LogInfo = group.IISOptions.LogFiles.Description,
                                LogEnabled = group.IISOptions.LogFiles.Enabled ? "checked" : string.Empty,
                                LogInfoText = !group.IISOptions.LogFiles.Enabled,
                                LogAgeSettings = new
                                {
                                    Enabled = group.IISOptions.LogFiles.Enabled ? "checked" : string.Empty,
                                    Info = group.IISOptions.LogFiles.Description,
                                    Warning = group.IISOptions.LogFiles.WarningLimit,
                                    Error = group.IISOptions.LogFiles.ErrorLimit
                                }
                            }
                        }
                    },
                    Template = GetTemplates(new List<string>
                    {
                        "_CommonScripts",
                        "IIS_CommonScripts",
                        "IIS_Header",
                        $"{templateName}"
                    })
                };

                return Response_Ok(data);
            }
            else
            {
                return CreateSafeErrorResponse($"The category '{categoryName}' does not match any list action categories.", null, resourceName);
            }
        }

        /// <summary>
        /// Describes one application pool, named by resourceName, together with its sites. The
        /// start, stop and recycle buttons are enabled or disabled from the pool's current state.
        /// </summary>
        public ApiCollection IISApplicationPool_Details(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                var (group, windowsServer) = GetGroupAndServerFromApplicationName(applicationName);

                if (windowsServer == null)
                {
                    return CreateSafeErrorResponse("Can not find a Windows Server Monitoring configuration entry matching the Application name: '" + applicationName + "'", null, resourceName);
                }

                var applicationPoolDetails = IisHelper.GetApplicationPoolDetails(windowsServer, resourceName);

                // The summary's numeric state is cast to IISResourceState so that the button rules
                // below can compare named states.
                IISResourceState stateValue = (IISResourceState)applicationPoolDetails.Summary.State;
                bool isTransitioning = stateValue == IISResourceState.Starting || stateValue == IISResourceState.Stopping;
                bool canStart = stateValue == IISResourceState.Stopped;
                bool canStop = stateValue == IISResourceState.Started;

                // For Started, only Start is disabled, and for Stopped, only Stop is disabled. For
                // Starting or Stopping, all three buttons are disabled. Any other state leaves all
                // three enabled.
                string startDisabled = (canStop || isTransitioning) ? "disabled" : string.Empty;
                string stopDisabled = (canStart || isTransitioning) ? "disabled" : string.Empty;
                string recycleDisabled = isTransitioning ? "disabled" : string.Empty;

                // A pool with a null application list gives an empty list, so the count is 0 and
                // the pretty count reads "(0)".
                var websiteAssignments = applicationPoolDetails.Applications?
                    .Select(app => (object)new
                    {
                        SiteName = app.SiteName,
                        Path = app.Path
                    })
                    .ToList() ?? new List<object>();

                int countOfWebsites = websiteAssignments.Count;

                Collection data = new Collection
                {
                    Items = new List<Item>
                    {
                        new Item
                        {
                            // The log fields are fixed placeholders because this view does not
                            // read logs. HostName falls back to the server name, and pool settings
                            // that are null show as "N/A".
                            Data = new
                            {
                                Action = "Details",
                                GroupName = group.Name,
                                GroupDescription = group.Description,
                                HasMultipleServers = group.Servers.Count > 1,
                                ApplicationName = applicationName,
                                CategoryName = categoryName,
                                WindowsServer = windowsServer.Address,
                                HostName = windowsServer.HostName ?? windowsServer.Name,
                                Description = windowsServer.Description,
                                ResourceName = resourceName,
                                LogSize = "N/A",
                                LogLocation = "N/A",
                                CountOfFiles = string.Empty,
                                HasInfo = !string.IsNullOrWhiteSpace(group.IISOptions?.Description),
                                Info = group.IISOptions?.Description,
                                ApplicationPool = new
                                {
                                    Name = applicationPoolDetails.General.Name,
                                    StateDescription = applicationPoolDetails.Summary.StateDescription,
                                    StateIcon = applicationPoolDetails.Summary.StateIcon,
                                    State = applicationPoolDetails.Summary.StateDescription,
                                    AutoStart = applicationPoolDetails.General.AutoStart ? "Yes" : "No",
                                    ManagedPipelineMode = applicationPoolDetails.General.ManagedPipelineMode,
                                    ManagedRuntimeVersion = string.IsNullOrWhiteSpace(applicationPoolDetails.General.ManagedRuntimeVersion) ? "Default" : applicationPoolDetails.General.ManagedRuntimeVersion,
                                    StartMode = applicationPoolDetails.General.StartMode,
                                    Enable32BitAppOnWin64 = applicationPoolDetails.General.Enable32BitAppOnWin64 ? "Yes" : "No",
                                    QueueLength = applicationPoolDetails.General.QueueLength ?? "N/A",
                                    MaxProcesses = applicationPoolDetails.General.MaxProcesses ?? "N/A",
                                    CpuLimit = applicationPoolDetails.Cpu?.Limit ?? "N/A",
                                    CpuAction = applicationPoolDetails.Cpu?.Action ?? "N/A",
                                    CpuResetInterval = applicationPoolDetails.Cpu?.ResetInterval ?? "N/A"
                                },
                                ProcessModel = new
                                {
                                    IdentityType = applicationPoolDetails.ProcessModel?.IdentityType ?? "N/A",
                                    UserName = string.IsNullOrWhiteSpace(applicationPoolDetails.ProcessModel?.UserName) ? "N/A" : applicationPoolDetails.ProcessModel.UserName,
                                    IdleTimeout = applicationPoolDetails.ProcessModel?.IdleTimeout ?? "N/A",
                                    MaxProcesses = applicationPoolDetails.ProcessModel?.MaxProcesses ?? "N/A",
                                    PingEnabled = applicationPoolDetails.ProcessModel?.PingEnabled ?? "N/A",
                                    PingInterval = applicationPoolDetails.ProcessModel?.PingInterval ?? "N/A",
                                    PingResponseTime = applicationPoolDetails.ProcessModel?.PingResponseTime ?? "N/A",
                                    RapidFailProtection = applicationPoolDetails.ProcessModel?.RapidFailProtection ?? "N/A",
                                    RapidFailProtectionInterval = applicationPoolDetails.ProcessModel?.RapidFailProtectionInterval ?? "N/A",
                                    RapidFailProtectionMaxCrashes = applicationPoolDetails.ProcessModel?.RapidFailProtectionMaxCrashes ?? "N/A",
                                    ShutdownTimeLimit = applicationPoolDetails.ProcessModel?.ShutdownTimeLimit ?? "N/A",
                                    StartupTimeLimit = applicationPoolDetails.ProcessModel?.StartupTimeLimit ?? "N/A",
                                    LoadUserProfile = applicationPoolDetails.ProcessModel?.LoadUserProfile ?? "N/A"
                                },
                                Recycling = new
                                {
                                    RegularTime = applicationPoolDetails.Recycling?.RegularTime ?? "N/A",
                                    Requests = applicationPoolDetails.Recycling?.Requests ?? "N/A",
                                    Memory = applicationPoolDetails.Recycling?.Memory ?? "N/A",
                                    PrivateMemory = applicationPoolDetails.Recycling?.PrivateMemory ?? "N/A",
                                    VirtualMemory = applicationPoolDetails.Recycling?.VirtualMemory ?? "N/A",
                                    DisallowOverlappingRotation = applicationPoolDetails.Recycling?.DisallowOverlappingRotation ?? "N/A",
                                    DisallowRotationOnConfigChange = applicationPoolDetails.Recycling?.DisallowRotationOnConfigChange ?? "N/A",
                                    LogEvents = applicationPoolDetails.Recycling?.LogEvents ?? "N/A"
                                },
                                ApplicationPool_Websites = websiteAssignments,
                                WebApplicationsCount = countOfWebsites,
                                WebApplicationsCount_Pretty = string.Format("({0})", countOfWebsites),
                                StartDisabled = startDisabled,
                                StopDisabled = stopDisabled,
                                RecycleDisabled = recycleDisabled
                            }
                        }
                    },
                    Template = GetTemplates(new List<string>
                    {
                        "_CommonScripts",
                        "IIS_CommonScripts",
                        "IIS_ApplicationPool_Details"
                    })
                };

                return Response_Ok(data);
            }
            catch (Exception ex)
            {
                // Failures in the lookup or in reading the pool details return an error response
                // that names the pool.
                return CreateSafeErrorResponse("Cannot retrieve IIS Application Pool details for '" + resourceName + "'.", ex, resourceName);
            }
        }
    }
}
