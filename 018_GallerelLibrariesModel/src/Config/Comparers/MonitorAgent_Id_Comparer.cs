using System.Collections.Generic;


namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Comparer for comparing objects of type <c>MonitorAgent</c> where only [Id] is used.
/// </summary>
public class MonitorAgent_Id_Comparer : Standard_Id_Comparer, IEqualityComparer<MonitorAgent>
{
    // Typed twin of the IConfigItem comparison, so GroupBy on agents keys the groups by MonitorAgent.
    public bool Equals(MonitorAgent x, MonitorAgent y) => Equals((Interfaces.IConfigItem)x, y);

    public int GetHashCode(MonitorAgent obj) => GetHashCode((Interfaces.IConfigItem)obj);
}
