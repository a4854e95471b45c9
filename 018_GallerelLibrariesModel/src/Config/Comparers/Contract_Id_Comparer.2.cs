namespace Gallerel.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares contracts by id only.
    /// </summary>
    public class Contract_Id_Comparer : Standard_Id_Comparer
    {
        // Nothing specific in here.
        // The default Standard_Id_Comparer is used to compare Id.
    }
}
