using System;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.Actions
{
    /// <summary>
    /// Result of a single storage action.
    /// </summary>
    public class StorageActionResult
    {
        /// <summary>
        /// Whether the operation was successful.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// A human-readable message describing the result.
        /// </summary>
        public required string Message { get; set; }

        /// <summary>
        /// The storage account name.
        /// </summary>
        public required string StorageAccountName { get; set; }

        /// <summary>
        /// The queue name.
        /// </summary>
        public required string QueueName { get; set; }

        /// <summary>
        /// Error message if the operation failed.
        /// </summary>
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// Timestamp when the result was created (UTC).
        /// </summary>
        public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

        /// <summary>
        /// Content of the downloaded file.
        /// </summary>
        public string? Content { get; set; }

        /// <summary>
        /// Content MIME type.
        /// </summary>
        public string? ContentType { get; set; }

        /// <summary>
        /// Content format type.
        /// </summary>
        public string? Format { get; set; }

        /// <summary>
        /// File size in bytes.
        /// </summary>
        public long? Size { get; set; }

        /// <summary>
        /// File name.
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// Creates a successful result.
        /// </summary>
        public static StorageActionResult Succeeded(
            string storageAccountName,
            string queueName,
            string message) => new()
            {
                Success = true,
                StorageAccountName = storageAccountName,
                QueueName = queueName,
                Message = message
            };

        /// <summary>
        /// Creates a successful result with content (for downloads).
        /// </summary>
        public static StorageActionResult DownloadSucceeded(
            string storageAccountName,
            string queueName,
            string fileName,
            string content,
            long size,
            string contentType,
            string format) => new()
            {
                Success = true,
                StorageAccountName = storageAccountName,
                QueueName = queueName,
                Message = "Content downloaded successfully",
                Name = fileName,
                Content = content,
                Size = size,
                ContentType = contentType,
                Format = format
            };

        /// <summary>
        /// Creates a failed result.
        /// </summary>
        public static StorageActionResult Failed(
            string storageAccountName,
            string queueName,
            string message,
            string? errorMessage = null) => new()
            {
                Success = false,
                StorageAccountName = storageAccountName,
                QueueName = queueName,
                Message = message,
                ErrorMessage = errorMessage
            };
    }

    /// <summary>
    /// Response containing multiple storage queue messages.
    /// </summary>
    public class StorageMessagesResult
    {
        /// <summary>
        /// Whether the operation was successful.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// The storage account name.
        /// </summary>
        public required string StorageAccountName { get; set; }

        /// <summary>
        /// The queue name.
        /// </summary>
        public required string QueueName { get; set; }

        /// <summary>
        /// Number of messages returned.
        /// </summary>
        public int MessageCount => Messages.Count;

        /// <summary>
        /// Timestamp when the result was created (UTC).
        /// </summary>
        public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

        /// <summary>
        /// Error message if the operation failed.
        /// </summary>
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// List of messages.
        /// </summary>
        public List<StorageQueueMessage> Messages { get; set; } = new();

        /// <summary>
        /// Creates a successful result.
        /// </summary>
        public static StorageMessagesResult Succeeded(
            string storageAccountName,
            string queueName,
            List<StorageQueueMessage>? messages = null) => new()
            {
                Success = true,
                StorageAccountName = storageAccountName,
                QueueName = queueName,
                Messages = messages ?? []
            };

        /// <summary>
        /// Creates a failed result.
        /// </summary>
        public static StorageMessagesResult Failed(
            string storageAccountName,
            string queueName,
            string errorMessage) => new()
            {
                Success = false,
                StorageAccountName = storageAccountName,
                QueueName = queueName,
                ErrorMessage = errorMessage
            };
    }

    /// <summary>
    /// Represents a single storage queue message.
    /// </summary>
    public class StorageQueueMessage
    {
        /// <summary>
        /// The message ID.
        /// </summary>
        public required string MessageId { get; set; }

        /// <summary>
        /// The pop receipt (used for deletion).
        /// </summary>
        public string? PopReceipt { get; set; }

        /// <summary>
        /// The message text content.
        /// </summary>
        public string? MessageText { get; set; }

        /// <summary>
        /// Time the message was inserted into the queue (UTC).
        /// </summary>
        public DateTimeOffset? InsertedOn { get; set; }

        /// <summary>
        /// Time the message will expire (UTC).
        /// </summary>
        public DateTimeOffset? ExpiresOn { get; set; }

        /// <summary>
        /// Time the message is visible again for processing (UTC).
        /// </summary>
        public DateTimeOffset? NextVisibleOn { get; set; }

        /// <summary>
        /// Number of times the message has been dequeued.
        /// </summary>
        public long DequeueCount { get; set; }
    }
}
