using System.Globalization;
using System.Text.RegularExpressions;

using Gallerel.Agent.FileFolder.DataPipelines.Ftp.Models;

namespace Gallerel.Agent.FileFolder.Helpers;

/// <summary>
/// Reads the lines of an FTP LIST answer in the Unix form ("-rw-r--r-- 1 ftp ftp 12 Mar 01 12:34
/// a.txt") or the MS-DOS form of IIS ("03-01-24  12:34PM  12 a.txt"). Times are taken as UTC;
/// lines in neither form are skipped.
/// </summary>
public static partial class FtpListParser
{
    [GeneratedRegex(@"^(?<type>[-dlbcps])\S{9}\S*\s+\d+\s+\S+\s+\S+\s+(?<size>\d+)\s+(?<month>[A-Za-z]{3})\s+(?<day>\d{1,2})\s+(?<timeOrYear>\d{1,2}:\d{2}|\d{4})\s(?<name>.+)$")]
    private static partial Regex UnixLine();

    [GeneratedRegex(@"^(?<date>\d{2}-\d{2}-\d{2,4})\s+(?<time>\d{1,2}:\d{2}[AP]M)\s+(?:(?<dir><DIR>)|(?<size>\d+))\s+(?<name>.+)$")]
    private static partial Regex DosLine();

    public static List<FtpFileItem> Parse(string listing, string path)
    {
        var folder = path.TrimEnd('/') + "/";
        var items = new List<FtpFileItem>();
        foreach (var line in listing.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            string name;
            DateTime modified;
            bool isDirectory;
            long size;
            if (UnixLine().Match(line) is { Success: true } unix)
            {
                // A link is listed as "name -> target"; its own name is kept.
                name = unix.Groups["name"].Value.Split(" -> ")[0];
                isDirectory = unix.Groups["type"].Value == "d";
                size = long.Parse(unix.Groups["size"].Value, CultureInfo.InvariantCulture);
                var timeOrYear = unix.Groups["timeOrYear"].Value;
                var month = DateTime.ParseExact(unix.Groups["month"].Value, "MMM", CultureInfo.InvariantCulture).Month;
                var day = int.Parse(unix.Groups["day"].Value, CultureInfo.InvariantCulture);
                if (timeOrYear.Contains(':'))
                {
                    // Without a year the date lies within the last six months, so a date ahead of
                    // today belongs to last year.
                    var time = TimeSpan.Parse(timeOrYear, CultureInfo.InvariantCulture);
                    var now = DateTime.UtcNow;
                    modified = new DateTime(now.Year, month, day, 0, 0, 0, DateTimeKind.Utc) + time;
                    if (modified > now.AddDays(1))
                    {
                        modified = modified.AddYears(-1);
                    }
                }
                else
                {
                    modified = new DateTime(int.Parse(timeOrYear, CultureInfo.InvariantCulture), month, day, 0, 0, 0, DateTimeKind.Utc);
                }
            }
            else if (DosLine().Match(line) is { Success: true } dos)
            {
                name = dos.Groups["name"].Value;
                isDirectory = dos.Groups["dir"].Success;
                size = isDirectory ? 0 : long.Parse(dos.Groups["size"].Value, CultureInfo.InvariantCulture);
                modified = DateTime.SpecifyKind(DateTime.ParseExact(
                    dos.Groups["date"].Value + " " + dos.Groups["time"].Value,
                    ["MM-dd-yy h:mmtt", "MM-dd-yyyy h:mmtt"],
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None), DateTimeKind.Utc);
            }
            else
            {
                continue;
            }

            items.Add(new FtpFileItem
            {
                Name = name,
                FullName = folder + name,
                Size = size,
                Modified = modified,
                Type = isDirectory ? FtpFileItemType.Directory : FtpFileItemType.File
            });
        }

        return items;
    }
}
