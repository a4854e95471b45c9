namespace Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Represents the semantic type of a C4Card element.
/// This enum defines all possible C4 element types including persons, systems, containers, components, and deployment elements.
/// </summary>
public enum C4ElementKind
{
    // Persons
    /// <summary>A person (actor, user, role, persona).</summary>
    Person = 1,
    /// <summary>An external person (actor, user, role, persona) outside the organization.</summary>
    PersonExt = 2,

    // Systems
    /// <summary>A software system inside the organization.</summary>
    System = 3,
    /// <summary>An external software system outside the organization.</summary>
    SystemExt = 4,
    /// <summary>A software system represented as a database.</summary>
    SystemDb = 5,
    /// <summary>An external database system outside the organization.</summary>
    SystemDbExt = 6,
    /// <summary>A software system represented as a queue or message broker.</summary>
    SystemQueue = 7,
    /// <summary>An external queue system outside the organization.</summary>
    SystemQueueExt = 8,

    // Containers
    /// <summary>An application or data store container.</summary>
    Container = 10,
    /// <summary>A container represented as a database.</summary>
    ContainerDb = 11,
    /// <summary>A container represented as a queue or message broker.</summary>
    ContainerQueue = 12,
    /// <summary>An external container.</summary>
    ContainerExt = 13,
    /// <summary>An external database container.</summary>
    ContainerDbExt = 14,
    /// <summary>An external queue container.</summary>
    ContainerQueueExt = 15,

    // Components
    /// <summary>A component within a container.</summary>
    Component = 20,
    /// <summary>A component represented as a database.</summary>
    ComponentDb = 21,
    /// <summary>A component represented as a queue or message broker.</summary>
    ComponentQueue = 22,
    /// <summary>An external component.</summary>
    ComponentExt = 23,
    /// <summary>An external database component.</summary>
    ComponentDbExt = 24,
    /// <summary>An external queue component.</summary>
    ComponentQueueExt = 25,

    // Deployment
    /// <summary>A container instance in a deployment diagram.</summary>
    ContainerInstance = 30,
    /// <summary>An infrastructure node in a deployment diagram.</summary>
    InfrastructureNode = 31,
    /// <summary>An external container instance in a deployment diagram.</summary>
    ContainerInstanceExt = 32
}
