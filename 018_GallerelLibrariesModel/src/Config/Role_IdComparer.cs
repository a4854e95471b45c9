namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Role_IdComparer
/// </summary>
[Obsolete("Use Role_Id_Comparer instead", true)]
public class Role_IdComparer : Comparers.Role_Id_Comparer
{
}
