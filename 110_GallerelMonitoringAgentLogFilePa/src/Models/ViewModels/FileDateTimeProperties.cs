/*
 * Base for models that carry a file's creation and modified times. Each time is exposed as
 * fixed-format text and as a copy prefixed with "UTC: ". The Z in the format is a literal letter;
 * the DateTime values print as stored, with no conversion.
 */
using System;

namespace Gallerel.MonitoringAgent.LogFileParser.Models.ViewModels
{
    public abstract class FileDateTimeProperties
    {
        public string CreationTime { get { return CreationDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffZ"); } }
        public string CreationTimeUTC { get { return $"UTC: {CreationTime}"; } }
        public DateTime CreationDateTime { get; set; }
        public string ModifiedTime { get { return ModifiedDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffZ"); } }
        public string ModifiedTimeUTC { get { return $"UTC: {ModifiedTime}"; } }
        public DateTime ModifiedDateTime { get; set; }
    }
}
