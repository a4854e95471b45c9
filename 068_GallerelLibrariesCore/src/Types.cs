/*
 * Immutable records holding the endpoint, carrying-contract and endpoint-to-message-type rows that
 * feed C4 architecture diagrams.
 */
namespace Gallerel.Libraries.Core
{
  /// <summary>
  /// C4 model: a Container (EndPoint) on a Context (System) diagram.
  /// </summary>
  public sealed record C4ContractEndPoint(int EndPointId, string Name) { }

  /// <summary>
  /// A transport contract paired with the contract it carries; ServiceId and ContractId may be
  /// null.
  /// </summary>
  public sealed record C4CarryingContract(
    int TransportContractId,
    string TransportContractName,
    int? ServiceId,
    int? ContractId,
    string ContractName) { }

  /// <summary>
  /// One EndPoint+MessageType usage row.
  /// </summary>
  public sealed record C4ContractFlow(int EndPointId, int MessageTypeId) { }
}
