namespace Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Type of actor in an import.
/// </summary>
public enum C4ImportActorKind
{
    /// <summary>Internal person.</summary>
    Person = 0,
    /// <summary>Internal system.</summary>
    System = 1,
    /// <summary>External system.</summary>
    System_Ext = 2,
    /// <summary>External person.</summary>
    Person_Ext = 3,
    /// <summary>System database.</summary>
    SystemDb = 4,
    /// <summary>External system database.</summary>
    SystemDbExt = 5,
    /// <summary>System queue.</summary>
    SystemQueue = 6,
    /// <summary>External system queue.</summary>
    SystemQueueExt = 7,
    Human = Person,
    Database = SystemDb,
    Queue = SystemQueue,
    ExternalActor = Person_Ext,
    ExternalPerson = Person_Ext,
    PersonExt = Person_Ext,
    PersonExternal = Person_Ext,
    ExternalSystem = System_Ext,
    SystemExt = System_Ext,
    SystemExternal = System_Ext,
    ExternalDatabase = SystemDbExt,
    ExternalSystemDb = SystemDbExt,
    ExternalQueue = SystemQueueExt,
    ExternalSystemQueue = SystemQueueExt,
}
