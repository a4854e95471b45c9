using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Comparer for comparing objects of type <c>Service</c> where only [Id] is used.
/// </summary>
public class Service_Id_Comparer : Standard_Id_Comparer { }
