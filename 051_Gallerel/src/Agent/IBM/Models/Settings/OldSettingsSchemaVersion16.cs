/*
 * Declares a warning and error limit pair, and an exclude filter whose Enabled flag defaults to
 * true.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;

namespace Gallerel.Agent.IBM.Models.Settings;

public class Limit
{
    public int WarningLimit { get; set; }

    public int ErrorLimit { get; set; }
}

public class ExcludeFilter
{
    public string Filter { get; set; }
    public bool Enabled { get; set; } = true;
}
