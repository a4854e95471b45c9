using System.Threading.Tasks;

namespace Gallerel.Agent.Core.Abstractions
{
    /// <summary>
    /// Writes settings to the given path asynchronously.
    /// </summary>
    public interface ISaveSettingsService<T>
    {
        /// <summary>
        /// Saving user settings.
        /// </summary>
        Task SaveAsync(T settingsModel, string path);
    }
}
