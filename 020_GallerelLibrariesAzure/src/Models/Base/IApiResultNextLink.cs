/*
 * A paged result whose NextLink can be fetched directly with a GET request.
 */
namespace Gallerel.Libraries.Azure.Models.Base;

public interface IApiResultNextLink
{
    string NextLink { get; set; }
}
