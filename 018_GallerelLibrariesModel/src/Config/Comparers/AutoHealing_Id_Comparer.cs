using Gallerel.Libraries.Model.Config;


namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Provides an equality comparer for <see cref="Error.AutoHealing"/>
/// </summary>
public class AutoHealing_Id_Comparer : Standard_Id_Comparer
{
}
