namespace Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding;

using Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding.Base;

/// <summary>
/// A BPM Domain containing an Index and a Name
/// </summary>
/// <seealso cref="BindBaseItem" />
public class BindDomain : BindBaseItem
{
    /// <summary>
    /// Gets or sets the index.
    /// </summary>
    /// <value>The index.</value>
    public int Index { get; set; }
}
