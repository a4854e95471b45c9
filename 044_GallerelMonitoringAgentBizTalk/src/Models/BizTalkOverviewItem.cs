/*
 * Describes one artifact row of an overview listing, serialized with Newtonsoft.Json. DateModified
 * is also exposed as readable UTC text and as an ISO 8601 string, and both are null when no date
 * is set.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models;

using System;
using Helpers;
using Newtonsoft.Json;

public class BizTalkOverviewItem
{
    public string ApplicationName { get; set; }

    public DateTime? DateModified { get; set; }

    /// <summary>
    /// JsonIgnore keeps this out of the JSON output, and only code in this assembly can set it.
    /// </summary>
    [JsonIgnore] internal DateTime DateModifiedInternal { get; set; }

    public string DateTimeOffset { get; set; }

    public string Descr { get; set; }

    public string Icon { get; set; }
    public string LastModifiedBy { get; set; }

    public string LastOperation { get; set; }

    public string Name { get; set; }

    public string Type { get; set; }

    public string DateModifiedUTC
    {
        // This calls ToUniversalTime, so a Local or Unspecified value is shifted by the machine's
        // offset before formatting.
        get { return this.DateModified?.ToUniversalTime().ToReadableUtc(); }
    }

    public string DateModifiedIso
    {
        get { return this.DateModified?.ToUniversalTime().ToString("o"); }
    }
}
