/*
 * Drains one Azure Blob Storage container of log blobs by listing it, downloading each blob's text
 * and passing it to a Transferer together with a correlation id. The Transferer is built with two
 * callbacks from this class. On success the blob is deleted, and on failure it is backed out.
 * Before any work, Sync can stop early if the Transferer reports it is not alive, or if a
 * write-and-delete probe fails on either container. Backed-out blobs go to the backout container
 * when one is named; otherwise they are renamed with a postfix in place, and such renamed blobs
 * are skipped on later runs.
 */
namespace Gallerel.LogAgent.PickupService.Helpers
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;

	using Gallerel.Libraries.Azure.Connections;
	using Gallerel.Libraries.Azure.Managers;
	using Gallerel.Libraries.Azure.Models.Storage;
	using Gallerel.LogAgent.PickupService.Models;
	using Gallerel.LogAgent.PickupService.Models.Settings;

	using Constants = Gallerel.LogAgent.PickupService.Models.Constants;

	[ExcludeFromCodeCoverage]
	public class BlobStorageHelper
	{
		private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(nameof(BlobStorageHelper));
		private readonly ExtendedServiceSettings _settings;
		private readonly AzureBlobStorageConfiguration _configuration;

		private readonly StorageManager _storageManager;

		/// <summary>
		/// Every blob operation except listing goes through the StorageManager built here from the
		/// configured connection string.
		/// </summary>
		public BlobStorageHelper(ExtendedServiceSettings settings, AzureBlobStorageConfiguration configuration) : this()
		{
			_settings = settings;
			_configuration = configuration;

			// To not get ConfigurationManager parameters
			var azureApiConnection = new AzureApiConnection(null, null, null);

			_storageManager = new StorageManager(azureApiConnection, Guid.Empty.ToString(), configuration.BlobStorageConnectionString);
		}

		// To enable unit test to create instance
		public BlobStorageHelper()
		{
		}

		/// <summary>
		/// The count comes from the Transferer's Count on every path, except when no blobs were
		/// listed, where it is 0.
		/// </summary>
		public void Sync(out int count, Guid correlationId)
		{
			var blobLogHelper = new Transferer(
				_log,
                _configuration,
				LogEventSetSucceeded,
				LogEventSetFailed);

			// The liveness check only runs when no configuration database is used; a dead
			// Transferer ends the run before anything is listed.
			if (!_configuration.UseConfigurationDatabase && !blobLogHelper.IsAlive())
			{
				count = blobLogHelper.Count;
				return;
			}

			// Both containers are probed with a test blob. A blank backout container name passes
			// the probe, so leaving it unset does not block the run.
			if (!_configuration.DisableCheckAccessRights && (
				!CheckContainerAccess(_configuration.ContainerName) ||
				!CheckContainerAccess(_configuration.BackoutContainerName)))
			{
				_log.Error($"Insufficient permissions in Container or Container not found: '{_configuration.ContainerName}'");
				count = blobLogHelper.Count;
				return;
			}

			var listAzureBlobStorageItems = GetBlobs();

			// Also reached when listing threw, since GetBlobs returns an empty list in that case.
			if (!listAzureBlobStorageItems.Any())
			{
				count = 0;
				return;
			}

			_log.Debug($"Number of blobs found: {listAzureBlobStorageItems.Count}");

			// Blobs ending with the backout postfix are copies that RenameBlob left in the source
			// container, so they are never processed again.
			foreach (var blob in listAzureBlobStorageItems.Where(t => !t.FullName.EndsWith(Constants.PostfixForBackoutFile)))
			{
				try
				{
					// Zero-length blobs never reach the Transferer. They are either deleted or
					// backed out.
					if (blob.Length == 0)
					{
						if (_configuration.RemoveEmptyBlobs)
							RemoveEmptyBlob(blob);
						else
                            TryMoveBlobToBackoutContainer(_configuration, blob);

						continue;
					}

					blobLogHelper.Execute(blob.FullName, ReadBlob(blob), correlationId);
				}
				catch (Exception e)
				{
					// A failure on one blob backs that blob out, and the loop goes on with the
					// next one.
					if (_settings.IsUserInteractive)
						Console.WriteLine($"Failed to log error to Gallerel, Exception: '{e.Message}'");

					// If something failed to log, move the Blob to the Backout Container
					_log.Error($"Failed to log error to Gallerel, Exception: '{e.Message}'", e);
					TryMoveBlobToBackoutContainer(_configuration, blob);
				}
			}

			count = blobLogHelper.Count;
		}

		/// <summary>
		/// The id is used as a blob name in the source container.
		/// </summary>
		private void LogEventSetSucceeded(object id)
		{
			_storageManager.DeleteBlobs(_configuration.ContainerName, new List<string> { $"{id}" });
		}

		/// <summary>
		/// The validation text is not used. Only FullName is set, because the move and rename paths
		/// read nothing else from the blob.
		/// </summary>
		private void LogEventSetFailed(object id, string validationFailedText)
		{
			TryMoveBlobToBackoutContainer(_configuration, new StorageBlob { FullName = $"{id}" });
		}

		private void RemoveEmptyBlob(StorageBlob blob)
		{
			try
			{
				_storageManager.DeleteBlobs(_configuration.ContainerName, new List<string> { blob.FullName });
			}
			catch (Exception e)
			{
				_log.Error($"Blob {blob.Name} is empty in Container: '{_configuration.ContainerName}', Blob size is: {blob.Length}. Failed to remove the Blob. {e.Message}");
			}
		}

		/// <summary>
		/// Uses the backout container when it is named, otherwise renames in place. If the move
		/// throws, it falls back to a rename, which then writes the renamed copy into the backout
		/// container.
		/// </summary>
		public void TryMoveBlobToBackoutContainer(AzureBlobStorageConfiguration configuration, StorageBlob blob)
		{
            try
			{
				if (!string.IsNullOrEmpty(configuration.BackoutContainerName))
					MoveBlobToBackoutContainer(blob);
				else
					RenameBlob(blob);
			}
			catch (Exception e)
			{
				_log.Error($"Failed to Move the file to the Backout Container. Next, the process will try to rename the file. Exception: '{e.Message}'");
				RenameBlob(blob);
			}
		}

        /// <summary>
        /// The source blob is deleted only after the upload succeeds, so a failed upload leaves the
        /// original in place.
        /// </summary>
        private void MoveBlobToBackoutContainer(StorageBlob blob)
		{
			var xml = _storageManager.DownloadBlob(_configuration.ContainerName, blob.FullName);
			_storageManager.UploadBlob(xml, _configuration.BackoutContainerName, blob.FullName);
			_storageManager.DeleteBlobs(_configuration.ContainerName, new List<string> { blob.FullName });
		}

		/// <summary>
		/// A blob "x.log" becomes "x.log.&lt;postfix&gt;". Errors are only logged, so a blob that
		/// cannot be renamed stays in the source container and is picked up again on the next Sync.
		/// </summary>
		private void RenameBlob(StorageBlob blob)
		{
			try
			{
				var newBlobName = blob.FullName + $".{Constants.PostfixForBackoutFile}";
				var xml = _storageManager.DownloadBlob(_configuration.ContainerName, blob.FullName);

				if (string.IsNullOrWhiteSpace(_configuration.BackoutContainerName))
				{
					_storageManager.UploadBlob(xml, _configuration.ContainerName, newBlobName);
					_storageManager.DeleteBlobs(_configuration.ContainerName, new List<string> { blob.FullName });
				}
				else
				{
					_storageManager.UploadBlob(xml, _configuration.BackoutContainerName, newBlobName);
					_storageManager.DeleteBlobs(_configuration.ContainerName, new List<string> { blob.FullName });
				}
			}
			catch (Exception e)
			{
				_log.Error($"Failed to Rename Backout File, Exception: '{e.Message}'");
			}
		}

		private string ReadBlob(StorageBlob blob)
		{
			return _storageManager.DownloadBlob(_configuration.ContainerName, blob.FullName);
		}

		private List<StorageBlob> GetBlobs()
		{
			var blobs = new List<StorageBlob>();

			try
			{
				// To not get ConfigurationManager parameters
				var azureApiConnection = new AzureApiConnection(null, null, null);

				var listOfBlobs = new StorageManager(azureApiConnection, Guid.Empty.ToString(), _configuration.BlobStorageConnectionString)
					.ListBlobs(_configuration.ContainerName, "");

				blobs.AddRange(listOfBlobs);
			}
			catch (Exception e)
			{
				_log.Error("Could not add Blobs for Container '" + _configuration.ContainerName + "' ", e);
			}

			return blobs;
		}

		/// <summary>
		/// Returns true only for a blank name, or when the test blob can be both uploaded and
		/// deleted; any exception yields false.
		/// </summary>
		private bool CheckContainerAccess(string containerName)
		{
			if (string.IsNullOrWhiteSpace(containerName))
				return true;

			const string testBlobName = "_testAccessRightsForGallerelPickupService.removeme";

			try
			{
				_storageManager.UploadBlob("This Blob was created for the purpose of validating proper access rights to create and delete Blobs from this Container using the Gallerel Pickup Logging Service. You can safely remove it.0",
					containerName,
					testBlobName);

				_storageManager.DeleteBlobs(containerName, new List<string>{ testBlobName });

				return true;
			}
			catch (Exception e)
			{
				_log.Error(
					$"There is a problem to validate access, write, or perform a delete operation on the specified Blob Storage {containerName}", e);
			}

			return false;
		}
	}
}
