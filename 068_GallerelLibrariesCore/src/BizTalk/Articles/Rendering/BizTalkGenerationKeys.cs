/*
 * Builds and parses the string keys under which generated BizTalk articles are stored. Every key
 * has the shape: shared prefix, environment key, kind segment, name. The builders compose keys
 * through EnvironmentPrefix, so all keys of one environment share that prefix. TypeCode and
 * KindOfTypeCode map building-block kinds to short codes and back, and TryParse relies on that to
 * recover the kind. TryParse returns the environment, a display document kind and the name in a
 * BizTalkGenerationKeyParts.
 */
namespace Gallerel.Libraries.Core.BizTalk.Articles.Rendering;

using System;

using Gallerel.Libraries.Core.BizTalk.Articles;

/// <summary>
/// BizTalk generation keys carry the target environment key, so active badges and generation staleness are scoped per environment.
/// </summary>
public static class BizTalkGenerationKeys
{
  public const string Source = "BizTalk";
  /// <summary>
  /// TryParse rejects any key that does not start with this prefix, whatever its environment.
  /// </summary>
  public const string AnyEnvironmentPrefix = "gen:biztalk:";

  /// <summary>
  /// The trailing colon stops a prefix search for environment "prod" from also matching keys of
  /// "production". For example, the prefix is "gen:biztalk:prod:".
  /// </summary>
  public static string EnvironmentPrefix(string environmentKey) => AnyEnvironmentPrefix + environmentKey + ":";

  public static string Integration(string environmentKey, string slug) =>
    EnvironmentPrefix(environmentKey) + "integration:" + slug;

  public static string EntryPoint(string environmentKey, string receivePortName) =>
    EnvironmentPrefix(environmentKey) + "entry:" + receivePortName;

  public static string Application(string environmentKey, string applicationName) =>
    EnvironmentPrefix(environmentKey) + "app:" + applicationName;

  /// <summary>
  /// Example: environment "prod", kind Map and artifact "OrderMap" give
  /// "gen:biztalk:prod:block:map:OrderMap".
  /// </summary>
  public static string BuildingBlock(string environmentKey, BizTalkBuildingBlockKind kind, string artifactName) =>
    EnvironmentPrefix(environmentKey) + "block:" + TypeCode(kind) + ":" + artifactName;

  /// <summary>
  /// An unlisted enum value throws instead of producing a key that KindOfTypeCode could not read
  /// back.
  /// </summary>
  public static string TypeCode(BizTalkBuildingBlockKind kind)
  {
    switch (kind)
    {
      case BizTalkBuildingBlockKind.ReceivePort: return "rp";
      case BizTalkBuildingBlockKind.SendPort: return "sp";
      case BizTalkBuildingBlockKind.Orchestration: return "orch";
      case BizTalkBuildingBlockKind.Pipeline: return "pipe";
      case BizTalkBuildingBlockKind.Map: return "map";
      default: throw new ArgumentOutOfRangeException(nameof(kind));
    }
  }

  /// <summary>
  /// This is the inverse of TypeCode. Any other code returns null, so TryParse rejects the key.
  /// </summary>
  public static BizTalkBuildingBlockKind? KindOfTypeCode(string typeCode)
  {
    switch (typeCode)
    {
      case "rp": return BizTalkBuildingBlockKind.ReceivePort;
      case "sp": return BizTalkBuildingBlockKind.SendPort;
      case "orch": return BizTalkBuildingBlockKind.Orchestration;
      case "pipe": return BizTalkBuildingBlockKind.Pipeline;
      case "map": return BizTalkBuildingBlockKind.Map;
      default: return null;
    }
  }

  /// <summary>
  /// Parses an environment-scoped BizTalk generation key.
  /// </summary>
  public static bool TryParse(string generationKey, out BizTalkGenerationKeyParts parts)
  {
    parts = null;
    if (string.IsNullOrEmpty(generationKey) || !generationKey.StartsWith(AnyEnvironmentPrefix, StringComparison.Ordinal))
    {
      return false;
    }

    // The split limit of 3 leaves further colons inside the name. For example,
    // "prod:block:map:OrderMap" gives "prod", "block" and "map:OrderMap".
    var remainder = generationKey.Substring(AnyEnvironmentPrefix.Length).Split(':', 3);
    // An empty environment or an empty name fails here. An empty kind segment falls through to the
    // default case.
    if (remainder.Length < 3 || remainder[0].Length == 0 || remainder[2].Length == 0)
    {
      return false;
    }

    var environmentKey = remainder[0];
    var name = remainder[2];
    switch (remainder[1])
    {
      case "integration":
        parts = new BizTalkGenerationKeyParts(environmentKey, "BizTalk Integration", name, null);
        return true;
      case "entry":
        parts = new BizTalkGenerationKeyParts(environmentKey, "BizTalk Entry Point", name, null);
        return true;
      case "app":
        parts = new BizTalkGenerationKeyParts(environmentKey, "BizTalk Application Overview", name, null);
        return true;
      case "block":
        // For blocks the name still holds "code:artifact". The separator must be past index 0 so
        // that the code is not empty.
        var separator = name.IndexOf(':');
        var kind = separator > 0 ? KindOfTypeCode(name.Substring(0, separator)) : null;
        // Parsing fails on an unknown code or on an empty artifact, such as "map:".
        if (!kind.HasValue || separator == name.Length - 1)
        {
          return false;
        }

        parts = new BizTalkGenerationKeyParts(environmentKey, "BizTalk Building Block", name.Substring(separator + 1), kind);
        return true;
      default:
        return false;
    }
  }
}

/// <summary>
/// Parts of an environment-scoped BizTalk generation key.
/// </summary>
public sealed class BizTalkGenerationKeyParts
{
  public BizTalkGenerationKeyParts(string environmentKey, string documentKind, string name, BizTalkBuildingBlockKind? blockKind)
  {
    EnvironmentKey = environmentKey;
    DocumentKind = documentKind;
    Name = name;
    BlockKind = blockKind;
  }

  public string EnvironmentKey { get; }
  public string DocumentKind { get; }
  public string Name { get; }
  public BizTalkBuildingBlockKind? BlockKind { get; }
}
