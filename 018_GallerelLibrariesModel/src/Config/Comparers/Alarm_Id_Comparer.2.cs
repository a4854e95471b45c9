namespace Gallerel.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Compares alarms by id with the inherited Standard_Id_Comparer behaviour.
    /// </summary>
    public class Alarm_Id_Comparer : Standard_Id_Comparer
    {
        // Alarms does not need an explicit equality comparer right now. 
        // Standard_Id_Comparer is used as default.
    }

}
