namespace Gallerel.Libraries.SettingsProtection
{
  /// <summary>
  /// Tells whoever listens in this process that the settings stored in the Web API under a unique id were replaced.
  /// </summary>
  public static class RemoteSettingsRefresh
  {
    public static event Action<Guid> Triggered;

    public static void Trigger(Guid uniqueId) => Triggered?.Invoke(uniqueId);
  }
}
