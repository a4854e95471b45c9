/*
 * Presets the UML kind and the technology of a newly added C4 diagram node from the type data
 * already saved on a System, Service or Contract. A System maps through its C4Type, and that
 * mapping may yield no kind. Services and Contracts map through their C4ContainerType, which
 * always yields a kind because unlisted values fall back to a plain Container. Each seed method
 * writes only into fields that still hold the enum default or a blank string. Calling one after
 * the author has edited the node, or calling it twice, therefore changes nothing.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

// Seeds the C4 UML kind and optional technology on a freshly added
// C4DiagramNodeModel from the C4Type / C4ContainerType column values already
// saved on the underlying System/Service/Contract.
// Lossy but non-blocking: the author refines the kind in the editor afterwards.
public static class C4NodeSeedingHelper
{
    // Each System.C4Type has its own UML kind; any other value has no sensible kind.
    public static C4ElementKind? MapC4TypeToElementKind(C4Type c4Type) => c4Type switch
    {
        C4Type.System => C4ElementKind.SoftwareSystem,
        C4Type.External => C4ElementKind.ExternalSoftwareSystem,
        C4Type.Person => C4ElementKind.Person,
        C4Type.ExternalPerson => C4ElementKind.PersonExternal,
        C4Type.Landscape => C4ElementKind.SystemLandscape,
        C4Type.TechnicalSystem => C4ElementKind.TechnicalSystem,
        C4Type.ExternalTechnicalSystem => C4ElementKind.ExternalTechnicalSystem,
        C4Type.InternalTechnicalSystem => C4ElementKind.InternalTechnicalSystem,
        _ => null
    };

    /// <summary>
    /// Database, FileStorage and Cache become ContainerDb; MessageQueue, EventStream and ServiceBus
    /// become ContainerQueue; any other value, including ones added to the enum later, becomes
    /// Container, so this mapping never returns null.
    /// </summary>
    public static C4ElementKind MapC4ContainerTypeToElementKind(C4ContainerType containerType) => containerType switch
    {
        C4ContainerType.Database => C4ElementKind.ContainerDb,
        C4ContainerType.MessageQueue => C4ElementKind.ContainerQueue,
        C4ContainerType.EventStream => C4ElementKind.ContainerQueue,
        C4ContainerType.FileStorage => C4ElementKind.ContainerDb,
        C4ContainerType.ServiceBus => C4ElementKind.ContainerQueue,
        C4ContainerType.Cache => C4ElementKind.ContainerDb,
        _ => C4ElementKind.Container
    };

    /// <summary>
    /// The node's kind counts as unset only while it holds the enum's default value; Technology is
    /// never touched here.
    /// </summary>
    public static void SeedFromSystem(C4DiagramNodeModel node, Model.Config.System system)
    {
        if (node.C4ElementKind != default)
        {
            return; // author already chose a kind
        }

        if (system.C4Type == default)
        {
            return; // nothing saved: the caller-facing default stands
        }

        // C4Type values outside the eight mapped ones give null, and the node then keeps its
        // default kind.
        if (MapC4TypeToElementKind((C4Type)system.C4Type) is { } kind)
        {
            node.C4ElementKind = kind;
        }
    }

    /// <summary>
    /// Unlike SeedFromSystem, a Service always gives an unset node a kind, because the container
    /// mapping has a fallback.
    /// </summary>
    public static void SeedFromService(C4DiagramNodeModel node, Service service)
    {
        if (node.C4ElementKind == default)
        {
            node.C4ElementKind = MapC4ContainerTypeToElementKind((C4ContainerType)service.C4ContainerType);
        }

        // Technology is copied only into a blank node field and only from a non-blank service
        // value, so an author's text is never overwritten and whitespace is never copied in.
        if (string.IsNullOrWhiteSpace(node.Technology) && !string.IsNullOrWhiteSpace(service.C4Technology))
        {
            node.Technology = service.C4Technology;
        }
    }

    public static void SeedFromContract(C4DiagramNodeModel node, Contract contract)
    {
        // The null check runs before any write, so a missing contract leaves the node unchanged.
        ArgumentNullException.ThrowIfNull(contract);

        if (node.C4ElementKind == default)
        {
            node.C4ElementKind = MapC4ContainerTypeToElementKind((C4ContainerType)contract.C4ContainerType);
        }

        if (string.IsNullOrWhiteSpace(node.Technology) && !string.IsNullOrWhiteSpace(contract.C4Technology))
        {
            node.Technology = contract.C4Technology;
        }
    }
}
