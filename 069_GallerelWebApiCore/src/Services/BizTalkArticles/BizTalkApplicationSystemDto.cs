/*
 * Maps a BizTalk application name to a system id and its display name.
 */
namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>BizTalk application to Gallerel System mapping.</summary>
public sealed class BizTalkApplicationSystemDto
{
    public string ApplicationName { get; set; } = string.Empty;

    public int SystemId { get; set; }

    public string SystemName { get; set; } = string.Empty;
}
