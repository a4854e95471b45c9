/*
 * Adds nothing to Standard_Id_Comparer, so all comparison behaviour comes from that base.
 */
namespace Gallerel.Libraries.Model.Config.Comparers
{
    public class Category_Id_Comparer : Standard_Id_Comparer
    {
    }
}
