/*
 * Name and display name for the is-deleted markup; both optional.
 */
namespace Gallerel.WebClientCore.Models.Parts;

public class IsDeletedPart
{
    public string? Name { get; set; }
    public string? DisplayName { get; set; }
}
