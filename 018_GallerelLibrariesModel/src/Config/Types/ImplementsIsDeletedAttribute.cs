namespace Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Implements the IsDeleted attribute/property
/// </summary>
public class ImplementsIsDeletedAttribute : Attribute;
