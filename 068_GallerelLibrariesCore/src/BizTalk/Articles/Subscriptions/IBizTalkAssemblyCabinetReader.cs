namespace Gallerel.Libraries.Core.BizTalk.Articles.Subscriptions;

/// <summary>
/// Reads the assemblies stored in an orchestration's <c>Microsoft.XLANGs.BizTalk.Component.CabinetDef</c> property.
/// </summary>
public interface IBizTalkAssemblyCabinetReader
{
    /// <summary>
    /// The regular files of the cabinet.
    /// </summary>
    /// <param name="cabinet">Cabinet bytes, or <c>null</c> for an orchestration deployed without an assembly.</param>
    IReadOnlyList<byte[]> ReadFiles(byte[]? cabinet);
}
