namespace Gallerel.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares integrations by id only.
    /// </summary>
    public class Integration_Id_Comparer : Standard_Id_Comparer
    {
        // Nothing specific in here.
        // The default Standard_Id_Comparer is used to compare Id.
    }
}
