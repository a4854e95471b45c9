/*
 * Links the four subscription handlers once into a fixed chain (ActiveInAzure, then
 * ActiveInConfig, then Active, then InActive) and hands out its head.
 */
namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.Subscription
{
    public class SubscriptionHandlerFactory : ISubscriptionHandlerFactory
    {
        private readonly SubscriptionHandlerBase _chain;

        public SubscriptionHandlerFactory(ActiveInAzureSubscriptionHandler activeInAzureSubscriptionHandler,
                                          ActiveInConfigSubscriptionHandler activeInConfigSubscriptionHandler,
                                          ActiveSubscriptionHandler activeSubscriptionHandler,
                                          InActiveSubscriptionHandler inActiveSubscriptionHandler)
        {
            activeInAzureSubscriptionHandler.SetSuccessor(activeInConfigSubscriptionHandler);
            activeInConfigSubscriptionHandler.SetSuccessor(activeSubscriptionHandler);
            activeSubscriptionHandler.SetSuccessor(inActiveSubscriptionHandler);

            _chain = activeInAzureSubscriptionHandler;
        }

        public SubscriptionHandlerBase Get()
        {
            // Every call returns the same head object, so all callers share one chain and the
            // state of its handlers.
            return _chain;
        }
    }
}
