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

        // What the integration page's overview may show: links to reports and tickets, and its connected-view and
        // create-view buttons. No setting of Gallerel names those links or turns the buttons on, so they stay off.
        public OverviewLinks Links { get; } = new();

        public OverviewPageContent PageContent { get; } = new();

        public OverviewEnableView EnableView { get; } = new();
    }
}
