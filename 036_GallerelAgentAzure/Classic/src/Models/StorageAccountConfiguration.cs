namespace Gallerel.Agent.Azure.Models
{
	using Gallerel.Agent.Azure.Models.Settings;
	using Gallerel.Agent.Azure.Models.Settings.Comparers;

	using Gallerel.Libraries.Common.Generic;

	using Newtonsoft.Json;

	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Models an Azure storage account.
	/// </summary>
	public class StorageAccountConfiguration
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="StorageAccountConfiguration"/> class.
		/// </summary>
		public StorageAccountConfiguration()
		{
			// The lists and the queue start non-null so Update can merge into them and views can
			// enumerate them without null checks.
			FileShares = new List<FileShareSettings>();
			BlobContainers = new List<BlobContainerSettings>();
			Queue = new Queue();
		}

		/// <summary>
		/// True if the Azure Storage account should be included in Agent updates.
		/// </summary>
		public bool Enabled { get; set; }

		/// <summary>
		/// Name of the Azure Storage Accound to use for this Agent.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Description of this Configuration.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Subscription Id for the group the storage accound is created
		/// </summary>
		[JsonIgnoreAttribute]
		public string SubscriptionId { get; set; }

		/// <summary>
		/// Connection String for the Azure Storage Account
		/// </summary>
		public string ConnectionString { get; set; }

		/// <summary>
		/// List of Azure Storage File Shares used for SLA Monitoring.
		/// </summary>
		public List<FileShareSettings> FileShares { get; set; }

		/// <summary>
		/// List of Azure Storage Blob Containers ues for this Agent.
		/// </summary>
		public List<BlobContainerSettings> BlobContainers { get; set; }

		/// <summary>
		/// Queue settings.
		/// </summary>
		public Queue Queue { get; set; }

		/// <summary>
		/// Any errors during SLA monitoring for this Storage PlugIn?
		/// </summary>
		[JsonIgnoreAttribute]
		public Exception StorageException { get; set; }

		/// <summary>
		/// Any errors during SLA monitoring for one ore more BlobContainers?
		/// </summary>
		[JsonIgnoreAttribute]
		public Exception BlobException { get; set; }

		/// <summary>
		/// Any errors during SLA monitoring for one ore more File Shares?
		/// </summary>
		[JsonIgnoreAttribute]
		public Exception FileException { get; set; }

		/// <summary>
		/// Any errors during SLA monitoring for one o more Queues?
		/// </summary>
		[JsonIgnoreAttribute]
		public Exception QueueException { get; set; }

		/// <summary>
		/// Name of the Resource Group the Azure Storage Account belongs to.
		/// </summary>
		[JsonIgnore]
		public string ResourceGroupName { get; set; }

		/// <summary>
		/// Gets the name of the account. Exactly the same name as in the Azure Storage connection string. PlugIn sanity check.
		/// </summary>
		/// <value>
		/// The name of the account.
		/// </value>
		[JsonIgnoreAttribute]
		public string AccountName => Strings.GetPart("AccountName", ConnectionString, ';', false);

		/// <summary>
		/// Updates the specified storage.
		/// </summary>
		/// <param name="storage">The storage.</param>
		internal void Update(StorageAccountConfiguration storage)
		{
			// Only the persisted settings are copied. SubscriptionId, ResourceGroupName and the
			// exception fields keep their current values, so runtime state survives a settings
			// reload.
			Enabled = storage.Enabled;
			Name = storage.Name;
			Description = storage.Description;
			ConnectionString = storage.ConnectionString;

			// Child lists are merged, not replaced: matching entries are updated in place and new
			// ones are appended. Entries missing from the incoming configuration are never removed
			// here.
			UpdateBlobContainers(storage);
			UpdateFileShares(storage);
			// The queue receives the whole incoming storage configuration, not just its queue
			// settings.
			Queue.Update(storage);
		}

		private void UpdateBlobContainers(StorageAccountConfiguration storage)
		{
			DisplayNameComparer comparer = new DisplayNameComparer();

			storage.BlobContainers = storage.BlobContainers.Where(s => storage.BlobContainers.Contains(s, comparer)).ToList();

			foreach (BlobContainerSettings blobContainer in storage.BlobContainers)
			{
				// Matching uses DisplayNameComparer. SingleOrDefault throws
				// InvalidOperationException if two existing containers match the same incoming
				// one.
				BlobContainerSettings existingBlobContainer = BlobContainers.SingleOrDefault(ws => comparer.Equals(ws, blobContainer));

				if (existingBlobContainer != null)
				{
					existingBlobContainer.Update(blobContainer);
				}
				else
				{
					// The incoming instance itself is added, so both configurations now share that
					// object.
					BlobContainers.Add(blobContainer);
				}
			}
		}

		private void UpdateFileShares(StorageAccountConfiguration storage)
		{
			DisplayNameComparer comparer = new DisplayNameComparer();
			storage.FileShares = storage.FileShares.Where(s => storage.FileShares.Contains(s, comparer)).ToList();

			foreach (FileShareSettings fileShare in storage.FileShares)
			{
				// SingleOrDefault throws if two existing shares match the same incoming share
				// under DisplayNameComparer.
				FileShareSettings existingFileShare = FileShares.SingleOrDefault(ws => comparer.Equals(ws, fileShare));

				if (existingFileShare != null)
				{
					existingFileShare.Update(fileShare);
				}
				else
				{
					// The incoming share object is added as is and becomes shared between both
					// configurations.
					FileShares.Add(fileShare);
				}
			}
		}
	}
}
