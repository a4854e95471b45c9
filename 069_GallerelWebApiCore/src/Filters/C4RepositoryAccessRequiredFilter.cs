/*
 * Stops an action before it runs when its endpoint names a repository-access use and the injected
 * access service reports permissions missing for that use; otherwise control passes on to the next
 * filter or the action.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebAPICore.Filters;

public sealed class C4RepositoryAccessRequiredFilter : IAsyncActionFilter {
  private readonly IC4RepositoryAccess _access;

  public C4RepositoryAccessRequiredFilter(IC4RepositoryAccess access) {
    _access = access;
  }

  public async System.Threading.Tasks.Task OnActionExecutionAsync(
    ActionExecutingContext context, ActionExecutionDelegate next) {
    // No value means the endpoint carries no such metadata, so no check is made.
    var use = C4RepositoryAccessMetadataAttribute.ResolveUse(context.ActionDescriptor);

    if (use.HasValue) {
      var missing = _access.GetMissing(use.Value);

      if (missing.Count > 0) {
        context.Result = C4RepositoryAccess.Forbidden(missing);

        return;
      }
    }
    await next();
  }
}
