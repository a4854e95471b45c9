namespace Gallerel.Libraries.Model.Config;

using Comparers;
using Interfaces;
using Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Service configuration with direction (inbound/outbound), system, resources, and transport contract relationships.
/// </summary>
[Serializable]
public class Service : RepositoryItem
{
    public Service()
    {
        // New services start active.
        IsActive = true;
    }

    /// <summary>
    /// Gets or sets the service id.
    /// </summary>
    public int? ServiceId { get; set; }

    /// <summary>
    /// Gets or sets the direction.
    /// </summary>
    public Direction Direction { get; set; }

	/// <summary>
	/// Write-only bridge for a numeric direction. The int is turned into text and parsed, so a
	/// number with no named Direction member still converts instead of throwing.
	/// </summary>
	public int DirectionValue
    {
	    set
	    {
		this.Direction = (Direction)Enum.Parse(typeof(Direction), value.ToString());
	    }
    }

    /// <summary>
    /// Gets or sets the integrations.
    /// </summary>
    public ICollection<Integration> Integrations { get; set; }

	/// <summary>
	/// Gets or sets the resources.
	/// </summary>
	public List<Resource> Resources { get; set; }

	/// <summary>
	/// Gets or sets the system.
	/// </summary>
	public System System { get; set; }

	/// <summary>
	/// A null collection means that side has no relations to check in TestServiceRelations.
	/// </summary>
	public ICollection<Service> ServiceRelationsInbound { get; set; }
	public ICollection<Service> ServiceRelationsOutbound { get; set; }

    /// <summary>
    /// Send and TwoWaySend give true, Receive and TwoWayReceive give false. Any other direction
    /// gives null, which makes TestServiceRelations skip every check.
    /// </summary>
    public bool? IsInboundWithinSystem
    {
	get
	{
	    if (this.Direction is Direction.Receive or Direction.TwoWayReceive)
		return false;

	    if (this.Direction is Direction.Send or Direction.TwoWaySend)
		return true;

	    return null;
	}
    }

    /// <summary>
    /// Exact inverse of IsInboundWithinSystem, and null in the same cases.
    /// </summary>
    public bool? IsOutboundWithinSystem
    {
	get
	{
	    if (this.Direction is Direction.Receive or Direction.TwoWayReceive)
		return true;

	    if (this.Direction is Direction.Send or Direction.TwoWaySend)
		return false;

	    return null;
	}
    }

    /// <summary>
    /// Gets or sets the transport contracts.
    /// </summary>
    public List<TransportContract> TransportContracts { get; set; }

	/// <summary>
	/// Gets or sets the contracts.
	/// </summary>
	public List<Contract> Contracts { get; set; }

	/// <summary>
	/// Gets or sets the C4 container type.
	/// </summary>
	public int C4ContainerType { get; set; }

	/// <summary>
	/// Gets or sets the technology label rendered on the C4 box.
	/// </summary>
	public string C4Technology { get; set; }


	/// <summary>
	/// Gets or sets the id of the associated component type.
	/// </summary>
	public int? ComponentTypeId { get; set; }

	/// <summary>
	/// Gets or sets the display name of the associated component type.
	/// </summary>
	public string ComponentTypeName { get; set; }

	/// <summary>
	/// Gets or sets the icon source type of the associated component type.
	/// </summary>
	public int? ComponentTypeIconSource { get; set; }

	/// <summary>
	/// Gets or sets the icon reference of the associated component type.
	/// </summary>
	public string ComponentTypeIconReference { get; set; }

	/// <summary>
	/// Gets or sets the description of the associated component type.
	/// </summary>
	public string ComponentTypeDescription { get; set; }

	/// <summary>
	/// Gets or sets the category of the associated component type.
	/// </summary>
	public string ComponentTypeCategory { get; set; }

	public override ConfigItemTypes GetConfigItemType()
	{
	    return ConfigItemTypes.Service;
	}

    /// <summary>
    /// Throws on the first relation that breaks the rules and returns normally when all fit. A
    /// send-type service checks outbound links to receivers in other systems and inbound links from
    /// receivers in its own system. A receive-type service checks the reverse.
    /// </summary>
    public void TestServiceRelations()
    {
	var comparer = new System_Id_Comparer();

	// 1) Outbound relations
	if (this.IsOutboundWithinSystem == false && this.ServiceRelationsOutbound != null)
	{
	    foreach (var relation in this.ServiceRelationsOutbound)
	    {
		// Only Send to Receive or TwoWaySend to TwoWayReceive passes here.
		if (!this.CanConnectToOutsideSystem(relation))
		{
		    throw new Exception($"Service relation can not be setup in this way. Should have direction (Send -> Receive || Two Way Send -> Two Way Receive). Source Service {this.Name} has direction {this.Direction} and target Service {relation.Name} has direction {relation.Direction}");
		}
	    }
	}

	// 2) Inbound relations
	if (this.IsInboundWithinSystem == false && this.ServiceRelationsInbound != null)
	{
	    foreach (var relation in this.ServiceRelationsInbound)
	    {
		// The relation is the sender here, so the check is made from its side.
		if (!relation.CanConnectToOutsideSystem(this))
		{
		    throw new Exception($"Service relation can not be setup in this way. Should have direction (Send -> Receive || Two Way Send -> Two Way Receive). Source Service {relation.Name} has direction {relation.Direction} and target Service {this.Name} has direction {this.Direction}");
		}
	    }
	}

	// 3) Outbound relations within System 
	if (this.IsOutboundWithinSystem == true && this.ServiceRelationsOutbound != null)
	{
	    foreach (var relation in this.ServiceRelationsOutbound)
	    {
		if (!this.CanConnectToWithinSystem(relation))
		{
		    // When systems differ the direction never matters, so that message is given. Otherwise
		    // the systems match and the directions are at fault.
		    if (!comparer.Equals(this.System, relation.System))
		    {
			throw new Exception($"Service relation can not be setup in this way. Services should have the same System and directions (Receive or Two Way Receive -> Send or Two Way Send). Source Service {this.Name} has System {GetSystemNameSafe(this.System)} and direction {this.Direction} and target Service {relation.Name} has System {GetSystemNameSafe(relation.System)} and direction {relation.Direction}");
		    }
		    throw new Exception($"Service relation can not be setup in this way. Should have direction (Receive or Two Way Receive -> Send or Two Way Send). Source Service {this.Name} has direction {this.Direction} and target Service {relation.Name} has direction {relation.Direction}");
		}
	    }
	}

	// 4) Inbound relations WitnIn System 
	if (this.IsInboundWithinSystem == true && this.ServiceRelationsInbound != null)
	{
	    foreach (var relation in this.ServiceRelationsInbound)
	    {
		if (!relation.CanConnectToWithinSystem(this))
		{
		    if (!comparer.Equals(relation.System, this.System))
		    {
			throw new Exception($"Service relation can not be setup in this way. Services should have the same System and directions (Receive or Two Way Receive -> Send or Two Way Send). Source Service {relation.Name} has System {GetSystemNameSafe(relation.System)} and direction {relation.Direction} and target Service {this.Name} has System {GetSystemNameSafe(this.System)} and direction {this.Direction}");
		    }
		    throw new Exception($"Service relation can not be setup in this way. Should have direction (Receive or Two Way Receive -> Send or Two Way Send). Source Service {relation.Name} has direction {relation.Direction} and target Service {this.Name} has direction {this.Direction}");
		}
	    }
	}
	
    }

    /// <summary>
    /// Lets the error message be built even when a service has no System.
    /// </summary>
    private static string GetSystemNameSafe(System system)
    {
	return system == null ? "[NULL]" : system.Name;
    }

    /// <summary>
    /// Determines whether this service can connect to the target service (either inside or outside of system).
    /// </summary>
    /// <param name="target">Target service.</param>
    /// <returns><c>true</c> if connection is allowed; otherwise <c>false</c>.</returns>
    public bool CanConnectTo(Service target)
    {
	// The cross-system rule is tried first; either rule is enough to allow the link.
	if (this.CanConnectToOutsideSystem(target))
	    return true;

	if (this.CanConnectToWithinSystem(target))
	    return true;

	return false;
    }

    /// <summary>
    /// Pairs must match exactly: Send to TwoWayReceive and TwoWaySend to Receive are rejected.
    /// Systems are not compared here.
    /// </summary>
    internal bool CanConnectToOutsideSystem(Service target)
    {
	if (this.Direction == Direction.Send && target.Direction == Direction.Receive)
	    return true;

	if (this.Direction == Direction.TwoWaySend && target.Direction == Direction.TwoWayReceive)
	    return true;

	return false;
    }

    /// <summary>
    /// Both services must share a System by id. The source must be Receive or TwoWayReceive and the
    /// target Send or TwoWaySend, in any mix of the two.
    /// </summary>
    internal bool CanConnectToWithinSystem(Service target)
    {
	var comparer = new System_Id_Comparer();
	if (comparer.Equals(this.System, target.System))
	{
	    if (this.Direction == Direction.Receive)
	    {
		if (target.Direction == Direction.Send || target.Direction == Direction.TwoWaySend)
		{
		    return true;
		}
	    }

	    if (this.Direction == Direction.TwoWayReceive)
	    {
		if (target.Direction == Direction.Send || target.Direction == Direction.TwoWaySend)
		{
		    return true;
		}
	    }
	}

	return false;
    }
}
