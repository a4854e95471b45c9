/*
 * HTTP methods as flags: GET and HEAD share the value 1, while POST, PUT and DELETE share the
 * value 2.
 */
namespace Gallerel.Libraries.Api.Requests;

[Flags]
public enum ApiRequestMethod : int
{
    GET = 0b_0000_0101,
    HEAD = 0b_0000_1001,
    POST = 0b_0001_0010,
    PUT = 0b_0010_0010,
    DELETE = 0b_0100_0010
}
