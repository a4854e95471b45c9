// Stand-in for Azure.Storage.Blobs.Batch (not served): BlobBatchClient submits a BlobBatch by deleting its blobs one request each through Azure.Storage.Blobs instead of one batch request.
using System.Diagnostics.CodeAnalysis;
using Azure.Core;
using Azure.Storage.Blobs.Models;

namespace Azure.Storage.Blobs.Specialized
{
    public class BlobBatchClient
    {
        private readonly BlobServiceClient _serviceClient;

        public BlobBatchClient(BlobServiceClient serviceClient) => _serviceClient = serviceClient;

        public virtual BlobBatch CreateBatch() => new();

        /// <summary>
        /// Deletes each blob of the batch, in order, and fills in the response its DeleteBlob gave;
        /// a blob the service refuses (for example 404, already gone) gets that refusal's response,
        /// which is thrown only with throwOnAnyFailure (as an AggregateException).
        /// </summary>
        public virtual async Task SubmitBatchAsync(BlobBatch batch, bool throwOnAnyFailure = false, CancellationToken cancellationToken = default)
        {
            var failures = new List<Exception>();
            foreach (var (uri, snapshotsOption, response) in batch.Deletes)
            {
                var blob = new BlobUriBuilder(uri);
                var client = _serviceClient.GetBlobContainerClient(blob.BlobContainerName).GetBlobClient(blob.BlobName);
                try
                {
                    response.Live = await client.DeleteAsync(snapshotsOption, cancellationToken: cancellationToken).ConfigureAwait(false);
                }
                catch (RequestFailedException ex) when (ex.GetRawResponse() is { } refused)
                {
                    response.Live = refused;
                    failures.Add(ex);
                }
            }

            if (throwOnAnyFailure && failures.Count > 0)
            {
                throw new AggregateException(failures);
            }
        }
    }

    /// <summary>The deletes of one batch, each with the response handed out for it.</summary>
    public class BlobBatch : IDisposable
    {
        internal List<(Uri Uri, DeleteSnapshotsOption SnapshotsOption, DelayedResponse Response)> Deletes { get; } = [];

        public virtual Response DeleteBlob(Uri blobUri, DeleteSnapshotsOption snapshotsOption = default)
        {
            var response = new DelayedResponse();
            Deletes.Add((blobUri, snapshotsOption, response));
            return response;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A sub-response that answers once its batch was submitted.</summary>
    internal sealed class DelayedResponse : Response
    {
        public Response? Live { get; set; }

        private Response Sent => Live ?? throw new InvalidOperationException("The batch has not been submitted yet.");

        public override int Status => Sent.Status;

        public override string ReasonPhrase => Live?.ReasonPhrase ?? string.Empty;

        public override Stream? ContentStream { get => Live?.ContentStream; set => Sent.ContentStream = value; }

        public override string ClientRequestId { get => Live?.ClientRequestId ?? string.Empty; set => Sent.ClientRequestId = value; }

        public override void Dispose() => Live?.Dispose();

        protected override bool TryGetHeader(string name, [NotNullWhen(true)] out string? value)
        {
            value = null;
            return Live is not null && Live.Headers.TryGetValue(name, out value);
        }

        protected override bool TryGetHeaderValues(string name, [NotNullWhen(true)] out IEnumerable<string>? values)
        {
            values = null;
            return Live is not null && Live.Headers.TryGetValues(name, out values);
        }

        protected override bool ContainsHeader(string name) => Live is not null && Live.Headers.Contains(name);

        protected override IEnumerable<HttpHeader> EnumerateHeaders() => Live is null ? [] : Live.Headers;
    }

    public static class BlobBatchExtensions
    {
        public static BlobBatchClient GetBlobBatchClient(this BlobServiceClient client) => new(client);
    }
}
