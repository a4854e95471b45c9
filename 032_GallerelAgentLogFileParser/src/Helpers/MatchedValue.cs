/*
 * Holds two strings: a group number stored as text, and a value.
 */
namespace Gallerel.Agent.LogFileParser.Helpers;


public class MatchedValue
{
    public string GroupNumber { get; set; }
    public string Value { get; set; }
}
