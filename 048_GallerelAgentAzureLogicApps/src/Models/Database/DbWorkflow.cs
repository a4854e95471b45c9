/*
 * Models a stored workflow under its resource group and turns its state into a display status.
 * GetStatusCode judges the workflow itself from InternalStatus and State, while GetRunStatusCode
 * judges its runs from a count supplied by the caller. Both check InternalStatus first, so an
 * ActiveInConfig workflow is Unavailable whatever else holds. Each returns its explanation through
 * an out string, which stays empty for Ok.
 */
using System;
using System.Linq;

using Gallerel.Agent.AzureLogicApps.Models.Database.Base;
using Gallerel.Contracts.Agent.Source;
using Gallerel.Agent.AzureLogicApps.Extensions;

namespace Gallerel.Agent.AzureLogicApps.Models.Database;

public class DbWorkflow : DbAzureItem<string>
{
    public DbWorkflow()
    {
    }

    public Guid WorkflowId { get; set; }

    public string Name { get; set; }
    public DateTime? AzureCreatedTime { get; set; }
    public DateTime? AzureChangedTime { get; set; }
    public string State { get; set; }
    public string Version { get; set; }
    public string AccessEndpoint { get; set; }
    public string ProvisioningState { get; set; }
    public string Location { get; set; }
    public string Kind { get; set; }

    public DateTime? ClearTime { get; set; }
    public int? RunHistoryRetentionDays { get; set; }

    public DbResourceGroup ResourceGroup { get; set; }

    internal string GetName() => !string.IsNullOrWhiteSpace(this.AzureName) ? this.AzureName : this.Name;

    /// <summary>
    /// Returns the segment after the first slash, so "site/flow" gives "flow" and "a/b/c" gives
    /// only "b". A name with no slash, or a blank or null name, comes back unchanged.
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
    /// The checks run in order. ActiveInConfig gives Unavailable with guidance text. A State
    /// matching "Enabled" gives Ok with empty text. Anything else gives Error: Disabled and
    /// Suspended report the raw state, NotSpecified reports a readable phrase, and any other value
    /// is quoted. For example, State "Stopped" yields Error with the text State is "Stopped".
    /// </summary>
    internal ResourceStatusCodeDto GetStatusCode(out string logText)
    {
        logText = string.Empty;

        ResourceStatusCodeDto statusCode;

        if (this.InternalStatus == InternalStatus.ActiveInConfig)
        {
            statusCode = ResourceStatusCodeDto.UNAVAILABLE;
            logText = $"The Logic App does not exist anymore or is no longer accessible; click 'Actions -> Inactivate' to have the Resource removed from the Monitoring if it no longer in use";
        }
        else if (this.State.Compare("Enabled", true))
            statusCode = ResourceStatusCodeDto.OK;
        else
        {
            statusCode = ResourceStatusCodeDto.ERROR;

            if (this.State.Compare("Disabled", true) || this.State.Compare("Suspended", true))
                logText = this.State;
            else if (this.State.Compare("NotSpecified", true))
                logText = "State is \"Not Specified\"";
            else
                logText = $"State is \"{this.State}\"";
        }

        return statusCode;
    }

    /// <summary>
    /// Apart from the ActiveInConfig case, the result starts as Ok and turns to Error only when a
    /// count record is passed with Count above zero. A null record or a Count of 0 stays Ok, and
    /// Count 3 gives Error with "Failed runs exist".
    /// </summary>
    internal ResourceStatusCodeDto GetRunStatusCode(DbWorkflowCount dbWorkflowCount, out string logText)
    {
        logText = string.Empty;

        ResourceStatusCodeDto StatusCode;

        if (this.InternalStatus == InternalStatus.ActiveInConfig)
        {
            StatusCode = ResourceStatusCodeDto.UNAVAILABLE;
            logText = $"The Logic App does not exist anymore or is no longer accessible; click 'Actions -> Inactivate' to have the Resource removed from the Monitoring if it is no longer in use";
        }
        else
        {
            StatusCode = ResourceStatusCodeDto.OK;

            if (dbWorkflowCount != null)
            {
                if (dbWorkflowCount.Count > 0)
                {
                    StatusCode = ResourceStatusCodeDto.ERROR;
                    logText = $"Failed runs exist";
                }
            }
        }

        return StatusCode;
    }

    /// <summary>
    /// Defaults to an empty string rather than null.
    /// </summary>
    public string WebSiteName { get; set; } = string.Empty;
}
