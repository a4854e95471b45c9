/*
 * Decides, without touching the database, which write links a discovered message type and end
 * point to a service's contracts. Plan looks through the service contracts it is given and returns
 * one of three plans: write nothing, update the same-named stored contract with the missing ids,
 * or create a new contract. HoldsMessageType and HoldsEndPoint treat a null list or a null entry
 * as not holding the id. The caller carries out the write; Plan only reads its inputs and builds
 * new objects. A created contract keeps the caller's name untrimmed but cut to 256 characters, so
 * a 300-character name is stored as its first 256.
 */
using System.Linq;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
/// How completing a discovered transport contract went.
/// </summary>
public enum TransportContractCompletionAction
{
    /// <summary>
    /// A stored service contract already held the type/end point pair; nothing to do.
    /// </summary>
    AlreadyComplete,

    /// <summary>
    /// The matching service contract was missing the type/end point pair and is updated.
    /// </summary>
    Completed,

    /// <summary>
    /// No service contract held the pair; a new service contract was created.
    /// </summary>
    Created,

    /// <summary>Same as AlreadyComplete.</summary>
    Unchanged = AlreadyComplete
}

/// <summary>
/// The write to perform for a completion.
/// </summary>
/// <param name="Action">What the completion did, or would do.</param>
/// <param name="Contract">
/// <para>The service contract to create (<see cref="TransportContractCompletionAction.Created"/>)
/// or update (<see cref="TransportContractCompletionAction.Completed"/>). <see langword="null"/> when
/// nothing is to be written.</para>
/// <para><i>Update</i> (<see cref="TransportContractCompletionAction.Completed"/>) carries the service
/// contract's existing name, description and web site.</para>
/// <para><i>Create</i> (<see cref="TransportContractCompletionAction.Created"/>) takes the caller's name,
/// cut to 256 characters, and description, and sets no web site.</para>
/// </param>
public sealed record TransportContractCompletionPlan(TransportContractCompletionAction Action, TransportContract? Contract);

/// <summary>
/// Linking a discovered type or end point to the service contract named by a connection.
/// </summary>
/// <remarks>
/// A discovered connection names its service contract only by name. Its type and end point are
/// linked to that service contract, creating it if it does not exist.
/// </remarks>
public static class TransportContractCompletion
{
    /// <summary>
    /// Whether the service contract holds the type.
    /// </summary>
    private static bool HoldsMessageType(TransportContract contract, int messageTypeId)
        => contract.MessageTypes?.Any(messageType =>
            messageType?.MessageTypeId == messageTypeId) ?? false;

    /// <summary>
    /// Same rule as HoldsMessageType, applied to end points: a null EndPoints list or a null entry
    /// never matches, so such a contract counts as lacking the end point.
    /// </summary>
    private static bool HoldsEndPoint(TransportContract contract, int endPointId)
        => contract.EndPoints?.Any(endPoint =>
            endPoint?.EndPointId == endPointId) ?? false;

    /// <summary>
    /// Whether two service contract names are the same, ignoring case and surrounding space.
    /// </summary>
    private static bool SameName(string? stored, string name)
        => string.Equals(stored?.Trim(), name.Trim(), System.StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// <para>Plans the completion from <paramref name="serviceContracts"/>.</para>
    /// <para><i>Name</i> is required.<br />
    /// <i>Exceptions</i>: <see cref="System.ArgumentException" /> if <paramref name="name"/> is null, empty, or whitespace.</para>
    /// </summary>
    public static TransportContractCompletionPlan Plan(
        System.Collections.Generic.IEnumerable<TransportContract>? serviceContracts,
        int serviceId,
        string name,
        string? description,
        int messageTypeId,
        int endPointId
    )
    {
        // Checked first, so an invalid name throws before the contracts are read; a null
        // description is allowed.
        System.ArgumentException.ThrowIfNullOrWhiteSpace(name, nameof(name));

        // A null input counts as no contracts and null entries are dropped, so the checks below
        // never see a null contract; ToList enumerates the source once.
        System.Collections.Generic.List<TransportContract> contracts = (serviceContracts ?? System.Array.Empty<TransportContract>())
            .Where(contract => contract != null)
            .ToList();

        // A stored contract already holds both the type and the end point.
        if (contracts.Any(contract => HoldsMessageType(contract, messageTypeId) && HoldsEndPoint(contract, endPointId)))
        {
            // Both ids must sit in one contract, whatever its name. If contract "Orders" holds
            // type 7 and end point 3, a request for "Billing" with 7 and 3 ends here and nothing
            // is written. Type 7 in one contract and end point 3 in another does not count.
            return new TransportContractCompletionPlan(TransportContractCompletionAction.AlreadyComplete, null);
        }

        // The stored contract with the same name. A name may hold at most 256 characters.
        string storedName = name.Length > 256 ? name[..256] : name;
        TransportContract? existing = contracts.FirstOrDefault(contract => contract.TransportContractId.HasValue && SameName(contract.Name, storedName));

        // Only what is missing is added.
        if (existing != null)
        {
            // Only a contract with an id can be completed. Its lists are copied, so the stored
            // contract object is left unchanged and its existing entries are kept in order.
            System.Collections.Generic.List<MessageType> messageTypes = [.. existing.MessageTypes ?? []];
            if (!HoldsMessageType(existing, messageTypeId))
            {
                // The added entry carries only the id; its other members stay unset.
                messageTypes.Add(new MessageType { MessageTypeId = messageTypeId });
            }

            System.Collections.Generic.List<EndPoint> endPoints = [.. existing.EndPoints ?? []];
            if (!HoldsEndPoint(existing, endPointId))
            {
                endPoints.Add(new EndPoint { EndPointId = endPointId });
            }

            // Completed is returned even when just one id was missing. For example, if the
            // contract holds type 7 with end point 4 and the request is for 7 and 3, the plan
            // keeps the same types and adds end point 3. The contract's name, description and web
            // site are kept, but its service is set to the serviceId passed in.
            return new TransportContractCompletionPlan(TransportContractCompletionAction.Completed, new TransportContract
            {
                TransportContractId = existing.TransportContractId,
                Name = existing.Name,
                Description = existing.Description,
                WebSite = existing.WebSite,
                Service = new Service { ServiceId = serviceId },
                MessageTypes = messageTypes,
                EndPoints = endPoints
            });
        }

        return new TransportContractCompletionPlan(TransportContractCompletionAction.Created, new TransportContract
        {
            Name = storedName,
            Description = description,
            Service = new Service { ServiceId = serviceId },
            MessageTypes = [new MessageType { MessageTypeId = messageTypeId }],
            EndPoints = [new EndPoint { EndPointId = endPointId }]
        });
    }
}
