using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Comparer for comparing objects of type <c>LogAgent</c> where only [Id] is used.
/// </summary>
public class LogAgent_Id_Comparer : Standard_Id_Comparer { }
