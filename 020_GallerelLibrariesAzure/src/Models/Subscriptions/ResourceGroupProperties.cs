namespace Gallerel.Libraries.Azure.Models.Subscriptions;

using Gallerel.Libraries.Azure.Models.Base;

/// <summary>
/// Represents properties associated with an Azure resource group.
/// </summary>
public class ResourceGroupProperties : ProvisioningStateProperties;
