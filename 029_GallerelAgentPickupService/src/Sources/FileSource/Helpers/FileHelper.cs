/*
 * Scans a configured folder for candidate files, checks whether a file is held open elsewhere, and
 * moves files aside, either into a backout folder or by renaming them in place with the backout
 * postfix. GetFilesRecursive filters each enumerated file through IsFileIncluded.
 * TryMoveFileToBackoutFolderAsync and RenameFileAsync first probe write access with
 * CheckDirectoryAccessAsync and then call SafeMoveFile. SafeMoveFile serialises moves per target
 * directory through a static lock dictionary shared by every instance, which
 * CleanupUnusedDirectoryLocks prunes.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.PickupService.Core.Models;
using System.Collections.Concurrent;

namespace Gallerel.Agent.PickupService.Sources.FileSource.Helpers;

public class FileHelper
{
    private readonly ILogger<FileSourceService> _logger;
    /// <summary>
    /// Static, so all FileHelper instances share one lock per target directory string; entries are
    /// added lazily by SafeMoveFile and removed only by CleanupUnusedDirectoryLocks.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Lock> DirectoryLocks = new();


    public FileHelper(ILogger<FileSourceService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Never throws: a missing folder or any enumeration error is logged and yields an empty list,
    /// and IncludeChildFolders decides between a top-level and a recursive search.
    /// </summary>
    public List<FileInfo> GetFilesRecursive(FileSourceConfig fileSourceConfig)
    {
        var filesFound = new List<FileInfo>();

        if (!Directory.Exists(fileSourceConfig.Folder))
        {
            _logger.LogWarning($"Directory '{fileSourceConfig.Folder}' not found.");
            return filesFound;
        }

        try
        {
            var searchOption = fileSourceConfig.IncludeChildFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

            var rootDir = new DirectoryInfo(fileSourceConfig.Folder);

            // Matching is by bare folder name, case-insensitive, not by path; the in-process
            // folder is always added so files already being handled are not listed again.
            var excludedFolders = new HashSet<string>(fileSourceConfig.ExcludeChildFolders.Select(f => f.Name), StringComparer.OrdinalIgnoreCase)
                        {
                            Constants.INPROCESS // Internal folder for in-progress files, i.e. files being processed by the agent
                        };

            // ToList forces the lazy enumeration inside the try, so access errors raised mid-walk
            // are caught here; on an exception the assignment never happens and the list stays
            // empty.
            filesFound = rootDir.EnumerateFiles(fileSourceConfig.Filter, searchOption)
                                       .Where(file => IsFileIncluded(file, excludedFolders, fileSourceConfig))
                                       .ToList();
        }
        catch (DirectoryNotFoundException ex)
        {
            _logger.LogWarning($"Directory '{fileSourceConfig.Folder}' not found, exception: '{ex.Message}'");
        }
        catch (Exception ex)
        {
            _logger.LogError($"Error retrieving files: '{ex.Message}'");
        }
        finally
        {
            // Runs after errors too, in which case it reports 0.
            _logger.LogTrace($"Found {filesFound.Count} files in '{fileSourceConfig.Folder}'");
        }

        return filesFound;
    }

    /// <summary>
    /// Opening with FileShare.None fails while any other handle is open, which is reported as
    /// locked; any other failure, such as denied read access, is also reported as locked rather
    /// than thrown.
    /// </summary>
    public bool IsFileLocked(FileInfo file)
    {
        try
        {
            using (file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
            {
                _logger.LogTrace("File {fileFullName} is not locked", file.FullName);

                return false;
            }
        }
        catch (IOException)
        {
            // File is locked
            _logger.LogInformation("File {fileFullName} is locked", file.FullName);

            return true;
        }
        catch (Exception ex)
        {
            // Handle other potential exceptions
            _logger.LogError(ex, "Unexpected error while checking if file {fileFullName} is locked", file.FullName);

            return true;
        }
    }

    /// <summary>
    /// Deletes the file if it still exists, without checking its length; a delete failure is logged
    /// and swallowed.
    /// </summary>
    public void RemoveEmptyFile(FileInfo file)
    {
        if (!file.Exists) return;

        try
        {
            file.Delete();
            _logger.LogTrace($"Deleted empty file: '{file.FullName}'");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Failed to delete empty file '{file.FullName}'");
        }
    }

    /// <summary>
    /// Returns the path the file actually ended up at, or an empty string when the target has no
    /// directory part, e.g. a bare "a.txt". Exceptions from MoveTo propagate to the caller.
    /// </summary>
    public string SafeMoveFile(
        FileInfo file,
        string targetFilePath,
        bool forBackup = true,
        CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var directory = Path.GetDirectoryName(targetFilePath);
        if (string.IsNullOrEmpty(directory))
        {
            _logger.LogError("Cannot determine directory for target file path: " + targetFilePath);
            return string.Empty;
        }

        var lockObj = DirectoryLocks.GetOrAdd(
            directory,
            _ => new Lock());

        // Held until return, so the existence check, unique-name choice and move happen as one
        // step among callers in this process targeting the same directory.
        using var scope = lockObj.EnterScope();

        ct.ThrowIfCancellationRequested();

        if (File.Exists(targetFilePath))
        {
            // Directory.GetFiles returns paths prefixed with the same directory string, so they
            // compare directly with the full target path. E.g. if "/b/x.csv" and
            // "/b/x.csv.(1).<postfix>" exist, the file goes to "/b/x.csv.(2).<postfix>".
            var filesInBackingFolder = Directory.GetFiles(directory).ToList();
            var newTargetFilePath =
                GetUniqueNameAndCount(filesInBackingFolder, targetFilePath, forBackup);
            file.MoveTo(newTargetFilePath);

            targetFilePath = newTargetFilePath;

            _logger.LogDebug($"File moved to a unique path: {newTargetFilePath}");
        }
        else
        {
            // MoveTo without overwrite throws if a file with this name appears in the meantime
            // from outside this lock.
            file.MoveTo(targetFilePath);
            _logger.LogDebug("File moved to: " + targetFilePath);
        }

        return targetFilePath;
    }

    /// <summary>
    /// Counts up from 1 until fileName + ".(n)." + postfix is absent from the list, using a
    /// case-insensitive exact comparison. E.g. with "x.(1).&lt;postfix&gt;" and
    /// "x.(2).&lt;postfix&gt;" present, it returns "x.(3).&lt;postfix&gt;". For a rename target
    /// that already ends in the postfix, the result is "x.csv.&lt;postfix&gt;.(1).&lt;postfix&gt;".
    /// </summary>
    public string GetUniqueNameAndCount(List<string> existingFiles, string fileName, bool forBackup = true)
    {
        ArgumentNullException.ThrowIfNull(existingFiles);

        if (string.IsNullOrWhiteSpace(fileName))
        {
            throw new ArgumentException("fileName cannot be null or whitespace.", nameof(fileName));
        }

        var cnt = 1;

        while (existingFiles.Any(name => string.Compare(name, fileName + $".({cnt})." + Constants.PostfixForBackoutFile, StringComparison.OrdinalIgnoreCase) == 0))
        {
            cnt++;
        }
        if (!forBackup)
        {
            return $"{fileName}.({cnt}).{Constants.PostfixForBackoutFile}";
        }

        return fileName + AppendCount(cnt) + "." + Constants.PostfixForBackoutFile;
    }

    /// <summary>
    /// A positive count gives ".(n)", e.g. 2 gives ".(2)"; zero or a negative count gives an empty
    /// string.
    /// </summary>
    public static string AppendCount(int cnt)
    {
        return cnt > 0 ? $".({cnt})" : string.Empty;
    }

    private bool IsFileIncluded(FileInfo file, HashSet<string> excludedFolders, FileSourceConfig fileSourceConfig)
    {
        // Exclude backout files
        if (file.Name.EndsWith("." + Constants.PostfixForBackoutFile, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Exclude files in excluded directories
        if (fileSourceConfig.IncludeChildFolders)
        {
            // Cheap check of the immediate parent before walking up the tree.
            var directoryName = file.Directory?.Name ?? string.Empty;

            if (excludedFolders.Contains(directoryName))
            {
                return false;
            }

            // Walks from the file's folder up to, but not including, the root, comparing trimmed
            // full paths case-insensitively. E.g. with root /in and "tmp" excluded,
            // /in/a/tmp/b/f.txt is rejected when the walk reaches "tmp". The root's own name is
            // never tested against the exclusions.
            var rootPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(fileSourceConfig.Folder));
            for (var dir = file.Directory; dir != null && !string.Equals(Path.TrimEndingDirectorySeparator(dir.FullName), rootPath, StringComparison.OrdinalIgnoreCase); dir = dir.Parent)
            {
                if (excludedFolders.Contains(dir.Name))
                {
                    return false;
                }
            }
        }

        // Exclude access check files
        if (file.Name.StartsWith("_accessCheck_", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Attempts to create and immediately delete a temporary file in the specified directory to verify write access.
    /// This avoids unreliable filesystem permission checks and ensures actual write/delete access.
    /// </summary>
    public async Task<bool> CheckDirectoryAccessAsync(string directory, CancellationToken ct = default)
    {
        if (!Directory.Exists(directory))
        {
            _logger.LogError("Cannot find or access the directory: '{directory}'", directory);
            return false;
        }

        // The "N" GUID format gives 32 hex digits without hyphens, so concurrent probes never
        // share a name. The "_accessCheck_" prefix is the one IsFileIncluded skips, so a probe
        // left behind is not picked up as input.
        var fileName = $"_accessCheck_{Guid.NewGuid():N}.tmpremoveme";
        var fullPath = Path.Combine(directory, fileName);

        try
        {
            // Attempt to write a 1-byte file
            await File.WriteAllBytesAsync(fullPath, [0xFF], ct);

            // Immediately delete it
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
                return true;
            }

            _logger.LogError("File was not created as expected: " + fullPath);
        }
        catch (Exception ex)
        {
            var message = $"Directory read/write access {nameof(HostedFileSourceExtensions.ConfigureFileSourceServices)} failed. Attempted to write and then delete the file: '{fullPath}'";
            _logger.LogError(ex, message);
        }

        return false;
    }


    /// <summary>
    /// With an existing backout folder, the file keeps its name there and is numbered on a clash;
    /// if the folder is unset or missing, or any exception is thrown, the file is renamed in place
    /// instead. A failed access probe on the backout folder only logs and leaves the file where it
    /// is.
    /// </summary>
    public async Task TryMoveFileToBackoutFolderAsync(FileInfoType fileInfoType, FileSourceConfig fileSourceConfig, CancellationToken ct = default)
    {
        try
        {
            if (!string.IsNullOrEmpty(fileSourceConfig.BackoutFolder) && Directory.Exists(fileSourceConfig.BackoutFolder))
            {
                var targetPath = Path.Combine(fileSourceConfig.BackoutFolder, fileInfoType.File.Name);

                var hasAccess = await CheckDirectoryAccessAsync(fileSourceConfig.BackoutFolder, ct);

                if (hasAccess)
                {
                    SafeMoveFile(fileInfoType.File, targetPath, forBackup: true, ct: ct);
                }
                else
                {
                    _logger.LogError($"Insufficient permissions in folder or folder not found: '{fileSourceConfig.BackoutFolder}'");
                }
            }
            else
            {
                // If backout folder is not set or does not exist, try to rename the file in the original folder
                await RenameFileAsync(fileInfoType.File, fileSourceConfig, ct);
            }
        }
        catch (Exception exc)
        {
            // Any exception, cancellation included, falls through to the in-place rename;
            // RenameFileAsync catches everything itself, so nothing escapes this method.
            _logger.LogError(exc, $"Failed to move the file to the backout folder. Next, the process will try to rename the file");
            await RenameFileAsync(fileInfoType.File, fileSourceConfig, ct);
        }
    }


    /// <summary>
    /// Appends "." + postfix to the full name in the file's own folder, but probes access on the
    /// configured root Folder, which differs from the file's folder when child folders are scanned.
    /// </summary>
    public async Task RenameFileAsync(FileInfo file, FileSourceConfig fileSourceConfig, CancellationToken ct = default)
    {
        try
        {
            var newFilePath = file.FullName + "." + Constants.PostfixForBackoutFile;

            var hasAccess = await CheckDirectoryAccessAsync(fileSourceConfig.Folder, ct);

            if (hasAccess)
            {
                SafeMoveFile(file, newFilePath, forBackup: false, ct: ct);
            }
            else
            {
                _logger.LogError($"Insufficient permissions in folder or folder not found: '{fileSourceConfig.Folder}'");
            }
        }
        catch (Exception exc)
        {
            _logger.LogError($"Failed to rename backout file. Exception: '{exc.Message}'");
        }
    }

    /// <summary>
    /// Drops every lock whose directory key is not among activePaths (compared case-insensitively);
    /// an empty sequence clears them all.
    /// </summary>
    public static void CleanupUnusedDirectoryLocks(IEnumerable<string> activePaths)
    {
        var normalized = new HashSet<string>(activePaths, StringComparer.OrdinalIgnoreCase);
        var toRemove = new List<string>();

        foreach (var kvp in DirectoryLocks)
        {
            if (!normalized.Contains(kvp.Key))
                toRemove.Add(kvp.Key);
        }

        foreach (var path in toRemove)
        {
            DirectoryLocks.TryRemove(path, out _);
        }
    }
}
