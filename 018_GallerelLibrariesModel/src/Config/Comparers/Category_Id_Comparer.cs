using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Provides an equality comparer for <see cref="Browse.Category"/>
/// objects that determines equality based on their CategoryId property.
/// </summary>
public class Category_Id_Comparer : Standard_Id_Comparer
{
}
