/*
 * Nested option classes for the integration page's overview: the report and ticket link addresses,
 * which link groups the page shows and which view buttons are enabled.
 */
namespace Gallerel.Libraries.Authorization.Policies
{
    // What the integration page's overview may show (ScopedSettings' Links, PageContent and EnableView).
    public class OverviewLinks
    {
        public string? Reports { get; set; }

        public string? Tickets { get; set; }
    }

    public class OverviewPageContent
    {
        /// <summary>
        /// Get-only and initialised with its parent, so Overview is never null; it changes only
        /// through its own properties.
        /// </summary>
        public OverviewContent Overview { get; } = new();
    }

    public class OverviewContent
    {
        public OverviewShow Show { get; } = new();
    }

    public class OverviewShow
    {
        public bool ReportLinks { get; set; }

        public bool TicketLinks { get; set; }

        public bool PublicRepositoryLinks { get; set; }
    }

    public class OverviewEnableView
    {
        public OverviewButtons Button { get; } = new();
    }

    public class OverviewButtons
    {
        public bool ConnectedOverview { get; set; }

        public bool CreateViews { get; set; }
    }
}
