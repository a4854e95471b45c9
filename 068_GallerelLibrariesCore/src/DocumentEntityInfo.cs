/*
 * Maps each kind of repository entity to the same small read model through one overload per kind.
 * Every From overload passes its kind and its own id property to Create, which applies the
 * defaults for missing values. RepositoryPath builds the deep link from the kind name and the id.
 * For example, Kind Service with Id 12 gives "/Repository/Service/12".
 */
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// The shared read view of a repository entity, the little the document web view needs on
/// its hover card and inspector: kind, id, name, description, deep link, and the type
/// badge. Mapped from the entity model classes (System, Service, Integration, Contract,
/// MessageType, EndPoint, Domain) through one place, so every reader reads the same fields
/// the same way. Carries no secret.
///
/// ComponentTypeIconReference is the denormalized ComponentTypeIcon, read together with
/// its source.
/// </summary>
public sealed class DocumentEntityInfo
{
	public ArticleLinkEntityType Kind { get; set; }
	/// <summary>
	/// Set to 0 when the source entity has no id, so RepositoryPath then ends in "/0".
	/// </summary>
	public int Id { get; set; }
	public string? Name { get; set; }
	public string? Description { get; set; }
	public string? ComponentTypeName { get; set; }
	/// <summary>
	/// Cast straight from the stored integer with no range check, so an undefined value passes
	/// through unchanged; a missing source becomes the enum's zero value.
	/// </summary>
	public IconSourceType ComponentTypeIconSource { get; set; }
	public string? ComponentTypeIconReference { get; set; }

	/// <summary>
	/// The deep link into the Repository page for this entity.
	/// </summary>
	public string RepositoryPath => $"/Repository/{this.Kind}/{this.Id}";

	/// <summary>
	/// The overloads differ only in the kind passed and in which id property is read; the other six
	/// fields are copied as they are.
	/// </summary>
	public static DocumentEntityInfo From(Model.Config.System entity)
		=> Create(ArticleLinkEntityType.System, entity.SystemId, entity.Name, entity.Description,
			entity.ComponentTypeName, entity.ComponentTypeIconSource, entity.ComponentTypeIconReference);

	public static DocumentEntityInfo From(Model.Config.Service entity)
		=> Create(ArticleLinkEntityType.Service, entity.ServiceId, entity.Name, entity.Description,
			entity.ComponentTypeName, entity.ComponentTypeIconSource, entity.ComponentTypeIconReference);

	public static DocumentEntityInfo From(Model.Config.Integration entity)
		=> Create(ArticleLinkEntityType.Integration, entity.IntegrationId, entity.Name, entity.Description,
			entity.ComponentTypeName, entity.ComponentTypeIconSource, entity.ComponentTypeIconReference);

	public static DocumentEntityInfo From(Model.Config.Contract entity)
		=> Create(ArticleLinkEntityType.Contract, entity.ContractId, entity.Name, entity.Description,
			entity.ComponentTypeName, entity.ComponentTypeIconSource, entity.ComponentTypeIconReference);

	public static DocumentEntityInfo From(Model.Config.MessageType entity)
		=> Create(ArticleLinkEntityType.MessageType, entity.MessageTypeId, entity.Name, entity.Description,
			entity.ComponentTypeName, entity.ComponentTypeIconSource, entity.ComponentTypeIconReference);

	public static DocumentEntityInfo From(Model.Config.EndPoint entity)
		=> Create(ArticleLinkEntityType.EndPoint, entity.EndPointId, entity.Name, entity.Description,
			entity.ComponentTypeName, entity.ComponentTypeIconSource, entity.ComponentTypeIconReference);

	public static DocumentEntityInfo From(Model.Config.Domain entity)
		=> Create(ArticleLinkEntityType.Domain, entity.DomainId, entity.Name, entity.Description,
			entity.ComponentTypeName, entity.ComponentTypeIconSource, entity.ComponentTypeIconReference);

	/// <summary>
	/// Applies the defaults for every overload: a null id becomes 0 and a null icon source becomes
	/// 0 before the cast, while the string fields stay null when missing.
	/// </summary>
	private static DocumentEntityInfo Create(ArticleLinkEntityType kind, int? id, string? name, string? description,
		string? componentTypeName, int? componentTypeIconSource, string? componentTypeIconReference)
		=> new()
		{
			Kind = kind,
			Id = id ?? 0,
			Name = name,
			Description = description,
			ComponentTypeName = componentTypeName,
			ComponentTypeIconSource = (IconSourceType)(componentTypeIconSource ?? 0),
			ComponentTypeIconReference = componentTypeIconReference,
		};
}
