using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Comparer for comparing objects of type <c>Role</c> where only [Id] is used.
/// </summary>
public class Role_Id_Comparer : Standard_Id_Comparer
{ }
