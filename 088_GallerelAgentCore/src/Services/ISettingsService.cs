namespace Gallerel.Agent.Core.Services
{
    /// <summary>
    /// Holds an agent's settings file: the current value and the writes back to the file.
    /// </summary>
    public interface ISettingsService<T>
    {
        T CurrentValue { get; }

        void WriteTo(T settingsModel);

        void WriteToWithoutNotification(T settingsModel);
    }
}
