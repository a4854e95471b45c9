using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Provides an equality comparer for <see cref="DisplayField"/>
/// objects that determines equality based on their DisplayFieldId property.
/// </summary>

public class DisplayField_Id_Comparer : Standard_Id_Comparer, IEqualityComparer<DisplayField>
{
    // The typed interface lets Union/Distinct over DisplayField lists keep DisplayField as their element type.
    bool IEqualityComparer<DisplayField>.Equals(DisplayField? x, DisplayField? y) => base.Equals(x!, y!);

    int IEqualityComparer<DisplayField>.GetHashCode(DisplayField obj) => base.GetHashCode(obj);
}
