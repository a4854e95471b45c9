/*
 * A display name and URL pair, either of which may be null.
 */
namespace Gallerel.WebClientCore.Models;

public class NavigationItem
{
    public string? Name { get; set; }
    public string? Url { get; set; }
}
