/*
 * Supplies a WebsiteHandlerBase through Get, like the consumption workflow factory.
 */
namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.Website
{
    public interface IWebsiteHandlerFactory
    {
        WebsiteHandlerBase Get();
    }
}
