namespace Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding;

using Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding.Base;

/// <summary>
/// BindSystem
/// </summary>
/// <seealso cref="BindBaseItem" />
/// <inheritdoc />
public class BindSystem : BindBaseItem
{
}
