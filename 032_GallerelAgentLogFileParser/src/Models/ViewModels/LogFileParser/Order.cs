/*
 * Sort direction, with ASC as 0 and DESC as 1.
 */
namespace Gallerel.Agent.LogFileParser.Models.ViewModels.LogFileParser;

public enum Order
{
    ASC,
    DESC,
    /// <summary>
    /// Ascending aliases ASC, so both names parse to value 0.
    /// </summary>
    Ascending = ASC
}
