namespace Gallerel.Libraries.Model.Config;

using Comparers;
using Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using global::System.Diagnostics.CodeAnalysis;

/// <summary>
/// System (or group) configuration with C4 model support, components and contracts.
/// </summary>
[Serializable]
public class System : RepositoryItem
{
    public System()
    {
        // New systems start active.
        IsActive = true;
    }

    /// <summary>
    /// Gets or sets the system id.
    /// </summary>
    public int? SystemId { get; set; }

    /// <summary>
    /// Gets or sets the C4 element type.
    /// </summary>
    public int C4Type { get; set; }

    /// <summary>
    /// Gets or sets the C4 person role text, for example "Sales Rep."
    /// </summary>
    public string C4PersonRole { get; set; }

    /// <summary>
    /// Gets or sets the C4 layout hint.
    /// </summary>
    public int C4PositionHint { get; set; }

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

    /// <summary>
    /// Gets or sets the services.
    /// </summary>
    public ICollection<Service> Services { get; set; }

    /// <summary>
    /// Gets or sets the contracts.
    /// </summary>
    public List<Contract> Contracts { get; set; }

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.System;
    }
}

/// <summary>
/// Equality by SystemId only. Two systems that both have a null id compare equal, because nullable
/// equality treats null == null as true.
/// </summary>
public class SystemComparer : IEqualityComparer<System>
{
	public bool Equals(System x, System y)
	{
		//Check whether the compared objects reference the same data.
		if (ReferenceEquals(x, y))
			return true;

		// Check whether any of the compared objects is null.
		if (x is null || y is null)
			return false;

		//Check whether the system ids are equal. 
		return x.SystemId == y.SystemId;
	}

	/// <summary>
	/// Hashes the same id that Equals compares, so equal systems share a hash. A null id hashes to
	/// zero.
	/// </summary>
	public int GetHashCode([DisallowNull] System obj)
	{
		return obj.SystemId.GetHashCode();
	}
}

/// <summary>
/// Both equality and hashing go to Standard_UniqueName_Comparer, with a new instance on each call.
/// Keep both methods on the same comparer so that equal systems hash alike.
/// </summary>
public class SystemNameComparer : IEqualityComparer<System>
{
	public bool Equals(System x, System y)
	{
		return new Standard_UniqueName_Comparer().Equals(x, y);
	}

	public int GetHashCode([DisallowNull] System obj)
	{
		return new Standard_UniqueName_Comparer().GetHashCode(obj);
	}
}
