namespace Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces
{
    /// <summary>
    /// Represents a schema property
    /// </summary>
    public interface ISchema
    {
        /// <summary>
        /// Gets or sets the property name.
        /// </summary>
        string property { get; set; }

        /// <summary>
        /// Gets or sets the property type.
        /// </summary>
        string type { get; set; }

        /// <summary>
        /// Gets or sets the property description.
        /// </summary>
        string description { get; set; }
    }
}
