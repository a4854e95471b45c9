using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Provides an equality comparer for <see cref="DisplayField"/>
/// objects that determines equality based on their DisplayFieldId property.
/// </summary>

public class DisplayField_Id_Comparer : Standard_Id_Comparer
{
}
