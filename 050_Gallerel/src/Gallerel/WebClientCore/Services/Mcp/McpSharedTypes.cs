using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.AI;
using ModelContextProtocol;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// Failure codes for a tool call that could not reach the MCP server. Kept apart from tool results so a webpage can be
/// told <i>why</i> nothing came back instead of receiving empty content.
/// </summary>
public static class McpFailure
{
    public const string Unauthorized = "mcp-unauthorized";
    public const string Unreachable = "mcp-unreachable";

    public const string UnauthorizedMessage = "The MCP server rejected this Web Client's token. If the identity provider does not stamp the MCP audience onto the session token, set the MCP server scope on the AI settings page.";

    /// <summary>
    /// A token rejection is named distinctly — the server URL and the credentials can both be correct while the token
    /// itself is the problem, and it is not otherwise visible from either end.
    /// </summary>
    public static string Classify(Exception ex)
    {
        // Chain walks inner exceptions and every aggregate child, so a 401 or 403 nested inside
        // wrappers still counts as Unauthorized. Every other failure, timeouts included, becomes
        // Unreachable.
        return Chain(ex).Any(e => e is HttpRequestException { StatusCode: HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden })
            ? Unauthorized
            : Unreachable;
    }

    /// <summary>
    /// Transport failures only — genuine network faults: the server unreachable, the connection dropped, or the call
    /// timed out. Only the exact McpException type counts; derived MCP protocol errors from an already-connected session
    /// do not, so already-completed tool-backed messages are not flipped to failed.
    /// </summary>
    public static bool IsTransport(Exception ex)
    {
        return Chain(ex).Any(e =>
            e is HttpRequestException ||
            e is System.IO.IOException ||
            e.GetType() == typeof(McpException));
    }

    /// <summary>Every exception in a chain — the inner exception plus each aggregate's inner exceptions — depth-first.</summary>
    internal static IEnumerable<Exception> Chain(Exception ex)
    {
        var current = (Exception?)ex;
        while (current is not null)
        {
            // The exception itself comes first, then an aggregate's children, then InnerException.
            // An aggregate's InnerException is its first child, so that exception is visited
            // twice, which is harmless for Any.
            yield return current;

            if (current is AggregateException aggregate)
            {
                foreach (var inner in aggregate.InnerExceptions.SelectMany(Chain))
                {
                    yield return inner;
                }
            }

            current = current.InnerException;
        }
    }
}

/// <summary>
/// Latches the first transport failure of the current message without breaking the conversation. The agent can keep
/// narrating after a tool returns no results, so a failure has to be flagged where it happens, not hoped for later.
/// </summary>
public sealed class ToolFailureLog
{
    public string? Failure { get; private set; }
    public Exception? Exception { get; private set; }

    public void Record(Exception ex)
    {
        // Only the first transport failure latches. Later failures are ignored, and non-transport
        // exceptions never set Failure.
        if (Failure is null && McpFailure.IsTransport(ex))
        {
            Exception = ex;
            Failure = McpFailure.Classify(ex);
        }
    }

    public (string Failure, string Problem)? ToError()
    {
        return Failure is null
            ? null
            : (Failure, Failure == McpFailure.Unauthorized ? McpFailure.UnauthorizedMessage : $"The MCP server stopped answering: {Exception!.Message}");
    }
}

/// <summary>
/// Records a transport failure as a tool runs, and reports which tool produced a usable result, so a turn that ran
/// any tool — however many rounds that took — must not label itself a failure on a chained failure the server has
/// since recovered from.
/// </summary>
public sealed class McpToolFunction : DelegatingAIFunction
{
    private readonly ToolFailureLog _log;
    private readonly Func<ToolCompletion, Task>? _completed;

    public McpToolFunction(AIFunction inner, ToolFailureLog log, Func<ToolCompletion, Task>? completed = null) : base(inner)
    {
        _log = log;
        _completed = completed;
    }

    protected override async ValueTask<object?> InvokeCoreAsync(AIFunctionArguments arguments, CancellationToken cancellationToken)
    {
        object? result;
        
        try
        {
            result = await base.InvokeCoreAsync(arguments, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Record(ex);
            throw;
        }

        // A successful call proves the tool ran: the answer exists as a return value, before the agent narrates it.
        if (_completed is not null)
        {
            // The callback runs only after the call succeeds. It is awaited before the result
            // returns, so an exception from the callback reaches the caller instead of the result.
            await _completed(ToolCompletion.From(Name, result));
        }

        return result;
    }
}
