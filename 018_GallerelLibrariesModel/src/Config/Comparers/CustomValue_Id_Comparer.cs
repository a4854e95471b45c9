using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Provides an equality comparer for <see cref="CustomValue"/>
/// objects that determines equality based on their Id property.
/// </summary>

public class CustomValue_Id_Comparer : Standard_Id_Comparer
{
}
