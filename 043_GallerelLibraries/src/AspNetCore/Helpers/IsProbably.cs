/*
 * Names the guesses for a string's format: XML, JSON, or other.
 */
using System.Text.Json;

namespace Gallerel.Libraries.AspNetCore.Helpers;

public enum IsProbably
{
    Other,
    XML,
    JSON,
    Xml = XML,
    Json = JSON,
    TextBased = Other
}
