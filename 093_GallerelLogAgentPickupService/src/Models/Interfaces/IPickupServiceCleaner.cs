namespace Gallerel.LogAgent.PickupService.Models.Interfaces
{
    // Purpose: Encapsulate code within CleanUp methods in classes.
    interface IPickupServiceCleaner
    {
        /// <summary>
        /// Releases whatever the implementing class holds when the service cleans up.
        /// </summary>
        void CleanUpResources();
    }
}
