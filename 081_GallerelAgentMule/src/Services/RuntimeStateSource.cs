namespace Gallerel.Agent.Mule.Services;

/// <summary>
/// Identifies the backend path that produced a runtime state.
/// </summary>
public static class RuntimeStateSource
{
  /// <summary>
  /// The string value is what callers record as the state's source.
  /// </summary>
  public const string CloudHub = "CloudHub";
  public const string Hybrid = "Hybrid";
}
