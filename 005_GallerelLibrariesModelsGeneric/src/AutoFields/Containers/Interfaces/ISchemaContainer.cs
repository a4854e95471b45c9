namespace Gallerel.Libraries.Models.Generic.AutoFields.Containers.Interfaces
{
    /// <summary>
    /// Marks a schema that groups other schemas (a tab or an accordion).
    /// </summary>
    public interface ISchemaContainer
    {
    }
}
