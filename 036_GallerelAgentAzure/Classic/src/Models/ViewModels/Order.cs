namespace Gallerel.Agent.Azure.Models.ViewModels
{
    /// <summary>
    /// Sort direction of a listing.
    /// </summary>
    public enum Order
    {
        Asceding,
        Descending
    }
}
