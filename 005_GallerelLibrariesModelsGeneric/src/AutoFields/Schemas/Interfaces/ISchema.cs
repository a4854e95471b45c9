namespace Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces
{
    /// <summary>
    /// Interface containing required fields for a schema object
    /// </summary>
    public interface ISchema
    {
        /// <summary>Gets or sets the description.</summary>
        /// <value>The description.</value>
        string description { get; set; }

        /// <summary>Gets or sets the type.</summary>
        /// <value>The type.</value>
        string type { get; set; }

        /// <summary>Gets or sets the property.</summary>
        /// <value>The type.</value>
        string property { get; set; }
    }
}
