/*
 * Wraps the call-tool pipeline so that an InvalidOperationException thrown by this assembly's code
 * comes back as an error result carrying the exception's message. Every other exception
 * propagates.
 */
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace Gallerel.Core.McpServer.Tools;

/// <summary>Surfaces a refusal thrown from tool code as a tool error, instead of as a protocol fault.</summary>
/// <remarks>
/// <para>A refusal is the tool's own answer about its input and belongs in a <see cref="CallToolResult"/>
/// with <c>IsError = true</c>, which the client reads as a failed call whose message the model can act on.</para>
/// <para>Any other exception keeps its usual path through the server.</para>
/// </remarks>
public static class ToolRefusal
{
    /// <summary>Installed as a call-tool filter so every tool gets the conversion, without each one
    /// having to carry a try/catch.</summary>
    public static McpRequestHandler<CallToolRequestParams, CallToolResult> Filter(
        McpRequestHandler<CallToolRequestParams, CallToolResult> next) =>
        async (request, cancellationToken) =>
        {
            try
            {
                // The filter clause is evaluated before the stack unwinds, so non-refusals leave
                // from their original throw point without being caught and rethrown.
                return await next(request, cancellationToken);
            }
            catch (Exception ex) when (IsRefusal(ex))
            {
                return ToResult(ex);
            }
        };

    /// <summary>A refusal is an <see cref="InvalidOperationException"/> thrown from this assembly's own
    /// code. Only those are returned; anything else keeps its pre-existing lane.</summary>
    public static bool IsRefusal(Exception exception)
    {
        if (exception is not InvalidOperationException)
            return false;

        // TargetSite is the method that threw. Example: First() on an empty sequence throws from
        // System.Linq, so it is not a refusal even when called from a tool here. Derived types
        // such as ObjectDisposedException also pass the type test.
        var declaringType = exception.TargetSite?.DeclaringType;
        return declaringType is not null && declaringType.Assembly == typeof(ToolRefusal).Assembly;
    }

    /// <summary>Surfaces the refusal's own text, which is written for the model to act on rather than
    /// for an operator to log.</summary>
    public static CallToolResult ToResult(Exception exception) => new()
    {
        IsError = true,
        Content =
        [
            new TextContentBlock { Text = exception.Message },
        ],
    };
}
