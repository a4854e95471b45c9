namespace Gallerel.Agent.Core.AutoFields.Containers.Interfaces
{
    /// <summary>
    /// Marks a schema that groups other schemas (a tab).
    /// </summary>
    public interface ISchemaContainer
    {
    }
}
