/*
 * Holds run figures aggregated per workflow: invocation and execution counts, minimum, maximum and
 * average durations, first and last run times and an integer status code. Name may take the form
 * "site/flow", and ShortName and WebSiteName split it on the slash.
 */
using System;

namespace Gallerel.Agent.AzureLogicApps.Models.Database;

public class DbWorkflowStatistic
{
    /// <summary>
    /// Returns the second segment, so "site/flow" gives "flow"; a name that is blank or has no
    /// slash is returned as it is.
    /// </summary>
    public string ShortName
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(this.Name) && this.Name.Contains("/"))
            {
                return this.Name.Split('/')[1];
            }
            else
                return this.Name;
        }

    }

    /// <summary>
    /// Returns the text before the first slash, so "site/flow" gives "site". A blank name, or one
    /// with no slash, gives null instead.
    /// </summary>
    public string WebSiteName
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(this.Name) && this.Name.Contains("/"))
            {
                return this.Name.Split('/')[0];
            }
            else
                return null;
        }

    }

    public string ResourceGroupAzureId { get; set; }
    public string ResourceGroupName { get; set; }
    public string AzureId { get; set; }
    public string Name { get; set; }
    public int StatusCode { get; set; }
    public int MaxInvocationCount { get; set; }
    public int TotalInvocationCount { get; set; }
    public int ExecutionCount { get; set; }
    public double MaxDuration { get; set; }
    public double MinDuration { get; set; }
    public double AvgDuration { get; set; }
    public DateTime FirstRun { get; set; }
    public DateTime LastRun { get; set; }
}
