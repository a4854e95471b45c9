/*
 * Defines attributes that each carry an array of PermissionObjectTypes, a marker attribute with no
 * data, and an exception for a missing object id. Each array attribute stores its params arguments
 * as its property value, so using it with no arguments yields an empty array. None declares
 * AttributeUsage, so each falls under the language defaults: usable on any target, once per
 * target, and inherited.
 */
namespace Gallerel.Libraries.Model.Config.Permissions;

public class PermissionGlobalAttribute : Attribute
{
    public PermissionObjectTypes[] ForObjectTypes { get; set; } = [];
    public PermissionGlobalAttribute(params PermissionObjectTypes[] forObjectTypes)
    {
        ForObjectTypes = forObjectTypes;
    }
}

public class PermissionMasterAccessAttribute : Attribute
{
    public PermissionObjectTypes[] ForObjectTypes { get; set; } = [];
    public PermissionMasterAccessAttribute(params PermissionObjectTypes[] forObjectTypes) 
    {
        ForObjectTypes = forObjectTypes;
    }
}

/// <summary>
/// Its array is stored in GlobalObjectTypes, not ForObjectTypes, although the constructor parameter
/// has the same name as in the two attributes above.
/// </summary>
public class PermissionCanHaveGlobal : Attribute
{
    public PermissionObjectTypes[] GlobalObjectTypes { get; set; } = [];
    public PermissionCanHaveGlobal(params PermissionObjectTypes[] forObjectTypes)
    {
        GlobalObjectTypes = forObjectTypes;
    }
}

/// <summary>
/// Stores its arguments in ChildrenObjectTypes.
/// </summary>
public class PermissionChildren : Attribute
{
    public PermissionObjectTypes[] ChildrenObjectTypes { get; set; } = [];
    public PermissionChildren(params PermissionObjectTypes[] forObjectTypes) 
    {
        ChildrenObjectTypes = forObjectTypes;
    }
}

/// <summary>
/// Has no members, so its presence on a target is the only thing it conveys.
/// </summary>
public class PermissionHasObjectIdAttribute : Attribute
{
}

/// <summary>
/// Offers the three usual exception constructors: none, a message, and a message with an inner
/// exception.
/// </summary>
public class PermissionMissingObjectIdException : Exception
{
    public PermissionMissingObjectIdException() { }
    public PermissionMissingObjectIdException(string message) : base(message) { }
    public PermissionMissingObjectIdException(string message, Exception inner) : base(message, inner) { }
}
