/*
 * Carries a resubmit request for one workflow run, made of a message id and its trigger key. It
 * also carries the outcome for that id: whether the run was resubmitted and the API response
 * received. Each type has a parameterless constructor, so it can be created empty and filled
 * through property setters, and another constructor that sets every field at once.
 */
using Gallerel.Contracts.Agent.Actions;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

/// <summary>
/// Workflow run to resubmit
/// </summary>
public class ResubmitWorkflowRun
{
    /// <summary>
    /// Message ID.
    /// </summary>
    /// <value>The identifier.</value>
    public string? Id { get; set; }

    /// <summary>
    /// Trigger key
    /// </summary>
    /// <value>The trigger key.</value>
    public string? Trigger { get; set; }

    /// <summary>
    /// ResubmitWorkflowRun
    /// </summary>
    public ResubmitWorkflowRun()
    {
        
    }
    /// <summary>
    /// ResubmitWorkflowRun
    /// </summary>
    /// <param name="id">The message identifier.</param>
    /// <param name="trigger">The trigger key.</param>
    public ResubmitWorkflowRun(string id, string trigger)
    {
        // The values are stored as given; null or empty strings aren't checked.
        Id = id;
        Trigger = trigger;
    }
}

/// <summary>
/// Result of resubmitting a workflow run
/// </summary>
public class ResubmitWorkflowRunResult
{
    /// <summary>
    /// ResubmitWorkflowRunResult
    /// </summary>
    public ResubmitWorkflowRunResult() { }

    /// <summary>
    /// ResubmitWorkflowRunResult
    /// </summary>
    /// <param name="id">The message identifier.</param>
    /// <param name="resubmitted">TRUE if the run was resubmitted.</param>
    /// <param name="apiResponse">The API response.</param>
    public ResubmitWorkflowRunResult(string id, bool resubmitted, ApiResponseDto apiResponse) : this()
    {
        // Chains to the empty constructor first, which does nothing, and then stores the three
        // values as given.
        Id = id;
        Resubmitted = resubmitted;
        ApiResponse = apiResponse;
    }

    /// <summary>
    /// Message ID.
    /// </summary>
    /// <value>The identifier.</value>
    public string? Id { get; set; }

    /// <summary>
    /// TRUE if the run was resubmitted
    /// </summary>
    public bool Resubmitted { get; set; }

    /// <summary>
    /// The API response
    /// </summary>
    public ApiResponseDto? ApiResponse { get; set; }

}
