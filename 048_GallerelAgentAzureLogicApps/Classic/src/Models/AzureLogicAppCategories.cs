namespace Gallerel.Agent.AzureLogicApps.Models
{
    /// <summary>
    /// The ids of the agent's source categories, the same as the modern agent's CategoryTypes.
    /// </summary>
    public static class AzureLogicAppCategories
    {
        public static int LogConfiguration { get => 1; }

        public static int LogicApp { get => 2; }

        public static int LogicAppRuns { get => 3; }

        public static int AzureSubscription { get => 5; }

        public static int AzureResourceGroup { get => 6; }
    }
}
