/*
 * Supplies a SubscriptionHandlerBase through Get, like the consumption workflow factory.
 */
namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.Subscription
{
    public interface ISubscriptionHandlerFactory
    {
        SubscriptionHandlerBase Get();
    }
}
