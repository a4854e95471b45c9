using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Provides an equality comparer for <see cref="Gallerel.Libraries.Model.Config.Logic.Contracts.Contract"/>
/// </summary>
public class Contract_Id_Comparer : Standard_Id_Comparer
{
}
