/*
 * Reads, lists, extracts, creates and edits ZIP archives on disk through System.IO.Compression,
 * mostly as synchronous and asynchronous pairs that repeat the same steps. Every public method
 * opens the archive, does its work and disposes it within the call, so the logger is the only
 * state kept between calls. Entry lookups go one of two ways: a wildcard pattern that
 * WildcardToRegex turns into an anchored, case-insensitive regex tested against the entry's file
 * name only, or GetEntry with an exact full entry path. Bad input, missing files and IO, format or
 * access errors become null, false, 0, -1 or empty results with a log line rather than exceptions,
 * while the async methods let cancellation escape as OperationCanceledException. Bulk extraction
 * keeps each entry inside the target folder via IsWithinDirectory, and directory archiving names
 * its entries with GetRelativePath.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.IO.Compression;

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Service for reading content from compressed archives.
/// Uses regex-based wildcard matching for '*' and '?'.
/// </summary>
public class FileCompressionService : IFileCompressionService {
	/// <summary>
	/// The only instance field; set once in the constructor and never replaced, used for Debug
	/// entries on expected misses and Warning entries on caught exceptions.
	/// </summary>
	private readonly ILogger<FileCompressionService> _logger;

	/// <summary>
	/// Initializes a new instance of the <see cref="FileCompressionService"/> class.
	/// </summary>
	/// <param name="logger">Logger instance for diagnostics and error tracking.</param>
	/// <exception cref="ArgumentNullException">Thrown when logger is null.</exception>
	public FileCompressionService(ILogger<FileCompressionService> logger) {
		// Failing here means every later method can log without a null check.
		_logger = logger ?? throw new ArgumentNullException(nameof(logger));
	}

	/// <inheritdoc />
	public byte[]? GetFile(string archivePath, string searchPattern) {
		// Null, empty or whitespace-only arguments return null before any file system access, so
		// nothing is logged for them.
		if (string.IsNullOrWhiteSpace(archivePath) || string.IsNullOrWhiteSpace(searchPattern))
			return null;

		try {
			// A missing archive is logged at Debug as an expected miss; a file removed between
			// this check and OpenRead instead surfaces as an IOException and takes the Warning
			// path below.
			if (!File.Exists(archivePath)) {
				_logger.LogDebug("Archive file does not exist: {ArchivePath}", archivePath);
				return null;
			}

			// The archive is disposed at the end of the method, so everything read from it must be
			// copied out (ToList, ToArray) before then.
			using var archive = ZipFile.OpenRead(archivePath);
			// A pattern such as "*.json" becomes ^.*\.json$ and is tested against entry.Name, the
			// file name without folders, so "data/a.json" matches and the folder part can't be
			// targeted.
			var regex = WildcardToRegex(searchPattern);
			// Entries with an empty Name are folder entries (full name ending in '/') and are
			// skipped; ToList runs the filter once while the archive is open, so the count checks
			// and the indexing below see one snapshot.
			var matchingEntries = archive.Entries
				.Where(e => !string.IsNullOrEmpty(e.Name) && regex.IsMatch(e.Name))
				.ToList();

			// No match returns null, the same result as a missing archive or bad arguments; only
			// the Debug log tells them apart.
			if (matchingEntries.Count == 0) {
				_logger.LogDebug(
					"No files found matching pattern '{Pattern}' in archive '{Archive}'",
					searchPattern,
					archivePath);
				return null;
			}

			// Exactly one match is required: "*.json" over "a.json" and "sub/b.json" gives a count
			// of 2, and null comes back here.
			if (matchingEntries.Count > 1) {
				_logger.LogDebug(
					"Multiple files ({Count}) found matching pattern '{Pattern}' in archive '{Archive}'",
					matchingEntries.Count,
					searchPattern,
					archivePath);
				return null;
			}

			// The single entry is decompressed fully into memory; no size cap is applied here.
			using var entryStream = matchingEntries[0].Open();
			using var memoryStream = new MemoryStream();
			entryStream.CopyTo(memoryStream);
			return memoryStream.ToArray();
		} catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException) {
			_logger.LogWarning(ex, "Error getting file with pattern '{Pattern}' from archive '{Archive}'",
				searchPattern,
				archivePath);
			return null;
		}
	}

	/// <inheritdoc />
	public async Task<byte[]?> GetFileAsync(
		string archivePath,
		string searchPattern,
		CancellationToken cancellationToken = default) {
		if (string.IsNullOrWhiteSpace(archivePath) || string.IsNullOrWhiteSpace(searchPattern))
			return null;

		try {
			if (!File.Exists(archivePath)) {
				_logger.LogDebug("Archive file does not exist: {ArchivePath}", archivePath);
				return null;
			}

			// Opening the archive and filtering entries run synchronously; only the final copy
			// awaits, so the token is observed during decompression and not while the entry list
			// is read.
			using var archive = ZipFile.OpenRead(archivePath);
			var regex = WildcardToRegex(searchPattern);
			var matchingEntries = archive.Entries
				.Where(e => !string.IsNullOrEmpty(e.Name) && regex.IsMatch(e.Name))
				.ToList();

			if (matchingEntries.Count == 0) {
				_logger.LogDebug(
					"No files found matching pattern '{Pattern}' in archive '{Archive}'",
					searchPattern,
					archivePath);
				return null;
			}

			if (matchingEntries.Count > 1) {
				_logger.LogDebug(
					"Multiple files ({Count}) found matching pattern '{Pattern}' in archive '{Archive}'",
					matchingEntries.Count,
					searchPattern,
					archivePath);
				return null;
			}

			using var entryStream = matchingEntries[0].Open();
			using var memoryStream = new MemoryStream();
			// Passing the token lets a long copy stop part way; the partial buffer is dropped
			// along with memoryStream.
			await entryStream.CopyToAsync(memoryStream, cancellationToken);
			return memoryStream.ToArray();
		} catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException or OperationCanceledException) {
			if (ex is OperationCanceledException)
				throw;

			_logger.LogWarning(ex, "Error getting file with pattern '{Pattern}' from archive '{Archive}'",
				searchPattern,
				archivePath);
			return null;
		}
	}

	//===========================================
	// Multiple Files Reading

	/// <inheritdoc />
	public IDictionary<string, byte[]> GetFiles(string archivePath, string searchPattern) {
		// Keys compare case-insensitively, so two entries whose full names differ only in letter
		// case share one key, and the later entry in archive order replaces the earlier one's
		// bytes.
		var result = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

		// Invalid arguments yield the empty dictionary rather than null, so callers can always
		// enumerate the result.
		if (string.IsNullOrWhiteSpace(archivePath) || string.IsNullOrWhiteSpace(searchPattern))
			return result;

		try {
			if (!File.Exists(archivePath)) {
				_logger.LogDebug("Archive file does not exist: {ArchivePath}", archivePath);
				return result;
			}

			using var archive = ZipFile.OpenRead(archivePath);
			var regex = WildcardToRegex(searchPattern);
			var matchingEntries = archive.Entries
				.Where(e => !string.IsNullOrEmpty(e.Name) && regex.IsMatch(e.Name))
				.ToList();

			// Unlike GetFile, any number of matches is accepted and each is keyed by its full
			// path, so "a.json" and "sub/a.json" both appear.
			foreach (var entry in matchingEntries) {
				using var stream = entry.Open();
				using var memoryStream = new MemoryStream();
				stream.CopyTo(memoryStream);
				result[entry.FullName] = memoryStream.ToArray();
			}

			return result;
		} catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException) {
			_logger.LogWarning(ex, "Error getting files with pattern '{Pattern}' from archive '{Archive}'",
				searchPattern,
				archivePath);
			return result;
		}
	}

	/// <inheritdoc />
	public async Task<IDictionary<string, byte[]>> GetFilesAsync(
		string archivePath,
		string searchPattern,
		CancellationToken cancellationToken = default) {
		var result = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

		if (string.IsNullOrWhiteSpace(archivePath) || string.IsNullOrWhiteSpace(searchPattern))
			return result;

		try {
			if (!File.Exists(archivePath)) {
				_logger.LogDebug("Archive file does not exist: {ArchivePath}", archivePath);
				return result;
			}

			using var archive = ZipFile.OpenRead(archivePath);
			var regex = WildcardToRegex(searchPattern);
			var matchingEntries = archive.Entries
				.Where(e => !string.IsNullOrEmpty(e.Name) && regex.IsMatch(e.Name))
				.ToList();

			foreach (var entry in matchingEntries) {
				// Checked before each entry, so a cancelled call stops at the next entry boundary
				// even when the previous copy finished.
				cancellationToken.ThrowIfCancellationRequested();

				using var stream = entry.Open();
				using var memoryStream = new MemoryStream();
				await stream.CopyToAsync(memoryStream, cancellationToken);
				result[entry.FullName] = memoryStream.ToArray();
			}

			return result;
		} catch (OperationCanceledException) {
			throw;
		} catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException) {
			_logger.LogWarning(ex, "Error getting files with pattern '{Pattern}' from archive '{Archive}'",
				searchPattern,
				archivePath);
			return result;
		}
	}

	/// <inheritdoc />
	public byte[]? GetFileByName(string archivePath, string entryName) {
		if (string.IsNullOrWhiteSpace(archivePath) || string.IsNullOrWhiteSpace(entryName))
			return null;

		try {
			if (!File.Exists(archivePath)) {
				_logger.LogDebug("Archive file does not exist: {ArchivePath}", archivePath);
				return null;
			}

			using var archive = ZipFile.OpenRead(archivePath);
			// GetEntry matches the exact full entry path, folders included, with no wildcards;
			// "readme.txt" won't find "docs/readme.txt".
			var entry = archive.GetEntry(entryName);

			if (entry == null) {
				_logger.LogDebug(
					"Entry '{EntryName}' not found in archive '{Archive}'",
					entryName,
					archivePath);
				return null;
			}

			using var entryStream = entry.Open();
			using var memoryStream = new MemoryStream();
			entryStream.CopyTo(memoryStream);
			return memoryStream.ToArray();
		} catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException) {
			_logger.LogWarning(ex, "Error getting entry '{EntryName}' from archive '{Archive}'",
				entryName,
				archivePath);
			return null;
		}
	}

	/// <inheritdoc />
	public async Task<byte[]?> GetFileByNameAsync(
		string archivePath,
		string entryName,
		CancellationToken cancellationToken = default) {
		if (string.IsNullOrWhiteSpace(archivePath) || string.IsNullOrWhiteSpace(entryName))
			return null;

		try {
			if (!File.Exists(archivePath)) {
				_logger.LogDebug("Archive file does not exist: {ArchivePath}", archivePath);
				return null;
			}

			using var archive = ZipFile.OpenRead(archivePath);
			var entry = archive.GetEntry(entryName);

			if (entry == null) {
				_logger.LogDebug(
					"Entry '{EntryName}' not found in archive '{Archive}'",
					entryName,
					archivePath);
				return null;
			}

			using var entryStream = entry.Open();
			using var memoryStream = new MemoryStream();
			await entryStream.CopyToAsync(memoryStream, cancellationToken);
			return memoryStream.ToArray();
		} catch (OperationCanceledException) {
			throw;
		} catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException) {
			_logger.LogWarning(ex, "Error getting entry '{EntryName}' from archive '{Archive}'",
				entryName,
				archivePath);
			return null;
		}
	}

	//===========================================
	// Text Convenience Methods

	/// <inheritdoc />
	public string? GetFileAsText(string archivePath, string searchPattern) {
		// Delegates to GetFile, so the same single-match rule holds: zero or several matches give
		// null here too.
		var fileContent = GetFile(archivePath, searchPattern);
		if (fileContent == null)
			return null;

		// Decodes as UTF-8; invalid byte sequences become replacement characters, and a leading
		// byte-order mark stays in the string as U+FEFF.
		return Encoding.UTF8.GetString(fileContent);
	}

	/// <inheritdoc />
	public async Task<string?> GetFileAsTextAsync(
		string archivePath,
		string searchPattern,
		CancellationToken cancellationToken = default) {
		// Awaits GetFileAsync, so cancellation surfaces as an exception rather than as null.
		var fileContent = await GetFileAsync(archivePath, searchPattern, cancellationToken);
		if (fileContent == null)
			return null;

		return Encoding.UTF8.GetString(fileContent);
	}

	/// <inheritdoc />
	public IEnumerable<string> ListEntries(string archivePath) {
		if (string.IsNullOrWhiteSpace(archivePath))
			return Enumerable.Empty<string>();

		try {
			if (!File.Exists(archivePath)) {
				_logger.LogDebug("Archive file does not exist: {ArchivePath}", archivePath);
				return Enumerable.Empty<string>();
			}

			using var archive = ZipFile.OpenRead(archivePath);
			// ToList copies the names while the archive is still open, because a lazy Select would
			// enumerate after disposal; folder entries are included here, with names ending in
			// '/'.
			return archive.Entries.Select(e => e.FullName).ToList();
		} catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException) {
			_logger.LogWarning(ex, "Error listing entries in archive '{Archive}'",
				archivePath);
			return Enumerable.Empty<string>();
		}
	}

	/// <inheritdoc />
	public IEnumerable<string> ListEntries(string archivePath, string searchPattern) {
		if (string.IsNullOrWhiteSpace(archivePath) || string.IsNullOrWhiteSpace(searchPattern))
			return Enumerable.Empty<string>();

		try {
			if (!File.Exists(archivePath)) {
				_logger.LogDebug("Archive file does not exist: {ArchivePath}", archivePath);
				return Enumerable.Empty<string>();
			}

			using var archive = ZipFile.OpenRead(archivePath);
			var regex = WildcardToRegex(searchPattern);
			// Unlike the overload above, folder entries are dropped, and the pattern tests only
			// the file name while the full path is returned; for example, "*.txt" yields
			// "docs/a.txt".
			return archive.Entries
				.Where(e => !string.IsNullOrEmpty(e.Name) && regex.IsMatch(e.Name))
				.Select(e => e.FullName)
				.ToList();
		} catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException) {
			_logger.LogWarning(ex, "Error listing entries with pattern '{Pattern}' in archive '{Archive}'",
				searchPattern,
				archivePath);
			return Enumerable.Empty<string>();
		}
	}

	//===========================================
	// File Dumping

	/// <inheritdoc />
	public bool ExtractFile(string archivePath, string entryName, string destinationPath, bool overwrite = false) {
		// All three strings must be non-blank; the method then reports its outcome only through
		// the bool.
		if (string.IsNullOrWhiteSpace(archivePath) || string.IsNullOrWhiteSpace(entryName) ||
			string.IsNullOrWhiteSpace(destinationPath))
			return false;

		try {
			if (!File.Exists(archivePath)) {
				_logger.LogDebug("Archive file does not exist: {ArchivePath}", archivePath);
				return false;
			}

			// Checked before opening the archive; without it, ExtractToFile below would throw
			// IOException for an existing file when overwrite is false.
			if (!overwrite && File.Exists(destinationPath)) {
				_logger.LogDebug("Destination file already exists and overwrite is false: {DestinationPath}",
					destinationPath);
				return false;
			}

			using var archive = ZipFile.OpenRead(archivePath);
			var entry = archive.GetEntry(entryName);

			if (entry == null) {
				_logger.LogDebug(
					"Entry '{EntryName}' not found in archive '{Archive}'",
					entryName,
					archivePath);
				return false;
			}

			// Missing parent folders are created so the write doesn't fail on them; for a bare
			// file name, GetDirectoryName gives an empty string and nothing is created.
			var destinationDir = Path.GetDirectoryName(destinationPath);
			if (!string.IsNullOrEmpty(destinationDir) && !Directory.Exists(destinationDir))
				Directory.CreateDirectory(destinationDir);

			// The entry is written to exactly destinationPath; the entry's own folder structure is
			// not recreated under it.
			entry.ExtractToFile(destinationPath, overwrite);
			_logger.LogDebug("Extracted entry '{EntryName}' to '{Destination}'",
				entryName,
				destinationPath);
			return true;
		} catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException) {
			_logger.LogWarning(ex, "Error extracting entry '{EntryName}' from archive '{Archive}' to '{Destination}'",
				entryName,
				archivePath,
				destinationPath);
			return false;
		}
	}

	/// <inheritdoc />
	public async Task<bool> ExtractFileAsync(
		string archivePath,
		string entryName,
		string destinationPath,
		bool overwrite = false,
		CancellationToken cancellationToken = default) {
		if (string.IsNullOrWhiteSpace(archivePath) || string.IsNullOrWhiteSpace(entryName) ||
			string.IsNullOrWhiteSpace(destinationPath))
			return false;

		try {
			if (!File.Exists(archivePath)) {
				_logger.LogDebug("Archive file does not exist: {ArchivePath}", archivePath);
				return false;
			}

			if (!overwrite && File.Exists(destinationPath)) {
				_logger.LogDebug("Destination file already exists and overwrite is false: {DestinationPath}",
					destinationPath);
				return false;
			}

			using var archive = ZipFile.OpenRead(archivePath);
			var entry = archive.GetEntry(entryName);

			if (entry == null) {
				_logger.LogDebug(
					"Entry '{EntryName}' not found in archive '{Archive}'",
					entryName,
					archivePath);
				return false;
			}

			var destinationDir = Path.GetDirectoryName(destinationPath);
			if (!string.IsNullOrEmpty(destinationDir) && !Directory.Exists(destinationDir))
				Directory.CreateDirectory(destinationDir);

			using var entryStream = entry.Open();
			// CreateNew when overwrite is false makes the open itself throw IOException if a file
			// appeared after the earlier existence check, which returns false via the Warning
			// path; the final true argument asks for asynchronous file IO with a 4096-byte buffer.
			using var fileStream = new FileStream(destinationPath, overwrite ? FileMode.Create : FileMode.CreateNew,
				FileAccess.Write, FileShare.None, 4096, true);
			// If cancellation stops this copy, the destination file keeps whatever bytes were
			// written so far.
			await entryStream.CopyToAsync(fileStream, cancellationToken);

			_logger.LogDebug("Extracted entry '{EntryName}' to '{Destination}'",
				entryName,
				destinationPath);
			return true;
		} catch (OperationCanceledException) {
			throw;
		} catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException) {
			_logger.LogWarning(ex, "Error extracting entry '{EntryName}' from archive '{Archive}' to '{Destination}'",
				entryName,
				archivePath,
				destinationPath);
			return false;
		}
	}

	/// <inheritdoc />
	public int ExtractAll(string archivePath, string destinationDirectory, bool overwrite = false) {
		if (string.IsNullOrWhiteSpace(archivePath) || string.IsNullOrWhiteSpace(destinationDirectory))
			return 0;

		try {
			if (!File.Exists(archivePath)) {
				_logger.LogDebug("Archive file does not exist: {ArchivePath}", archivePath);
				return 0;
			}

			// The target root is created before the archive is opened, so an unreadable archive
			// can still leave an empty folder behind.
			if (!Directory.Exists(destinationDirectory))
				Directory.CreateDirectory(destinationDirectory);

			using var archive = ZipFile.OpenRead(archivePath);
			var extractedCount = 0;

			foreach (var entry in archive.Entries) {
				// Folder entries (empty Name) are not extracted; their folders appear only when a
				// file beneath them is written.
				if (string.IsNullOrEmpty(entry.Name))
					continue;

				// The entry path is joined and normalised so ".." segments resolve before the
				// containment test: with target "/data/out", the entry "../etc/x" resolves to
				// "/data/etc/x" and is skipped.
				var destinationPath = Path.GetFullPath(Path.Combine(destinationDirectory, entry.FullName));
				if (!IsWithinDirectory(destinationDirectory, destinationPath)) {
					_logger.LogDebug("Skipping entry outside destination: {EntryName}", entry.FullName);
					continue;
				}
				var destinationDir = Path.GetDirectoryName(destinationPath);

				if (!string.IsNullOrEmpty(destinationDir) && !Directory.Exists(destinationDir))
					Directory.CreateDirectory(destinationDir);

				// Without this pre-check, ExtractToFile with overwrite false would throw for an
				// existing file and the catch would end the whole loop; here the file is skipped
				// and not counted.
				if (!overwrite && File.Exists(destinationPath)) {
					_logger.LogDebug("Skipping existing file: {DestinationPath}", destinationPath);
					continue;
				}

				entry.ExtractToFile(destinationPath, overwrite);
				// Counts files actually written; folder entries, out-of-root entries and skipped
				// existing files are left out.
				extractedCount++;
			}

			_logger.LogDebug("Extracted {Count} files from archive '{Archive}' to '{Destination}'",
				extractedCount,
				archivePath,
				destinationDirectory);
			return extractedCount;
		} catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException) {
			_logger.LogWarning(ex, "Error extracting archive '{Archive}' to '{Destination}'",
				archivePath,
				destinationDirectory);
			return 0;
		}
	}

	/// <inheritdoc />
	public async Task<int> ExtractAllAsync(
		string archivePath,
		string destinationDirectory,
		bool overwrite = false,
		CancellationToken cancellationToken = default) {
		if (string.IsNullOrWhiteSpace(archivePath) || string.IsNullOrWhiteSpace(destinationDirectory))
			return 0;

		try {
			if (!File.Exists(archivePath)) {
				_logger.LogDebug("Archive file does not exist: {ArchivePath}", archivePath);
				return 0;
			}

			if (!Directory.Exists(destinationDirectory))
				Directory.CreateDirectory(destinationDirectory);

			using var archive = ZipFile.OpenRead(archivePath);
			var extractedCount = 0;

			foreach (var entry in archive.Entries) {
				// Checked once per entry, so cancellation takes effect at the next entry boundary
				// or inside the running copy.
				cancellationToken.ThrowIfCancellationRequested();

				if (string.IsNullOrEmpty(entry.Name))
					continue;

				var destinationPath = Path.GetFullPath(Path.Combine(destinationDirectory, entry.FullName));
				if (!IsWithinDirectory(destinationDirectory, destinationPath)) {
					_logger.LogDebug("Skipping entry outside destination: {EntryName}", entry.FullName);
					continue;
				}
				var destinationDir = Path.GetDirectoryName(destinationPath);

				if (!string.IsNullOrEmpty(destinationDir) && !Directory.Exists(destinationDir))
					Directory.CreateDirectory(destinationDir);

				if (!overwrite && File.Exists(destinationPath)) {
					_logger.LogDebug("Skipping existing file: {DestinationPath}", destinationPath);
					continue;
				}

				using var entryStream = entry.Open();
				// As in ExtractFileAsync, CreateNew throws if a file appeared after the existence
				// check; here that IOException ends the whole extraction with 0.
				using var fileStream = new FileStream(destinationPath, overwrite ? FileMode.Create : FileMode.CreateNew,
					FileAccess.Write, FileShare.None, 4096, true);
				await entryStream.CopyToAsync(fileStream, cancellationToken);
				extractedCount++;
			}

			_logger.LogDebug("Extracted {Count} files from archive '{Archive}' to '{Destination}'",
				extractedCount,
				archivePath,
				destinationDirectory);
			return extractedCount;
		} catch (OperationCanceledException) {
			throw;
		} catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException) {
			_logger.LogWarning(ex, "Error extracting archive '{Archive}' to '{Destination}'",
				archivePath,
				destinationDirectory);
			return 0;
		}
	}

	//===========================================
	// Archive Inspection

	/// <inheritdoc />
	public bool IsValidArchive(string filePath) {
		if (string.IsNullOrWhiteSpace(filePath))
			return false;

		try {
			if (!File.Exists(filePath))
				return false;

			using var archive = ZipFile.OpenRead(filePath);
			// Touching Entries loads the entry list inside the try, so a damaged archive is
			// reported as false here; the Any result itself is discarded.
			_ = archive.Entries.Any();
			return true;
		} catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException) {
			// A non-ZIP file is a normal false answer, so it is logged only at Debug.
			_logger.LogDebug(ex, "File is not a valid ZIP archive: {FilePath}",
				filePath);
			return false;
		}
	}

	/// <inheritdoc />
	public int GetEntryCount(string archivePath) {
		// -1 marks bad input, a missing file or a read error, leaving 0 to mean a readable archive
		// with no entries.
		if (string.IsNullOrWhiteSpace(archivePath))
			return -1;

		try {
			if (!File.Exists(archivePath))
				return -1;

			using var archive = ZipFile.OpenRead(archivePath);
			// Folder entries count too, so this can exceed the number of names the pattern
			// overload of ListEntries returns.
			return archive.Entries.Count;
		} catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException) {
			_logger.LogWarning(ex, "Error counting entries in archive '{Archive}'",
				archivePath);
			return -1;
		}
	}

	//===========================================
	// Archive Creation

	/// <inheritdoc />
	public bool CreateArchive(string archivePath, IDictionary<string, byte[]> files) {
		// A null or empty dictionary returns false without creating any file.
		if (string.IsNullOrWhiteSpace(archivePath) || files == null || files.Count == 0)
			return false;

		try {
			var destinationDir = Path.GetDirectoryName(archivePath);
			if (!string.IsNullOrEmpty(destinationDir) && !Directory.Exists(destinationDir))
				Directory.CreateDirectory(destinationDir);

			// Create mode opens the path with FileMode.CreateNew, so an existing file at
			// archivePath makes this throw IOException and the method returns false.
			using var archive = ZipFile.Open(archivePath, ZipArchiveMode.Create);

			foreach (var (entryName, content) in files) {
				// Blank names and null contents are skipped; the archive is still created and true
				// returned, and the Count logged below is files.Count, which includes skipped
				// pairs.
				if (string.IsNullOrWhiteSpace(entryName) || content == null)
					continue;

				// The name is used as given, so "dir/a.txt" places the file in a folder inside the
				// archive.
				var entry = archive.CreateEntry(entryName);
				using var entryStream = entry.Open();
				entryStream.Write(content, 0, content.Length);
			}

			_logger.LogDebug("Created archive '{Archive}' with {Count} files",
				archivePath,
				files.Count);
			return true;
		} catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException) {
			_logger.LogWarning(ex, "Error creating archive '{Archive}'",
				archivePath);
			return false;
		}
	}

	/// <inheritdoc />
	public async Task<bool> CreateArchiveAsync(
		string archivePath,
		IDictionary<string, byte[]> files,
		CancellationToken cancellationToken = default) {
		if (string.IsNullOrWhiteSpace(archivePath) || files == null || files.Count == 0)
			return false;

		try {
			var destinationDir = Path.GetDirectoryName(archivePath);
			if (!string.IsNullOrEmpty(destinationDir) && !Directory.Exists(destinationDir))
				Directory.CreateDirectory(destinationDir);

			using var archive = ZipFile.Open(archivePath, ZipArchiveMode.Create);

			foreach (var (entryName, content) in files) {
				// If cancelled part way, disposal of the archive by using still finalises a file
				// holding the entries created so far.
				cancellationToken.ThrowIfCancellationRequested();

				if (string.IsNullOrWhiteSpace(entryName) || content == null)
					continue;

				var entry = archive.CreateEntry(entryName);
				using var entryStream = entry.Open();
				await entryStream.WriteAsync(content, cancellationToken);
			}

			_logger.LogDebug("Created archive '{Archive}' with {Count} files",
				archivePath,
				files.Count);
			return true;
		} catch (OperationCanceledException) {
			throw;
		} catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException) {
			_logger.LogWarning(ex, "Error creating archive '{Archive}'", archivePath);
			return false;
		}
	}

	/// <inheritdoc />
	public bool CreateArchiveFromDirectory(
		string archivePath,
		string sourceDirectory,
		string searchPattern = "*",
		bool includeBaseDirectory = false) {
		if (string.IsNullOrWhiteSpace(archivePath) || string.IsNullOrWhiteSpace(sourceDirectory))
			return false;

		try {
			if (!Directory.Exists(sourceDirectory)) {
				_logger.LogDebug("Source directory does not exist: {SourceDirectory}", sourceDirectory);
				return false;
			}

			var destinationDir = Path.GetDirectoryName(archivePath);
			if (!string.IsNullOrEmpty(destinationDir) && !Directory.Exists(destinationDir))
				Directory.CreateDirectory(destinationDir);

			// The old archive is removed first because Create mode refuses an existing file; a
			// failure after this point leaves no archive at that path.
			if (File.Exists(archivePath))
				File.Delete(archivePath);

			using var archive = ZipFile.Open(archivePath, ZipArchiveMode.Create);

			// This pattern follows Directory.GetFiles wildcard rules, not WildcardToRegex, and the
			// search recurses into every subfolder; an empty match set still yields an archive and
			// true.
			var files = Directory.GetFiles(sourceDirectory, searchPattern, SearchOption.AllDirectories);
			// includeBaseDirectory moves the base up one level, so entry names start with the
			// source folder's own name: source "/src/data" and file "/src/data/a/b.txt" give
			// "a/b.txt" normally and "data/a/b.txt" when it is set.
			var basePath = includeBaseDirectory ? Path.GetDirectoryName(Path.GetFullPath(sourceDirectory))! : sourceDirectory;

			foreach (var filePath in files) {
				var relativePath = GetRelativePath(basePath!, filePath);
				// Each file is read from disk and compressed into an entry named by its
				// forward-slash relative path.
				archive.CreateEntryFromFile(filePath, relativePath);
			}

			_logger.LogDebug(
				"Created archive '{Archive}' from directory '{Source}' with {Count} files",
				archivePath,
				sourceDirectory,
				files.Length);
			return true;
		} catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException) {
			_logger.LogWarning(ex, "Error creating archive '{Archive}' from directory '{Source}'",
				archivePath,
				sourceDirectory);
			return false;
		}
	}

	//===========================================
	// Entry Management

	/// <inheritdoc />
	public bool AddFile(string archivePath, string entryName, byte[] content) {
		if (string.IsNullOrWhiteSpace(archivePath) || string.IsNullOrWhiteSpace(entryName) || content == null)
			return false;

		try {
			if (!File.Exists(archivePath)) {
				_logger.LogDebug("Archive file does not exist: {ArchivePath}", archivePath);
				return false;
			}

			// Update mode loads the archive for in-place editing; the changes are written when the
			// archive is disposed at the end of the method.
			using var archive = ZipFile.Open(archivePath, ZipArchiveMode.Update);

			// Remove existing entry if it exists
			var existingEntry = archive.GetEntry(entryName);
			// CreateEntry doesn't check for an existing name, so the old entry is deleted first to
			// replace it rather than add a second entry with the same name.
			existingEntry?.Delete();

			var entry = archive.CreateEntry(entryName);
			using var entryStream = entry.Open();
			entryStream.Write(content, 0, content.Length);

			_logger.LogDebug("Added entry '{EntryName}' to archive '{Archive}'",
				entryName,
				archivePath);
			return true;
		} catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException) {
			_logger.LogWarning(ex, "Error adding entry '{EntryName}' to archive '{Archive}'",
				entryName,
				archivePath);
			return false;
		}
	}

	/// <inheritdoc />
	public async Task<bool> AddFileAsync(
		string archivePath,
		string entryName,
		byte[] content,
		CancellationToken cancellationToken = default) {
		if (string.IsNullOrWhiteSpace(archivePath) || string.IsNullOrWhiteSpace(entryName) || content == null)
			return false;

		try {
			if (!File.Exists(archivePath)) {
				_logger.LogDebug("Archive file does not exist: {ArchivePath}", archivePath);
				return false;
			}

			using var archive = ZipFile.Open(archivePath, ZipArchiveMode.Update);

			// Remove existing entry if it exists
			var existingEntry = archive.GetEntry(entryName);
			existingEntry?.Delete();

			var entry = archive.CreateEntry(entryName);
			using var entryStream = entry.Open();
			await entryStream.WriteAsync(content, cancellationToken);

			_logger.LogDebug("Added entry '{EntryName}' to archive '{Archive}'",
				entryName,
				archivePath);
			return true;
		} catch (OperationCanceledException) {
			throw;
		} catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException) {
			_logger.LogWarning(ex, "Error adding entry '{EntryName}' to archive '{Archive}'",
				entryName,
				archivePath);
			return false;
		}
	}

	/// <inheritdoc />
	public bool RemoveFile(string archivePath, string entryName) {
		if (string.IsNullOrWhiteSpace(archivePath) || string.IsNullOrWhiteSpace(entryName))
			return false;

		try {
			if (!File.Exists(archivePath)) {
				_logger.LogDebug("Archive file does not exist: {ArchivePath}", archivePath);
				return false;
			}

			using var archive = ZipFile.Open(archivePath, ZipArchiveMode.Update);
			var entry = archive.GetEntry(entryName);

			if (entry == null) {
				_logger.LogDebug(
					"Entry '{EntryName}' not found in archive '{Archive}'",
					entryName,
					archivePath);
				return false;
			}

			// The deletion is written out when the archive is disposed; an entry that isn't found
			// returns false above.
			entry.Delete();
			_logger.LogDebug("Removed entry '{EntryName}' from archive '{Archive}'",
				entryName,
				archivePath);
			return true;
		} catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException) {
			_logger.LogWarning(ex, "Error removing entry '{EntryName}' from archive '{Archive}'",
				entryName,
				archivePath);
			return false;
		}
	}

	//===========================================
	// Private Helpers

	private static Regex WildcardToRegex(string pattern) {
		// Regex.Escape turns every metacharacter, including '*' and '?', into a literal, so only
		// those two escaped forms are turned back into wildcards, and a '.' in the pattern stays a
		// literal dot.
		var escaped = Regex.Escape(pattern);
		// For example, "log?.*" escapes to log\?\.\* and then becomes log.\..*, so it matches
		// "log1.txt" but not "log12.txt".
		var regexPattern = escaped.Replace(@"\*", ".*").Replace(@"\?", ".");
		// ^ and $ force a whole-name match, IgnoreCase lets "*.JSON" match "a.json", and
		// Singleline lets '.' match newlines too; a new Regex is built on every call.
		return new Regex(
			"^" + regexPattern + "$",
			RegexOptions.IgnoreCase | RegexOptions.Singleline);
	}

	private static bool IsWithinDirectory(string directory, string path) {
		// The root gets a trailing separator before the prefix test, so a sibling path such as
		// "/data/output/x" isn't accepted as inside "/data/out".
		var root = Path.GetFullPath(directory);
		if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
			root += Path.DirectorySeparatorChar;
		// path must already be a full path; the comparison is ordinal and case-sensitive, so a
		// path that differs from the root only in letter case counts as outside.
		return path.StartsWith(root, StringComparison.Ordinal);
	}

	private static string GetRelativePath(string basePath, string targetPath) {
		// The trailing separator matters because MakeRelativeUri treats the last segment of a base
		// without one as a file name, giving "data/a/b.txt" instead of "a/b.txt".
		basePath = Path.GetFullPath(basePath);
		if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
			basePath += Path.DirectorySeparatorChar;

		var baseUri = new Uri(basePath);
		var targetUri = new Uri(Path.GetFullPath(targetPath));
		// Relative URIs escape characters such as spaces ("my file.txt" becomes my%20file.txt),
		// which is why the result is unescaped below.
		var relativeUri = baseUri.MakeRelativeUri(targetUri);

		// Unescaping restores the original characters, and any remaining platform separators
		// become '/', the separator used in ZIP entry names.
		return Uri.UnescapeDataString(relativeUri.ToString())
			.Replace(Path.DirectorySeparatorChar, '/');
	}
}
