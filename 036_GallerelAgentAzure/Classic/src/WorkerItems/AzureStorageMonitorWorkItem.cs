/*
 * For each enabled storage entry in the enabled subscriptions, the matching storage account is
 * looked up among the subscription's accounts, cached for three minutes, to learn its resource
 * group. One background task is then started per enabled file share, per enabled blob container
 * and for queues. Results and errors are written back onto the configuration objects themselves,
 * so they carry both settings and the latest outcome. All tasks are awaited before every processed
 * entry, failed or not, is handed to the source manager.
 */
namespace Gallerel.Agent.Azure.WorkerItems
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using LazyCache;
    using Gallerel.Agent.Azure.Helpers;
    using Gallerel.Agent.Azure.Models;
    using Gallerel.Agent.Azure.Models.Settings;
    using Gallerel.Libraries.Api.Exceptions;
    using Gallerel.Libraries.Azure.Managers;
    using Gallerel.Libraries.Azure.Models.Storage;
    using Gallerel.Libraries.Common.Cache;
    using Gallerel.Libraries.Common.Generic;
    using Gallerel.Libraries.Models.Generic.Diagnostics;
    using Gallerel.Libraries.Service.Contracts;
    using Gallerel.Libraries.Service.WorkItems.Base;
    using Polly;

    public class AzureStorageMonitorWorkItem : WorkItem
    {
        private readonly ExtendedServiceSettings _settings;
        private readonly SourceManager _sourceManager;
        private readonly IAppCache _cache;

        private static bool IsNotFoundException(ApiResponseException ex) => ex.Response.StatusCode == HttpStatusCode.NotFound;

        /// <summary>
        /// This is the same policy as in the resource monitor: ApiResponseExceptions other than 404
        /// are retried after 1, 3 and 6 seconds.
        /// </summary>
        private readonly Polly.Retry.RetryPolicy _policy = Policy.Handle<ApiResponseException>(ex => 
            !IsNotFoundException(ex))
            .WaitAndRetry(new List<TimeSpan>
            {
                TimeSpan.FromSeconds(1),
                TimeSpan.FromSeconds(3),
                TimeSpan.FromSeconds(6)
            });

        public AzureStorageMonitorWorkItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings) 
        : base(interval, currentUser, ref settings, nameof(AzureStorageMonitorWorkItem))
        {
            this._settings = (ExtendedServiceSettings)settings;
            this._sourceManager = sourceManager;
            this._cache = new CachingService(CacheManager.Instance.GetCache("ServiceApi"));
        }

        /// <summary>
        /// A debug method which defaults log to information.
        /// </summary>
        /// <param name="msg">The message.</param>
        protected void LogDebug(string msg)
        {
            if (DebugFlag.DebugMode)
            {
                this.Log(msg, LogLevel.Information);
            }
        }

        protected override void Run()
        {
            var storages = new List<StorageAccountConfiguration>();
            var tasks = new List<Task>();

            foreach (var subscription in this._settings.Subscriptions.Where(s => s.Enabled))
            {
                foreach (var storage in subscription.Storages.Where(x => x.Enabled))
                {
                    // The error is cleared each run so a previous failure does not remain once the
                    // lookup succeeds.
                    storage.StorageException = null;

                    try
                    {
                        // The key contains the connection string, so two entries with the same
                        // subscription and connection string share one cached account list.
                        var cacheName = $"{subscription.SubscriptionId}_{storage.ConnectionString}_StorageAccount";

                        //Assign configuration file subscription id to the storage for later use
                        storage.SubscriptionId = subscription.SubscriptionId;
                        
                        // A new manager is built for every entry on every run; the tasks started
                        // below all use it.
                        var storageManager = new StorageManager(subscription.AzureAPIConnection, subscription.SubscriptionId, storage.ConnectionString);
                        
                        // GetAllStorageAccounts retries API errors itself and returns null once
                        // the retries are used up or another error occurs.
                        var storageAccounts = _cache.GetOrAdd(cacheName, () => _policy.Execute(() => GetAllStorageAccounts(storageManager)), DateTimeOffset.UtcNow.AddMinutes(3));
                        
                        // A null list is evicted so the next run retries. The exception thrown
                        // here lands in the catch below and is stored in StorageException.
                        if (storageAccounts == null)
                        {
                            _cache.Remove(cacheName);

                            throw new Exception("There is a problem to fetch information about the Azure Storage Account. Subscription Display Name: '" + subscription.DisplayName + "', Storage Account Name: '" + storage.Name + "'");
                        }

                        // The account is matched by AccountName through Strings.Compare with the
                        // flag set to true.
                        var storageAccount = storageAccounts.FirstOrDefault(s => Strings.Compare(s.Name, storage.AccountName, true));
                        this.LogDebug($"Found {storageAccounts.Count} Storage Accounts in Subscription: '{subscription.DisplayName}' ({subscription.SubscriptionId}).");

                        // The value is reset first so a resource group from an earlier run is not
                        // kept when the account is no longer found.
                        storage.ResourceGroupName = null;

                        if (storageAccount != null)
                        {
                            storage.ResourceGroupName = storageAccount.ResourceGroup;
                        }
                        else
                        {
                            throw new Exception("There is a problem with the configuration for Storage Account: '" + storage.AccountName + "', Subscription Display Name: '" + subscription.DisplayName + "'. Please ensure the App Registration has proper access rights. If the Storage Account no longer exist, please remove this configuration entry.");
                        }

                        // If the account's ResourceGroup is blank, no tasks are started and no
                        // error is recorded.
                        if (!string.IsNullOrWhiteSpace(storage.ResourceGroupName))
                        {
                            // These are cleared before any task starts because all share and
                            // container tasks of this storage write into these single fields.
                            storage.FileException = null;
                            storage.BlobException = null;

                            foreach (var fileShare in storage.FileShares.Where(x => x.Enabled))
                            {
                                tasks.Add(this.GetAllFiles(storageManager, storage, fileShare));
                            }

                            foreach (var blobContainer in storage.BlobContainers.Where(x => x.Enabled))
                            {
                                tasks.Add(this.GetAllBlobs(storageManager, storage, blobContainer));
                            }

                            // QueueException is not cleared here; GetQueues clears it at the start
                            // of its own task.
                            if (storage.Queue.Enabled)
                            {
                                tasks.Add(this.GetQueues(storageManager, storage));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The entry is still added below, so consumers receive it with this error
                        // attached.
                        storage.StorageException = ex;
                        this.LogError("There is a problem fetching information about the Azure Storage Account: '" + storage.Name + "' in subscription '" + subscription.DisplayName + "' (" + subscription.SubscriptionId + ")", ex);
                    }

                    // Every enabled entry is added, whether it succeeded or not.
                    storages.Add(storage);
                }
            }
            
            try
            {
                // This blocks until every task ends. Each task catches its own errors, so this
                // catch only sees what escapes them, wrapped in an AggregateException.
                Task.WaitAll(tasks.ToArray());
            }
            catch (Exception ex)
            {
                this.LogError("Could not get Azure Storage details from Storage Tasks", ex);
            }

            // This runs after all tasks have finished, so the Files, Blobs and Queues they wrote
            // are in place.
            this._sourceManager.UpdateStorages(storages);
            this.LogDebug("AzureStorageMonitorWorkItem updated source.");
        }

        private Task GetAllFiles(StorageManager storageManager, StorageAccountConfiguration storage, FileShareSettings fileShareSettings)
        {
            return Task.Run(() =>
            {
                try
                {
                    // All shares of one storage share a single FileException, which is cleared
                    // in Run before the tasks start.

                    var requestOptions = new AzureAgentFileShareOptions
                    {
                        FilterEnabled = fileShareSettings.FilterEnabled, 
                        Filter = fileShareSettings.Filter, 
                        FilterSizeEnabled = fileShareSettings.FilterSizeEnabled, 
                        FilterSizeMax = fileShareSettings.FilterSizeMax, 
                        FilterSizeMin = fileShareSettings.FilterSizeMin, 
                        IncludeChildFolders = fileShareSettings.IncludeChildFolders, 
                        ExcludeFolderPattern = fileShareSettings.ExcludeFolderPattern, 
                        HydrateAfterFilter = true,
                        HydrationDegreeOfParallelism = 6,
                        PageSizeHint = 5000,
                        RetryMaxRetries = 3,
                        TryTimeoutSeconds = 120,
                        MaxDepth = null
                    };

                    // A negative MaxDepth leaves the option null.
                    if (fileShareSettings.MaxDepth >= 0)
                    {
                        requestOptions.MaxDepth = fileShareSettings.MaxDepth;
                    }

                    // Files is assigned before the null check, so on a null result it stays null
                    // and the exception below is stored.
                    fileShareSettings.Files = _policy.Execute(() => storageManager.ListFiles(fileShareSettings.Name, fileShareSettings.Folder, requestOptions));

                    if (fileShareSettings.Files == null)
                    {
                        throw new Exception($"There is a problem with the file share '{fileShareSettings.Name }' or directory '{fileShareSettings.Folder }'. Make sure to validate the configuration and review the assigned access rights");
                    }

                    this.LogDebug($"Number of files found in {fileShareSettings.Name}/{fileShareSettings.Folder}: {fileShareSettings.Files.Count } '{0}'.");
                }
                catch (Exception ex)
                {
                    // Concurrent tasks of one storage write this field, so the last share to fail
                    // decides which exception remains.
                    storage.FileException = ex;
                    this.LogFatal("Could not get Azure Storage files for Storage " + storage.Name + " and Folder: " + fileShareSettings.Folder, ex);
                }
            });
        }

        private Task GetAllBlobs(StorageManager storageManager, StorageAccountConfiguration storage, BlobContainerSettings blobContainerSettings)
        {
            return Task.Run(() =>
            {
                try
                {
                    // The raw listing is filtered by the container's settings through
                    // FilterHelper, and each blob is wrapped in a BlobResult.
                    var blobs = _policy.Execute(() => storageManager.ListBlobs(blobContainerSettings.Name, blobContainerSettings.VirtualPath));
                    
                    blobContainerSettings.Blobs = FilterHelper.FilterBlobsList(blobs, blobContainerSettings).Select(x => new BlobResult
                    {
                        StorageBlob = x
                    }).ToList();

                    this.LogDebug($"Number of blobs found in {blobContainerSettings.Name}/{blobContainerSettings.VirtualPath}: '{blobContainerSettings.Blobs?.Count}'.");
                }
                catch (Exception ex)
                {
                    // On failure the container's Blobs become a single BlobResult holding the
                    // exception, so the error can be seen per container.
                    storage.BlobException = ex;
                    blobContainerSettings.Blobs = new List<BlobResult>
                    {
                        new BlobResult
                        {
                            Exception = ex
                        }
                    };
                    this.LogFatal("Could not get Azure Storage blobs for Storage account " + storage.AccountName + " and BlobContainer: " + blobContainerSettings.Name, ex);
                }
            });
        }

        private Task GetQueues(StorageManager storageManager, StorageAccountConfiguration storage)
        {
            return Task.Run(() =>
            {
                try
                {
                    storage.QueueException = null;
                    List<string> excludeFilter = storage.Queue.ExcludeFilters.Where(e => e.Enabled).Select(x => x.Filter).ToList();
                    // Escaping makes the name literal. For example, "orders.v1" becomes
                    // "^orders\.v1$", which matches neither "ordersXv1" nor "orders.v10".
                    List<string> notEnabledSpecificQueues = storage.Queue.SpecificQueues.Where(sp => sp.Enabled == false).Select(x => "^" + Regex.Escape(x.Name) + "$").ToList();
                    // Disabled specific queue names are added as exact-match patterns next to the
                    // exclude filters, so only the queue with that name is hidden.
                    excludeFilter.AddRange(notEnabledSpecificQueues);

                    if (notEnabledSpecificQueues.Count > 0)
                    {
                        this.LogDebug($"{notEnabledSpecificQueues.Count } not enabled specific queues in storage account {storage.AccountName } is excluded.");
                    }

                    var queues = _policy.Execute(() => storageManager.GetQueues(false));
                    

                    // When the call returns null, Queues keeps its value from the
                    // previous run.
                    if (queues != null)
                    {
                        // A queue is dropped if any pattern matches anywhere in its name, because
                        // IsMatch is unanchored. An exclude filter "test" hides both "mytestqueue"
                        // and "test-1".
                        queues = queues.Where(queue => excludeFilter != null && !excludeFilter.Any(x => Regex.IsMatch(queue.Name, x))).ToList();
                        storage.Queue.Queues = queues;
                    }

                    this.LogDebug($"Number of queues found in {storage.Name}: '{queues.Count}'.");
                }
                catch (Exception ex)
                {
                    // The exception is recorded on the storage entry after having been cleared at
                    // the start of this task.
                    storage.QueueException = ex;
                    this.LogFatal("Could not get Azure Storage queues for Storage account" + storage.AccountName, ex);
                }
            });
        }

        /// <summary>
        /// Get all storage accounts in a subscription key to locate resource group.
        /// </summary>
        /// <param name="storageManager">The storage manager.</param>
        /// <returns>A list with all storage accounts.</returns>
        private List<StorageAccount> GetAllStorageAccounts(StorageManager storageManager)
        {
            // Since both catch blocks swallow errors, the retry policy wrapped around this call in
            // Run never sees an exception, so no second round of retries happens.
            try
            {
                return _policy.Execute(() => storageManager.GetAllStorageAccounts());
            }
            catch (ApiResponseException ex)
            {
                // The response body and the response's own exception are logged, not the
                // ApiResponseException itself.
                this.LogError($"Failed to fetch storage accounts from the Azure REST API. ApiResponseBody: {ex.Response.Body}. ", ex.Response.Exception);
            }
            catch (Exception ex)
            {
                this.LogError("Failed to fetch storage accounts", ex);
            }

            return null;
        }
    }
}
