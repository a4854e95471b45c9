namespace Gallerel.Libraries.Agent.AutoFields.Containers.Interfaces;

/// <summary>
/// Marks a schema that groups other schemas (SchemaTab, SchemaAcordion).
/// </summary>
public interface ISchemaContainer
{
}
