/*
 * Filters listed storage items against their container or share settings. Each method walks the
 * input in order and returns a new list of the items that pass every check, leaving the input list
 * unchanged. The first failing check skips the item. Blobs are checked, in order, for zero size,
 * excluded child folders, nesting under the virtual path, a name pattern and a size range. Files
 * are checked only for the name pattern and the size range.
 */
using Gallerel.Agent.Azure.DataPipelines.Storage.Monitoring.Models;
using Gallerel.Agent.Azure.Settings.Storage;

using System.Text.RegularExpressions;


namespace Gallerel.Agent.Azure.Services
{
	/// <summary>
	/// Helper class for filtering Azure Blob and File Share storage items based on applicable settings.
	/// </summary>
	public static class StorageFilterHelper
	{
		/// <summary>
		/// Filters a list of blobs based on <see cref="BlobContainerSettings"/> settings and criteria.
		/// </summary>
		/// <param name="blobs">The list of <see cref="StorageBlobInfo"/> blobs to filter.</param>
		/// <param name="settings">The <see cref="BlobContainerSettings"/> containing filtering criteria.</param>
		/// <returns>A filtered list of <see cref="StorageBlobInfo"/> blobs based on the applied settings.</returns>
		public static List<StorageBlobInfo> FilterBlobsList(
			List<StorageBlobInfo> blobs,
			BlobContainerSettings settings)
		{
			List<StorageBlobInfo> filteredBlobs = [];

			foreach (StorageBlobInfo blob in blobs)
			{
				// Zero-byte blobs are always dropped, before any setting is consulted.
				if (blob.Size == 0)
				{
					continue;
				}

				// Excluded folders are only checked when child folders are included and the list
				// has at least one entry.
				if (settings.IncludeChildFolders && settings.ExcludeChildFolders is { Count: > 0 } && !string.IsNullOrEmpty(blob.FullName))
				{
					bool containsMatch = false;
					foreach (ExcludeChildFolder excludedFolder in settings.ExcludeChildFolders)
					{
						// For example, FullName "logs/archive/a.txt" and excluded "archive" give
						// index 5. The substring "archive" then equals the name, so the blob is
						// skipped. When the name is not found, the whole FullName is compared
						// instead, which matches only if it equals the folder name ignoring case.
						int index = ("/" + blob.FullName).IndexOf("/" + excludedFolder.Name.TrimEnd('/') + "/");
						string filePath = index < 0
							? blob.FullName
							: blob.FullName.Substring(index, excludedFolder.Name.Length);

						if (string.Equals(excludedFolder.Name, filePath, StringComparison.CurrentCultureIgnoreCase))
						{
							containsMatch = true;
							break;
						}
					}

					if (containsMatch)
					{
						continue;
					}
				}

				// With child folders off, only blobs sitting directly under VirtualPath are kept.
				if (!settings.IncludeChildFolders && IsNestedChild(blob, settings.VirtualPath))
				{
					continue;
				}

				if (settings.FilterEnabled && !string.IsNullOrEmpty(settings.Filter))
				{
					// This match is case-sensitive and succeeds on a match anywhere in Name unless
					// the pattern is anchored.
					try
					{
						if (!Regex.Match(blob.Name, settings.Filter).Success)
						{
							continue;
						}
					}
					catch (ArgumentException)
					{
						// An invalid pattern does not filter the blob out
					}
				}

				// A FilterSizeMax of 0 or less means no upper bound. For example, with Min 100 and
				// Max 0, a 50-byte blob is dropped and a 10,000,000-byte blob is kept.
				if (settings.FilterSizeEnabled
					&& (blob.Size < settings.FilterSizeMin
					|| (settings.FilterSizeMax > 0 && blob.Size > settings.FilterSizeMax)))
				{
					continue;
				}

				filteredBlobs.Add(blob);
			}

			return filteredBlobs;
		}

		/// <summary>
		/// With VirtualPath "logs" and Name "a.txt", the expected path is "logs/a.txt", so FullName
		/// "logs/sub/a.txt" counts as nested. An empty or "/" path expects the bare Name, and an
		/// empty FullName never counts as nested.
		/// </summary>
		private static bool IsNestedChild(StorageBlobInfo blob, string virtualPath)
		{
			string expectedPath = virtualPath + "/" + blob.Name;
			if (string.IsNullOrEmpty(virtualPath) || virtualPath == "/")
			{
				expectedPath = blob.Name;
			}

			return !string.IsNullOrEmpty(blob.FullName)
				&& !string.Equals(blob.FullName, expectedPath, StringComparison.CurrentCultureIgnoreCase);
		}

		/// <summary>
		/// Filters a list of files based on <see cref="FileShareSettings"/> settings and criteria.
		/// </summary>
		/// <param name="files">The list of <see cref="StorageFileInfo"/> files to filter.</param>
		/// <param name="settings">The <see cref="FileShareSettings"/> containing filtering criteria.</param>
		/// <returns>A filtered list of <see cref="StorageFileInfo"/> files based on the applied settings.</returns>
		public static List<StorageFileInfo> FilterFiles(
			List<StorageFileInfo> files,
			FileShareSettings settings)
		{
			List<StorageFileInfo> filteredFiles = [];

			foreach (StorageFileInfo file in files)
			{
				if (settings.FilterEnabled && !string.IsNullOrEmpty(settings.Filter))
				{
					try
					{
						// Unlike the blob filter, the name match here ignores case.
						if (!Regex.IsMatch(file.Name, settings.Filter, RegexOptions.IgnoreCase))
						{
							continue;
						}
					}
					catch (ArgumentException)
					{
						// An invalid pattern does not filter the file out
					}
				}

				// Apply file size filters
				if (settings.FilterSizeEnabled
					&& file.Size < settings.FilterSizeMin)
				{
					continue;
				}

				// As with blobs, a FilterSizeMax of 0 or less disables the upper bound.
				if (settings.FilterSizeEnabled
					&& settings.FilterSizeMax > 0
					&& file.Size > settings.FilterSizeMax)
				{
					continue;
				}

				filteredFiles.Add(file);
			}

			return filteredFiles;
		}
	}
}
