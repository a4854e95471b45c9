using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Comparer for comparing objects of type <c>System</c> where only [Id] is used.
/// </summary>
public class System_Id_Comparer : Standard_Id_Comparer
{ }
