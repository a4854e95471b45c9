namespace Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser;

/// <summary>
/// How to read the file
/// </summary>
public enum FileFormat
{
    /// <summary>
    /// Member order fixes the underlying numbers, so ZIP is 0 and RAW is 2; append new formats at
    /// the end.
    /// </summary>
    ZIP,
    GZIP,
    RAW
}
