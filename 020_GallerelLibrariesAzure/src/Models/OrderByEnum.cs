/*
 * Sort direction, ascending or descending, with ASC as the default value 0.
 */
namespace Gallerel.Libraries.Azure.Models;

public enum OrderByEnum
{
    ASC,
    DESC
}
