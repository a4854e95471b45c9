namespace Gallerel.Agent.PickupService.Infrastructure.Exceptions;

using System;

/// <summary>
/// This Exception is throw when app tries to find a container it doesn't exist. Function: BlobContainerHelper.CheckContainerAccess
/// </summary>
public class ContainerNotFoundException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContainerNotFoundException" /> class.
    /// </summary>
    /// <param name="name">The name.</param>
    public ContainerNotFoundException(string name) : base("Container '" + name + "' not found.")
    {

    }
}
