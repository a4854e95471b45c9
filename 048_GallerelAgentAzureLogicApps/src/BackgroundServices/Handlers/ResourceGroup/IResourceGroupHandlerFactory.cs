/*
 * Supplies a ResourceGroupHandlerBase through Get, like the consumption workflow factory.
 */
namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.ResourceGroup
{
    public interface IResourceGroupHandlerFactory
    {
        ResourceGroupHandlerBase Get();
    }
}
