/*
 * Sends Serilog events to Azure Blob Storage as one JSON blob per event. Emit renders the message
 * with replace rules, wraps it in a GallerelLogEvent, can drop events that have no body, and
 * blocks on LogMessageAsync. LogMessageAsync fills in missing ids, serializes with Newtonsoft.Json
 * and uploads. The blob clients are created lazily on the first upload, from a connection string
 * or from the account URL with a DefaultAzureCredential, depending on whether ConnectionString was
 * set before that upload.
 */
using System;
using System.Threading.Tasks;
using Azure.Identity;
using Azure.Storage.Blobs;
using Gallerel.Serilog.Models;
using Serilog.Core;
using Serilog.Events;
using Newtonsoft.Json;

namespace Gallerel.Serilog.AzureBlobStorageSink {
    /// <summary>
    /// GallerelAzureBlobStorageSink
    /// </summary>
    public class GallerelAzureBlobStorageSink: ILogEventSink, IGallerelSink, IDisposable {
        /// <summary>
        /// Created once per sink and stamped on every event that arrives without its own
        /// LocalInterchangeId, so all such events from one sink share it.
        /// </summary>
        private readonly Guid _localInterchangeId;
        private readonly IFormatProvider _formatProvider;
        private readonly string _containerName;
        private readonly GallerelLogEventSettings _settings;

        /// <summary>
        /// Both clients stay null until the first upload, and LogMessageAsync runs initialization
        /// again while either is null.
        /// </summary>
        private BlobServiceClient? _blobServiceClient;
        private BlobContainerClient? _blobContainerClient;
        private string? _connectionString;

        public string? ConnectionString {
            get { return _connectionString; }
            set {
                _connectionString = value;

                // Turn off managed identity when connection string is used
                _usingManagedIdentity = false;
            }
        }

        public string? StorageAccountName { get; set; }
        public string? ManagedIdentityClientId { get; set; }
        /// <summary>
        /// Passed to InitAzureStorageClient as its passwordless flag: true selects the
        /// StorageAccountName URL with a token credential, false the connection string. Only the
        /// first successful initialization reads it, so ConnectionString must be set before the
        /// first event.
        /// </summary>
        private bool _usingManagedIdentity = true;

        /// <summary>
        /// GallerelAzureBlobStorageSink
        /// </summary>
        /// <param name="containerName"></param>.
        /// <param name="settings"></param>.
        /// <param name="formatProvider"></param>
        public GallerelAzureBlobStorageSink(string containerName, GallerelLogEventSettings settings, IFormatProvider formatProvider) {
            _containerName = containerName;
            _settings = settings;

            _formatProvider = formatProvider;

            // Init Gallerel Client Id
            _localInterchangeId = Guid.NewGuid();

            // Throws ArgumentNullException from the constructor when the settings lack
            // LogAgentValueId.
            ValidateLogAgentIdValue();
        }

        /// <summary>
        /// Setup the connection to the Storage Account and create the container.
        /// </summary>
        /// <param name="passwordless"></param>
        private void InitAzureStorageClient(bool passwordless = false) {
            try {
                var credential = new DefaultAzureCredential(includeInteractiveCredentials: false);

                // A non-blank client id replaces the default credential with one bound to that
                // managed identity; a blank id keeps the default chain.
                if (!string.IsNullOrWhiteSpace(ManagedIdentityClientId) ) {
                    credential = new DefaultAzureCredential(new DefaultAzureCredentialOptions {
                        ManagedIdentityClientId = ManagedIdentityClientId
                    });

                }
                
                _blobServiceClient = passwordless 
                    ? new BlobServiceClient(new Uri($"https://{StorageAccountName}.blob.core.windows.net"), credential)
                    : new BlobServiceClient(ConnectionString);
                
                _blobContainerClient = _blobServiceClient.GetBlobContainerClient(_containerName);
            }
            catch {
                // Any error runs Dispose(true) and is rethrown. The container client is assigned
                // last and so stays null, which makes the next upload try initialization again.
                Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Emit method
        /// </summary>
        /// <param name="logEvent"></param>
        public void Emit(LogEvent logEvent) {
            // Add default replace rules to settings if any
            var settings = _settings.AddDefaultReplaceRules();

            // The event is filtered with the merged replace rules before rendering, and the text
            // is trimmed; the unfiltered event and _settings also go to the constructor.
            var gallerelLogEvent = new GallerelLogEvent(logEvent.FilterLogEventForRendering(settings.ReplaceRules).RenderMessage(_formatProvider).Trim(),
                logEvent, _settings);

            // An event has no body when Body is null and Bodies is null or empty; it is dropped
            // only if LogOnlyMessagesWithBody is true.
            if (_settings.LogOnlyMessagesWithBody && (gallerelLogEvent.Body == null && !(gallerelLogEvent.Bodies?.Count > 0))) {
                // Skip logging if no body and settings says to only log messages with body
            } else {
                // Emit is synchronous, so it blocks the calling thread until the upload finishes,
                // and upload errors propagate out of Emit.
                LogMessageAsync(gallerelLogEvent).GetAwaiter().GetResult();
            }

        }

        /// <summary>
        /// LogMessageAsync
        /// </summary>
        /// <param name="logEvent"></param>
        public async Task LogMessageAsync(GallerelLogEvent logEvent) {
            if (logEvent.LocalInterchangeId == Guid.Empty) {
                logEvent.LocalInterchangeId = _localInterchangeId;
            }

            // Each event without an activity id gets a new one, which also names its blob.
            if (logEvent.ServiceInstanceActivityId == Guid.Empty) {
                logEvent.ServiceInstanceActivityId = Guid.NewGuid();
            }

            // Serialize to JSON string
            var json = JsonConvert.SerializeObject(logEvent);
            if (json == null) {
                throw new ArgumentNullException("eventData");
            }

            // Lazy initialize the client if not already initialized
            if (_blobServiceClient == null || _blobContainerClient == null) {
                InitAzureStorageClient(_usingManagedIdentity);
            }

            // Blob filename
            var blobFileName = $"{logEvent.ServiceInstanceActivityId}.json";

            // With overwrite set to true, a later event that carries the same
            // ServiceInstanceActivityId replaces the earlier {id}.json blob instead of failing.
            await _blobContainerClient.GetBlobClient(blobFileName).UploadAsync(
                     BinaryData.FromString(json)
                     , overwrite: true);
        }

        /// <summary>
        /// Both the finalizer and this method route to the overridable Dispose(bool), and
        /// SuppressFinalize stops the finalizer from running after an explicit Dispose.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose(bool disposing)
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing) {
        }

        /// <summary>
        /// Validate that LogAgentValueId are passed in settings
        /// </summary>
        private void ValidateLogAgentIdValue() {
            if (_settings.LogAgentValueId == null)
                throw new ArgumentNullException(nameof(GallerelLogEventSettings.LogAgentValueId) + " must not be null");
        }

        ~GallerelAzureBlobStorageSink() {
            Dispose(true);
        }
    }
}
