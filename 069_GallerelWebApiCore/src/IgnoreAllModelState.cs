using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

/// <summary>
/// Model state.
/// </summary>
public class IgnoreAllModelState : IActionFilter
{
    /// <summary>
    /// Called when action is executing.
    /// </summary>
    public void OnActionExecuting(ActionExecutingContext context)
    {
        // Clearing runs before the action, so ModelState.IsValid is always true inside it and any
        // automatic invalid-model response is skipped; bound values stay as bound.
        context.ModelState.Clear();
    }

    /// <summary>
    /// Called when action is executed.
    /// </summary>
    public void OnActionExecuted(ActionExecutedContext context)
    {
    }
}
