using Gallerel.Libraries.Model.Config;


namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Provides an equality comparer for <see cref="Alarm"/>
/// objects that determines equality based on their ID property.
/// </summary>
public class Alarm_Id_Comparer : Standard_Id_Comparer
{
}
