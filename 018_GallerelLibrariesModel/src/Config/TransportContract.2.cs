using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents a transport contract that links a service, contract, endpoints, and message types.
/// </summary>
[Serializable]
public class TransportContract : StandardNoneIsDeletedItem
{
	/// <summary>
	/// Get or set TransportContractId.
	/// </summary>
	public int? TransportContractId { get; set; }

	/// <summary>
	/// Get or set Service
	/// </summary>
	public Service Service { get; set; }

	/// <summary>
	/// Get or set Contract
	/// </summary>
	public Contract Contract { get; set; }

	/// <summary>
	/// Get or set EndPoints
	/// </summary>
	public List<EndPoint> EndPoints { get; set; }

	/// <summary>
	/// Get or set MessageTypes
	/// </summary>
	public List<MessageType> MessageTypes { get; set; }
	/// <summary>
	/// Config identity is TransportContractId, which is null on a new instance. The item type below
	/// is always TransportContract.
	/// </summary>
	public override int? GetItemId()
	{
		return TransportContractId;
	}

	public override ConfigItemTypes GetConfigItemType()
	{
		return ConfigItemTypes.TransportContract;
	}
}
