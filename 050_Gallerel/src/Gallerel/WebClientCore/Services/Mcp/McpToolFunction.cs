/*
 * Wraps an MCP tool so a failed call is offered to the turn's ToolFailureLog and rethrown
 * unchanged, while a successful result goes to an optional callback before being returned.
 */
using Microsoft.Extensions.AI;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// Wraps a tool the API connected to its MCP server, recording a transport failure on the way
/// past and reporting each completed call.
/// </summary>
public sealed class McpToolFunction : DelegatingAIFunction
{
    private readonly ToolFailureLog log;
    private readonly Func<ToolCompletion, Task>? completed;

    public McpToolFunction(AIFunction inner, ToolFailureLog log, Func<ToolCompletion, Task>? completed = null)
        : base(inner)
    {
        this.log = log;
        this.completed = completed;
    }

    protected override async ValueTask<object?> InvokeCoreAsync(AIFunctionArguments arguments, CancellationToken cancellationToken)
    {
        object? result;
        try
        {
            result = await base.InvokeCoreAsync(arguments, cancellationToken);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // Cancellation passes unrecorded; the log itself keeps only transport failures.
            log.Record(e);
            throw;
        }

        if (completed is not null)
        {
            // Awaited outside the try, so a throwing callback propagates without being recorded.
            await completed(ToolCompletion.From(Name, result));
        }

        return result;
    }
}
