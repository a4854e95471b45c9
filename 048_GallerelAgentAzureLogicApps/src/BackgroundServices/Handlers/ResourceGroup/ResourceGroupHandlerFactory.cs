/*
 * Wires the four resource-group handlers into a fixed chain once, in the constructor, and returns
 * its head on every request.
 */
namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.ResourceGroup;

public class ResourceGroupHandlerFactory : IResourceGroupHandlerFactory
{
    private readonly ResourceGroupHandlerBase _chain;

    public ResourceGroupHandlerFactory(ActiveInAzureResourceGroupHandler activeInAzureResourceGroupHandler, ActiveInConfigResourceGroupHandler activeInConfigResourceGroupHandler, ActiveResourceGroupHandler activeResourceGroupHandler, InActiveResourceGroupHandler inActiveResourceGroupHandler)
    {
        // The order is ActiveInAzure, then ActiveInConfig, then Active, then InActive. The last
        // handler gets no successor, so the chain ends there.
        activeInAzureResourceGroupHandler.SetSuccessor(activeInConfigResourceGroupHandler);
        activeInConfigResourceGroupHandler.SetSuccessor(activeResourceGroupHandler);
        activeResourceGroupHandler.SetSuccessor(inActiveResourceGroupHandler);

        _chain = activeInAzureResourceGroupHandler;
    }

    /// <summary>
    /// Each call returns the same head instance, so every caller shares one chain and its successor
    /// links.
    /// </summary>
    public ResourceGroupHandlerBase Get() => _chain;
}
