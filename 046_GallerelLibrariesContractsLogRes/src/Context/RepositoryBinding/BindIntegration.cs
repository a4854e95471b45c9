/*
 * Adds nothing to BindBaseItem; it serializes as an object holding only Name.
 */
using Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding.Base;

namespace Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding;

public class BindIntegration : BindBaseItem
{

}
