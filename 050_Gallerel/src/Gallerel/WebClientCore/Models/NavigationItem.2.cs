/*
 * Pairs a display name with a URL; both stay null until assigned.
 */
namespace Gallerel.WebClientCore.Models
{
    public class NavigationItem
    {
        public string Name { get; set; } = null!;

        public string Url { get; set; } = null!;
    }
}
