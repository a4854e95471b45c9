using Gallerel.Libraries.Model.Api.v5;

namespace Gallerel.Libraries.Authorization.Policies
{
    using Settings = Gallerel.Libraries.Model.Api.v5.Settings;
    /// <summary>
    /// Per-request holder for the settings resolved by the authorization handler.
    /// </summary>
    public class ScopedSettings
    {
        private Settings? _settings;

        public Settings? Settings
        {
            get => _settings;
            set => _settings = value;
        }
    }
}
