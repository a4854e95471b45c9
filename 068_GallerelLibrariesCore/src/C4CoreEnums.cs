namespace Gallerel.Libraries.Core;

/// <summary>The C4Type stored on an imported System, numbered as Model.Config.Types.C4Type.</summary>
public enum C4ActorType
{
    System = 1,
    SystemExternal = 2,
    Person = 3,
    PersonExternal = 4,
    SystemDb = 5,
    SystemDbExternal = 6,
    SystemQueue = 7,
    SystemQueueExternal = 8,
}

/// <summary>C4 diagram scope entity types, numbered as C4NodeEntityType.</summary>
public enum ScopeEntityTypeValues
{
    System = 1,
}

/// <summary>Boundary kinds named by scope-coverage rows.</summary>
public enum C4DiagramBoundaryType
{
    System,
}
