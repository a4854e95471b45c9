namespace Gallerel.Libraries.Model.Config.Types
{
    /// <summary>
    /// Represents the entity types that an Article can link to.
    /// </summary>
    public enum ArticleLinkEntityType : byte
    {
        /// <summary>
        /// Link to a System entity.
        /// </summary>
        System = 1,

        /// <summary>
        /// Link to a Service entity.
        /// </summary>
        Service = 2,

        /// <summary>
        /// Link to an Integration entity.
        /// </summary>
        Integration = 3,

        /// <summary>
        /// Link to a Contract entity.
        /// </summary>
        Contract = 4,

        /// <summary>
        /// Link to a Message type entity.
        /// </summary>
        MessageType = 5,

        /// <summary>
        /// Link to an Endpoint entity.
        /// </summary>
        EndPoint = 6,

        /// <summary>
        /// Link to a Domain entity.
        /// </summary>
        Domain = 7,

        /// <summary>
        /// Link to a Resource entity (monitored resource instance).
        /// </summary>
        Resource = 8,

        /// <summary>
        /// Link to an Application entity.
        /// </summary>
        Application = 9,

        /// <summary>
        /// Link to a Category configuration item.
        /// </summary>
        Category = 10,

        /// <summary>
        /// Link to a C4 node within a diagram.
        /// </summary>
        C4DiagramNode = 11,

        /// <summary>
        /// Link to a C4 boundary within a diagram.
        /// </summary>
        C4DiagramBoundary = 12,
        BusinessSystemIntegration = Integration,
        BusinessSystem = System,
        BPMProcess = 13,
        BusinessSystemDomain = Domain,
        Endpoint = EndPoint,
        C4ContextDiagram = 14,
        C4ViewPointDiagram = 15,
        Organization = 16,
        ConnectedSystem = 17,
        Host = 18,
        Operation = 19,
        LogDashboard = 20,
        C4Node = C4DiagramNode,
        C4LinkVertex = 21,
        C4Diagram = 22,
        Node = C4DiagramNode,
        ResourceId = Resource
    }
}
