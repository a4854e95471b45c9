/*
 * Empties the model state whenever it holds an error, so the action runs as if validation had
 * passed.
 */
using Microsoft.AspNetCore.Mvc.Filters;

namespace Gallerel.WebAPICore.Filters;

public class DisableDefaultModelStateValidation : ActionFilterAttribute {
    public override void OnActionExecuting(ActionExecutingContext context) {
        if (context.ModelState.IsValid) {
            return;
        }

        context.ModelState.Clear();
    }
}
