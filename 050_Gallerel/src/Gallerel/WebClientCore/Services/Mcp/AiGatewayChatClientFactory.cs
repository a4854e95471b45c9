/*
 * Builds one chat client per caller by wrapping the gateway client in function-invocation
 * middleware.
 */
using Microsoft.Extensions.AI;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// Constructs the chat client for one caller, with function invocation enabled.
/// </summary>
public sealed class AiGatewayChatClientFactory : IChatClientFactory
{
    private readonly AssistantWebApi _webApi;

    public AiGatewayChatClientFactory(AssistantWebApi webApi) =>
        _webApi = webApi;

    /// <summary>
    /// The middleware runs the tools the model asks for and feeds their results back to it before
    /// the reply completes.
    /// </summary>
    public IChatClient Build(AssistantCaller caller) =>
        new ChatClientBuilder(new AiGatewayChatClient(_webApi, caller))
            .UseFunctionInvocation()
            .Build();
}
