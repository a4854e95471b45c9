/*
 * Each Sync call is one pass over the folder. When the Log API answers, or the configuration
 * database is used, files are listed oldest first and each file's path and text go to the
 * Transferer. The Transferer's success and failure callbacks delete the file or back it out. A
 * file that throws while read or sent is backed out in the catch, so one bad file does not end the
 * pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gallerel.LogAgent.PickupService.Models;
using Gallerel.LogAgent.PickupService.Models.Settings;
using log4net;

namespace Gallerel.LogAgent.PickupService.Helpers
{
    /// <summary>
    /// Picks up the log event files (one LogEvent as JSON a file) of one folder, with its child folders when
    /// IncludeChildFolders is set, less the ExcludeChildFolders, and hands each to the Transferer: a logged file is
    /// deleted; a refused or unreadable one, or an empty one unless RemoveEmptyFiles, goes to the BackoutFolder,
    /// or without one is renamed with the backout postfix, which later runs pass over.
    /// </summary>
    public class FolderHelper
    {
        private static readonly ILog _log = LogManager.GetLogger(nameof(FolderHelper));

        private readonly ExtendedServiceSettings _settings;
        private readonly FolderConfiguration _configuration;

        public FolderHelper(ExtendedServiceSettings settings, FolderConfiguration configuration)
        {
            _settings = settings;
            _configuration = configuration;
        }

        public void Sync(out int count, Guid correlationId)
        {
            // The callbacks receive the id given to Execute, here the file path, and cast it back
            // to string.
            var transferer = new Transferer(_log, _configuration, LogEventSetSucceeded, LogEventSetFailed);

            try
            {
                // Otherwise an unreachable Log API ends the pass with every file left in place and
                // a count of zero.
                if (!_configuration.UseConfigurationDatabase && !transferer.IsAlive())
                    return;

                foreach (var file in GetFiles())
                {
                    try
                    {
                        if (new FileInfo(file).Length == 0)
                        {
                            if (_configuration.RemoveEmptyFiles)
                                File.Delete(file);
                            else
                                MoveToBackout(file);

                            continue;
                        }

                        transferer.Execute(file, File.ReadAllText(file), correlationId);
                    }
                    catch (Exception e)
                    {
                        if (_settings.IsUserInteractive)
                            Console.WriteLine($"Failed to log the file '{file}' to Gallerel, Exception: '{e.Message}'");

                        _log.Error($"Failed to log the file '{file}' to Gallerel, Exception: '{e.Message}'", e);
                        MoveToBackout(file);
                    }
                }
            }
            finally
            {
                // Assigned in finally, so the caller gets the count even when listing the folder
                // throws, for example when it does not exist.
                count = transferer.Count;
            }
        }

        private List<string> GetFiles()
        {
            // A full path makes the returned file paths start with it, which the
            // Substring(folder.Length) below relies on.
            var folder = Path.GetFullPath(_configuration.Folder);
            var option = _configuration.IncludeChildFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            var excluded = (_configuration.ExcludeChildFolders ?? new List<ExcludeChildFolder>())
                .Where(e => !string.IsNullOrWhiteSpace(e?.Name)).Select(e => e.Name).ToList();

            // Files ending with the backout postfix are skipped. Any folder name below the root
            // that is excluded, compared case-insensitively, drops the file. With archive
            // excluded, a file under a\archive or under archive\b is skipped, but one under
            // archive2 is not. Oldest write time goes first.
            return Directory.GetFiles(folder, string.IsNullOrWhiteSpace(_configuration.Filter) ? "*" : _configuration.Filter, option)
                .Where(f => !f.EndsWith(Constants.PostfixForBackoutFile))
                .Where(f => !Path.GetDirectoryName(f).Substring(folder.Length)
                    .Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries)
                    .Any(part => excluded.Contains(part, StringComparer.OrdinalIgnoreCase)))
                .OrderBy(File.GetLastWriteTimeUtc)
                .ToList();
        }

        private void LogEventSetSucceeded(object id)
        {
            File.Delete((string)id);
        }

        private void LogEventSetFailed(object id, string validationFailedText)
        {
            _log.Error($"The file '{id}' was not logged to Gallerel and is backed out: {validationFailedText}");
            MoveToBackout((string)id);
        }

        private void MoveToBackout(string file)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_configuration.BackoutFolder))
                {
                    // For example, a.json becomes a.json.<postfix>, which GetFiles then passes
                    // over.
                    File.Move(file, $"{file}.{Constants.PostfixForBackoutFile}");
                    return;
                }

                Directory.CreateDirectory(_configuration.BackoutFolder);
                var target = Path.Combine(_configuration.BackoutFolder, Path.GetFileName(file));
                // On a name clash, the local time to the millisecond is added, so a.json becomes
                // a_yyyyMMddHHmmssfff.json. If that name exists too, Move throws and the catch
                // logs it.
                if (File.Exists(target))
                    target = Path.Combine(_configuration.BackoutFolder, $"{Path.GetFileNameWithoutExtension(file)}_{DateTime.Now:yyyyMMddHHmmssfff}{Path.GetExtension(file)}");

                File.Move(file, target);
            }
            catch (Exception e)
            {
                // The file stays where it is and is picked up again in a later run.
                _log.Error($"Failed to back out the file '{file}', Exception: '{e.Message}'", e);
            }
        }
    }
}
