namespace Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser;

/// <summary>
/// File time options offered by the GUI; the numbers are those of <see cref="IncludeFileByTime"/>.
/// </summary>
public enum TimeOption
{
    Modified_after_Clear_Date_Time = 0,
    Created_after_Clear_Date_Time = 1,
    Modified_after__File_time_span = 2,
    Created_after_File_time_span = 3,
    Created_after_Clear_Date_Time__File_time_span = 4,
    Last_Modified_one_file_only = 5,
    Last_Created_one_file_only = 6,
    Evaluate_all = 7
}
