/*
 * Builds one fixed chain of four website handlers in the constructor and returns its head from
 * every call to Get. A request that enters the head goes to ActiveInAzureWebsiteHandler first. It
 * then reaches ActiveInConfigWebsiteHandler, ActiveWebsiteHandler and
 * InActiveInConfigWebsiteHandler in that order, each one only if the handler before it passes the
 * request on.
 */
using Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.Subscription;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.Website;

/// <summary>
/// Defines the <see cref="WebsiteHandlerFactory" />
/// </summary>
public class WebsiteHandlerFactory : IWebsiteHandlerFactory
{
    /// <summary>
    /// Defines the _chain.
    /// </summary>
    private readonly WebsiteHandlerBase _chain;

    /// <summary>
    /// Initializes a new instance of the <see cref="WebsiteHandlerFactory"/>
    /// class.
    /// </summary>
    /// <param name="activeInAzureWorkflowHandler">The activeInAzureWorkflowHandler<see cref="ActiveInAzureWebsiteHandler"/></param>
    /// <param name="activeInConfigWorkflowHandler">The activeInConfigWorkflowHandler<see cref="ActiveInConfigWebsiteHandler"/></param>
    /// <param name="activeWorkflowHandler">The activeWorkflowHandler<see cref="ActiveWebsiteHandler"/></param>
    /// <param name="inActiveInConfigWorkflowHandler">The inActiveInConfigWorkflowHandler<see cref="InActiveInConfigWebsiteHandler"/></param>
    public WebsiteHandlerFactory(
        ActiveInAzureWebsiteHandler activeInAzureWorkflowHandler,
        ActiveInConfigWebsiteHandler activeInConfigWorkflowHandler,
        ActiveWebsiteHandler activeWorkflowHandler,
        InActiveInConfigWebsiteHandler inActiveInConfigWorkflowHandler
        )
    {
        // SetSuccessor is called on the injected handler objects themselves, so the links are
        // stored on those instances. Its return value is discarded.
        _ = activeInAzureWorkflowHandler.SetSuccessor(activeInConfigWorkflowHandler);
        _ = activeInConfigWorkflowHandler.SetSuccessor(activeWorkflowHandler);
        _ = activeWorkflowHandler.SetSuccessor(inActiveInConfigWorkflowHandler);

        // Only the head is kept here; the other handlers are reached through their successor
        // links.
        _chain = activeInAzureWorkflowHandler;
    }

    /// <summary>
    /// The Get.
    /// </summary>
    /// <returns>The <see cref="WebsiteHandlerBase"/>.</returns>
    public WebsiteHandlerBase Get()
    {
        return _chain;
    }
}
