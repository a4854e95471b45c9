using Gallerel.Libraries.Model.Config.Comparers;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Class DisplayFieldComparer.
    /// </summary>
    [global::System.Obsolete("Use DisplayField_Id_Comparer instead", true)]
    public class DisplayFieldComparer : DisplayField_Id_Comparer
    {
    }
}
