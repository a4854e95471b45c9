using Gallerel.Libraries.Model.Config.Comparers;

namespace Gallerel.Libraries.Model.Config
{
    /// <inheritdoc />
    /// <summary>
    /// PBIID 4862: Hierachical structure in the Rule-tab, removed a method from the interface Gallerel.Libraries.Model.Config.IGuid".
    /// </summary>
    [global::System.Obsolete("Use Role_Id_Comparer instead", true)]
	public class Role_IdComparer : Role_Id_Comparer
	{
	}
}
