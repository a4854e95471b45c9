using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
/// A batch hard delete answered per requested id: the ids that went, and the refusals with their
/// reasons. Nothing went when the delete did not complete.
/// </summary>
public sealed class HardDeleteBatchOutcome
{
    public bool Completed { get; set; }
    public List<int> DeletedIds { get; set; } = [];
    public List<HardDeleteRefusal> Refusals { get; set; } = [];

    public static HardDeleteBatchOutcome From(IEnumerable<int> requestedIds, HardDeleteOutcome outcome)
    {
        var refusals = outcome?.Refusals ?? [];
        var completed = outcome?.Completed == true;
        return new HardDeleteBatchOutcome
        {
            Completed = completed,
            Refusals = refusals,
            DeletedIds = completed ? requestedIds.Distinct().Where(id => refusals.All(refusal => refusal.Id != id)).ToList() : []
        };
    }
}
