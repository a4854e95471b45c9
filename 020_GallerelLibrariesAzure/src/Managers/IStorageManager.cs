/*
 * Declares operations over three Azure Storage services: file shares, blob containers and queues.
 * Each area offers listing, a paged listing variant, download into a caller-supplied stream and
 * deletion of several items at once. File shares and blob containers also have info lookups.
 */
using Gallerel.Libraries.Azure.Models.Storage;

namespace Gallerel.Libraries.Azure.Managers;
public interface IStorageManager
{
    #region AzureStorageFileShare
    public List<StorageFile> ListFiles(string shareName, string directoryName, AzureAgentFileShareOptions azureAgentFileShareOptions);
    /// <summary>
    /// Returns one page, while totalNumberOfItems reports the full count; page defaults to 1 and
    /// numberOfItems to -1.
    /// </summary>
    public List<StorageFile> ListFilesWithPagination(AzureAgentFileShareOptions azureAgentFileShareOptions, string shareName, string directoryName, out int totalNumberOfItems, int numberOfItems = -1, int page = 1);
    /// <summary>
    /// File and blob downloads each come as a Task-returning variant and a blocking one, and both
    /// write into the caller's stream.
    /// </summary>
    public Task DownloadFileAsync(Stream stream, string shareName, string filePath);
    public void DownloadFile(Stream stream, string shareName, string filePath);
    /// <summary>
    /// Returns a map from string keys to boolean flags instead of a single result; DeleteBlobs and
    /// the queue deletions use the same shape.
    /// </summary>
    public Dictionary<string, bool> DeleteFiles(string shareName, List<string> listOfFileFullPath);
    public Task<Dictionary<string, bool>> DeleteFilesAsync(string shareName, List<string> listOfFileFullPath);
    public FileShareInfo GetFileShareInfo(string shareName);

    public string DownloadFileContent(string shareName, string filePath);
    #endregion

    #region AzureStorageBlob
    public List<StorageBlob> ListBlobs(string blobContainerName, string prefix);
    public List<StorageBlob> ListBlobsWithPagination(string blobContainerName, string prefix, out int totalNumberOfItems, int numberOfItems = -1, int page = 1);
    public Task DownloadBlobAsync(Stream stream, string blobContainerName, string path);
    public void DownloadBlob(Stream stream, string blobContainerName, string path);
    public Dictionary<string, bool> DeleteBlobs(string blobContainerName, List<string> listOfPath);
    public BlobContainerInfo GetBlobContainerInfo(string blobContainerName);
    #endregion

    #region AzureStorageQueue
    public List<Queue> GetQueues(bool queueMessageEncoding = false);
    public Queue GetQueue(string queueName, bool queueMessageEncoding = false);
    /// <summary>
    /// messagesCountToPeek and messagesCountToReceive are nullable and default to null, so a caller
    /// may leave the count unset.
    /// </summary>
    public List<Message> PeekQueueMessages(string queueName, int? messagesCountToPeek = null);
    public List<Message> PeekQueueMessagesWithPagination(string queueName, out int totalNumberOfItems, int numberOfItems = -1, int page = 1);
    public List<ReceivedMessage> ReceiveQueueMessages(string queueName, int? messagesCountToReceive = null);
    public void DownloadQueueMessage(Stream stream, string queueName, string messageId);
    public Dictionary<string, bool> DeleteQueueMessage(string queueName, string messageId);
    public Dictionary<string, bool> DeleteQueueMessages(string queueName, List<string> listOfMessagsIds);
    #endregion
}
