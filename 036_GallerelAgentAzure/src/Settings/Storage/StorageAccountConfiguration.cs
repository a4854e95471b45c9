/*
 * Settings for one storage account: its connection string plus the file shares, blob containers
 * and queue settings grouped under it. AccountName is computed from ConnectionString and marked
 * JsonIgnore, so System.Text.Json neither writes nor reads it. Lists start empty and Queue starts
 * as a fresh QueueSettings, so none of them is null by default.
 */
namespace Gallerel.Agent.Azure.Settings.Storage;

using global::Gallerel.Agent.Azure.Settings;
using global::Gallerel.Libraries.Agent;
using global::Gallerel.Libraries.SettingsProtection;

using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

public class StorageAccountConfiguration
	{
		#region Properties

		public bool Enabled { get; set; } = true;

		[JsonIgnore]
		public string AccountName
		{
			get
			{
				if (string.IsNullOrWhiteSpace(this.ConnectionString))
				{
					return string.Empty;
				}

				// Extract AccountName from connection string (format: "AccountName=xxx;AccountKey=yyy" or "AccountName=xxx;AccountKey=yyy;EndpointSuffix=core.windows.net")
				var parts = this.ConnectionString.Split([';'], StringSplitOptions.RemoveEmptyEntries);
				// Splits on ';' and drops empty pieces, then trims each piece and returns the
				// first AccountName value, matched case-insensitively and lowercased. For example,
				// "AccountName=MyAcct;AccountKey=k" yields "myacct". A string without that key
				// yields an empty string.
				foreach (var part in parts)
				{
					var trimmedPart = part.Trim();
					if (trimmedPart.StartsWith("AccountName=", StringComparison.OrdinalIgnoreCase))
					{
					return trimmedPart.Substring("AccountName=".Length).ToLowerInvariant();
					}
				}
				return string.Empty;
			}
		}
		
		public string Name { get; set; } = string.Empty;
	public string Description { get; set; } = string.Empty;
	public string ConnectionString { get; set; } = string.Empty;
		public List<FileShareSettings> FileShares { get; set; } = [];
		public List<BlobContainerSettings> BlobContainers { get; set; } = [];
		public QueueSettings Queue { get; set; } = new QueueSettings();

		#endregion
	}
