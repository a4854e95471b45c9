/*
 * Three small enums: FreeEvaluationType repeats EvaluationType's first three codes but lacks
 * ComesFirst.
 */
namespace Gallerel.MonitoringAgent.DataPower.Models.Settings
{
    public enum EvaluationType
    {
        None = 0,
        Fixed = 1,
        Percent = 2,
        ComesFirst = 3
    }

    public enum FreeEvaluationType
    {
        None = 0,
        Fixed = 1,
        Percent = 2
    }

    public enum Operators
    {
        EQ = 0,
        NE = 1
    }
}
