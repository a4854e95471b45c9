using System.Collections.Generic;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Provides an equality comparer for <see cref="DisplayField"/>
/// objects that determines equality based on their DisplayFieldId property.
/// </summary>

public class DisplayField_Id_Comparer : Standard_Id_Comparer, IEqualityComparer<DisplayField>
{
    // Typed twin of the IConfigItem comparison, so Distinct/Except on DisplayField lists keep DisplayField.
    public bool Equals(DisplayField x, DisplayField y) => Equals((Interfaces.IConfigItem)x, y);

    public int GetHashCode(DisplayField obj) => GetHashCode((Interfaces.IConfigItem)obj);
}
