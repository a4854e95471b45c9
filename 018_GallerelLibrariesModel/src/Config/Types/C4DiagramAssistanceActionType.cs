namespace Gallerel.Libraries.Model.Config.Types
{
    /// <summary>
    /// Defines the kind of change a diagram assistance suggestion proposes.
    /// </summary>
    public enum C4DiagramAssistanceActionType
    {
        /// <summary>Add a node to the diagram.</summary>
        AddNode = 1,

        /// <summary>Add a connector to the diagram.</summary>
        AddConnector = 2,

        /// <summary>Add a boundary to the diagram.</summary>
        AddBoundary = 3
    }
}
