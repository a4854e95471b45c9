namespace Gallerel.Libraries.Contracts.LogRestApi.Context.RepositoryBinding.Base;

/// <summary>
/// A base RepositoryBinding Service contract containing a Name and a Direction
/// </summary>
public abstract class BindBaseService : BindBaseItem
{
    /// <summary>
    /// Gets or sets the direction.
    /// </summary>
    /// <value>The direction.</value>
    public virtual LogEventEndPointDirection? Direction { get; set; }

    /// <summary>
    /// Gets or sets the system.
    /// </summary>
    /// <value>The system.</value>
    public virtual BindSystem System { get; set; }
}
