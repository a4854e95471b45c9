namespace Gallerel.Libraries.DAL.Log;

/// <summary>
/// The resource details read from the monitor event row itself rather than from its resource
/// (see MonitorSearchHelper.FormatEventField).
/// </summary>
internal static class ResourceDetailId
{
    internal const int ResourceId = 1;

    internal const int ResourceName = 7;
}
