// Stand-in for Azure.Storage.Blobs.Batch (not served): BlobBatchClient deletes the blobs one request each through Azure.Storage.Blobs instead of one batch request.
using Azure.Storage.Blobs.Models;

namespace Azure.Storage.Blobs.Specialized
{
    public class BlobBatchClient
    {
        private readonly BlobServiceClient _serviceClient;

        public BlobBatchClient(BlobServiceClient serviceClient) => _serviceClient = serviceClient;

        /// <summary>
        /// Deletes each blob and returns one response per URI, in order; a blob the service refuses
        /// (for example 404, already gone) gives that refusal's response instead of an exception.
        /// </summary>
        public virtual async Task<Response[]> DeleteBlobsAsync(IEnumerable<Uri> blobUris, DeleteSnapshotsOption snapshotsOption = default, CancellationToken cancellationToken = default)
        {
            var responses = new List<Response>();
            foreach (var uri in blobUris)
            {
                var blob = new BlobUriBuilder(uri);
                var client = _serviceClient.GetBlobContainerClient(blob.BlobContainerName).GetBlobClient(blob.BlobName);
                try
                {
                    responses.Add(await client.DeleteAsync(snapshotsOption, cancellationToken: cancellationToken).ConfigureAwait(false));
                }
                catch (RequestFailedException ex) when (ex.GetRawResponse() is { } refused)
                {
                    responses.Add(refused);
                }
            }

            return responses.ToArray();
        }
    }

    public static class BlobBatchExtensions
    {
        public static BlobBatchClient GetBlobBatchClient(this BlobServiceClient client) => new(client);
    }
}
