using Gallerel.Libraries.Model.Config;


namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Provides an equality comparer for <see cref="Article"/>
/// objects that determines equality based on their ID property.
/// </summary>
public class Article_Id_Comparer : Standard_Id_Comparer
{
}
