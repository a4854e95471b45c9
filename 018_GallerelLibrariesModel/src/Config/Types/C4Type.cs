namespace Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Represents the type of C4Card element in the C4 model.
/// </summary>
public enum C4Type
{
    /// <summary>No specific type.</summary>
    None = 0,
    /// <summary>Internal system with primary attachment point.</summary>
    InternalSystem = 1,
    /// <summary>External system with secondary attachment point.</summary>
    ExternalSystem = 2,
    /// <summary>Person (internal user, stakeholder).</summary>
    Person = 3,
    /// <summary>External person with secondary attachment.</summary>
    PersonExt = 4,
    /// <summary>System represented as database with primary attachment.</summary>
    SystemDb = 5,
    /// <summary>External system database with secondary attachment.</summary>
    SystemDbExt = 6,
    /// <summary>System represented as queue with primary attachment.</summary>
    SystemQueue = 7,
    /// <summary>External system queue with secondary attachment.</summary>
    SystemQueueExt = 8,
    System = InternalSystem,
    External = ExternalSystem,
    ExternalPerson = PersonExt,
    Landscape = 9,
    TechnicalSystem = 10,
    ExternalTechnicalSystem = 11,
    InternalTechnicalSystem = 12,
    SoftwareSystem = InternalSystem,
    ExternalSoftwareSystem = ExternalSystem
}
