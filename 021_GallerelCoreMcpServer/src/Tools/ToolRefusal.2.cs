using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace Gallerel.Core.McpServer.Tools;

/// <summary>
/// Turns refusals thrown by this assembly's tool code into tool results, so
/// the model reads the specific refusal text instead of a generic error.
/// </summary>
public static class ToolRefusal
{
    /// <summary>
    /// Wraps a tool-call handler. A refusal thrown while invoking the tool is
    /// returned as an error result carrying its own message; anything else
    /// propagates unchanged.
    /// </summary>
    public static McpRequestHandler<CallToolRequestParams, CallToolResult> Filter(
        McpRequestHandler<CallToolRequestParams, CallToolResult> next) =>
        async (request, cancellationToken) =>
        {
            // A service-level refusal originates in this assembly, whichever tool it came from.
            try
            {
                // Awaited inside the try so faults from asynchronous tool code are caught here
                // too, not only synchronous throws.
                return await next(request, cancellationToken);
            }
            catch (Exception exception) when (IsRefusal(exception))
            {
                // The SDK discards the exception's own text in favour of a generic
                // error message. Convert it into a real tool result: IsError plus
                // the specific refusal text as a text block.
                return ToResult(exception);
            }
        };

    /// <summary>
    /// True when the exception is one of this assembly's own refusals: an
    /// <see cref="InvalidOperationException"/> thrown from code that lives in
    /// this assembly. Detected by origin, through an assembly reference rather
    /// than a namespace string match.
    /// </summary>
    public static bool IsRefusal(Exception exception) =>
        exception is InvalidOperationException
        && exception.TargetSite?.DeclaringType?.Assembly == typeof(ToolRefusal).Assembly;

    /// <summary>
    /// The refusal recast as a tool result: IsError plus the specific text as a
    /// text block.
    /// </summary>
    public static CallToolResult ToResult(Exception exception) => new()
    {
        Content = [new TextContentBlock { Text = exception.Message }],
        IsError = true,
    };
}
