namespace Gallerel.Libraries.DAL.Log.Helpers;

/// <summary>
/// The forms in which a log search runs on the server of a Log Database; remote calls are refused
/// per server and form (see LogDatabaseLocation).
/// </summary>
public enum RemoteSearchForm
{
    /// <summary>One Log Database's part of the search.</summary>
    Branch,

    /// <summary>A branch that also reads configuration tables sent along with it.</summary>
    ConfigTables,

    /// <summary>The whole grouped search on the one server of its Log Databases.</summary>
    WholeSearch,

    /// <summary>The part of a search split per server that runs on one server.</summary>
    PerServer
}
