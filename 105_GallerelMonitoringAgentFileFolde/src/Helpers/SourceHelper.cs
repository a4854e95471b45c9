/*
 * Builds the list of monitoring resources for four kinds of configured locations: local or SMB
 * folders, SSH, FTP and NFS. One gathering task per kind runs at the same time, and their results
 * are joined. Each kind keeps only enabled entries and splits them into those due now (scheduling
 * off, or inside the schedule) and those to skip. Due entries are processed on worker threads
 * under the Windows identity of the calling thread, and skipped ones go to the helper's
 * ProcessScheduledNotActiveNow. SSH, FTP and NFS entries are grouped by connection first, and an
 * NFS group may run as a configured domain user.
 */
using Gallerel.Libraries.Common.Windows.Security;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.FileFolder.Models;
using Gallerel.MonitoringAgent.FileFolder.Models.Interfaces;
using Gallerel.MonitoringAgent.FileFolder.Models.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Impersonation = Gallerel.Libraries.Common.Windows.Security.Impersonation;

namespace Gallerel.MonitoringAgent.FileFolder.Helpers
{
    /// <summary>
    /// The injected settings supply the NfsLocationsHelper instance used for NFS groups, while the
    /// other kinds go through static helpers.
    /// </summary>
    public class SourceHelper(ExtendedServiceSettings settings)
    {
        /// <summary>
        /// One logger is shared by every instance, and it is used only when an NFS group fails.
        /// </summary>
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger("Source Helper");
        private readonly ExtendedServiceSettings _settings = settings;
        /// <summary>
        /// All four tasks start before any is awaited, yet the results are always joined in the
        /// order local, SSH, FTP, NFS. Reading Result is non-blocking because WhenAll has completed
        /// them all. If any task faults, WhenAll rethrows and no list is returned.
        /// </summary>
        public async Task<List<Resource>> Get(SettingsModel settingsModel)
        {
            var resources = new List<Resource>();

            var nsfLocationTask = GetNFSLocations(settingsModel);
            var localLocationTask = GetLocalLocations(settingsModel);
            var sshLocationTask = GetSSHLocations(settingsModel);
            var ftpLocationTask = GetFTPLocations(settingsModel);

            await Task.WhenAll(localLocationTask, sshLocationTask, ftpLocationTask, nsfLocationTask);

            resources.AddRange(localLocationTask.Result);
            resources.AddRange(sshLocationTask.Result);
            resources.AddRange(ftpLocationTask.Result);
            resources.AddRange(nsfLocationTask.Result);

            return resources;
        }
        private async Task<IList<Resource>> GetLocalLocations(SettingsModel settingsModel)
        {
            if (settingsModel.Folders != null)
            {
                // The enabled filter is lazy and is re-run by each Count and Except below.
                var allFolders = settingsModel.Folders.Where(l => l.Enabled);

                if (allFolders.Count() > 0)
                {
                    List<Resource> resources = [];

                    var now = DateTime.Now;
                    // Despite its name, this set holds the locations to process now: those with
                    // scheduling off, or scheduled at the single captured instant now. For
                    // example, a folder with scheduling enabled but outside its window falls into
                    // the skip set instead.
                    var scheduledNotActiveNow = allFolders.Where(l => !FilterHelper.IsSchedulingActive(l) || FilterHelper.IsScheduledNow(l, now));

                    // Except compares the configuration objects with default equality and yields
                    // distinct items, so this is the enabled locations not due now.
                    var locationsToSkip = allFolders.Except(scheduledNotActiveNow);

                    if (scheduledNotActiveNow.Count() > 0)
                    {
                        // One worker task is started per due folder, and the results come back in
                        // folder order.
                        var results = await Task.WhenAll(scheduledNotActiveNow.Select(folder => GetLocalLocation(settingsModel, folder)));
                        resources.AddRange(results);
                    }

                    if (locationsToSkip.Count() > 0)
                    {
                        // Skipped folders still yield resources, built by the helper without
                        // contacting the location.
                        resources.AddRange(SMBWindowsLocationsHelper.ProcessScheduledNotActiveNow(locationsToSkip));
                    }

                    return resources;
                }
            }

            // A null collection or no enabled entries gives an empty list.
            return [];
        }
        private async Task<Resource> GetLocalLocation(SettingsModel settingsModel, FolderConfiguration folder)
        {
            // The identity is captured on the calling thread so that the worker thread can
            // impersonate it. The using declaration keeps it alive until the awaited work has
            // finished.
            using var impersonatedUser = WindowsIdentity.GetCurrent();

            return await Task.Factory.StartNew(() =>
            {
                using (impersonatedUser.Impersonate())
                {
                    return SMBWindowsLocationsHelper.Process(settingsModel, folder);
                }
            });

        }
        private async Task<IList<Resource>> GetSSHLocations(SettingsModel settingsModel)
        {
            if (settingsModel.SSHLocations != null)
            {
                var allSshLocations = settingsModel.SSHLocations.Where(l => l.Enabled);

                if (allSshLocations.Count() > 0)
                {
                    List<Resource> resources = [];

                    var now = DateTime.Now;
                    var scheduledNotActiveNow = allSshLocations.Where(l => !FilterHelper.IsSchedulingActive(l) || FilterHelper.IsScheduledNow(l, now));

                    // Depending on Scheduling.Enabled the locations that doesn't need to be validated has to be treated differently
                    var sshLocationsToSkip = allSshLocations.Except(scheduledNotActiveNow);

                    if (scheduledNotActiveNow.Count() > 0)
                    {
                        // Get unique connections
                        var sshConnectionGroupComparer = new SshConnectionGroup_Comparer();

                        // Locations whose connection details the comparer treats as equal end up
                        // in one group. Each group gets one worker task and a single Process call.
                        var results = await Task.WhenAll(scheduledNotActiveNow.GroupBy(k => new SshConnectionGroup(k), v => v, sshConnectionGroupComparer)
                            .Select(sshConnectionGroup => GetSSHLocation(settingsModel, sshConnectionGroup)));

                        // Each group's list is flattened into the combined result.
                        resources.AddRange(results.SelectMany(r => r.Select(r2 => r2)));
                    }

                    if (sshLocationsToSkip.Count() > 0)
                    {
                        // Locations outside their schedule are handed to the helper without a
                        // connection being made.
                        resources.AddRange(SshLocationsHelper.ProcessScheduledNotActiveNow(sshLocationsToSkip));
                    }

                    return resources;
                }
            }

            return [];
        }
        private async Task<List<Resource>> GetSSHLocation(SettingsModel settingsModel, IGrouping<SshConnectionGroup, SshLocationConfiguration> sshConnectionGroup)
        {
            using var impersonatedUser = WindowsIdentity.GetCurrent();

            return await Task.Factory.StartNew(() =>
            {
                using (impersonatedUser.Impersonate())
                {
                    // The whole connection group and the settings are passed, so the helper can
                    // handle every location in the group together.
                    return SshLocationsHelper.Process(sshConnectionGroup, settingsModel);
                }
            });

        }
        private async Task<IList<Resource>> GetFTPLocations(SettingsModel settingsModel)
        {
            if (settingsModel.FTPLocations != null)
            {
                var allFtpLocations = settingsModel.FTPLocations.Where(l => l.Enabled);

                if (allFtpLocations.Count() > 0)
                {
                    List<Resource> resources = [];

                    var now = DateTime.Now;
                    var scheduledNotActiveNow = allFtpLocations.Where(l => !FilterHelper.IsSchedulingActive(l) || FilterHelper.IsScheduledNow(l, now));

                    var ftpLocationsToSkip = allFtpLocations.Except(scheduledNotActiveNow);

                    if (scheduledNotActiveNow.Count() > 0)
                    {
                        // Get unique connections
                        var connectionGroupComparer = new FtpConnectionGroup_Comparer();

                        // Grouping works as for SSH: one worker task per group of locations that
                        // share a connection.
                        var results = await Task.WhenAll(scheduledNotActiveNow.GroupBy(k => new FtpConnectionGroup(k), v => v, connectionGroupComparer)
                            .Select(ftpConnectionGroup => GetFTPLocation(settingsModel, ftpConnectionGroup)));

                        resources.AddRange(results.SelectMany(r => r.Select(r2 => r2)));
                    }

                    if (ftpLocationsToSkip.Count() > 0)
                    {
                        // Locations outside their schedule are reported through the FTP helper
                        // without connecting.
                        resources.AddRange(FtpLocationsHelper.ProcessScheduledNotActiveNow(ftpLocationsToSkip));
                    }

                    return resources;
                }
            }

            return [];
        }
        private async Task<List<Resource>> GetFTPLocation(SettingsModel settingsModel, IGrouping<FtpConnectionGroup, FtpLocationConfiguration> ftpConnectionGroup)
        {
            using var impersonatedUser = WindowsIdentity.GetCurrent();

            return await Task.Factory.StartNew(() =>
            {
                using (impersonatedUser.Impersonate())
                {
                    // Unlike the SSH path, the FTP helper receives only the group and not the
                    // settings model.
                    return FtpLocationsHelper.Process(ftpConnectionGroup);
                }
            });
        }
        private async Task<IList<Resource>> GetNFSLocations(SettingsModel settingsModel)
        {
            if (settingsModel.NFSLocations != null)
            {
                var allNfsLocations = settingsModel.NFSLocations.Where(l => l.Enabled);

                if (allNfsLocations.Count() > 0)
                {
                    List<Resource> resources = [];

                    var now = DateTime.Now;
                    var scheduledNotActiveNow = allNfsLocations.Where(l => !FilterHelper.IsSchedulingActive(l) || FilterHelper.IsScheduledNow(l, now));

                    var nfsLocationsToSkip = allNfsLocations.Except(scheduledNotActiveNow);

                    if (scheduledNotActiveNow.Count() > 0)
                    {
                        // Unlike SSH and FTP, all due NFS locations go to one worker task, which
                        // handles the groups one after another.
                        var resourcesTask = GetNFSLocation(settingsModel, scheduledNotActiveNow);
                        await resourcesTask;

                        resources.AddRange(resourcesTask.Result);
                    }

                    if (nfsLocationsToSkip.Count() > 0)
                    {
                        // Locations outside their schedule are reported through the NFS helper
                        // without connecting.
                        resources.AddRange(NfsLocationsHelper.ProcessScheduledNotActiveNow(nfsLocationsToSkip));
                    }

                    return resources;
                }
            }

            return [];
        }
        private async Task<List<Resource>> GetNFSLocation(SettingsModel settingsModel, IEnumerable<NfsLocationConfiguration> nfsLocationsToConnect)
        {
            // The identity is captured here and passed into ProcessOuter, where it is the fallback
            // when a group has no usable impersonation settings.
            using var impersonatedUser = WindowsIdentity.GetCurrent();

            return await Task.Factory.StartNew(() =>
            {
                // Get unique connections
                var connectionGroupComparer = new NfsConnectionGroup_Comparer();

                // Grouping happens inside the worker. Each connection group is then handed to
                // ProcessOuter in turn.
                var nfsGroups = nfsLocationsToConnect.GroupBy(k => new NfsConnectionGroup(k), v => v, connectionGroupComparer);

                var result = new List<Resource>();

                foreach (var nfsConnectionGroup in nfsGroups)
                {
                    // Calls run one at a time on this worker, so the shared result list is never
                    // appended to by two callers at once.
                    ProcessOuter(settingsModel, impersonatedUser, result, nfsConnectionGroup);
                }

                return result;
            });
        }

        /// <summary>
        /// Processes one NFS connection group and appends its resources to result. Failures are
        /// contained per group, so one failing host does not stop the remaining groups.
        /// </summary>
        private void ProcessOuter(SettingsModel settingsModel, WindowsIdentity impersonatedUser, List<Resource> result, IGrouping<NfsConnectionGroup, NfsLocationConfiguration> nfsConnectionGroup)
        {
            try
            {
                // Impersonation needs a domain user, a password and the enabled flag together. If
                // any is missing, the group runs under the captured identity instead.
                if (nfsConnectionGroup.Key.ImpersonationDomainUser != null && nfsConnectionGroup.Key.ImpersonationPassword != null && nfsConnectionGroup.Key.ImpersonationEnabled)
                {
                    // The configured account is split into domain and user and logged on with an
                    // interactive logon. The callback then runs as that user.
                    Impersonation.ImpersonateUser(
                        nfsConnectionGroup.Key.ImpersonationDomainUser.GetDomain(),
                        nfsConnectionGroup.Key.ImpersonationDomainUser.GetUser(),
                        nfsConnectionGroup.Key.ImpersonationPassword, Impersonation.LogonTypes.Interactive, () =>
                        {
                            // Perform operations under the impersonated identity.
                            using var currentIdentity = WindowsIdentity.GetCurrent();
                            var impersonatedUserName = currentIdentity.Name;

                            // The group's resources are produced while the configured account is
                            // in effect.
                            result.AddRange(_settings.NfsLocationsHelper.Process(settingsModel, nfsConnectionGroup));
                        });
                }
                else
                {
                    // Fallback: the worker thread takes on the identity that was captured from the
                    // calling thread.
                    using (impersonatedUser.Impersonate())
                    {
                        result.AddRange(_settings.NfsLocationsHelper.Process(settingsModel, nfsConnectionGroup));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from the logon or from processing, lands here, and the
                // host is logged with the full exception.
                _log.Error("Unable to connect to the NFS share, Host: " + nfsConnectionGroup.Key.Host, ex);

                // The status text carries only the exception message and points to the diagnostics
                // log for details.
                var logText = $"Unable to connect to the NFS share, review the diagnostics log files for more details. Error: {ex.Message}";

                foreach (var nsfLocation in nfsConnectionGroup)
                {
                    // Each location in the failed group gets a default NFS resource marked
                    // Misconfigured, so none of the group's locations is left out of the results.
                    var item = nsfLocation.CreateDefaultResource(FileFolderCategories.NFSLocation);
                    item.LogText = logText;
                    item.StatusCode = ResourceStatusCode.Misconfigured;

                    result.Add(item);
                }
            }
        }
    }
}
