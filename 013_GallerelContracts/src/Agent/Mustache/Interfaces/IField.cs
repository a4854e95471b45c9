namespace Gallerel.Contracts.Agent.Mustache.Interfaces
{
    /// <summary>
    /// Exposes a unified contract that field objects should adhere to.
    /// </summary>
    public interface IField
    {
        /// <summary>
        /// The field's name.
        /// </summary>
        string? Name { get; set; }

        /// <summary>
        /// The description of the field
        /// </summary>
        string? Description { get; set; }

        /// <summary>
        /// The type of data.
        /// </summary>
        string? Type { get; set; }
    }
}
