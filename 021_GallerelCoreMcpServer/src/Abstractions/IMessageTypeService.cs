namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>Read-only access to message type configuration (CONFIG.MESSAGETYPE).</summary>
public interface IMessageTypeService
{
    /// <summary>Lists message types ordered by name. Use take/skip for paging.</summary>
    Task<IReadOnlyList<MessageTypeDto>> ListAsync(int take, int skip, CancellationToken ct = default);

    /// <summary>Returns message types whose name contains <paramref name="term"/> (case-insensitive). Use take/skip for paging.</summary>
    Task<IReadOnlyList<MessageTypeDto>> SearchByNameAsync(string term, int take, int skip, CancellationToken ct = default);

    /// <summary>Returns a message type by exact name (case-insensitive) or null.</summary>
    Task<MessageTypeDto?> GetByNameAsync(string name, CancellationToken ct = default);
}
