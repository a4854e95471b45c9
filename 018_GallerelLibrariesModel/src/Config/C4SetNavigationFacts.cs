using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// A single node-to-entity binding fact for a set — which diagram uses which entity.
/// </summary>
[Serializable]
public class C4NodeBindingFact
{
   /// <summary>CLR ID of the diagram that contains this node binding.</summary>
   public int C4DiagramId { get; set; }

   /// <summary>Entity type the node is bound to.</summary>
   public C4NodeEntityType RepositoryEntityType { get; set; }

   /// <summary>Entity CLR ID the node is bound to.</summary>
   public int RepositoryEntityId { get; set; }
}

/// <summary>
/// A single entity-owner fact — which System owns a given Service or Contract.
/// </summary>
[Serializable]
public class C4EntityOwnerFact
{
   /// <summary>
   /// Entity type: Service or Contract (System is the owner, never an owned entity).
   /// </summary>
   public C4NodeEntityType EntityType { get; set; }

   /// <summary>CLR ID of the Service or Contract.</summary>
   public int EntityId { get; set; }

   /// <summary>
   /// CLR ID of the System that is the effective owner of this entity.
   /// For services, this is the service's own SystemId.
   /// For contracts, this is the owning system of the transport contract's parent service.
   /// </summary>
   public int SystemId { get; set; }
}

/// <summary>
/// Precomputed entity-to-diagram and entity-to-system fact sets for a list of C4 model sets.
/// </summary>
[Serializable]
public class C4SetNavigationFacts
{
   /// <summary>
   /// Node bindings: which entity each (diagram, node) points to.
   /// Used for the "diagrams in other sets that contain this entity" relationship.
   /// </summary>
   public List<C4NodeBindingFact> NodeBindings { get; set; } = [];

   /// <summary>
   /// Entity owner bindings: which system owns each service or contract.
   /// Used for system-impact and contract-impact reverse link traversal.
   /// </summary>
   public List<C4EntityOwnerFact> Owners { get; set; } = [];
}
