/*
 * Declares which C4RepositoryUse a controller or action requires: C4RepositoryAccessAttribute
 * carries a use and C4RepositoryAccessExemptAttribute carries none. ResolveUse does the lookup.
 * For controller actions it reflects over the method and then the controller, so an action
 * declaration overrides the controller's. For other descriptors it takes the last matching entry
 * in the endpoint metadata.
 */
using System.Reflection;

using Microsoft.AspNetCore.Mvc.Controllers;

using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.WebAPICore.Filters;

/// <summary>
/// Declares the reason and required permission for a C4 repository action.
/// An action-level metadata declaration overrides the controller default.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
public abstract class C4RepositoryAccessMetadataAttribute : Attribute
{
  /// <summary>
  /// Null identifies an action that uses C4 data but must remain permission agnostic.
  /// </summary>
  public abstract C4RepositoryUse? Use { get; }

  public static C4RepositoryAccessMetadataAttribute? Resolve(
    System.Reflection.MethodInfo action,
    Type controller)
  {
    return action.GetCustomAttribute<C4RepositoryAccessMetadataAttribute>(inherit: true)
      ?? controller.GetCustomAttribute<C4RepositoryAccessMetadataAttribute>(inherit: true);
  }

  /// <summary>
  /// Resolves the governing metadata for an action: by reflection for controller actions,
  /// otherwise from the endpoint metadata.
  /// </summary>
  public static C4RepositoryUse? ResolveUse(Microsoft.AspNetCore.Mvc.Abstractions.ActionDescriptor descriptor)
  {
    if (descriptor is ControllerActionDescriptor controllerDescriptor)
    {
      // A null result means either an exempt declaration or no declaration at all; callers cannot
      // tell these apart from ResolveUse.
      return Resolve(controllerDescriptor.MethodInfo, controllerDescriptor.ControllerTypeInfo.AsType())?.Use;
    }

    return descriptor.EndpointMetadata?
      .OfType<C4RepositoryAccessMetadataAttribute>()
      .LastOrDefault()
      ?.Use;
  }
}

public sealed class C4RepositoryAccessAttribute : C4RepositoryAccessMetadataAttribute
{
  public C4RepositoryAccessAttribute(C4RepositoryUse use)
  {
    RequiredUse = use;
  }

  public C4RepositoryUse RequiredUse { get; }
  /// <summary>
  /// Always non-null here, unlike the exempt form.
  /// </summary>
  public override C4RepositoryUse? Use => this.RequiredUse;
}

public sealed class C4RepositoryAccessExemptAttribute : C4RepositoryAccessMetadataAttribute
{
  public override C4RepositoryUse? Use => null;
}
