using System;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
///     Helper to seed C4 metadata from existing catalog entities (System, Service, Integration).
///     Only seeds from existing entities — does not create new component types.
/// </summary>
public static class C4NodeSeedingHelper
{
    /// <summary>
    ///     Maps a C4Type (on SystemConfig) to the corresponding C4ElementKind for node seeding.
    /// </summary>
    /// <param name="c4Type">The C4 type from SystemConfig.</param>
    /// <returns>The corresponding C4ElementKind, or null if no mapping exists.</returns>
    public static C4ElementKind? MapC4TypeToElementKind(C4Type c4Type)
    {
        // Any C4Type without an arm here, including Unspecified, maps to null so the caller leaves
        // the node untouched.
        return c4Type switch
        {
            C4Type.Person => C4ElementKind.Person,
            C4Type.ExternalPerson => C4ElementKind.ExternalPerson,
            C4Type.System => C4ElementKind.System,
            C4Type.ExternalSystem => C4ElementKind.ExternalSystem,
            C4Type.Database => C4ElementKind.Database,
            C4Type.Queue => C4ElementKind.Queue,
            C4Type.SaaS => C4ElementKind.SaaS,
            C4Type.Other => C4ElementKind.Other,
            _ => null
        };
    }

    /// <summary>
    ///     Maps a C4ContainerType (on ServiceConfig) to the corresponding C4ElementKind for node seeding.
    /// </summary>
    /// <param name="containerType">The container type from ServiceConfig.</param>
    /// <returns>The corresponding C4ElementKind.</returns>
    public static C4ElementKind MapC4ContainerTypeToElementKind(C4ContainerType containerType)
    {
        // Several container types share a target kind: MicroService and Queue become
        // FileContainer, and TransformService and XmlWebService become WebApp. Unknown values fall
        // to Other, so this never returns Unspecified.
        return containerType switch
        {
            C4ContainerType.WebApp => C4ElementKind.WebApp,
            C4ContainerType.MicroService => C4ElementKind.FileContainer,
            C4ContainerType.SerializedFile => C4ElementKind.FileContainer,
            C4ContainerType.TransformService => C4ElementKind.WebApp,
            C4ContainerType.Queue => C4ElementKind.FileContainer,
            C4ContainerType.XmlWebService => C4ElementKind.WebApp,
            _ => C4ElementKind.Other
        };
    }

    /// <summary>
    ///     Seeds a C4DiagramNodeModel from an existing System entity.
    ///     Only applies if the node does not already have a C4ElementKind set.
    /// </summary>
    /// <param name="node">The node to seed.</param>
    /// <param name="system">The System entity to seed from.</param>
    public static void SeedFromSystem(C4DiagramNodeModel node, Model.Config.System system)
    {
        // An already chosen kind always wins, so seeding never overwrites a value set earlier or
        // by hand.
        if (node.C4ElementKind != C4ElementKind.Unspecified)
        {
            return;
        }

        // The stored value is cast straight to the enum. A number with no C4Type member falls
        // through the switch and yields null.
        var c4Type = (C4Type)system.C4Type;
        if (c4Type == C4Type.Unspecified)
        {
            return;
        }

        // A null result means no mapping exists, and the node keeps Unspecified.
        var mapped = MapC4TypeToElementKind(c4Type);
        if (mapped.HasValue)
        {
            node.C4ElementKind = mapped.Value;
        }
    }

    /// <summary>
    ///     Seeds a C4DiagramNodeModel from an existing Service entity.
    ///     Only applies if the node does not already have a C4ElementKind set.
    /// </summary>
    /// <param name="node">The node to seed.</param>
    /// <param name="service">The Service entity to seed from.</param>
    public static void SeedFromService(C4DiagramNodeModel node, Service service)
    {
        // This only checks that the kind is still Unspecified. Unlike the system path, an unmapped
        // container type is still written, as Other.
        if (node.C4ElementKind == C4ElementKind.Unspecified)
        {
            node.C4ElementKind = MapC4ContainerTypeToElementKind((C4ContainerType)service.C4ContainerType);
        }

        // Seed technology from ServiceConfig.C4Technology if not already set
        if (string.IsNullOrWhiteSpace(node.Technology) && !string.IsNullOrWhiteSpace(service.C4Technology))
        {
            node.Technology = service.C4Technology;
        }
    }

    /// <summary>
    ///     Seeds a C4DiagramNodeModel from an existing Integration entity.
    ///     Only applies if the node does not already have a C4ElementKind set.
    /// </summary>
    /// <param name="node">The node to seed.</param>
    /// <param name="integration">The Integration entity to seed from.</param>
    public static void SeedFromIntegration(C4DiagramNodeModel node, Integration integration)
    {
        // Without an explicit component kind the node stays Unspecified. Nothing here derives one
        // from other integration fields.
        if (node.C4ElementKind == C4ElementKind.Unspecified)
        {
            // If the integration has an explicit C4ComponentKind, prefer that
            if (integration.C4ComponentKind.HasValue)
            {
                // The value is cast straight across, so the stored number must line up with a
                // C4ElementKind member.
                node.C4ElementKind = (C4ElementKind)integration.C4ComponentKind.Value;
            }
        }

        // Seed technology from IntegrationConfig.C4Technology if not already set
        if (string.IsNullOrWhiteSpace(node.Technology) && !string.IsNullOrWhiteSpace(integration.C4Technology))
        {
            node.Technology = integration.C4Technology;
        }
    }

    /// <summary>
    ///     Seeds a C4DiagramNodeModel from an existing Contract entity.
    ///     Only applies if the node does not already have a C4ElementKind set.
    /// </summary>
    /// <param name="node">The node to seed.</param>
    /// <param name="contract">The Contract entity to seed from.</param>
    public static void SeedFromContract(C4DiagramNodeModel node, Contract contract)
    {
        // Only the contract is null-checked. A null node still throws NullReferenceException on
        // the next line.
        if (contract == null)
        {
            throw new ArgumentNullException(nameof(contract));
        }

        if (node.C4ElementKind == C4ElementKind.Unspecified)
        {
            node.C4ElementKind = MapC4ContainerTypeToElementKind((C4ContainerType)contract.C4ContainerType);
        }

        // Seed technology from ContractConfig.C4Technology if not already set
        if (string.IsNullOrWhiteSpace(node.Technology) && !string.IsNullOrWhiteSpace(contract.C4Technology))
        {
            node.Technology = contract.C4Technology;
        }
    }
}
