namespace Gallerel.Agent.MessageQueue.Services.ActiveMq;

/// <summary>
/// Represents the result of a delete messages operation.
/// </summary>
/// <param name="Success">Whether the operation completed successfully.</param>
/// <param name="Error">The error message if the operation failed, or null if successful.</param>
/// <param name="DeletionCount">The number of messages that were deleted.</param>
public record DeleteMessagesResult(bool Success, string? Error, int DeletionCount);
