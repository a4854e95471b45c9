namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Provides an equality comparer for <see cref="Application"/>
/// objects that determines equality based on their ApplicationId property.
/// </summary>
public class Application_Id_Comparer : Standard_Id_Comparer
{
}
