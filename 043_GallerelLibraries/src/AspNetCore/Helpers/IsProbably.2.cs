/*
 * Names the formats content is judged likely to be: XML, JSON or other.
 */
namespace Gallerel.Libraries.AspNetCore.Helpers
{
    public enum IsProbably
    {
        Other,
        XML,
        JSON
    }
}
