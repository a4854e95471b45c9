/*
 * Finds the files of a configured source folder, tests whether each can be taken yet, and moves
 * rejected files aside without overwriting anything. GetFilesRecursive enumerates with the
 * configured filter, keeps only files whose hidden flag matches the argument, and passes each file
 * through IsFileIncluded. IsFileLocked and IsFileReadyForProcessing test whether a listed file can
 * be opened exclusively and whether a large file has stopped changing.
 * TryMoveFileToBackoutFolderAsync checks the backout folder with CheckDirectoryAccessAsync, then
 * calls SafeMoveFile, which serializes moves into each target directory through a static lock map
 * and picks a free name with GetUniqueNameAndCount.
 */
using Gallerel.Agent.PickupService.DataPipelines.FileSource.Logging.Models;

namespace Gallerel.Agent.PickupService.DataPipelines.FileSource.Logging.Helpers;

/// <summary>
/// Holds only a logger per instance; the lock map is static, so every instance coordinates moves
/// through the same per-directory locks.
/// </summary>
public class FileHelper
{
    /// <summary>
    /// Keyed by the target directory string exactly as SafeMoveFile derives it, compared ordinally,
    /// so two spellings of one folder get separate locks; entries stay until
    /// CleanupUnusedDirectoryLocks removes them.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, System.Threading.Lock> DirectoryLocks = new();
    private readonly ILogger<FileHelper> _logger;

    public FileHelper(
        ILogger<FileHelper> logger)
    {
        _logger = logger;
        _logger.LogDebug("FileHelper initialized");
    }

    public List<FileInfo> GetFilesRecursive(
        FileConfig fileSourceConfig,
        bool includeHidden = false)
    {
        _logger.LogDebug("GetFilesRecursive called for folder {Folder}, filter {Filter}, includeChildFolders: {IncludeChildFolders}, includeHidden: {IncludeHidden}",
            fileSourceConfig.Folder, fileSourceConfig.Filter, fileSourceConfig.IncludeChildFolders, includeHidden);

        // Returned unchanged when the folder is missing or enumeration fails, so callers get an
        // empty list rather than an exception.
        var files = new List<FileInfo>();

        if (!Directory.Exists(fileSourceConfig.Folder))
        {
            _logger.LogWarning("Directory '" + fileSourceConfig.Folder + "' not found.");
            return files;
        }

        try
        {
            var searchOption = fileSourceConfig.IncludeChildFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

            var rootDirInfo = new DirectoryInfo(fileSourceConfig.Folder);

            // Excluded names go into a default, case-sensitive set, so "Temp" does not exclude a
            // folder named "temp".
            var excludedFolders = fileSourceConfig.ExcludeChildFolders.Select(f => f.Name).ToHashSet();

            _logger.LogDebug("Enumerating files with search option {SearchOption}, excluded folders: {ExcludedCount}", searchOption, excludedFolders.Count);

            // Enumeration is lazy and is only consumed by ToList inside the try, so access errors
            // raised mid-walk are caught below, and files keeps its empty value because the
            // assignment never completes.
            files = rootDirInfo
                .EnumerateFiles(fileSourceConfig.Filter, searchOption)
                .Where(@file => @file.Attributes.HasFlag(FileAttributes.Hidden) == includeHidden)
                .Where(@file => IsFileIncluded(@file, excludedFolders, fileSourceConfig))
                .ToList();
        }
        catch (DirectoryNotFoundException exDirectoryNotFound)
        {
            _logger.LogWarning($"Directory '{fileSourceConfig.Folder}' not found, exception: '{exDirectoryNotFound.Message}'");
        }
        catch (Exception ex)
        {
            _logger.LogError("Error retrieving files: '" + ex.Message + "'");
        }
        finally
        {
            // Runs on success and on both caught failures, logging 0 in the failure cases.
            _logger.LogTrace($"Found {files.Count} files in '{fileSourceConfig.Folder}'");
        }

        return files;
    }

    public bool IsFileLocked(FileInfo file)
    {
        _logger.LogDebug("Checking if file {FileName} is locked", file.FullName);

        try
        {
            // FileShare.None makes the open fail while any other handle is open, so a writer that
            // is still copying the file makes this report locked.
            using (file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
            {
                _logger.LogTrace("File {fileFullName} is not locked", file.FullName);
                return false;
            }
        }
        catch (IOException)
        {
            _logger.LogDebug("File {fileFullName} is locked", file.FullName);
            return true;
        }
        catch (Exception ex)
        {
            // Errors other than IOException, such as denied access, also count as locked, so an
            // unreadable file is never reported as free.
            _logger.LogError(ex, "Unexpected error while checking if file {fileFullName} is locked", file.FullName);
            return true;
        }
    }

    public bool IsFileReadyForProcessing(FileInfo file, FileConfig cfg)
    {
        file.Refresh(); // make sure we have current ctime/mtime

        if (!file.Exists)
        {
            _logger.LogDebug("File {FileName} no longer exists, skipping", file.FullName);
            return false;
        }

        // The long multipliers keep the product in 64 bits; a threshold of 50 gives 52,428,800
        // bytes, and a file of that size or larger must wait for the quiet period.
        var thresholdBytes = cfg.LargeFileThresholdMegabytes * 1024L * 1024L;

        if (file.Length < thresholdBytes)
        {
            // small enough to be processed as it is
            return true;
        }

        // large file: wait until it has been "quiet" for the configured period
        var requiredQuietPeriod = TimeSpan.FromSeconds(cfg.LargeFileQuietPeriodSeconds);
        // Uses the refreshed UTC write time; with a 30 second period and a last write 12 seconds
        // ago the file is skipped now and passes on a later call.
        TimeSpan timeSinceLastModified = DateTime.UtcNow - file.LastWriteTimeUtc;

        if (timeSinceLastModified >= requiredQuietPeriod)
        {
            // no modification for required period
            return true;
        }

        _logger.LogDebug("Large file {FileName} was modified {QuietForSeconds:F1} seconds ago; waiting until it has been stable for {RequiredSeconds:F1} seconds before processing",
            file.FullName, timeSinceLastModified.TotalSeconds, requiredQuietPeriod.TotalSeconds);
        return false;
    }

    public void RemoveEmptyFile(
        FileInfo file)
    {
        _logger.LogDebug("Attempting to remove empty file {FileName}", file.FullName);

        // Exists reflects the FileInfo's cached state, which this method does not refresh; it also
        // does not check that the file is empty before deleting.
        if (!file.Exists)
        {
            _logger.LogDebug("File {FileName} does not exist, skipping removal", file.FullName);
            return;
        }

        try
        {
            file.Delete();

            _logger.LogTrace("Deleted empty file: '" + file.FullName + "'");
        }
        catch (Exception ex)
        {
            // Delete failures are logged and swallowed, so the caller cannot tell whether the file
            // is gone.
            _logger.LogError(ex, "Failed to delete empty file '" + file.FullName + "'");
        }
    }

    public static void CleanupUnusedDirectoryLocks(IEnumerable<string> activePaths)
    {
        // Matching here ignores case, while the map's own keys compare case-sensitively, so a key
        // differing only in case from an active path is kept.
        HashSet<string> activePathSet = new(activePaths, StringComparer.OrdinalIgnoreCase);

        // Snapshot of keys (thread-safe enumeration)
        var keysToRemove = new List<string>();

        // Keys are collected first and removed in a second pass; enumerating a
        // ConcurrentDictionary tolerates concurrent changes, so the list is a point-in-time view.
        foreach (KeyValuePair<string, Lock> entry in DirectoryLocks)
        {
            if (!activePathSet.Contains(entry.Key))
            {
                keysToRemove.Add(entry.Key);
            }
        }

        foreach (var key in keysToRemove)
        {
            // Remove the obsolete Lock object
            DirectoryLocks.TryRemove(key, out _);
        }
    }

    public string SafeMoveFile(
        FileInfo file,
        string targetFilePath,
        bool forBackout = true,
        CancellationToken ct = default)
    {
        _logger.LogDebug("SafeMoveFile called for {SourceFile} to {TargetFile}, forBackout: {ForBackout}", file.FullName, targetFilePath, forBackout);

        ct.ThrowIfCancellationRequested();

        var targetDirPath = Path.GetDirectoryName(targetFilePath);
        // A bare file name such as "a.txt" has no directory part; the method then moves nothing
        // and returns an empty string.
        if (string.IsNullOrEmpty(targetDirPath))
        {
            _logger.LogError("Cannot determine directory for target file path: " + targetFilePath);
            return string.Empty;
        }

        var directoryLock = DirectoryLocks.GetOrAdd(
            targetDirPath, _ => new Lock());

        _logger.LogDebug("Acquired directory lock for {TargetDir}", targetDirPath);

        using (directoryLock.EnterScope())
        {
            // Checked again after the lock is obtained, since waiting for the lock can take long
            // enough for cancellation to arrive.
            ct.ThrowIfCancellationRequested();

            // Backout moves always take the renaming path, so they get the backout prefix even
            // when the plain target is free.
            if (File.Exists(targetFilePath) || forBackout)
            {
                _logger.LogDebug("Target file exists or forBackout=true, generating unique filename");

                // The directory listing is taken while the lock is held, so moves through this
                // class into the same directory cannot claim the same name between listing and
                // MoveTo.
                var existingFilesForUniqueName = Directory
                    .GetFiles(targetDirPath)
                    .ToList();

                // Get a unique filename for safety reasons to ensure we do not overwrite any files
                var uniqueFilename = GetUniqueNameAndCount(existingFilesForUniqueName, targetFilePath, forBackout);

                file.MoveTo(uniqueFilename);
                // The returned path is the name actually used, which may differ from the requested
                // one.
                targetFilePath = uniqueFilename;

                _logger.LogDebug("File moved to a unique path: " + uniqueFilename);
            }
            else
            {
                file.MoveTo(targetFilePath);

                _logger.LogDebug("File moved to: " + targetFilePath);
            }
        }

        return targetFilePath;
    }

    public string GetUniqueNameAndCount(
        List<string> existingFiles,
        string fileName,
        bool forBackup = true)
    {
        _logger.LogDebug("Getting unique name for {FileName}, forBackup: {ForBackup}, existing files count: {Count}", fileName, forBackup, existingFiles?.Count ?? 0);

        if (existingFiles == null)
        {
            throw new ArgumentNullException(nameof(existingFiles));
        }

        if (string.IsNullOrWhiteSpace(fileName))
        {
            throw new ArgumentException("fileName cannot be null or whitespace.", nameof(fileName));
        }

        var newName = "";
        var indexCount = 0;

        do
        {
            var nameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);
            var suffix = indexCount > 0 ? $"_{indexCount}" : string.Empty;
            var prefix = forBackup ? Constants.PrefixForBackoutFile : string.Empty;

            // Example with forBackup false and existing "report.csv" and "report_1.csv": the loop
            // builds report.csv, then report_1.csv, then report_2.csv, which is returned after 3
            // iterations.
            newName = prefix + nameWithoutExtension + suffix + extension;

            indexCount++;
        } while (existingFiles.Any(name => string.Compare(Path.GetFileName(name), newName) == 0));

        _logger.LogDebug("Generated unique name: {UniqueName} after {Iterations} iterations", newName, indexCount);

        // Keeps the directory of the requested path; a requested name with no directory part
        // yields just the new name.
        return Path.Combine(Path.GetDirectoryName(fileName) ?? string.Empty, newName);
    }

    public static string AppendCount(int cnt)
    {
        if (cnt > 0)
        {
            // For cnt 3 this returns ".(3)"; zero or negative counts add nothing.
            return $".({cnt})";
        }

        return string.Empty;
    }

    private bool IsFileIncluded(FileInfo file, HashSet<string> excludedFolders, FileConfig fileSourceConfig)
    {
        /* Exclude files that are already waiting for backout processing */
        if (file.Name.StartsWith(Constants.PrefixForBackoutFile ?? "", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (fileSourceConfig.IncludeChildFolders)
        {
            // Every folder name from the file's parent up to the configured folder is compared,
            // and only when child folders are searched.
            if (excludedFolders.Contains(file.Directory?.Name ?? string.Empty))
            {
                return false;
            }

            // Both sides are normalised without a trailing separator and compared ignoring case,
            // so "C:\In\" and "c:\in" match and the walk stops at the root.
            var rootPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(fileSourceConfig.Folder));
            for (var dir = file.Directory; dir != null && !string.Equals(Path.TrimEndingDirectorySeparator(dir.FullName), rootPath, StringComparison.OrdinalIgnoreCase); dir = dir.Parent)
            {
                if (excludedFolders.Contains(dir.Name))
                {
                    return false;
                }
            }
        }

        /* Exclude internal accessCheck-files (that should have been removed allready) created when checking for backout folder */
        if (file.Name.StartsWith("_accessCheck_", StringComparison.OrdinalIgnoreCase))
        {
            // These names match the test files written by CheckDirectoryAccessAsync.
            return false;
        }

        return true;
    }

    public async Task<bool> CheckDirectoryAccessAsync(
        string directory,
        CancellationToken ct = default)
    {
        _logger.LogDebug("Checking directory access for {Directory}", directory);

        if (!Directory.Exists(directory))
        {
            _logger.LogError("Cannot find or access the directory: '{directory}'", directory);
            return false;
        }

        // The GUID makes the name unique per call, so concurrent checks on one folder do not
        // collide.
        var testFilename = $"_accessCheck_{Guid.NewGuid():N}.tmpremoveme";
        var fullPath = Path.Combine(directory, testFilename);

        _logger.LogDebug("Creating test file {TestFile} to verify access", fullPath);

        try
        {
            // A single-byte write proves create and write rights; the delete below proves delete
            // rights, and both must succeed for true.
            await File.WriteAllBytesAsync(fullPath, [0xff], ct);

            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);

                _logger.LogDebug("Directory access check successful for {Directory}", directory);

                return true;
            }
            else
            {
                _logger.LogError("File was not created as expected: " + fullPath);
            }
        }
        catch (Exception ex)
        {
            // Cancellation of the write lands here too, so a cancelled check returns false instead
            // of throwing.
            var message =
                "Directory read/write access ConfigureFileSourceServices failed. Attempted to write and then delete the file: '" +
                fullPath + "'";

            _logger.LogError(ex, message);
        }

        return false;
    }

    public async Task TryMoveFileToBackoutFolderAsync(
        FileInfoType fileInfoType,
        FileConfig fileSourceConfig,
        CancellationToken ct = default)
    {
        _logger.LogDebug("Attempting to move file {FileName} to backout folder {BackoutFolder}", fileInfoType.File.FullName, fileSourceConfig.BackoutFolder);
        
        try
        {
            var targetFilePath = string.Empty;

            // Is BackoutFolder configured and does the folder exist?
            if (!string.IsNullOrEmpty(fileSourceConfig.BackoutFolder) &&
                Directory.Exists(fileSourceConfig.BackoutFolder))
            {
                _logger.LogDebug("Backout folder exists, checking access");
                
                // An existing folder that fails the write test throws, sending control to the
                // in-place fallback in the catch block.
                if (await CheckDirectoryAccessAsync(fileSourceConfig.BackoutFolder, ct))
                {
                    targetFilePath = Path.Combine(fileSourceConfig.BackoutFolder, fileInfoType.File.Name);
                    _logger.LogDebug("Backout folder accessible, target path: {TargetPath}", targetFilePath);
                }
                else
                {
                    throw new Exception("Insufficient permissions in folder or folder not found: '" +
                                        fileSourceConfig.BackoutFolder + "'");
                }
            }
            else
            {
                _logger.LogDebug("No backout folder configured or folder doesn't exist, renaming in-place");
                // No configured BackoutFolder, so let's rename the file in-place
                targetFilePath = fileInfoType.File.FullName;
            }

            SafeMoveFile(fileInfoType.File, targetFilePath, forBackout: true, ct: ct);
            // MoveTo updates the FileInfo to the new path, so this clears the hidden flag on the
            // moved file, not the old location.
            fileInfoType.File.Attributes = fileInfoType.File.Attributes & ~FileAttributes.Hidden;
            _logger.LogDebug("File successfully moved and unhidden: {FileName}", fileInfoType.File.FullName);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "Failed to move the file to the backout folder. Next, the process will try to rename the file");
            
            // Backout folder did not work, so rename the file in-place
            SafeMoveFile(fileInfoType.File, fileInfoType.File.FullName, forBackout: true, ct: ct);
            fileInfoType.File.Attributes = fileInfoType.File.Attributes & ~FileAttributes.Hidden;
        }
    }
}
