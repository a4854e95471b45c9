using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Provides read access to <see cref="ResourceDynamicValue"/> rows persisted in the SQL repository.
/// </summary>
public class ResourceDynamicValueManager
{
    /// <summary>
    /// Context class for <see cref="ResourceDynamicValue"/>.
    /// </summary>
    private readonly ResourceDynamicValues resourceDynamicValueContext;

    /// <summary>
    /// Initializes a new instance of the <see cref="ResourceDynamicValueManager"/> class.
    /// </summary>
    /// <param name="connectionString">The connection string to the repository database.</param>
    /// <param name="domainUser">The domain user performing the operation.</param>
    public ResourceDynamicValueManager(string connectionString, string domainUser)
    {
        // The context gets the connection string and domain user; this class only reads through
        // it.
        resourceDynamicValueContext = new ResourceDynamicValues(connectionString, domainUser);
    }

    /// <summary>
    /// Gets a <see cref="ResourceDynamicValue"/> by primary key.
    /// </summary>
    /// <param name="resourceDynamicValueId">The <see cref="ResourceDynamicValue.ResourceDynamicValueId"/>.</param>
    /// <returns>The matching <see cref="ResourceDynamicValue"/> or null when not found.</returns>
    public ResourceDynamicValue? GetById(int resourceDynamicValueId)
    {
        // Unlike the other managers, the nullable return type shows that a missing id gives null.
        return resourceDynamicValueContext.SelectById(resourceDynamicValueId);
    }
}
