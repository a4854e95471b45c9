using Microsoft.Extensions.Logging;

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Implementation of file operations service.
/// </summary>
public class FileService : IFileService
{
    // Cache invalid path characters for performance
    private static readonly char[] InvalidPathChars = Path.GetInvalidPathChars();
    /// <summary>
    /// Both character sets are taken once per process from the running platform, so what counts as
    /// invalid differs between Windows and Unix hosts; the validation and sanitization methods
    /// below all share these arrays.
    /// </summary>
    private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars();

    private readonly ILogger<FileService> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="FileService"/> class.
    /// </summary>
    /// <param name="logger">Logger instance.</param>
    public FileService(ILogger<FileService> logger)
    {
        // A missing logger fails at construction rather than at the first logged error deep inside
        // a file operation.
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    #region File Search Operations

    /// <summary>
    /// Resolves the physical path to a file using a search pattern.
    /// </summary>
    /// <param name="directoryPath">The directory path to search in.</param>
    /// <param name="searchPattern">The search pattern (supports wildcards).</param>
    /// <returns>The full path to the file, or null if not found.</returns>
    public string? GetFile(string directoryPath, string searchPattern)
    {
        // Searches only the given directory, never its subdirectories.
        return GetFile(directoryPath, searchPattern, SearchOption.TopDirectoryOnly);
    }

    /// <summary>
    /// Resolves the physical path to a file using a search pattern.
    /// </summary>
    /// <param name="directoryPath">The directory path to search in.</param>
    /// <param name="searchPattern">The search pattern (supports wildcards).</param>
    /// <param name="searchOption">Whether to search subdirectories.</param>
    /// <returns>The full path to the file, or null if not found.</returns>
    public string? GetFile(string directoryPath, string searchPattern, SearchOption searchOption)
    {
        // Blank input gives null rather than an exception, the same result as "not found", so
        // callers cannot tell a bad argument from a missing file.
        if (string.IsNullOrWhiteSpace(directoryPath) || string.IsNullOrWhiteSpace(searchPattern))
        {
            return null;
        }

        // Only IO, access and argument failures become null; any other exception still reaches the
        // caller.
        try
        {
            if (!Directory.Exists(directoryPath))
            {
                _logger.LogDebug("Directory does not exist: {DirectoryPath}", directoryPath);
                return null;
            }

            // A pattern such as "*.json" can match several files, which is why the count is
            // checked before one is picked.
            var files = Directory.GetFiles(directoryPath, searchPattern, searchOption);

            if (files.Length == 0)
            {
                _logger.LogDebug("No files found matching pattern '{Pattern}' in '{Directory}'", 
                    searchPattern, directoryPath);
                return null;
            }

            // Exactly one match is required. With two candidates, for example "app.json" and
            // "app.dev.json" for "app*.json", the method returns null instead of picking one
            // arbitrarily, so a caller never acts on the wrong file.
            if (files.Length > 1)
            {
                // Multiple files match - return null to indicate ambiguity
                _logger.LogDebug("Multiple files ({Count}) found matching pattern '{Pattern}' in '{Directory}'", 
                    files.Length, searchPattern, directoryPath);
                return null;
            }

            return files[0];
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            _logger.LogWarning(ex, "Error searching for file with pattern '{Pattern}' in '{Directory}'", 
                searchPattern, directoryPath);
            return null;
        }
    }

    /// <summary>
    /// Gets all files matching a search pattern.
    /// </summary>
    /// <param name="directoryPath">The directory path to search in.</param>
    /// <param name="searchPattern">The search pattern (supports wildcards).</param>
    /// <returns>Array of matching file paths.</returns>
    public string[] GetFiles(string directoryPath, string searchPattern)
    {
        return GetFiles(directoryPath, searchPattern, SearchOption.TopDirectoryOnly);
    }

    /// <summary>
    /// Gets all files matching a search pattern.
    /// </summary>
    /// <param name="directoryPath">The directory path to search in.</param>
    /// <param name="searchPattern">The search pattern (supports wildcards).</param>
    /// <param name="searchOption">Whether to search subdirectories.</param>
    /// <returns>Array of matching file paths.</returns>
    public string[] GetFiles(string directoryPath, string searchPattern, SearchOption searchOption)
    {
        // Every failure path in this method yields an empty array, never null, so callers can
        // enumerate the result without a null check.
        if (string.IsNullOrWhiteSpace(directoryPath) || string.IsNullOrWhiteSpace(searchPattern))
        {
            return Array.Empty<string>();
        }

        try
        {
            if (!Directory.Exists(directoryPath))
            {
                _logger.LogDebug("Directory does not exist: {DirectoryPath}", directoryPath);
                return Array.Empty<string>();
            }

            return Directory.GetFiles(directoryPath, searchPattern, searchOption);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            _logger.LogWarning(ex, "Error getting files with pattern '{Pattern}' in '{Directory}'", 
                searchPattern, directoryPath);
            return Array.Empty<string>();
        }
    }

    /// <summary>
    /// Gets all files matching multiple search patterns.
    /// </summary>
    /// <param name="directoryPath">The directory path to search in.</param>
    /// <param name="searchPatterns">Collection of search patterns.</param>
    /// <returns>Array of matching file paths (deduplicated).</returns>
    public string[] GetFiles(string directoryPath, IEnumerable<string> searchPatterns)
    {
        // A null pattern collection is treated like no patterns and returns an empty array.
        if (string.IsNullOrWhiteSpace(directoryPath) || searchPatterns == null)
        {
            return Array.Empty<string>();
        }

        // Blank patterns are dropped before searching; if nothing remains, the result is empty
        // rather than every file in the directory.
        var patterns = searchPatterns.Where(p => !string.IsNullOrWhiteSpace(p)).ToList();
        if (patterns.Count == 0)
        {
            return Array.Empty<string>();
        }

        try
        {
            if (!Directory.Exists(directoryPath))
            {
                _logger.LogDebug("Directory does not exist: {DirectoryPath}", directoryPath);
                return Array.Empty<string>();
            }

            // Patterns can overlap, for example "*.json" and "app.*" both matching "app.json". The
            // set keeps each path once, comparing ordinally so distinct files whose names differ
            // only in letter case are both kept.
            var allFiles = new HashSet<string>(StringComparer.Ordinal);

            foreach (var pattern in patterns)
            {
                // Unlike the single-pattern overloads, this search never descends into
                // subdirectories.
                var files = Directory.GetFiles(directoryPath, pattern, SearchOption.TopDirectoryOnly);
                foreach (var file in files)
                {
                    allFiles.Add(file);
                }
            }

            // The order of the returned paths follows the set, not the pattern order.
            return allFiles.ToArray();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            // A failure on any one pattern discards the files already collected from earlier
            // patterns and returns an empty array.
            _logger.LogWarning(ex, "Error getting files with multiple patterns in '{Directory}'", directoryPath);
            return Array.Empty<string>();
        }
    }

    #endregion

    #region File Existence Operations

    /// <summary>
    /// Checks if a file exists.
    /// </summary>
    /// <param name="filePath">The file path to check.</param>
    /// <returns>True if the file exists; otherwise, false.</returns>
    public bool FileExists(string filePath)
    {
        // Blank paths and access or IO errors all report false, so false means "not confirmed to
        // exist" rather than "definitely absent".
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return false;
        }

        try
        {
            return File.Exists(filePath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            _logger.LogDebug(ex, "Error checking if file exists: {FilePath}", filePath);
            return false;
        }
    }

    /// <summary>
    /// Checks if a directory exists.
    /// </summary>
    /// <param name="directoryPath">The directory path to check.</param>
    /// <returns>True if the directory exists; otherwise, false.</returns>
    public bool DirectoryExists(string directoryPath)
    {
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return false;
        }

        try
        {
            return Directory.Exists(directoryPath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            _logger.LogDebug(ex, "Error checking if directory exists: {DirectoryPath}", directoryPath);
            return false;
        }
    }

    #endregion

    #region File Read Operations

    /// <summary>
    /// Reads the entire content of a file as text.
    /// </summary>
    /// <param name="filePath">The file path to read.</param>
    /// <returns>File content as string.</returns>
    /// <exception cref="FileNotFoundException">Thrown when the file does not exist.</exception>
    public string ReadAllText(string filePath)
    {
        // The read methods throw, unlike the lookup methods that return null or false, because
        // callers need the content and cannot continue without it.
        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentException("File path cannot be null or whitespace.", nameof(filePath));
        }

        // The existence check makes a missing file a FileNotFoundException carrying the path. The
        // file can still vanish before the read, in which case the framework's own exception
        // propagates.
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException($"File not found: {filePath}", filePath);
        }

        return File.ReadAllText(filePath);
    }

    /// <summary>
    /// Asynchronously reads the entire content of a file as text.
    /// </summary>
    /// <param name="filePath">The file path to read.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>File content as string.</returns>
    /// <exception cref="FileNotFoundException">Thrown when the file does not exist.</exception>
    public async Task<string> ReadAllTextAsync(string filePath, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentException("File path cannot be null or whitespace.", nameof(filePath));
        }

        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException($"File not found: {filePath}", filePath);
        }

        return await File.ReadAllTextAsync(filePath, cancellationToken);
    }

    /// <summary>
    /// Reads the entire content of a file as bytes.
    /// </summary>
    /// <param name="filePath">The file path to read.</param>
    /// <returns>File content as byte array.</returns>
    /// <exception cref="FileNotFoundException">Thrown when the file does not exist.</exception>
    public byte[] ReadAllBytes(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentException("File path cannot be null or whitespace.", nameof(filePath));
        }

        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException($"File not found: {filePath}", filePath);
        }

        return File.ReadAllBytes(filePath);
    }

    /// <summary>
    /// Asynchronously reads the entire content of a file as bytes.
    /// </summary>
    /// <param name="filePath">The file path to read.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>File content as byte array.</returns>
    /// <exception cref="FileNotFoundException">Thrown when the file does not exist.</exception>
    public async Task<byte[]> ReadAllBytesAsync(string filePath, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentException("File path cannot be null or whitespace.", nameof(filePath));
        }

        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException($"File not found: {filePath}", filePath);
        }

        return await File.ReadAllBytesAsync(filePath, cancellationToken);
    }

    #endregion

    #region File Write Operations

    /// <summary>
    /// Writes text content to a file. Creates the directory if it doesn't exist.
    /// </summary>
    /// <param name="filePath">The file path to write to.</param>
    /// <param name="content">The content to write.</param>
    public void WriteAllText(string filePath, string content)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentException("File path cannot be null or whitespace.", nameof(filePath));
        }

        // The parent directory is created first because writing into a missing folder would throw.
        // GetDirectoryName yields null or empty for a bare file name, which means the current
        // directory, so creation is skipped.
        string? directoryPath = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }

        // A null content writes an empty file rather than throwing; an existing file is
        // overwritten.
        File.WriteAllText(filePath, content ?? string.Empty);
    }

    /// <summary>
    /// Asynchronously writes text content to a file. Creates the directory if it doesn't exist.
    /// </summary>
    /// <param name="filePath">The file path to write to.</param>
    /// <param name="content">The content to write.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public async Task WriteAllTextAsync(string filePath, string content, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentException("File path cannot be null or whitespace.", nameof(filePath));
        }

        string? directoryPath = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }

        await File.WriteAllTextAsync(filePath, content ?? string.Empty, cancellationToken);
    }

    /// <summary>
    /// Writes byte content to a file. Creates the directory if it doesn't exist.
    /// </summary>
    /// <param name="filePath">The file path to write to.</param>
    /// <param name="bytes">The content to write.</param>
    public void WriteAllBytes(string filePath, byte[] bytes)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentException("File path cannot be null or whitespace.", nameof(filePath));
        }

        // Unlike the text writers, null bytes are rejected instead of being turned into an empty
        // file.
        if (bytes == null)
        {
            throw new ArgumentNullException(nameof(bytes));
        }

        string? directoryPath = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }

        File.WriteAllBytes(filePath, bytes);
    }

    /// <summary>
    /// Asynchronously writes byte content to a file. Creates the directory if it doesn't exist.
    /// </summary>
    /// <param name="filePath">The file path to write to.</param>
    /// <param name="bytes">The content to write.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public async Task WriteAllBytesAsync(string filePath, byte[] bytes, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentException("File path cannot be null or whitespace.", nameof(filePath));
        }

        if (bytes == null)
        {
            throw new ArgumentNullException(nameof(bytes));
        }

        string? directoryPath = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }

        await File.WriteAllBytesAsync(filePath, bytes, cancellationToken);
    }

    #endregion

    #region Path Operations

    /// <summary>
    /// Gets the file name from a file path (without directory).
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <returns>The file name with extension.</returns>
    public string GetFileName(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return string.Empty;
        }

        try
        {
            // Malformed paths give an empty string rather than an exception, so callers can treat
            // "no name" and "bad path" alike.
            return Path.GetFileName(filePath) ?? string.Empty;
        }
        catch (ArgumentException)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Gets the file name without extension from a file path.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <returns>The file name without extension.</returns>
    public string GetFileNameWithoutExtension(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return string.Empty;
        }

        try
        {
            return Path.GetFileNameWithoutExtension(filePath) ?? string.Empty;
        }
        catch (ArgumentException)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Gets the file extension from a file path.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <returns>The file extension including the dot (e.g., ".json").</returns>
    public string GetExtension(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return string.Empty;
        }

        try
        {
            // The returned extension includes the leading dot, so "report.json" gives ".json"; a
            // name without a dot gives an empty string.
            return Path.GetExtension(filePath) ?? string.Empty;
        }
        catch (ArgumentException)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Gets the directory path from a file path.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <returns>The directory path without the file name.</returns>
    public string? GetDirectoryName(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return null;
        }

        try
        {
            // Returns null both for a root such as "C:\" and for blank or malformed input.
            return Path.GetDirectoryName(filePath);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    /// <summary>
    /// Combines multiple path parts into a single path.
    /// </summary>
    /// <param name="paths">The path segments to combine.</param>
    /// <returns>The combined path.</returns>
    public string CombinePath(params string[] paths)
    {
        if (paths == null || paths.Length == 0)
        {
            return string.Empty;
        }

        // Null and empty segments are skipped so one missing piece does not fail the whole
        // combination. Whitespace-only segments are kept, and a rooted segment later in the list
        // makes Path.Combine discard everything before it.
        var validPaths = paths.Where(p => !string.IsNullOrEmpty(p)).ToArray();
        if (validPaths.Length == 0)
        {
            return string.Empty;
        }

        try
        {
            return Path.Combine(validPaths);
        }
        catch (ArgumentException)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Gets the full path from a relative path.
    /// </summary>
    /// <param name="path">The path to resolve.</param>
    /// <returns>The full path.</returns>
    public string GetFullPath(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentException("Path cannot be null or whitespace.", nameof(path));
        }

        // Blank paths throw here, unlike the other path helpers, and relative input is resolved
        // against the process's current directory.
        return Path.GetFullPath(path);
    }

    /// <summary>
    /// Checks if a path is rooted (absolute path).
    /// </summary>
    /// <param name="path">The path to check.</param>
    /// <returns>True if the path is rooted; otherwise, false.</returns>
    public bool IsPathRooted(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        try
        {
            return Path.IsPathRooted(path);
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    #endregion

    #region File Info Operations

    /// <summary>
    /// Gets the file size in bytes.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <returns>File size in bytes, or -1 if file doesn't exist.</returns>
    public long GetFileSize(string filePath)
    {
        // -1 is the sentinel for a missing, blank or unreadable file, so an existing empty file
        // (length 0) stays distinguishable.
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return -1;
        }

        try
        {
            if (!File.Exists(filePath))
            {
                return -1;
            }

            var fileInfo = new FileInfo(filePath);
            return fileInfo.Length;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            _logger.LogDebug(ex, "Error getting file size: {FilePath}", filePath);
            return -1;
        }
    }

    /// <summary>
    /// Gets the last write time of a file.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <returns>The last write time, or null if file doesn't exist.</returns>
    public DateTime? GetLastWriteTime(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return null;
        }

        try
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            // Local time; use the UTC variant when comparing across machines or time-zone changes.
            return File.GetLastWriteTime(filePath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            _logger.LogDebug(ex, "Error getting last write time: {FilePath}", filePath);
            return null;
        }
    }

    /// <summary>
    /// Gets the last write time in UTC of a file.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <returns>The last write time in UTC, or null if file doesn't exist.</returns>
    public DateTime? GetLastWriteTimeUtc(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return null;
        }

        try
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            return File.GetLastWriteTimeUtc(filePath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            _logger.LogDebug(ex, "Error getting last write time UTC: {FilePath}", filePath);
            return null;
        }
    }

    /// <summary>
    /// Gets comprehensive file information.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <returns>FileInfo object, or null if file doesn't exist.</returns>
    public System.IO.FileInfo? GetFileInfo(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return null;
        }

        try
        {
            // Constructing FileInfo does not touch the disk; Exists is what decides between
            // returning the object and null.
            var fileInfo = new System.IO.FileInfo(filePath);
            return fileInfo.Exists ? fileInfo : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or System.Security.SecurityException)
        {
            _logger.LogDebug(ex, "Error getting file info: {FilePath}", filePath);
            return null;
        }
    }

    #endregion

    #region File Deletion Operations

    /// <summary>
    /// Deletes a file if it exists.
    /// </summary>
    /// <param name="filePath">The file path to delete.</param>
    /// <returns>True if the file was deleted or didn't exist; otherwise, false.</returns>
    public bool DeleteFile(string filePath)
    {
        // Blank paths and already-missing files count as success, which makes the call idempotent:
        // the goal is "the file is gone", not "this call removed it".
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return true;
        }

        try
        {
            if (!File.Exists(filePath))
            {
                return true;
            }

            File.Delete(filePath);
            _logger.LogDebug("Deleted file: {FilePath}", filePath);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            // Only a real failure, such as a locked file or denied access, returns false.
            _logger.LogWarning(ex, "Failed to delete file: {FilePath}", filePath);
            return false;
        }
    }

    #endregion

    #region File Copy/Move Operations

    /// <summary>
    /// Copies a file to a new location.
    /// </summary>
    /// <param name="sourceFilePath">The source file path.</param>
    /// <param name="destinationFilePath">The destination file path.</param>
    /// <param name="overwrite">Whether to overwrite the destination if it exists.</param>
    /// <returns>True if the copy succeeded; otherwise, false.</returns>
    public bool CopyFile(string sourceFilePath, string destinationFilePath, bool overwrite = false)
    {
        if (string.IsNullOrWhiteSpace(sourceFilePath) || string.IsNullOrWhiteSpace(destinationFilePath))
        {
            return false;
        }

        try
        {
            // A missing source is logged at warning level and returns false rather than letting
            // File.Copy throw.
            if (!File.Exists(sourceFilePath))
            {
                _logger.LogWarning("Source file does not exist: {SourceFilePath}", sourceFilePath);
                return false;
            }

            // The destination folder is created before copying so a copy into a new folder tree
            // succeeds.
            string? destDir = Path.GetDirectoryName(destinationFilePath);
            if (!string.IsNullOrEmpty(destDir) && !Directory.Exists(destDir))
            {
                Directory.CreateDirectory(destDir);
            }

            // With overwrite false, an existing destination raises IOException, which the catch
            // turns into false.
            File.Copy(sourceFilePath, destinationFilePath, overwrite);
            _logger.LogDebug("Copied file from '{Source}' to '{Destination}'", sourceFilePath, destinationFilePath);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            _logger.LogWarning(ex, "Failed to copy file from '{Source}' to '{Destination}'", sourceFilePath, destinationFilePath);
            return false;
        }
    }

    /// <summary>
    /// Moves a file to a new location.
    /// </summary>
    /// <param name="sourceFilePath">The source file path.</param>
    /// <param name="destinationFilePath">The destination file path.</param>
    /// <param name="overwrite">Whether to overwrite the destination if it exists.</param>
    /// <returns>True if the move succeeded; otherwise, false.</returns>
    public bool MoveFile(string sourceFilePath, string destinationFilePath, bool overwrite = false)
    {
        if (string.IsNullOrWhiteSpace(sourceFilePath) || string.IsNullOrWhiteSpace(destinationFilePath))
        {
            return false;
        }

        try
        {
            if (!File.Exists(sourceFilePath))
            {
                _logger.LogWarning("Source file does not exist: {SourceFilePath}", sourceFilePath);
                return false;
            }

            string? destDir = Path.GetDirectoryName(destinationFilePath);
            if (!string.IsNullOrEmpty(destDir) && !Directory.Exists(destDir))
            {
                Directory.CreateDirectory(destDir);
            }

            // With overwrite false, an existing destination makes the move fail and return false;
            // the source stays in place.
            File.Move(sourceFilePath, destinationFilePath, overwrite);
            _logger.LogDebug("Moved file from '{Source}' to '{Destination}'", sourceFilePath, destinationFilePath);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            _logger.LogWarning(ex, "Failed to move file from '{Source}' to '{Destination}'", sourceFilePath, destinationFilePath);
            return false;
        }
    }

    #endregion

    #region Directory Operations

    /// <summary>
    /// Ensures that a directory exists, creating it if necessary.
    /// </summary>
    /// <param name="directoryPath">The directory path.</param>
    /// <returns>True if the directory exists or was created; otherwise, false.</returns>
    public bool EnsureDirectoryExists(string directoryPath)
    {
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return false;
        }

        try
        {
            // An existing directory returns true without touching the disk. CreateDirectory would
            // also succeed there, but this keeps the "created" log entry to real creations.
            if (Directory.Exists(directoryPath))
            {
                return true;
            }

            Directory.CreateDirectory(directoryPath);
            _logger.LogDebug("Created directory: {DirectoryPath}", directoryPath);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            _logger.LogWarning(ex, "Failed to create directory: {DirectoryPath}", directoryPath);
            return false;
        }
    }

    #endregion

    #region Path Validation

    /// <summary>
    /// Checks if a path contains valid file path characters.
    /// </summary>
    /// <param name="filePath">The file path to validate.</param>
    /// <returns>True if the path is valid; otherwise, false.</returns>
    public bool IsValidFilePath(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return false;
        }

        try
        {
            // Check for invalid characters
            if (filePath.IndexOfAny(InvalidPathChars) >= 0)
            {
                return false;
            }

            // Check for invalid filename characters
            string fileName = Path.GetFileName(filePath);
            if (!string.IsNullOrEmpty(fileName) && fileName.IndexOfAny(InvalidFileNameChars) >= 0)
            {
                return false;
            }

            // Try getting the full path to validate format
            Path.GetFullPath(filePath);
            return true;
        }
        catch (Exception ex) when (ex is ArgumentException or PathTooLongException or NotSupportedException)
        {
            return false;
        }
    }

    /// <summary>
    /// Checks if a path contains valid directory path characters.
    /// </summary>
    /// <param name="directoryPath">The directory path to validate.</param>
    /// <returns>True if the path is valid; otherwise, false.</returns>
    public bool IsValidDirectoryPath(string directoryPath)
    {
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return false;
        }

        try
        {
            // Check for invalid characters
            if (directoryPath.IndexOfAny(InvalidPathChars) >= 0)
            {
                return false;
            }

            // Try getting the full path to validate format
            Path.GetFullPath(directoryPath);
            return true;
        }
        catch (Exception ex) when (ex is ArgumentException or PathTooLongException or NotSupportedException)
        {
            return false;
        }
    }

    #endregion

    #region Temporary File Operations

    /// <summary>
    /// Creates a temporary file path in the system temp directory.
    /// </summary>
    /// <param name="extension">Optional file extension (e.g., ".tmp" or "tmp").</param>
    /// <returns>The full path to a temporary file.</returns>
    public string GetTempFilePath(string? extension = null)
    {
        // The "N" format gives 32 hex digits without hyphens. The path is only generated: no file
        // is created, so nothing reserves the name.
        string fileName = Guid.NewGuid().ToString("N");
        if (!string.IsNullOrEmpty(extension))
        {
            // Both "tmp" and ".tmp" become ".tmp", so callers need not remember the dot.
            if (!extension.StartsWith('.'))
            {
                extension = "." + extension;
            }
            fileName += extension;
        }

        return Path.Combine(Path.GetTempPath(), fileName);
    }

    /// <summary>
    /// Gets the system's temporary directory path.
    /// </summary>
    /// <returns>The temp directory path.</returns>
    public string GetTempDirectory()
    {
        return Path.GetTempPath();
    }

    #endregion

    #region Sanitization

    /// <summary>
    /// Sanitizes a file name by replacing invalid characters.
    /// </summary>
    /// <param name="fileName">The file name to sanitize.</param>
    /// <param name="replacement">Character to replace invalid characters with.</param>
    /// <returns>Sanitized file name.</returns>
    public string SanitizeFileName(string fileName, char replacement = '_')
    {
        if (string.IsNullOrEmpty(fileName))
        {
            return string.Empty;
        }

        // Validate replacement character is not an invalid filename char
        if (InvalidFileNameChars.Contains(replacement))
        {
            replacement = '_';
        }

        // Replacement is one-for-one, so the output always keeps the input's length. For example,
        // "a:b?.txt" on Windows becomes "a_b_.txt".
        var chars = new char[fileName.Length];
        for (int i = 0; i < fileName.Length; i++)
        {
            char c = fileName[i];
            chars[i] = InvalidFileNameChars.Contains(c) ? replacement : c;
        }

        return new string(chars);
    }

    /// <summary>
    /// Sanitizes a path by replacing invalid characters in path components.
    /// </summary>
    /// <param name="directoryPath">The path to sanitize.</param>
    /// <param name="replacement">Character to replace invalid characters with.</param>
    /// <returns>Sanitized path.</returns>
    public string SanitizePath(string directoryPath, char replacement = '_')
    {
        if (string.IsNullOrEmpty(directoryPath))
        {
            return string.Empty;
        }

        // Validate replacement character is not an invalid path char
        if (InvalidPathChars.Contains(replacement))
        {
            replacement = '_';
        }

        var chars = new char[directoryPath.Length];
        for (int i = 0; i < directoryPath.Length; i++)
        {
            char c = directoryPath[i];
            chars[i] = InvalidPathChars.Contains(c) ? replacement : c;
        }

        return new string(chars);
    }

    #endregion
}
