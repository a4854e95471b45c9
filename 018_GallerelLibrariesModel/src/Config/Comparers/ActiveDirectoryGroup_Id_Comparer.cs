using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Provides an equality comparer for <see cref="ActiveDirectoryGroup"/> instances that determines equality based on their ActiveDirectoryGroupId property.
/// </summary>
public class ActiveDirectoryGroup_Id_Comparer : Standard_Id_Comparer
{
}
