/*
 * Turns measured disk usage into monitoring resources with a status, into detail objects for
 * settings views, and into line datasets for history charts. Disk names from configuration and
 * from measurement are matched through a normalized key compared case-insensitively, so "c", "c:/"
 * and "C:\" all name the same disk. ConvertToResources keeps disks whose specific or general rule
 * is enabled, builds each resource and its status through EvaluateFreeDiskSpace, then appends
 * error resources for enabled specific disks that were not measured. A matching specific setting
 * always takes precedence over the general FreeDisk setting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Metrics.DataSet;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    public static class DiskHelper
    {
        /// <summary>
        /// Fixed limits are configured in MB and multiplied by this to compare with byte counts; an
        /// ErrorLimit of 500 becomes 524,288,000 bytes.
        /// </summary>
        private const double Megabyte = 1048576; // 1024*1024
        /// <summary>
        /// Byte values are divided by this for the datasets, so 5,368,709,120 bytes becomes 5.
        /// </summary>
        private const double Gigabyte = 1073741824; // 1024*1024*1024

        /// <summary>
        /// Builds the comparison key: trim, turn '/' into '\', drop trailing backslashes,
        /// upper-case the drive letter. Trace: " c:/ " gives "c:\", then "c:", then "C:". Null or
        /// whitespace gives an empty key.
        /// </summary>
        private static string NormalizeDiskKey(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            var normalized = value.Trim().Replace('/', '\\');

            // The length check keeps at least one character, so a lone "\" stays "\" instead of
            // becoming empty, while "C:\\\" collapses to "C:".
            while (normalized.EndsWith("\\", StringComparison.Ordinal) && normalized.Length > 1)
            {
                normalized = normalized.Substring(0, normalized.Length - 1);
            }

            // A bare letter is read as a drive, so "e" matches a measured "E:\".
            if (normalized.Length == 1 && char.IsLetter(normalized[0]))
            {
                return char.ToUpperInvariant(normalized[0]) + ":";
            }

            // Only the drive letter is upper-cased here; the rest of the path keeps its case, so
            // "c:\Data" becomes "C:\Data"; key matching ignores case, so it still matches
            // "C:\DATA".
            if (normalized.Length >= 2 && normalized[1] == ':')
            {
                var drive = char.ToUpperInvariant(normalized[0]);
                var remainder = normalized.Length > 2 ? normalized.Substring(2) : string.Empty;

                if (string.IsNullOrEmpty(remainder))
                {
                    return $"{drive}:";
                }

                return $"{drive}:{remainder}";
            }

            // Names without a drive colon, such as mount paths, are upper-cased whole, so
            // "\\srv\share" becomes "\\SRV\SHARE".
            return normalized.ToUpperInvariant();
        }

        /// <summary>
        /// Both sides go through the same normalization before an ordinal case-insensitive compare,
        /// so "c" equals "C:\" and "C:\Data" equals "c:\DATA".
        /// </summary>
        private static bool DiskKeyEquals(string left, string right)
        {
            return string.Equals(NormalizeDiskKey(left), NormalizeDiskKey(right), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Same normalization as the key, but a bare drive gets its backslash back for display, so
        /// "c" or "c:/" is shown as "C:\".
        /// </summary>
        private static string NormalizeDisplayName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }

            var normalized = NormalizeDiskKey(name);

            if (string.IsNullOrEmpty(normalized))
            {
                return name.Trim();
            }

            if (normalized.Length == 2 && normalized[1] == ':')
            {
                return normalized + "\\";
            }

            return normalized;
        }

        /// <summary>
        /// Removes the "Free space " prefix that resource names are given, recovering the disk name
        /// so it can be normalized and compared; names without the prefix are returned unchanged.
        /// </summary>
        private static string ExtractDiskNameFromResource(string resourceName)
        {
            if (string.IsNullOrWhiteSpace(resourceName))
            {
                return string.Empty;
            }

            return resourceName.StartsWith("Free space ", StringComparison.OrdinalIgnoreCase)
                ? resourceName.Substring("Free space ".Length)
                : resourceName;
        }

        /// <summary>
        /// The configured spelling of a specific disk wins over the measured name; with neither,
        /// NormalizeDisplayName returns an empty string.
        /// </summary>
        private static string GetDiskDisplayName(DiskUsage diskUsage, SpecificFreeLimit specific)
        {
            if (specific != null && !string.IsNullOrWhiteSpace(specific.Name))
            {
                return NormalizeDisplayName(specific.Name);
            }

            return NormalizeDisplayName(diskUsage?.Name);
        }

        /// <summary>
        /// windowsServer.DisksUsage must not be null. The general error flag is applied only to
        /// resources for measured disks; the not-found resources appended afterwards are not passed
        /// to SetGeneralError.
        /// </summary>
        public static IList<Resource> ConvertToResources(GroupConfiguration group, WindowsServerEntry windowsServer, bool generalError)
        {
            var result = new List<Resource>();

            // Convert each free disk to a resource
            foreach (var diskUsage in windowsServer.DisksUsage.Where(d => ShouldProcessDisk(group, d)))
            {
                var resource = BuildDiskResource(group, windowsServer, diskUsage);
                PerformanceHelper.SetGeneralError(generalError, resource);
                result.Add(resource);
            }

            // Add resources for specific configured disks that weren't found in DisksUsage
            AddMissingConfiguredDisks(group, windowsServer, result);

            return result;
        }

        /// <summary>
        /// A disk is kept if its own specific rule is enabled or the general rule is enabled. A
        /// specific rule of None does not exclude the disk while the general rule is on;
        /// EvaluateFreeDiskSpace then reports it as Success with a not-monitored message.
        /// </summary>
        private static bool ShouldProcessDisk(GroupConfiguration group, DiskUsage diskUsage)
        {
            var specificConfig = group.FreeDiskSpecifics?.FirstOrDefault(f => DiskKeyEquals(f.Name, diskUsage.Name));
            return (specificConfig != null && specificConfig.EvaluationType != FreeEvaluationType.None) ||
                   (group.FreeDisk != null && group.FreeDisk.EvaluationType != FreeEvaluationType.None);
        }

        private static Resource BuildDiskResource(GroupConfiguration group, WindowsServerEntry windowsServer, DiskUsage diskUsage)
        {
            var descriptionBuilder = new StringBuilder();
            // When several specific entries normalize to the same key, the first one is used here
            // and in every other lookup in this class.
            var specificConfig = group.FreeDiskSpecifics?.FirstOrDefault(f => DiskKeyEquals(f.Name, diskUsage.Name));
            if (specificConfig != null)
            {
                descriptionBuilder.AppendLine(specificConfig.Description);
            }

            descriptionBuilder.AppendLine($"Total size of volume: {Doubles.ConvertByteSizeToString(diskUsage.TotalSize, 1)}");
            descriptionBuilder.AppendLine($"Volume label: {diskUsage.VolumeLabel}");
            descriptionBuilder.AppendLine($"File system: {diskUsage.DriveFormat}");
            descriptionBuilder.AppendLine(string.Format("Drive type: {0}", diskUsage.DriveType));

            // The measured name is used as is, without normalization; AddMissingConfiguredDisks
            // strips the prefix and normalizes it again before comparing.
            var resource = new Resource
            {
                CategoryId = WindowsServerCategories.Disk,
                ApplicationId = windowsServer.ApplicationId,
                Name = "Free space " + diskUsage.Name,
                Description = descriptionBuilder.ToString()
            };

            SetDiskResourceStatus(group, diskUsage, resource);

            return resource;
        }

        /// <summary>
        /// A disk whose read failed skips threshold evaluation and is reported as Error; Exception
        /// must be set whenever HasException is true, since its Message is read.
        /// </summary>
        private static void SetDiskResourceStatus(GroupConfiguration group, DiskUsage diskUsage, Resource resource)
        {
            if (!diskUsage.HasException)
            {
                resource.StatusCode = EvaluateFreeDiskSpace(group, diskUsage, out var logText);
                resource.LogText = logText;
            }
            else
            {
                resource.StatusCode = ResourceStatusCode.Error;
                resource.LogText = $"There is a problem to evaluate the free disk space. Exception {diskUsage.Exception.Message}. Please contact the System Administrator. There is additional information in the diagnostics file.";
            }
        }

        /// <summary>
        /// Adds one Error resource per enabled specific disk with no matching measured resource, so
        /// a configured disk that vanished is still reported. It relies on result already holding
        /// the measured resources.
        /// </summary>
        private static void AddMissingConfiguredDisks(GroupConfiguration group, WindowsServerEntry windowsServer, IList<Resource> result)
        {
            var specificFreeDiskSettings = group.FreeDiskSpecifics ?? Enumerable.Empty<SpecificFreeLimit>();

            // Early exit: skip if the general setting is disabled AND no specific disks are configured
            if ((group.FreeDisk == null || group.FreeDisk.EvaluationType == FreeEvaluationType.None) &&
                !specificFreeDiskSettings.Any(e => e.EvaluationType != FreeEvaluationType.None))
            {
                return;
            }

            // Keys are rebuilt from resource names and stored with OrdinalIgnoreCase, matching the
            // comparison DiskKeyEquals uses; empty keys are dropped.
            var existingResourceKeys = result.Select(r => NormalizeDiskKey(ExtractDiskNameFromResource(r.Name)))
                .Where(key => !string.IsNullOrEmpty(key))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            var missingSpecificDisks = specificFreeDiskSettings
                .Where(e => e.EvaluationType != FreeEvaluationType.None)
                .Where(specificDisk => !existingResourceKeys.Contains(NormalizeDiskKey(specificDisk.Name)));

            foreach (var specificDisk in missingSpecificDisks.ToList())
            {
                // These resources carry no description and are always Error, whatever the general
                // error flag says.
                result.Add(new Resource
                {
                    ApplicationId = windowsServer.ApplicationId,
                    CategoryId = WindowsServerCategories.Disk,
                    Name = "Free space " + NormalizeDisplayName(specificDisk.Name),
                    StatusCode = ResourceStatusCode.Error,
                    LogText = "This specifically configured Disk was not found in the list of available Disks"
                });
            }
        }

        /// <summary>
        /// Resolution order: a missing FreeDiskSpecifics list is an Error even if FreeDisk is set;
        /// a matching specific entry of None is Success; any other matching entry is evaluated by
        /// its own limits; with no match the general FreeDisk is used, and a null FreeDisk becomes
        /// an Error in EvaluateEachFreeDiskSpace.
        /// </summary>
        internal static ResourceStatusCode EvaluateFreeDiskSpace(GroupConfiguration group, DiskUsage diskUsage, out string logText)
        {
            logText = string.Empty;

            ResourceStatusCode statusCode;

            //Check if the settings is for a specific Drive
            if (group.FreeDiskSpecifics != null)
            {
                var settings = group.FreeDiskSpecifics.FirstOrDefault(d => DiskKeyEquals(d.Name, diskUsage.Name));

                if (settings != null)
                {
                    if (settings.EvaluationType == FreeEvaluationType.None)
                    {
                        statusCode = ResourceStatusCode.Success;
                        logText = $"This disk is currently NOT being monitored (Change by editing the Disk Monitoring thresholds)";
                    }
                    else
                    {
                        statusCode = EvaluateEachFreeDiskSpace(settings, diskUsage, out logText);
                    }
                }
                else
                {
                    statusCode = EvaluateEachFreeDiskSpace(group.FreeDisk, diskUsage, out logText);
                }
            }
            else
            {
                logText = $"The settings for the Agent is not correct, verify that the FreeDiskSpecifics is set";
                statusCode = ResourceStatusCode.Error;
            }

            return statusCode;
        }

        /// <summary>
        /// Error is tested before Warning, so space below both limits reports Error. Comparisons
        /// are strict, so free space exactly at a limit is not flagged. Non-null settings of type
        /// None return Success with an empty log text.
        /// </summary>
        internal static ResourceStatusCode EvaluateEachFreeDiskSpace(FreeQuotaLimit settings, DiskUsage diskUsage, out string logText)
        {
            logText = string.Empty;

            var statusCode = ResourceStatusCode.Success;

            if (settings != null)
            {
                if (settings.EvaluationType == FreeEvaluationType.Fixed)
                {
                    // Example: ErrorLimit 1000 and WarningLimit 5000 with 2 GB free (2048 MB)
                    // gives Warning.
                    if (diskUsage.TotalFreeSpace < settings.ErrorLimit * Megabyte)
                    {
                        logText = string.Format("Error: Free disk space has fallen below the {0} MB threshold", settings.ErrorLimit);
                        statusCode = ResourceStatusCode.Error;
                    }
                    else if (diskUsage.TotalFreeSpace < settings.WarningLimit * Megabyte)
                    {
                        logText = string.Format("Warning: Free disk space has fallen below the {0} MB threshold", settings.WarningLimit);
                        statusCode = ResourceStatusCode.Warning;
                    }
                }
                else if (settings.EvaluationType == FreeEvaluationType.Percent)
                {
                    // The free share is compared directly with the quotas as a percentage; 8 with
                    // ErrorQuota 5 and WarningQuota 10 gives Warning.
                    var freeSpaceProcent = Helpers.PerformanceHelper.GetDiskFreeSpaceProcent(diskUsage);

                    if (freeSpaceProcent < settings.ErrorQuota)
                    {
                        logText = string.Format("Error: Free disk space has fallen below the {0}% threshold", settings.ErrorQuota);
                        statusCode = ResourceStatusCode.Error;
                    }
                    else if (freeSpaceProcent < settings.WarningQuota)
                    {
                        logText = string.Format("Warning: Free disk space has fallen below the {0}% threshold", settings.WarningQuota);
                        statusCode = ResourceStatusCode.Warning;
                    }
                }
            }
            else
            {
                logText = $"The settings for the Agent is not correct verify that the FreeDisk is set";
                statusCode = ResourceStatusCode.Error;
            }

            return statusCode;
        }

        /// <summary>
        /// index is the 1-based position in disksUsage. GetDiskDetails returns exactly one item, so
        /// every disk passes the filter and count equals the list length. group must not be null,
        /// because GetDiskDetails reads its properties.
        /// </summary>
        internal static object GetCurrentForSettings(List<DiskUsage> disksUsage, GroupConfiguration group, out int count)
        {
            if (disksUsage == null)
            {
                throw new ArgumentNullException(nameof(disksUsage), "Disk usage list cannot be null");
            }

            var result = disksUsage.Select((diskItem, idx) =>
            {
                var tuple = new
                {
                    item = diskItem,
                    index = idx + 1,
                    result = GetDiskDetails(diskItem, group).ToList()
                };
                return tuple;

            }).Where(x => x.result != null && x.result.Any())
            .Select(x => new { index = x.index, current = (object)x.result[0].Data })
            .ToList();

            count = result.Count;

            return result;
        }

        /// <summary>
        /// The percentage is rounded to one decimal, so 12.345 is shown as "12.3 %".
        /// </summary>
        internal static object GetCurrentForSettings(DiskUsage disk)
        {
            if (disk == null)
            {
                throw new ArgumentNullException(nameof(disk), "Disk usage cannot be null");
            }

            return new
            {
                freeSpace = Doubles.ConvertByteSizeToString(disk.TotalFreeSpace, 1),
                diskTotalSize = Doubles.ConvertByteSizeToString(disk.TotalSize, 1),
                diskFreeProcent = string.Format("{0} %", Math.Round(PerformanceHelper.GetDiskFreeSpaceProcent(disk), 1))
            };
        }

        /// <summary>
        /// enabled starts from the general rule and is replaced by the specific rule when one
        /// matches. Description and evaluation type follow the same precedence, and the type falls
        /// back to None when neither is configured.
        /// </summary>
        internal static IEnumerable<Item> GetDiskDetails(DiskUsage disk, GroupConfiguration group)
        {
            var result = new List<Item>();

            var specific = group.FreeDiskSpecifics?.FirstOrDefault(f => DiskKeyEquals(f.Name, disk.Name));
            var specificEnabled = group.FreeDisk != null && group.FreeDisk.EvaluationType != FreeEvaluationType.None;
            if (specific != null)
            {
                specificEnabled = specific.EvaluationType != FreeEvaluationType.None;
            }

            var description = specific == null ? group.FreeDisk?.Description : specific.Description;
            var evaluationType = (specific == null ? group.FreeDisk?.EvaluationType : specific.EvaluationType) ?? FreeEvaluationType.None;
            var evaluationTypeName = Enum.GetName(typeof(FreeEvaluationType), evaluationType);

            result.Add(new Item
            {
                Data = new
                {
                    name = GetDiskDisplayName(disk, specific),
                    volumeLabel = disk.VolumeLabel,
                    freeSpace = Doubles.ConvertByteSizeToString(disk.TotalFreeSpace, 1),
                    diskTotalSize = Doubles.ConvertByteSizeToString(disk.TotalSize, 1),
                    diskFillDegree = ((double)(disk.TotalSize - disk.TotalFreeSpace) / disk.TotalSize * 100d).ToString("0.#"),
                    description = description,
                    hasSpecific = specific != null,
                    evaluationType = evaluationTypeName,
                    enabled = specificEnabled
                }
            });

            return result;
        }

        /// <summary>
        /// Every history entry must be a DiskUsageStatistic or Cast throws. NaN or negative free
        /// space becomes NaN, leaving a gap instead of a false value; 10,737,418,240 bytes gives
        /// 10.
        /// </summary>
        internal static LineDoubleDataSet ConvertFreeToLineIntDataSet(ref ExtendedServiceSettings _settings, List<IStatistic> history, string name)
        {
            var displayName = NormalizeDisplayName(name);

            var set = new LineDoubleDataSet
            {
                label = string.IsNullOrEmpty(displayName) ? "Free space" : "Free space " + displayName,
                data = history.Cast<DiskUsageStatistic>().Select(item => !double.IsNaN(item.FreeSpace) && item.FreeSpace >= 0 ? Math.Round(item.FreeSpace / Gigabyte, 2) : double.NaN).ToList()
            };

            return set;
        }

        /// <summary>
        /// The label falls back to "Used space" when the name normalizes to empty.
        /// </summary>
        internal static LineDoubleDataSet ConvertUsedToLineIntDataSet(ref ExtendedServiceSettings _settings, List<IStatistic> history, string name)
        {
            var displayName = NormalizeDisplayName(name);

            var set = new LineDoubleDataSet
            {
                label = string.IsNullOrEmpty(displayName) ? "Used space" : "Used space " + displayName,
                data = new List<double>()
            };

            // Calculate Total size - Free space = Used space
            foreach (DiskUsageStatistic item in history.Cast<DiskUsageStatistic>())
            {
                // Both samples must be valid; 500 GB total and 120 GB free gives 380, and any
                // invalid value gives NaN so the point count still matches history.
                var canCalculate = !double.IsNaN(item.FreeSpace) && item.FreeSpace >= 0 && !double.IsNaN(item.TotalSize) && item.TotalSize >= 0;
                if (canCalculate)
                {
                    set.data.Add(Math.Round((item.TotalSize - item.FreeSpace) / Gigabyte, 2));
                    continue;
                }

                set.data.Add(double.NaN);
            }

            return set;
        }

        /// <summary>
        /// Same NaN rule as the free-space set. Unlike the other two labels, this one includes the
        /// "(GB)" unit.
        /// </summary>
        internal static LineDoubleDataSet ConvertTotalToLineIntDataSet(ref ExtendedServiceSettings _settings, List<IStatistic> history, string name)
        {
            var displayName = NormalizeDisplayName(name);

            var set = new LineDoubleDataSet
            {
                label = string.IsNullOrEmpty(displayName) ? "Total space (GB)" : "Total space (GB) " + displayName,
                data = history.Cast<DiskUsageStatistic>().Select(item => !double.IsNaN(item.TotalSize) && item.TotalSize >= 0 ? Math.Round(item.TotalSize / Gigabyte, 2) : double.NaN).ToList()
            };

            return set;
        }
    }
}
