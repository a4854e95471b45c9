namespace Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Type of entity being imported in an entity match.
/// </summary>
public enum C4ImportEntityKind
{
    /// <summary>Actor (Person, System).</summary>
    Actor = 0,
    /// <summary>Boundary (System_Boundary, Container_Boundary, etc).</summary>
    Boundary = 1,
    /// <summary>Container (Container, ContainerDb, ContainerQueue).</summary>
    Container = 2,
    /// <summary>Component (Component, ComponentDb, ComponentQueue).</summary>
    Component = 3,
    /// <summary>Relationship between elements.</summary>
    Relationship = 4,
    /// <summary>Contract (Message Exchange Pattern).</summary>
    Contract = 5,
    System = Actor,
}
