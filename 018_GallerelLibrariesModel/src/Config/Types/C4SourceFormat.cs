namespace Gallerel.Libraries.Model.Config.Types
{
    /// <summary>
    /// Identifies the text-as-code format a C4 reference model was authored in.
    /// </summary>
    public enum C4SourceFormat
    {
        /// <summary>Mermaid diagram syntax.</summary>
        Mermaid = 0,

        /// <summary>PlantUML C4 diagram syntax.</summary>
        PlantUml = 1,

        /// <summary>Structurizr DSL (workspace.dsl).</summary>
        StructurizrDsl = 2,

        /// <summary>draw.io raw mxGraphModel XML.</summary>
        DrawioXml = 3,
        Drawio = DrawioXml,
        DrawioC4 = DrawioXml,
        PlantUmlC4 = PlantUml,
        MermaidState = 4,
    }
}
